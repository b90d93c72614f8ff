/*
 * Extends the Xamarin.Forms Application with a static data store shared by all instances and two
 * virtual hooks whose base bodies are empty.
 */
using IxtaRo.Services;
using Xamarin.Forms;

namespace IxtaRo
{
    public class TelrovoApp : Application
    {
        
        /// <summary>
        /// The constructor does not assign this field, so it stays null until some code sets it.
        /// </summary>
        public static TelrovoDataStore _datastore;

        public TelrovoApp()
        {
        }

        public virtual void SetAppShellMainPage()
        {
        }

        public virtual void SetLoginMainPage()
        {
        }
    }
}
