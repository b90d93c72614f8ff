/*
 * Root of the sales report: each imported line is routed to its shop, then release, then track,
 * with nodes created the first time they appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Musik.Models
{
    public class RapportVente
    {
        private List<RapportShop> RapportShops = new List<RapportShop>();

        public DateTime Date { get; set; }

        /// <summary>
        /// Ignored by Newtonsoft, and the private list is not serialized either, so the JSON holds
        /// only Date.
        /// </summary>
        [JsonIgnore]
        public List<RapportShop> RapportShopList 
        {
            get { return RapportShops; }
        }

        /// <summary>
        /// For example, two lines from the same shop and release with different tracks give one
        /// shop, one release and two tracks.
        /// </summary>
        public void Import(SalesLine line)
        {
            var shop = RapportShops.FirstOrDefault(s => s.Shop == line.Shop);
            
            if(shop == null)
            {
                shop = new RapportShop();

                RapportShops.Add(shop);
            }

            shop.Import(line);
        }
    }
}
