/*
 * Lists the store's tracks and opens the editor for a chosen track or a new one through Shell.
 * OnAppearing appends the store tracks not yet listed, sizes the list at 36 per row, and refreshes
 * the count in the title. Both commands share OnPiste, which sends "Piste" as the id when no track
 * is given.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using Musik.Models;
using Musik.Services;
using IxtaRo.Models;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class PistesViewModel : MusikBaseViewModel
    {
        public Piste CurrentPiste = null;
        private int _pisteslistheight;
        private ObservableCollection<Piste> _pistes = new ObservableCollection<Piste>();


        public ObservableCollection<Piste> PistesList
        {
            get => _pistes;
            set { SetProperty(ref _pistes, value); }
        }



        public int PistesListHeight
        {
            get => _pisteslistheight;
            set { SetProperty(ref _pisteslistheight, value); }
        }

        public Command AddPisteCommand { get; set; }
        public Command ShowPisteCommand { get; set; }


        public PistesViewModel()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            AddPisteCommand = new Command<object>(OnPiste);
            ShowPisteCommand = new Command<object>(OnPiste);
            if (ds.Pistes != null)
            {
                Title = "Pistes (" + ds.Pistes.Values.Count + ")";
            }
            else
            {
                Title = "Pistes";
            }
        }

        public override void OnAppearing()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            base.OnAppearing();

            // Tracks are only appended, with Contains preventing repeats, so a track removed from
            // the store stays listed.
            foreach (Piste piste in ds.Pistes.Values)
            {
                if (!PistesList.Contains(piste))
                    PistesList.Add(piste);
            }

            // Each row counts 36, so 5 tracks give a height of 180.
            PistesListHeight = PistesList.Count * 36;
            if (ds.Pistes != null)
            {
                Title = "Pistes (" + ds.Pistes.Values.Count + ")";
            }
            else
            {
                Title = "Pistes";
            }

        }



        /// <summary>
        /// A null parameter means a new track. Otherwise the parameter is cast to Piste, which
        /// throws for any other type, and its Id goes into the query that PisteViewModel reads.
        /// </summary>
        protected async void OnPiste(object obj)
        {
            string navstring = "";
            if (obj == null)
            {
                navstring = "PistePage?Id=Piste";
            }
            else
            {
                Piste p = (Piste)obj;
                navstring = "PistePage?Id=" + p.Id;
            }
            await Shell.Current.GoToAsync(navstring);
        }
    }
}
