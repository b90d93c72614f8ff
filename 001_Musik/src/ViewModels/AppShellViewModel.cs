/*
 * Blocks construction until the mock data store has loaded its genres, running the load on a pool
 * thread and waiting for it.
 */
using Musik.Models;
using Musik.Services;
using IxtaRo.ViewModels;
using System;
using System.Threading.Tasks;

namespace Musik.ViewModels
{
    public class AppShellViewModel : MusikBaseViewModel
    {
        public AppShellViewModel() : base()
        {
            var mockdatastore = (MockDataStore)DataStore;
            Task.Run(async () => await mockdatastore.LoadGenresAsync()).Wait();
        }
    }
}
