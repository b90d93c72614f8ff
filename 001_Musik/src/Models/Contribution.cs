/*
 * Links an artist to a track or release with a contribution type, copying the artist's display
 * data.
 */
using IxtaRo.Models;

namespace Musik.Models
{
    public class Contribution : TelrovoItem
    {
        public string ArtisteId { get; set; }
        public string TypeContribution { get; set; }
        public const string Principal = "Principal";
        public const string meets = "meets";
        public const string vs = "vs";
        public const string avec = "avec";
        public const string Featuring = "Featuring";
        public const string PresentePar = "Présenté par";

        private Artiste _artiste;

        /// <summary>
        /// Copies id, name and image at call time, so later changes to the artist are not
        /// reflected; a null artist throws.
        /// </summary>
        public void Set(Artiste artiste)
        {
            _artiste = artiste;
            ArtisteId = artiste.Id;
            Name = artiste.Name;
            ImageUrl = artiste.ImageUrl;
        }
    }
}
