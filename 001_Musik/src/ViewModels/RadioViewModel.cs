/*
 * Lists the web radios from the data store and plays the one the user picks. The list is read
 * once, synchronously, when the view model is built. OnAppearing then sizes the grid from the
 * radio count and shows the player while playback runs, and OnPlay marks the chosen radio as
 * selected before starting it.
 */
using Musik.Helpers;
using Musik.Models;
using Musik.Services;
using Musik.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxtaRo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Musik.ViewModels
{
    public class RadioViewModel : MusikBaseViewModel
    {
        private List<WebRadio> _webradios;
        private int _WebRadiosHeight;
        public int WebRadiosHeight { get => _WebRadiosHeight; set => SetProperty(ref _WebRadiosHeight, value); }
        public List<WebRadio> WebRadios { get => _webradios; set => SetProperty(ref _webradios, value); }

        public RadioViewModel()
        {
            var ds = (MockDataStore)DataStore;
            // The constructor blocks until the store returns, so WebRadios is filled when
            // construction ends; the cast needs the result to be a List<WebRadio>.
            var radiosTask = Task.Run(() => { return ds.GetItemsAsync(false, typeof(WebRadio)); });
            WebRadios = (List<WebRadio>)radiosTask.Result;
            PlayCommand = new Command<WebRadio>(OnPlay);
            ActiverForfaitStreamingCommand = new Command(OnActiverForfaitStreaming);
        }

        protected async void OnActiverForfaitStreaming()
        {
            // Passes the selected item's image, or null when nothing is selected.
            await Application.Current.MainPage.Navigation.PushModalAsync(new ActiverForfaitStreamingPage(PlayerState.CurrentSelected?.ImageUrl, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword));
        }

        private async void OnPlay(WebRadio webradio)
        {
            PlayerState.CurrentSelected = webradio;
            await PlayAsync(webradio, false);
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
            if (WebRadios != null)
            {
                // Radios are laid out two per row at 105 units per row, with at least one row. For
                // example, 5 radios give 3 rows, which is 315.
                int rows = (WebRadios.Count + 1) / 2;
                if (rows == 0)
                {
                    rows = 1;
                }
                WebRadiosHeight = rows * 105;
            }
            if (PlayerState.State == PlayerState.Machine.Playing)
            {
                IsPlayerVisible = true;
            }
        }
    }
}
