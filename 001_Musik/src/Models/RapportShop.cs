/*
 * Groups one shop's sales lines by release title, creating a RapportTitre the first time each
 * title appears.
 */
using System.Collections.Generic;
using System.Linq;

namespace Musik.Models
{
    public class RapportShop
    {
        private List<RapportTitre> RapportTitres = new List<RapportTitre>();

        public List<RapportTitre> RapportTitreList 
        {
            get { return RapportTitres; }
        }

        public string Shop { get; set; }

        /// <summary>
        /// Shop is overwritten with each line's shop; RapportVente only routes lines whose shop
        /// matches.
        /// </summary>
        public void Import(SalesLine line)
        {
            Shop = line.Shop;
            
            var titre = RapportTitres.FirstOrDefault(t => t.Titre == line.ReleaseTitle);

            if(titre == null)
            {
                titre = new RapportTitre();

                RapportTitres.Add(titre);
            }

            titre.Import(line);
        }
    }
}
