/*
 * Edits one genre of the mock data store and its list of sub-genre strings. The Id query parameter
 * loads the genre's name, image and sub-genres, and the title follows. An empty id or the "Genre"
 * placeholder leaves CurrentGenre null instead. The add and delete commands change the bindable
 * list and, for a loaded genre, the genre itself at once. Saving copies the name, image and every
 * listed sub-genre into the genre, then adds or updates it in the store, records it in the store's
 * genre dictionary and navigates back.
 */
using Musik.Models;
using Musik.Services;
using System.Collections.ObjectModel;
using System.Linq;
using IxtaRo.Services;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    [QueryProperty(nameof(Id), nameof(Id))]
    public class GenreViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// null means saving will create a new genre.
        /// </summary>
        public Genre CurrentGenre = null;
        private string _id;
        private ObservableCollection<string> _sousgenres = new ObservableCollection<string>();
        public string Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
                Load(value);

                // Overrides the title Load set; a new genre gets its default title here.
                if (CurrentGenre != null) Title = CurrentGenre.Name;
                else Title = "Nouveau Genre";
            }
        }

        private int _sousgenreslistheight;

        public ObservableCollection<string> SousGenresList { get => _sousgenres; set => SetProperty(ref _sousgenres, value); }
        public int SousGenresListHeight { get => _sousgenreslistheight; set => SetProperty(ref _sousgenreslistheight, value); }

        private string _sousgenretext;
        public string SousGenreText { get => _sousgenretext; set => SetProperty(ref _sousgenretext, value); }

        public Command AddSousGenreCommand { get; set; }
        public Command DeleteSousGenreCommand { get; set; }
        public Command EnregistrerCommand { get; }

        private void Load(string id)
        {
            var mockdatastore = (MockDataStore)DataStore;

            if (!string.IsNullOrEmpty(id) && !id.Equals("Genre"))
            {
                CurrentGenre = mockdatastore.Genres[id];
                if (CurrentGenre != null)
                {
                    Name = CurrentGenre.Name;
                    ImageUrl = CurrentGenre.ImageUrl;
                    // Sub-genres are appended to the list as it stands; SousGenresList is not
                    // cleared here.
                    foreach (string sousgenre in CurrentGenre.SousGenres)
                    {
                        SousGenresList.Add(sousgenre);
                    }
                    // 36 units per row, so 4 sub-genres give a height of 144.
                    SousGenresListHeight = SousGenresList.Count * 36;
                    Title = CurrentGenre.Name;
                }
                else CurrentGenre = null;
            }
            else CurrentGenre = null;
        }

        public GenreViewModel()
        {
            CurrentGenre = null;

            EnregistrerCommand = new Command(OnEnregistrer);

            AddSousGenreCommand = new Command(OnAddSousGenre);
            DeleteSousGenreCommand = new Command<string>(OnDeleteSousGenre);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();

            SousGenresListHeight = SousGenresList.Count * 36;
        }

        protected void OnAddSousGenre()
        {
            // Empty text is ignored, and so are duplicates, compared by string value.
            if (!string.IsNullOrEmpty(SousGenreText))
            {
                if (!SousGenresList.Contains(SousGenreText))
                {
                    // A loaded genre gets the sub-genre right away, before any save; a new genre
                    // only receives it from the list at save time.
                    if (CurrentGenre != null) CurrentGenre.Add(SousGenreText);
                    SousGenresList.Add(SousGenreText);
                    SousGenresListHeight = SousGenresList.Count * 36;
                }
            }
        }

        protected void OnDeleteSousGenre(string sousgenre)
        {
            if (!string.IsNullOrEmpty(sousgenre))
            {
                if (SousGenresList.Contains(sousgenre))
                {
                    // Removal also applies to the loaded genre at once, before saving.
                    if (CurrentGenre != null) CurrentGenre.Delete(sousgenre);
                    SousGenresList.Remove(sousgenre);
                    SousGenresListHeight = SousGenresList.Count * 36;
                }
            }
        }

        public async void OnEnregistrer()
        {
            var ds = (MockDataStore)DataStore;
            if (ds != null)
            {
                bool res = false;
                if (CurrentGenre == null)
                {
                    CurrentGenre = new Genre()
                    {
                        Name = this.Name
                    };
                    res = true;
                }
                else CurrentGenre.Name = this.Name;
                CurrentGenre.ImageUrl = this.ImageUrl;
                // Every listed sub-genre is passed to Add again, including ones the loaded genre
                // already holds.
                foreach(string sousgenre in SousGenresList)
                {
                    CurrentGenre.Add(sousgenre);
                }
                if (res) res = await ds.AddAsync(CurrentGenre);
                else res = await ds.UpdateAsync(CurrentGenre);
                if (!res)
                    await DisplayAlertAsync("Erreur pendant l'enregistrement du genre");
                else
                {
                    // Writes the saved genre into the store's dictionary under its Id, so the
                    // genre list page picks it up on its next appearance.
                    ds.Genres[CurrentGenre.Id] = CurrentGenre;

                    await Shell.Current.GoToAsync("..");
                }
            }
        }
    }
}
