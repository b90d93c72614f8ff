/*
 * One share entry pairing a percentage with an email address.
 */
namespace Musik.Models
{
    public class Partage
    {
        public double Pourcentage { get; set; }
        public string Email { get; set; }
    }
}
