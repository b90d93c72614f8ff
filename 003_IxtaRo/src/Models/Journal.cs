/*
 * Money movement record tying a user to an amount, date and transaction identifier.
 */
using System;

namespace IxtaRo.Models
{
    public class Journal : TelrovoItem
    {
        public string UserId { get; set; }
        public double Amount { get; set; }
        public DateTime Date { get; set; }
        public string TransacID { get; set; }
    }
}
