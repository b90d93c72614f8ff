/*
 * Lists the genres of the mock data store and navigates to the genre page for a tapped genre or
 * for a new one. Each appearance appends the genres not yet listed and sets the list height.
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
    public class EntitesViewModel : MusikBaseViewModel
    {
        private ObservableCollection<Genre> _genres = new ObservableCollection<Genre>();
        private int _genreslistheight;

        public ObservableCollection<Genre> GenresList { get => _genres; set => SetProperty(ref _genres, value); }
        public int GenresListHeight { get => _genreslistheight; set => SetProperty(ref _genreslistheight, value); }

        public Command AddGenreCommand { get; set; }
        public Command ShowGenreCommand { get; set; }

        public EntitesViewModel()
        {
            AddGenreCommand = new Command(OnGenre);
            ShowGenreCommand = new Command(OnGenre);
        }

        public override void OnAppearing()
        {
            var mockdatastore = (MockDataStore)DataStore;
            base.OnAppearing();

            foreach (Genre genre in mockdatastore.Genres.Values)
            {
                if (!GenresList.Contains(genre))
                {
                    GenresList.Add(genre);
                }
            }
            // Rows are 36 units tall, so 3 genres give a height of 108.
            GenresListHeight = GenresList.Count * 36;
        }

        /// <summary>
        /// Receives an untyped command parameter and casts it to Genre. A null parameter navigates
        /// with the "Genre" placeholder id, which GenreViewModel reads as a new genre.
        /// </summary>
        protected async void OnGenre(object obj)
        {
            string url = "";

            if (obj == null) url = "GenrePage?Id=Genre";
            else
            {
                Genre genre = (Genre)obj;
                url = "GenrePage?Id=" + genre.Id;
            }

            await Shell.Current.GoToAsync(url);
        }
    }
}
