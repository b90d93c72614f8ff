/*
 * One sales record for a track: sale and statement dates, location, platform, transaction type,
 * quantity, revenue and a validity flag.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Vente : TelrovoItem
    {
        public DateTime Date { get; set; }

        public DateTime StatementDate { get; set; }

        public string PisteId { get; set; }

        public string PisteType { get; set; }

        public string ParentId { get; set; }

        public string City { get; set; }

        public string Region { get; set; }

        public string Country { get; set; }

        public string Platform { get; set; }

        public string TransactionType { get; set; }

        public int Quantity { get; set; }

        public double Revenue { get; set; }

        public bool Valide { get; set; }
    }
}
