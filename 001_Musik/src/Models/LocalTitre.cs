/*
 * Wraps a release's JSON text as a storable item.
 */
using IxtaRo.Models;

namespace Musik.Models
{
    public class LocalTitre : TelrovoItem
    {
        public string titreJson { get; set; }
    }
}
