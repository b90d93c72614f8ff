/*
 * Exposes one command that runs the store's batch over a seven-day window, with IsBusy set while
 * it runs.
 */
using Musik.Services;
using System;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class DatabaseViewModel : MusikBaseViewModel
    {
        public Command TitresPlusEcouteesCommand { get; set; }

        public DatabaseViewModel()
        {
            this.Title = "Base de données";

            TitresPlusEcouteesCommand = new Command(OnTitresPlusEcoutees);
        }

        private async void OnTitresPlusEcoutees()
        {
            var mockdatastore = (MockDataStore)DataStore;
            IsBusy = true;
            // TimeSpan(7, 0, 0, 0) is seven days and zero hours, minutes and seconds.
            await mockdatastore.BatchTitresPlusEcoutees(new TimeSpan(7, 0, 0, 0));
            IsBusy = false;
        }
    }
}
