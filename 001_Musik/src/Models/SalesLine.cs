/*
 * One row of a sales statement CSV; CsvHelper maps each column to a property by the header text
 * given in its Name attribute. RapportVente.Import groups these rows by Shop, ReleaseTitle and
 * TrackTitle, and the other columns are carried only on the row.
 */
using System;
using CsvHelper.Configuration.Attributes;

namespace Musik.Models
{
    public class SalesLine
    {
        /// <summary>
        /// Date columns are parsed into DateTime by CsvHelper under the reader's configured
        /// culture.
        /// </summary>
        [Name("Sales date")]
        public DateTime SalesDate { get; set; }

        [Name("Statement date")]
        public DateTime StatementDate { get; set; }

        [Name("Artist")]
        public string ArtisteName { get; set; }

        [Name("Release title")]
        public string ReleaseTitle { get; set; }

        [Name("Barcode")]
        public string BarCode { get; set; }

        [Name("Label")]
        public string Label { get; set; }

        [Name("ISRC")]
        public string ISRC { get; set; }

        [Name("Track title")]
        public string TrackTitle { get; set; }

        [Name("Track version")]
        public string TrackVersion { get; set; }

        [Name("Shop")]
        public string Shop { get; set; }

        [Name("Transaction type")]
        public string TransactionType { get; set; }

        [Name("Country")]
        public string Country { get; set; }

        [Name("Quantity")]
        public int Quantity { get; set; }

        [Name("Revenue EUR")]
        public double Revenue { get; set; }
    }
}
