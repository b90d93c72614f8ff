/*
 * Edits one track, chosen by Shell navigation through the Id query parameter. Setting Id loads the
 * track's fields and shares into bindable properties. When the id is empty or "Piste",
 * CurrentPiste stays null and the page edits a new track. OnEnregistrer copies the properties
 * back, adds or updates through the store, and navigates back on success. OnAddClePartage opens
 * the share page on the same track object, and OnAppearing then shows any shares added there; the
 * list height follows the share count.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using Musik.Models;
using Musik.Services;
using IxtaRo.Models;
using Xamarin.Forms;

using Xamarin.Essentials;
using CsvHelper;
using System.Net.Http;
using Newtonsoft.Json;

using Musik.Views;

namespace Musik.ViewModels
{
    /// <summary>
    /// Shell fills Id from the query string key of the same name.
    /// </summary>
    [QueryProperty(nameof(Id), nameof(Id))]
    public class PisteViewModel : MusikBaseViewModel
    {
        public Command EnregistrerCommand { get; set; }
        public Command AddClePartageCommand { get; set; }
        public Command AddContributionCommand { get; set; }
        /// <summary>
        /// Height per share row. The list height is the count times this value, so 3 shares give
        /// 90.
        /// </summary>
        public const int PartageListHeightRequest = 30;


        public Piste CurrentPiste = null;



        private string _id;
        private int _partageslistheight;
        private string _songurl;
        private string _ownerofrecord;
        private string _isrc;
        private string _versionname;
        private DateTime _dateofrecord;
        private ObservableCollection<Partage> _partages = new ObservableCollection<Partage>();




        public PisteViewModel()
        {
            EnregistrerCommand = new Command(OnEnregistrer);
            AddClePartageCommand = new Command(OnAddClePartage);
            AddContributionCommand = new Command(OnAddContribution);
        }

        public string Id
        {
            get => _id;
            set
            {
                // Setting the same id again does nothing, so reapplying the same query neither
                // reloads the track nor duplicates its shares.
                if (_id == value)
                    return;
                _id = value;
                // Load runs first, so the title reflects whether a track was found: its name, or
                // "Nouvelle Piste" for a new one.
                Load(value);
                if (CurrentPiste != null)
                    Title = CurrentPiste.Name;
                else
                    Title = "Nouvelle Piste";
                
            }
        }

        public ObservableCollection<Partage> PartagesList
        {
            get => _partages;
            set { SetProperty(ref _partages, value); }
        }

        public int PartagesListHeight
        {
            get => _partageslistheight;
            set { SetProperty(ref _partageslistheight, value); }
        }

        public string SongUrl
        {
            get => _songurl;
            set { SetProperty(ref _songurl, value); }
        }

        public string Owner
        {
            get => _ownerofrecord;
            set { SetProperty(ref _ownerofrecord, value); }
        }

        public string ISRC
        {
            get => _isrc;
            set { SetProperty(ref _isrc, value); }
        }

        public string VersionName
        {
            get => _versionname;
            set { SetProperty(ref _versionname, value); }
        }

        public DateTime DateOfRecord
        {
            get => _dateofrecord;
            set { SetProperty(ref _dateofrecord, value); }
        }

        private void Load(string id)
        {
            MockDataStore ds = (MockDataStore)DataStore;
            // "Piste" is the id PistesViewModel sends for a new track, so it is treated like an
            // empty id.
            if (!String.IsNullOrEmpty(id) && (!id.Equals("Piste")))
            {
                CurrentPiste = ds.Pistes[id];

                if (CurrentPiste != null)
                {
                    
                    Name = CurrentPiste.Name;
                    Description = CurrentPiste.Description;
                    ImageUrl = CurrentPiste.ImageUrl;
                    SongUrl = CurrentPiste.SongUrl;
                    DateOfRecord = CurrentPiste.DateOfRecord;
                    Owner = CurrentPiste.Owner;
                    ISRC = CurrentPiste.ISRC;
                    VersionName = CurrentPiste.RemixName;
                    Title = CurrentPiste.Name;

                    // Shares are appended without a Contains check, since Load runs only when Id
                    // changes.
                    var collection = CurrentPiste.Partages;
                    if (collection != null)
                    {
                        foreach (Partage pa in collection)
                        {
                            PartagesList.Add(pa);
                        }
                        PartagesListHeight = PartagesList.Count * PartageListHeightRequest;
                    }


                    // Returning here keeps the loaded track; every other path ends by setting
                    // CurrentPiste to null.
                    return;
                }
            }
            CurrentPiste = null;



        }

        public override void OnAppearing()
        {
            if (CurrentPiste != null)
            {

                var collection = CurrentPiste.Partages;
                if (collection != null)
                {
                    foreach (Partage pa in collection)
                    {
                        // Contains skips shares already shown, so only shares added since loading,
                        // such as those from the share page, are appended.
                        if (!PartagesList.Contains(pa))
                            PartagesList.Add(pa);
                    }
                    PartagesListHeight = PartagesList.Count * PartageListHeightRequest;
                }


            }
        }

        public async void OnAddContribution()
        {
            await DisplayAlertAsync("Fonction pas encore disponible dans Wilkaï Musik");
        }

        public async void OnAddClePartage()
        {
            // The share page receives CurrentPiste itself, which is null for an unsaved track, and
            // adds shares directly onto it.
            await Application.Current.MainPage.Navigation.PushModalAsync(new PartagePage(CurrentPiste));
        }

        public async void OnEnregistrer()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            bool add = false;
            // A new Piste is created only when none was loaded, and add records which store call
            // to make.
            if (CurrentPiste == null)
            {
                CurrentPiste = new Piste();
                add = true;
            }

            CurrentPiste.Name = Name;
            CurrentPiste.Description = Description;
            CurrentPiste.ImageUrl = ImageUrl;
            CurrentPiste.SongUrl = SongUrl;
            CurrentPiste.DateOfRecord = DateOfRecord;
            CurrentPiste.Owner = Owner;
            CurrentPiste.ISRC = ISRC;
            CurrentPiste.RemixName = VersionName;
            
            


            // add is reused for the store call's result, so it now means that the add or the
            // update succeeded.
            if (add)
                add = await ds.AddAsync(CurrentPiste);
            else
                add = await ds.UpdateAsync(CurrentPiste);

            if (add)
            {
                // ".." goes back one level in Shell navigation.
                await Shell.Current.GoToAsync("..");
            }
            else
            {
                await DisplayAlertAsync("Il y a eu un problème pendant l'enregistrement de la piste");
            }

        }
    }
}
