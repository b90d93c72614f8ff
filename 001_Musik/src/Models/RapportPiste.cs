/*
 * Leaf of the sales report tree, holding one track title.
 */
namespace Musik.Models
{
    public class RapportPiste
    {
        public string Piste { get; set; }
    }
}
