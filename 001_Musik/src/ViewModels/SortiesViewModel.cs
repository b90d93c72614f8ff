/*
 * Lists every titre held by the data store and opens the sortie page for one of them. The page
 * title shows the titre count when the view model is built. OnAppearing adds titres not yet in the
 * list and sizes it at 36 units per row, and both commands navigate through OnSortie, which uses
 * the id "Titre" when no parameter is given.
 */
using Musik.Models;
using Musik.Services;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Musik.ViewModels
{
	public class SortiesViewModel : MusikBaseViewModel
	{
        public Command AddSortieCommand { get; set; }
        public Command ShowSortieCommand { get; set; }

        int _sortieslistheight;
        public ObservableCollection<Titre> SortiesList { get => _sorties; set => SetProperty(ref _sorties, value); }
        public int SortiesListHeight { get => _sortieslistheight; set => SetProperty(ref _sortieslistheight, value); }

        ObservableCollection<Titre> _sorties = new ObservableCollection<Titre>();
        public SortiesViewModel()
		{
            var ds = (MockDataStore)DataStore;
            AddSortieCommand = new Command(OnSortie);
            ShowSortieCommand = new Command(OnSortie);
            // The count is taken once here, so titres added later do not change the title.
            if (ds.Titres != null)
            {
                Title = "Sorties (" + ds.Titres.Values.Count.ToString() + ")";
            }
            else
            {
               Title = "Sorties";
            }
        }

        public override void OnAppearing()
        {
            var ds = (MockDataStore)DataStore;
            base.OnAppearing();
            if (ds.Titres != null)
            {
                // The Contains check keeps repeated appearances from adding a titre twice; titres
                // removed from the store stay in the list.
                foreach (var titre in ds.Titres.Values)
                {
                    if (!SortiesList.Contains(titre))
                    {
                        SortiesList.Add(titre);
                    }
                }
            }
            SortiesListHeight = SortiesList.Count * 36;
        }

        protected async void OnSortie(object obj)
        {
            var url = "";
            // Without a parameter, the command navigates with the literal id "Titre". Otherwise
            // the parameter must be a Titre, and its id is used.
            if (obj == null)
            {
                url = "SortiePage?Id=Titre";
            }
            else
            {
                var titre = (Titre)obj;
                url = "SortiePage?Id=" + titre.Id;
            }
            await Shell.Current.GoToAsync(url);
        }
    }
}
