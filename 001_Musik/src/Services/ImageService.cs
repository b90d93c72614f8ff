using MusikH;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Musik.Services
{
    public interface ISearchImageService
    {
        Task<string> SearchImages(String _search);
        Task<string> ReadCustomImageSearch(String _search);
        Task<string> ReadCustomImageSearchApiKey(String _search);
    }


    public class ImageService : ISearchImageService
    {

        private string customSearch;
        public DateTime lastUpdate;
        /// <summary>
        /// Parsed once when the type is first touched; a missing or unparsable resource throws at
        /// that point.
        /// </summary>
        public static readonly DateTime LuceStatic = 
            DateTime.Parse(App.Current.Resources["datedernierimportspotify"]
                .ToString());

        public async Task<string> SearchImages(String _search)
        {
            // The API-key search runs at most once per 12 hours; inside that window the cached
            // result is returned whatever the search text, so a new query gets the old answer.
            if (DateTime.Now - lastUpdate>new TimeSpan(12,0,0))
            {
                customSearch = await ReadCustomImageSearchApiKey(_search);
                lastUpdate = DateTime.Now;
            }
            return customSearch;
        }
        
        public async Task<string> ReadCustomImageSearch(String _search)
        {
            var customsearch = await Task.Run(() => ClassMethodsStatic.GetGcseHttpWebRequest(_search,false));
            // Replaces every "http:" in the whole response text, not just in URLs, so all links
            // load over HTTPS.
            customsearch = customsearch.Replace("http:", "https:");
            return customsearch;
        }
        

        public async Task<string> ReadCustomImageSearchApiKey(String _search)
        {
            var customsearch = await Task.Run(() => ClassMethodsStatic.GetHttpWebRequest(_search));
            var customsearch1 = customsearch.Replace("http:", "https:");
            return customsearch1;
        }
    }
}
