/*
 * A web radio entry carrying the URL of its stream.
 */
using IxtaRo.Models;

namespace Musik.Models
{
    public class WebRadio : TelrovoItem
    {
        public string FluxUrl { get; set; }
    }
}
