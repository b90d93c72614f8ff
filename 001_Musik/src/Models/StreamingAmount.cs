/*
 * An amount tied to a user for a period given by Start, End and a day count.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class StreamingAmount : TelrovoItem
    {
        public string UserId { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public int Days { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
    }
}
