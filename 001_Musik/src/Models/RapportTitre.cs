/*
 * Groups one release's sales lines by track title, keeping one RapportPiste per distinct title.
 */
using System.Collections.Generic;
using System.Linq;

namespace Musik.Models
{
    public class RapportTitre
    {
        private List<RapportPiste> RapportPistes = new List<RapportPiste>();
        public List<RapportPiste> RapportPisteList {
            get { return RapportPistes; }
        }

        public string Titre { get; set; }

        /// <summary>
        /// Only titles are recorded; quantity and revenue on the line are not summed anywhere in
        /// this tree.
        /// </summary>
        public void Import(SalesLine line)
        {
            Titre = line.ReleaseTitle;
            
            var piste = RapportPistes.FirstOrDefault(t => t.Piste == line.TrackTitle);

            if (piste == null)
            {
                piste = new RapportPiste();

                RapportPistes.Add(piste);
            }

            piste.Piste = line.TrackTitle;
        }
    }
}
