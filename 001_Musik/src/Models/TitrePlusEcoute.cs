/*
 * A ranking entry placing a release id at Rang for a dated window of Days.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
	public class TitrePlusEcoute : TelrovoItem
    {
        public int Rang { get; set; }

        public DateTime Date { get; set; }

        public int Days { get; set; }

        public string TitreId { get; set; }
    }
}
