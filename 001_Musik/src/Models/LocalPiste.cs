/*
 * Wraps a track's JSON text as a storable item.
 */
using IxtaRo.Models;

namespace Musik.Models
{
    public class LocalPiste : TelrovoItem
    {
        public string pisteJson { get; set; }
    }
}
