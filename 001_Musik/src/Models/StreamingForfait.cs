/*
 * A per-user period bounded by Start and End dates.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class StreamingForfait : TelrovoItem
    {
        public string UserId { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
