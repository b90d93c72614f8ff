/*
 * A dated set of prices; the first five price property names mirror the format labels returned by
 * Titre.GetFormatDuDisque.
 */
using System;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Tarif : TelrovoItem
    {
        public DateTime Date { get; set; }
        
        public double Titre { get; set; }
        
        public double Single { get; set; }
        
        public double MaxiSingle { get; set; }
        
        public double EP { get; set; }
        
        public double Album { get; set; }

        public double Un { get; set; }

        public double Sept { get; set; }

        public double Trente { get; set; }

        // Partage
        public double Telrovo { get; set; }

        public double Artiste { get; set; }
    }
}
