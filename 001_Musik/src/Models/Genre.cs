/*
 * A genre with a deduplicated list of sub-genre names and a private list of releases.
 */
using System;
using System.Collections.Generic;
using IxtaRo.Models;

namespace Musik.Models
{
    public class Genre : TelrovoItem
    {
        public List<string> SousGenres { get; set; }
        
        private List<Titre> titres = new List<Titre>();
        public bool HasTitres { get; set; }

        
        public Genre()
        {
            SousGenres= new List<string>();
        }

        public void Add(Titre titre)
        {
            titres.Add(titre);
        }

        /// <summary>
        /// Adds the name only if absent and reports true; it returns false only when SousGenres has
        /// been set to null through its public setter.
        /// </summary>
        public bool Add(String sousgenre)
        {
            if (SousGenres != null)
            {
                if (!SousGenres.Contains(sousgenre))
                {
                    SousGenres.Add(sousgenre);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true even when the name was not present, so true means the list exists, not that
        /// something was removed.
        /// </summary>
        public bool Delete(String sousgenre)
        {
            if (SousGenres != null)
            {
                if (SousGenres.Contains(sousgenre))
                {
                    SousGenres.Remove(sousgenre);
                }

                return true;
            }

            return false;
        }
    }
}
