/*
 * Records one listening event for a track: user, device, when, for how long and where.
 */
using System;
using IxtaRo.Models;
using Newtonsoft.Json;

namespace Musik.Models
{
    public class Stream : TelrovoItem
    {
		/// <summary>
		/// Kept in memory only; JsonIgnore keeps it out of serialized JSON.
		/// </summary>
		[JsonIgnore]
		public bool LimitRised { get; set; }

        public string UserId { get; set; }
        public string PisteId{ get; set; }
        
        public string ParentId { get; set; }

        public string Type { get; set; }
        public string Device { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan SpanTime { get; set; }
        public String Country { get; set; }
        public String Region { get; set; }
        public String City { get; set; }
    }
}
