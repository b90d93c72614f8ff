/*
 * Lists the artists of the mock data store and opens the artist item page for one of them or for a
 * new one. The title shows the artist count, read once at construction. Each appearance appends
 * the artists not yet in the list and resizes it.
 */
using Musik.Models;
using Musik.Services;
using Musik.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class ArtistesViewModel : MusikBaseViewModel
    {
        private ObservableCollection<Artiste> _artistes = new ObservableCollection<Artiste>();
        private int _artisteslistheight;

        public ObservableCollection<Artiste> ArtistesList { get => _artistes; set => SetProperty(ref _artistes, value); }
        public int ArtistesListHeight { get => _artisteslistheight; set => SetProperty(ref _artisteslistheight, value); }

        public Command AddArtisteCommand { get; set; }
        public Command ShowArtisteCommand { get; set; }

        public ArtistesViewModel()
        {
            var mockdatastore = (MockDataStore)DataStore;

            AddArtisteCommand = new Command<Artiste>(OnArtiste);
            // Both commands share one handler; a null command parameter opens the page in
            // new-artist mode.
            ShowArtisteCommand = new Command<Artiste>(OnArtiste);

            if (mockdatastore.Artistes != null) this.Title = "Artistes (" + mockdatastore.Artistes.Values.Count.ToString() + ")";
            else this.Title = "Artistes";
}

        public override void OnAppearing()
        {
            var mockdatastore = (MockDataStore)DataStore;
            base.OnAppearing();

            foreach (Artiste artiste in mockdatastore.Artistes.Values)
            {
                if (!ArtistesList.Contains(artiste))
                {
                    ArtistesList.Add(artiste);
                }
            }
            // Each row is 36 units tall, so 5 artists give a list height of 180.
            ArtistesListHeight = ArtistesList.Count * 36;
        }

        protected async void OnArtiste(Artiste artiste)
        {
            string url = "";

            // "Artiste" is the placeholder id that ArtisteItemViewModel treats as a new artist.
            if (artiste == null) url = "ArtisteItemPage?Id=Artiste";
            else url = "ArtisteItemPage?Id=" + artiste.Id;

            await Shell.Current.GoToAsync(url);
        }
    }
}
