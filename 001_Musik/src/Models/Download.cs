/*
 * Records one user download of a track within a release, with its song URL, date, amount and
 * completion flag.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Download : TelrovoItem
    {
        public string UserId { get; set; }
        public string PisteId{ get; set; }
        public string TitreId { get; set; }
        public string SongUrl { get; set; }
        public DateTime Date { get; set; }
        public double Amount { get; set; }
        public bool IsComplete { get; set; }
    }
}
