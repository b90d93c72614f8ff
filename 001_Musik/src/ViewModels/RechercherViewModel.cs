/*
 * Runs a text search over the data store and opens the page for the result the user picks.
 * OnSearch lowercases the query, stores the results and sizes the list from their count.
 * OnSelected turns a chosen album or artist into a Shell route whose query carries the item id,
 * and OnAppearing recomputes the height when the page shows again.
 */
using Musik.Models;
using Musik.Services;
using Musik.Helpers;
using System;
using System.Collections.Generic;
using IxtaRo.Models;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class RechercherViewModel : MusikBaseViewModel
    {
        public Command SearchCommand { get; }
        public Command SelectedCommand { get; }

        private IEnumerable<TelrovoItem> _resultats;
        private int _ResultatsHeight;

        private string _searchText;
        public IEnumerable<TelrovoItem> Resultats { get => _resultats; set => SetProperty(ref _resultats, value); }
        public int ResultatsHeight { get => _ResultatsHeight; set => SetProperty(ref _ResultatsHeight, value); }
        public string SearchText { get => _searchText; set => SetProperty(ref _searchText, value); }

        public RechercherViewModel()
        {
            Title = "Rechercher";
            SearchCommand = new Command<string>(OnSearch);
            SelectedCommand = new Command<TelrovoItem>(OnSelected);
        }
        /// <summary>
        /// Albums with exactly one track open TitrePage, and those with more open PlaylistPage. A
        /// null or empty track list means the background load has not finished. For other item
        /// types url stays empty.
        /// </summary>
        private async void OnSelected(TelrovoItem item)
        {
            String url = "";
            if (item.GetType() == typeof(Titre))
            {
                var titre = (Titre)item;
                if (titre.GetPistes() != null && titre.GetPistes().Count == 1)
                {
                    url = "TitrePage?TitreId=" + item.Id;
                }
                else if (titre.GetPistes() != null && titre.GetPistes().Count > 1)
                {
                    url = "PlaylistPage?TitreId=" + item.Id;
                }
                else
                {
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Le chargement du titre en tache de fond n'est pas terminé. Veuillez réessayer");
                    return;
                }
            }
            else if (item.GetType() == typeof(Artiste))
            {
                url = "ArtistePage?ArtisteId=" + item.Id;
            }

            await Shell.Current.GoToAsync(url);
        }
        private async void OnSearch(string text)
        {
            var dataStore = (MockDataStore)DataStore;
            // A null or empty query leaves the previous results and height in place.
            if (!String.IsNullOrEmpty(text))
            { 
                Resultats = await dataStore.SearchAsync(text.ToLower(), null);
                if (Resultats != null)
                {
                    // Each result row is 102 units tall, so 4 results give 408. The cast requires
                    // the store to return a List<TelrovoItem>.
                    var l = (List<TelrovoItem>)Resultats;
                    ResultatsHeight = l.Count * 102;
                }
            }
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            if (Resultats != null)
            {
                // Restores the list height for results kept from an earlier search.
                var l = (List<TelrovoItem>)Resultats;
                ResultatsHeight = l.Count * 102;
            }
            if (PlayerState.State == PlayerState.Machine.Playing)
            {
                IsPlayerVisible = true;
            }
        }

    }
}
