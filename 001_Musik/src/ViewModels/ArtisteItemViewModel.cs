/*
 * Edits one artist of the mock data store, chosen by the Id query parameter of Shell navigation.
 * Setting Id loads the artist's fields into bindable properties. An empty id or the "Artiste"
 * placeholder leaves the current artist null instead. The save command copies the properties back,
 * then either adds a new artist or updates the loaded one. On success it navigates back one level;
 * on failure it shows an alert.
 */
using System;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    using Musik.Services;
    using Musik.Models;

    [QueryProperty(nameof(Id), nameof(Id))]
    public class ArtisteItemViewModel : MusikBaseViewModel
    {
        /// <summary>
        /// The artist being edited; null means the save command will create a new one.
        /// </summary>
        Artiste CurrentArtiste;
        string _isni;
        public Xamarin.Forms.Command EnregistrerCommand { get; set; }
        

        public string ISNI
        {
            get => _isni;
            set => SetProperty(ref _isni, value);
        }
        string _id;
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

                // Shell sets Id from the query, so a page for a new artist gets its default name
                // here, after Load has left CurrentArtiste null.
                if (CurrentArtiste == null) Name = "Nouvelle sortie";

            }
        }

        public ArtisteItemViewModel()
        {
            EnregistrerCommand = new Command(OnEnregistrer);
        }

        private void Load(string id)
        {
            var mockdatastore = (MockDataStore)DataStore;

            if (!string.IsNullOrEmpty(id) && !id.Equals("Artiste"))
            {
                CurrentArtiste = mockdatastore.Artistes[id];
                if (CurrentArtiste != null)
                {
                    Name = CurrentArtiste.Name;
                    Description = CurrentArtiste.Description;
                    ImageUrl = CurrentArtiste.ImageUrl;
                    ISNI = CurrentArtiste.ISNI;
                }
            }
            else CurrentArtiste = null;
        }
        private async void OnEnregistrer()
        {
            var mockdatastore = (MockDataStore)DataStore;
            bool res = false;

            if (CurrentArtiste == null)
            {
                // Add a new element
                CurrentArtiste = new Artiste()
                {
                };
                // res first marks the new-artist case, then is reused to hold the store's success
                // result.
                res = true;
            }

            CurrentArtiste.Name = Name;
            CurrentArtiste.Description = Description;
            CurrentArtiste.ImageUrl = ImageUrl;
            CurrentArtiste.ISNI = ISNI;

            if (res) res = await mockdatastore.AddAsync(CurrentArtiste);
            else res = await mockdatastore.UpdateAsync(CurrentArtiste);

            if (res)
                await Shell.Current.GoToAsync("..");
            else
                await DisplayAlertAsync("Il y a un problème pendant l'enregistrement du titre");
        }
        public override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
