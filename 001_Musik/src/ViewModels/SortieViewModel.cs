using Musik.Services;
using MusikH;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    /// <summary>
    /// Wraps one Sortie; each editable property writes straight through to the entity, so the
    /// entity always holds the current form state and saves persist it as is.
    /// </summary>
    public class SortieViewModel : BaseViewModel
    {
        private readonly ISearchImageService searchImageService;

        public Sortie Sortie { get; set; }
        public Command LoadSortieDetailCommand { get; set; }
        public Command LoadImagesCommand { get; set; }
        public Command DeleteItemCommand { get; set; }
        public Command SaveItemCommand { get; set; }
        public Command AddItemCommand { get; set; }
        public Command AddContributionCommand { get; set; }
        public Command DeleteContributionCommand { get; set; }
        public Command AddArtistsCommand { get; set; }
        public Command DeleteArtistCommand { get; set; }
        public Command AddTracksCommand { get; set; }
        public Command DeleteTrackCommand { get; set; }
        public Command SearchPistesCommand { get; set; }

        public string Owner
        {
            get => Sortie.Owner;
            set
            {
                // The callback also raises change notification for this property, on top of
                // whatever SetProperty raises.
                SetProperty(Sortie.Owner, value, () =>
                {
                    Sortie.Owner = value;
                    OnPropertyChanged();
                });
            }
        }

        public string VersionName
        {
            get => Sortie.VersionName;
            set
            {
                SetProperty(Sortie.VersionName, value, () =>
                {
                    Sortie.VersionName = value;
                    OnPropertyChanged();
                });
            }
        }

        public DateTime SortieDateOfRelease
        {
            get => Sortie.SortieDateOfRelease;
            set
            {
                SetProperty(Sortie.SortieDateOfRelease, value, () =>
                {
                    Sortie.SortieDateOfRelease = value;
                    OnPropertyChanged();
                });
            }
        }


        public String MaisonDeDisque
        {
            get => Sortie.MaisonDeDisque;
            set
            {
                SetProperty(Sortie.MaisonDeDisque, value, () =>
                {
                    Sortie.MaisonDeDisque = value;
                    OnPropertyChanged();
                });
            }
        }

        public string BarCode
        {
            get => Sortie.BarCode;
            set
            {
                SetProperty(Sortie.BarCode, value, () =>
                {
                    Sortie.BarCode = value;
                    OnPropertyChanged();
                });
            }
        }


        public string Name
        {
            get => Sortie.Name;
            set
            {
                SetProperty(Sortie.Name, value, () =>
                {
                    Sortie.Name = value;
                    OnPropertyChanged();
                });
            }
        }

        /// <summary>
        /// Built anew on every read, so each binding gets a fresh list.
        /// </summary>
        public ObservableCollection<string> GenresList => new ObservableCollection<string>(
            Utilities.Utilities.Mixin.GetValueNames<GenreReleaseType>());

        public string GenreName
        {
            get => Sortie.GenreName;
            set
            {
                SetProperty(Sortie.GenreName, value, () =>
                {
                    Sortie.GenreName = value;
                    OnPropertyChanged();
                });
            }
        }


        public ObservableCollection<string> OuiNonList => new ObservableCollection<string>(
            Utilities.Utilities.Mixin.GetValueNames<OuiNonType>());

        public bool Vintage
        {
            get => Sortie.Vintage;
            set
            {
                SetProperty(Sortie.Vintage, value, () =>
                {
                    Sortie.Vintage = value;
                    OnPropertyChanged();
                });
            }
        }

        
        public bool Online
        {
            get => Sortie.Online;
            set
            {
                SetProperty(Sortie.Online, value, () =>
                {
                    Sortie.Online = value;
                    OnPropertyChanged();
                });
            }
        }

        
        
        private List<ContributionTypeContribution> contributionTypeContributionsSortie;
        public ObservableCollection<Contributions_> Contributions { get; set; }
        /// <summary>
        /// Set without change notification, so the bound heights only reach the view if another
        /// notification triggers a rebind.
        /// </summary>
        public int ContributionsHeight { get; set; } = 0;

        /// <summary>
        /// Throws until LoadSortieDetailCommand has filled the type list, since the field starts
        /// null.
        /// </summary>
        public ObservableCollection<string> TypeContributions => new ObservableCollection<string>(
            contributionTypeContributionsSortie.Select(ctc => ctc.Name));

        
        
        public ObservableCollection<Sorties_> Sorties { get; set; }
        public Command UpDateSortieCommand { get; set; }


        private List<ArtistSortieArtist> _ArtistsSortie;
        public Command LoadSortieCommand { get; set; }
        public ObservableCollection<Resultats_> Resultats { get; set; }
        public int ResultatsHeight { get; set; } = 0;

        public string SearchText { get; set; }


        private List<SortiePisteSortie> _SortiePistesSortie;
        public ObservableCollection<Pistes_> SortiePistes { get; set; }
        public int PistesHeight { get; set; } = 0;

        
        public SortieViewModel()
        {
            searchImageService = DependencyService.Get<ISearchImageService>();
            Sortie = new Sortie();
            // Read before any name is set, so the title starts with the new entity's default name.
            Title = Sortie.Name;

            // Defaults go through the property setters, so the entity fields and notifications are
            // set together.
            VersionName = "Non défini";
            MaisonDeDisque = "Non défini";
            BarCode = "aaa";
            GenreName = "Non défini";
            Online = false;
            Vintage = false;

            ExceptionHandling.ExceptionHandling.WriteToLogFileEx(2,
                $@"Online: {Online} Vintage: {Vintage} Sortie: {Sortie}");

            Contributions = new ObservableCollection<Contributions_>();
            LoadSortieDetailCommand = new Command(
                async () =>
                {
                    _ArtistsSortie = await LocalData.Artist_SortieArtist_Sorties(Sortie.ID);
                    contributionTypeContributionsSortie =
                        await LocalData.TypeContribution_IdElementType_Sortie(Sortie.ID);
                    // Each contribution must match an artist and a contribution type already
                    // loaded; a missing match makes First throw and the whole load fails.
                    var contributionSorties = Sortie.contribution_ListArtist
                        .Select(p => new Contributions_(_ArtistsSortie
                                .First(left => left.
                                    Id_Artist == p.Id_ElementObja).
                                Name,
                            _ArtistsSortie
                                .First(left => left.
                                    Id_Artist == p.Id_ElementObja),
                            contributionTypeContributionsSortie
                                .First(left => left.ID == p.Id_TypeContribution).
                                Name,
                            contributionTypeContributionsSortie
                                .First(left => left.ID == p.Id_TypeContribution)
                        ))
                        .ToList();
                    Contributions = new ObservableCollection<Contributions_>(
                        contributionSorties);
                    // Each row is given 250 units; for 3 contributions that is 750.
                    ContributionsHeight = contributionSorties.Count * 50 * 5;
                    foreach (var _item in Contributions)
                    {
                        // A row that fails here keeps its default picker list and selection while
                        // the rest still load.
                        try
                        {
                            _item.TypeContributions =
                                new ObservableCollection<string>(TypeContributions);
                            _item.TypeContribution = _item.ContributionType.Name;
                        }
                        catch
                        {
                        }
                    }
                });


            DeleteContributionCommand = new Command(async (object value) =>
            {
                ExceptionHandling.ExceptionHandling.WriteToLogFileEx(2, "DeleteContributionCommand");
                var _contribution = (Contributions_) value;
                Contributions.Remove(_contribution);
                // Matches on both artist and contribution type, so the same artist with another
                // role stays.
                var _contribution_ = Sortie.contribution_ListArtist
                    .FirstOrDefault(f =>
                        f.Id_ElementObja == _contribution.Artist.ID &&
                        f.Id_TypeContribution == _contribution.ContributionType.ID);
                // Throws after the row is already gone from the visible list if the entity has no
                // matching entry, leaving the two out of step.
                Sortie.contribution_ListArtist.Remove(_contribution_ ?? throw new
                    InvalidOperationException());
                // After a delete, rows count 200 units each rather than the 250 used when loading.
                ContributionsHeight = Contributions.Count * 50 * 4;
                await App.SQLiteDb_.UpdateSortieAsync(Sortie);
            });

            AddContributionCommand = new Command(async () =>
            {
                // Always adds the first loaded artist with the first loaded type; both lists must
                // be loaded and non-empty or First throws.
                var contributionType_ = contributionTypeContributionsSortie.First();
                var artist_ = _ArtistsSortie.First();

                var contribs_ = new Contributions_
                    (artist_.Name, artist_, contributionType_.Name, contributionType_);
                Contributions.Add(contribs_);
                Sortie.contribution_ListArtist.Add(
                    new ContribItemContributionItem(contributionType_.ID, artist_.ID));
                await App.SQLiteDb_.UpdateSortieAsync(Sortie);
            });
            
            Sorties = new ObservableCollection<Sorties_>();
            // Results go to Sorties, which this page does not bind, and replacing the collection
            // raises no notification.
            SearchPistesCommand = new Command<string>(
                async (string value) =>
                {
                    var resultsources = await searchImageService.SearchImages(value);
                    try
                    {
                        var item_url = ClassesSpotify.ClassMethodsSpotify.GetItemsUrl(resultsources);
                        var sorties_ = item_url.Select(sortie => new Sorties_()
                        {
                            ImageUrl = sortie.Images.First().Url,
                            Name = sortie.Name,
                        }).ToList();
                        Sorties = new ObservableCollection<Sorties_>(sorties_);
                    }
                    catch (Exception excep)
                    {
                        RecordExceptionStatic.CreateFile(excep);
                    }
                });
            Resultats = new ObservableCollection<Resultats_>();
            LoadSortieCommand = new Command(
                async () =>
                {
                    SortiePistes = new ObservableCollection<Pistes_>();
                    _SortiePistesSortie = await LocalData.Sortie_PisteSortie_Sortie(Sortie.ID);
                    foreach (SortiePisteSortie tracktrack in _SortiePistesSortie)
                    {
                        // Each track needs at least one image or First throws and stops the loop.
                        var image = await App.SQLiteDb_.PisteAsync(tracktrack.Id_Piste);
                        SortiePistes.Add(new Pistes_
                        {
                            Name = tracktrack.Name,
                            ImageUrl = image.PisteImages.First()
                        });
                    }
                    // Uses the raw link count, 250 units per track.
                    PistesHeight = _SortiePistesSortie.Count * 50 * 5;
                    try
                    {
                        var item_url = Sortie.PisteImages;
                        var sorties_ = item_url.Select(sortie => new Resultats_()
                        {
                            ItemUrl = sortie,
                            ImageUrl = sortie,
                        }).ToList();
                        Resultats = new ObservableCollection<Resultats_>(sorties_);
                    }
                    catch (Exception excep)
                    {
                        RecordExceptionStatic.CreateFile(excep);
                    }
                });
        }

        /// <summary>
        /// async void: the page cannot await it and exceptions here are not returned to the caller.
        /// </summary>
        public async void OnAppearing()
        {
            Debug.WriteLine($@"OnAppearing");
            await App.SQLiteDb_.GenresArtistAsync();
            await App.SQLiteDb_.GenresTrackAsync();
            await App.SQLiteDb_.GenresVideoAsync();
            await App.SQLiteDb_.GenresReleaseAsync();
            // Busy is set only after the genre lists have loaded and is never cleared here.
            IsBusy = true;
            OnPropertyChanged();
        }

        public void OnDisappearing()
        {
            Debug.WriteLine(@"OnDisappearing");
            IsBusy = true;
        }
    }
}
