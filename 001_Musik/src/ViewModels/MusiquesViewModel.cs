/*
 * Fills the bindable lists for the music page: most played, recent titles, originals, a random
 * selection of artists, and one title collection per genre. BuildGenresLists creates an empty
 * collection for each genre that has titles, and OnAppearing later fills those collections from
 * the store's Titres, so BuildGenresLists must run first or titles of that genre are skipped.
 * OnAppearing starts the entity load in the background when App.IsEntitiesLoaded is false. While
 * App.RefreshMusiquesPage is set, it blocks on each store query in turn, appends entries not
 * already present, and clears the flag so later appearances keep the lists as they are. IsBusy is
 * true from construction until a refresh finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Musik.Models;
using Musik.Services;
using Xamarin.Essentials;

namespace Musik.ViewModels
{
    public class MusiquesViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// Maps a genre name to its title collection. Keys are added by CreateGenreCollection and
        /// Add and are never removed here. GetGenresCollections hands out this same dictionary.
        /// </summary>
        private Dictionary<string, ObservableCollection<Titre>> genresCollections = new Dictionary<string, ObservableCollection<Titre>>();

        public ObservableCollection<Titre> PlusEcouteesList {
            get => _PlusEcouteesList;
            set { 
                SetProperty(ref _PlusEcouteesList, value);
            }
        }

        private ObservableCollection<Titre> _PlusEcouteesList = new ObservableCollection<Titre>();

        public ObservableCollection<Artiste> ArtistesList {
            get => _ArtistesList;
            set { 
                SetProperty(ref _ArtistesList, value);
            }
        }

        private ObservableCollection<Artiste> _ArtistesList = new ObservableCollection<Artiste>();

        public ObservableCollection<Titre> TitresRecents {
            get => _TitresRecents;
            set { 
                SetProperty(ref _TitresRecents, value);
            }
        }

        private ObservableCollection<Titre> _TitresRecents = new ObservableCollection<Titre>();


        public ObservableCollection<Titre> TelrovoMusikOriginals {
            get => _TelrovoMusikOriginals;
            set { 
                SetProperty(ref _TelrovoMusikOriginals, value);
            }
        }

        private ObservableCollection<Titre> _TelrovoMusikOriginals = new ObservableCollection<Titre>();

        

        private static int refresh_artiste = 0;

        public MusiquesViewModel()
        {
            Title = "Musiques";
            IsBusy = true;

        }

        /// <summary>
        /// Only genres with HasTitres get a collection. For any other genre, GetGenreCollection
        /// returns null and OnAppearing leaves its titles out. The Count check skips the loop when
        /// the store has no genres.
        /// </summary>
        public void BuildGenresLists()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            if (ds.Genres.Values.Count > 0)
            {
                foreach(Genre g in ds.Genres.Values)
                {
                    if (g.HasTitres)
                        CreateGenreCollection(g);
                }
            }
        }

        public override void OnAppearing()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            base.OnAppearing();
            if (! App.IsEntitiesLoaded)
            {
                // The load runs on a pool thread and receives this view model. The flag is set
                // right away, without waiting for the load to finish, so later appearances do not
                // start it again while the flag stays set.
                Task.Run(() => ds.LoadEntites(this));
                App.IsEntitiesLoaded = true;
            }

            if (App.RefreshMusiquesPage)
            {
                IsBusy = true;
                // The flag is cleared before the queries run, so this block runs once per request.
                // Every list below is only appended to, so entries that vanish from the store stay
                // visible until a collection is replaced.
                App.RefreshMusiquesPage = false;
                
                // Each query runs on a pool thread and is waited on, so OnAppearing returns only
                // after all four queries finish. An exception inside a query surfaces here from
                // Wait as an AggregateException.
                Task<List<Titre>> task1 = Task.Run(async () => await (ds.LoadTitresLesplusecoutes()));
                task1.Wait();
                List<Titre> titres = task1.Result;
                if (titres != null)
                {
                    foreach (Titre t in titres)
                    {
                        // Contains relies on Titre's equality and disabled titles are skipped, so
                        // running the refresh again adds no duplicates.
                        if (!PlusEcouteesList.Contains(t) && t.IsEnabled)
                            PlusEcouteesList.Add(t);
                    }
                 }

                Task<List<Titre>> task2 = Task.Run(async () => await (ds.GetTitresRecents(true)));
                task2.Wait();
                List<Titre> titresrecents = task2.Result;
                if (titresrecents != null)
                {
                    // i counts the enabled results seen so far, so a new title is inserted at its
                    // rank among the enabled results, ahead of older entries. For example, take
                    // results A (enabled, already at the top), B (disabled) and C (enabled, new).
                    // A moves i to 1, B leaves it at 1, and C is inserted at index 1.
                    int i = 0;
                    foreach (Titre t in titresrecents)
                    {
                        if (!TitresRecents.Contains(t) && t.IsEnabled)
                            TitresRecents.Insert(i, t);
                        if (t.IsEnabled)
                            i++;
                    }
                    
                }

                Task<List<Titre>> task3 = Task.Run(async () => await (ds.GetOriginalsMusik(true)));
                task3.Wait();
                List<Titre> originals = task3.Result;
                if (originals != null)
                {
                    foreach (Titre t in originals)
                    {
                        if (!TelrovoMusikOriginals.Contains(t) && t.IsEnabled)
                            TelrovoMusikOriginals.Add(t);
                    }
                }

                Task<List<Artiste>> task6 = Task.Run(async () => await(ds.GetAleatoireArtistes()));
                task6.Wait();
                List<Artiste> artistes = task6.Result;
                if (artistes != null)
                {
                    foreach (Artiste artiste in artistes)
                    {
                        // Artists are filtered only by Contains; there is no enabled check as
                        // there is for titles.
                        if (!ArtistesList.Contains(artiste))
                            ArtistesList.Add(artiste);
                    }

                }

                // A title whose genre has no collection gets null back and is skipped; no
                // collection is created on this path.
                foreach (Titre t in ds.Titres.Values)
                {
                    ObservableCollection<Titre> genreCollection = GetGenreCollection(t.GenreName);
                    if (genreCollection != null)
                    {
                        if (! genreCollection.Contains(t) && t.IsEnabled )
                        {
                            genreCollection.Add(t);
                        }
                    }
                }

                // IsBusy is cleared only on this path. When no refresh is requested, it keeps its
                // previous value, which is true right after construction.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Does nothing for a name already present, so a second call keeps the existing collection
        /// and its titles.
        /// </summary>
        public void CreateGenreCollection(Genre genre)
        {
            if (!genresCollections.ContainsKey(genre.Name))
            {
                var col = new ObservableCollection<Titre>();
                genresCollections.Add(genre.Name, col);

            }
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown name, so callers must check the result.
        /// </summary>
        public ObservableCollection<Titre> GetGenreCollection(string genreName)
        {
            if (genresCollections.ContainsKey(genreName))
                return genresCollections[genreName];
            else
                return null;
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers share and can change the very
        /// collections this view model fills.
        /// </summary>
        public Dictionary<string, ObservableCollection<Titre>> GetGenresCollections()
        {
            return genresCollections;
        }

        /// <summary>
        /// Appends without the duplicate and IsEnabled checks that OnAppearing applies.
        /// </summary>
        public void AddPlusEcoutes(Titre titre)
        {
            PlusEcouteesList.Add(titre);
        }

        /// <summary>
        /// Creates the genre collection on demand, unlike the OnAppearing path. It appends without
        /// a Contains check, so calling it twice with one title lists that title twice.
        /// </summary>
        public void Add(string genre, Titre titre)
        {
            if (!genresCollections.ContainsKey(genre))
            {
                var col = new ObservableCollection<Titre>();
                genresCollections.Add(genre, col);

            }

            genresCollections[genre].Add(titre);
        }
    }
}
