/*
 * Backs an edit page for one Titre record. Setting Id through the navigation query runs Load,
 * which copies the titre from MockDataStore into bindable properties and Pistes, and OnAppearing
 * then refills Contributions. Commands search pistes and artistes into Resultats, add a chosen
 * result to Pistes or Contributions, and remove entries. OnEnregistrer writes every property back,
 * adds or updates the titre and its genre, and navigates back. Yes/no fields are held as the
 * strings Oui or Non and turned into booleans on load and save, and each list height is its item
 * count times 50.
 */
using System;
using System.Collections.Generic;
using Musik.Services;
using Musik.Models;

using Xamarin.Forms;
using System.Collections.ObjectModel;
using IxtaRo.Models;

namespace Musik.ViewModels
{
	/// <summary>
	/// Maps the query parameter named Id onto the Id property, whose setter starts loading.
	/// </summary>
	[QueryProperty(nameof(Id), nameof(Id))]
	public class SortieViewModel : MusikBaseViewModel
	{
		public Titre CurrentTitre;
		/// <summary>
		/// Height given to one list row; for example, 3 pistes give PistesHeight 3 * 50 = 150.
		/// </summary>
		const int itemsize = 50;
		/// <summary>
		/// Load and OnEnregistrer compare against these exact strings, so any value other than Oui
		/// saves as false.
		/// </summary>
		const string Oui = "Oui";
		const string Non = "Non";

		private List<string> _typecontributions  = new List<string>() { "Principal", "meets", "vs", "avec", "Featuring", "Présenté par" };
		public List<string> TypeContributions
		{ 
			get { return _typecontributions; } 
            set
            {
				SetProperty(ref _typecontributions, value); 
            }
		}

		private List<string> _ouinonlist = new List<string>() { Oui, Non };
		public List<string> OuiNonList
		{
			get { return _ouinonlist; }
			set
			{
				SetProperty(ref _ouinonlist, value);
			}
		}

        private int _resultatsheight;
        private int _pistesheight;
        private int _contributionsheight;

		/// <summary>
		/// Stands for CurrentTitre.OnWorldPlaform and starts at Oui, so a new sortie saves it as
		/// true unless it is changed.
		/// </summary>
		private string _worldplatform = Oui;
		public string Vintage { 
			get { return _worldplatform; } 
			set 
			{
				SetProperty(ref _worldplatform, value);
			}
		}
		/// <summary>
		/// Copied to and from CurrentTitre.BarCode as is, with no boolean conversion.
		/// </summary>
		private string _barcode = Oui;
		public string BarCode
		{
			get { return _barcode; }
			set
			{
				SetProperty(ref _barcode, value);
			}
		}
		/// <summary>
		/// Stands for CurrentTitre.IsEnabled and starts at Non, so a new sortie saves as disabled
		/// unless it is changed.
		/// </summary>
		private string _online = Non;
		public string Online { 
			get { return _online; } 
			set
			{
				SetProperty(ref _online, value);
			}
		}

		/// <summary>
		/// Holds Piste and Artiste hits together; OnAddItem tells them apart by runtime type.
		/// </summary>
		private ObservableCollection<TelrovoItem> _resultats = new ObservableCollection<TelrovoItem>();
		public ObservableCollection<TelrovoItem> Resultats  
		{ 
			get { return _resultats; } 
			set 
			{ 
				SetProperty(ref _resultats, value); 
			}
		}

		public int ResultatsHeight 
		{ 
			get 
			{ 
				return _resultatsheight; 
			} 
			set 
			{ 
				SetProperty(ref _resultatsheight, value); 
			}
		}
		private ObservableCollection<Piste> _pistes = new ObservableCollection<Piste>();
		public ObservableCollection<Piste> Pistes 
		{ 
			get { return _pistes; } 
			set 
			{ 
				SetProperty(ref _pistes, value); 
			}
		}

		public int PistesHeight 
		{ 
			get 
			{ 
				return _pistesheight; 
			} 
			set 
			{ 
				SetProperty(ref _pistesheight, value); 
			}
		}
		
		private ObservableCollection<Contribution> _contributionsList = new ObservableCollection<Contribution>();
		public ObservableCollection<Contribution> Contributions 
		{ 
			get { return _contributionsList; } 
			set 
			{ 
				SetProperty(ref _contributionsList, value); 
			}
		}
		public int ContributionsHeight 
		{ 
			get 
			{ 
				return _contributionsheight; 
			} 
			set 
			{ 
				SetProperty(ref _contributionsheight, value); 
			}
		}

		private List<string> _genresList = new List<string>();
		public List<string> GenresList
		{
			get { return _genresList; }
			set
			{
				SetProperty(ref _genresList, value);
			}
		}

		private List<string> _sousgenresList = new List<string>();
		public List<string> SousGenresList
		{
			get { return _sousgenresList; }
			set
			{
				SetProperty(ref _sousgenresList, value);
			}
		}

		private string _genrename;
		public string GenreName
		{
			get { return _genrename; }
			set
			{
				SetProperty(ref _genrename, value);
			}
		}

		private string _sousgenrename;
		public string SousGenreName
		{
			get { return _sousgenrename; }
			set
			{
				SetProperty(ref _sousgenrename, value);
			}
		}

		private string _versionname;
		public string VersionName
        {
			get { return _versionname; }
			set
			{
				SetProperty(ref _versionname, value);
			}
		}
		private string _searchText;
		public string SearchText
		{
			get { return _searchText; }
			set
			{
				SetProperty(ref _searchText, value);
			}
		}

		public Command EnregistrerCommand { get; set; }
		public Command SearchPistesCommand { get; }
        public Command AddItemCommand { get; }
        public Command DeletePisteCommand { get; }
		public Command DeleteContributionCommand { get; }

		private string _ownerofrecord;
		public string Owner
		{
			get
			{
				return _ownerofrecord;
			}
			set
			{
				SetProperty(ref _ownerofrecord, value);
			}
		}
		
		private string _maisondedisque;
		public string MaisonDeDisque
		{
			get
			{
				return _maisondedisque;
			}
			set
			{
				SetProperty(ref _maisondedisque, value);
			}
		}

		private DateTime _dateofrelease;
		public DateTime SortieDateOfRelease
		{
			get
			{
				return _dateofrelease;
			}
			set
			{
				SetProperty(ref _dateofrelease, value);
			}
		}

		string _id;
		public string Id
		{
			get { return _id; }
			set
			{
				// The value is stored before Load, and Load runs on every assignment, even when
				// the same id is set again.
				_id = value;
				Load(value);
                // CurrentTitre is left null for an empty id, for the id Titre, or when the lookup
                // yields null, so the page shows a new sortie.
                if(CurrentTitre == null)
                    Name = "Nouvelle sortie";
			}
		}

		private void Load(string id)
		{
			// The cast gives access to Titres; any other DataStore type throws
			// InvalidCastException.
			var ds = (MockDataStore)DataStore;
			if (!string.IsNullOrEmpty(id))
			{
				if (!id.Equals("Titre"))
				{
					CurrentTitre = ds.Titres[id];
					// The fields and Pistes are only overwritten when the lookup yields a titre;
					// otherwise they keep their current values.
					if (CurrentTitre != null)
                    {
						Name = CurrentTitre.Name;
						Description = CurrentTitre.Description;
						ImageUrl = CurrentTitre.ImageUrl;
						Owner = CurrentTitre.Owner;
						VersionName = CurrentTitre.VersionName;
						SortieDateOfRelease = CurrentTitre.DateOfRelease;
						MaisonDeDisque = CurrentTitre.MaisonDeDisque;
						GenreName = CurrentTitre.GenreName;
						SousGenreName = CurrentTitre.SousGenreName;
						BarCode = CurrentTitre.BarCode;
						if (CurrentTitre.OnWorldPlaform)
                        {
							Vintage = Oui;
                        }
                        else
                        {
							Vintage = Non;
                        }
						if (CurrentTitre.IsEnabled)
                        {
							Online = Oui;
                        }
                        else
                        {
							Online = Non;
                        }
						// Pistes is cleared before refilling so that reloading does not duplicate
						// entries, and PistesHeight is only recomputed when the titre has pistes.
						Pistes.Clear();
						if(CurrentTitre.GetPistes() != null && CurrentTitre.GetPistes().Count > 0)
                        {
							foreach (var p in CurrentTitre.GetPistes())
								Pistes.Add(p);

							PistesHeight = Pistes.Count * itemsize;
						}
					}
				}
				else
					CurrentTitre = null;
			}
			else
				CurrentTitre = null;
		}

		public SortieViewModel()
		{
            SearchPistesCommand = new Command<string>(OnSearchPistes);
            AddItemCommand = new Command<TelrovoItem>(OnAddItem);
            DeletePisteCommand = new Command<Piste>(OnDeletePiste);
			EnregistrerCommand = new Command(OnEnregistrer);
			DeleteContributionCommand = new Command<Contribution>(OnDeleteContribution);

			// Genre names are read once, at construction; SousGenresList is not filled here.
			foreach (var g in ((MockDataStore)DataStore).Genres.Values)
			{
				GenresList.Add(g.Name);
			}
		}

		public override void OnAppearing()
        {
			base.OnAppearing();

			// Contributions is rebuilt from CurrentTitre each time the page appears, so artistes
			// added but not saved are replaced by the stored ones.
			if (CurrentTitre != null)
            {
				Contributions.Clear();
				foreach (var c in CurrentTitre.Contributions)
					Contributions.Add(c);

				ContributionsHeight = Contributions.Count * itemsize;
			}
		}

		private void OnAddItem(TelrovoItem item)
		{
			if (item != null)
			{
				// The type must match exactly, so a subclass of Piste or Artiste is ignored. A
				// piste already in the list is skipped, but adding the same artiste twice gives
				// two contributions.
				if (item.GetType() == typeof(Piste) && !Pistes.Contains((Piste)item))
				{
					Pistes.Add((Piste)item);
					PistesHeight = Pistes.Count * itemsize;
				}

				if (item.GetType() == typeof(Artiste))
				{
					Contribution c = new Contribution();
					c.Set((Artiste)item);
					Contributions.Add(c);
					ContributionsHeight = Contributions.Count * itemsize;
				}
			}
		}

		private void OnDeletePiste(Piste piste)
		{
			if (Pistes.Contains(piste))
            {
				Pistes.Remove(piste);

				PistesHeight = Pistes.Count * itemsize;

				// The piste is also removed from the titre at once, before any save.
				if(CurrentTitre != null)
                {
					CurrentTitre.Delete(piste);
                }
            }
		}

		private void OnDeleteContribution(Contribution contrib)
		{
			if (Contributions.Contains(contrib))
			{
				Contributions.Remove(contrib);

				ContributionsHeight = Contributions.Count * itemsize;

				// As with pistes, the titre loses the contribution immediately.
				if (CurrentTitre != null)
				{
					CurrentTitre.Delete(contrib);
				}
			}
		}

		async void OnEnregistrer()
        {
			var ds = (MockDataStore)DataStore;
			// First marks that CurrentTitre is new, then is reused to hold whether the add or
			// update succeeded.
			bool bAdd=false;

            if (CurrentTitre == null)
            {
				CurrentTitre = new Titre();
				bAdd = true;
            }

			CurrentTitre.Name = Name;
			CurrentTitre.Description = Description;
			CurrentTitre.ImageUrl = ImageUrl;
			CurrentTitre.DateOfRelease = SortieDateOfRelease;
			CurrentTitre.Owner = Owner;
			CurrentTitre.VersionName = VersionName;
			CurrentTitre.MaisonDeDisque = MaisonDeDisque;
			CurrentTitre.GenreName = GenreName;
			CurrentTitre.SousGenreName = SousGenreName;
			CurrentTitre.BarCode = BarCode;

			if (Vintage == Oui)
				CurrentTitre.OnWorldPlaform = true;
			else
				CurrentTitre.OnWorldPlaform = false;

			if (Online == Oui)
				CurrentTitre.IsEnabled = true;
			else
				CurrentTitre.IsEnabled = false;

			// Every listed piste and contribution is passed to CurrentTitre.Add on each save,
			// whether or not it was already there.
			foreach (var piste in Pistes)
				CurrentTitre.Add(piste);

            foreach (var contrib in Contributions)
            {
				CurrentTitre.Add(contrib);
            }

			if (bAdd)
				bAdd = await ds.AddAsync(CurrentTitre);
			else
				bAdd = await ds.UpdateAsync(CurrentTitre);

			// The genre chosen by name is flagged HasTitres and updated only the first time; a
			// name with no matching genre is skipped.
			var genre = ds.GetGenre(GenreName);

			if(genre != null && genre.HasTitres == false)
            {
				genre.HasTitres = true;

				await ds.UpdateAsync(genre);
            }

			// On success the music page is flagged for refresh and the shell goes back one level;
			// on failure the user stays on the page and sees an alert.
			if (bAdd)
			{
				App.RefreshMusiquesPage = true;
				await Shell.Current.GoToAsync("..");
			}
			else
            {
				await DisplayAlertAsync("Il y a eu un problème pendant l'enregistrement du titre");
			}
		}

		async void OnSearchPistes(string searchText)
		{
			var ds = (MockDataStore)DataStore;
			// Empty text leaves the previous results in place.
			if (!string.IsNullOrEmpty(searchText))
			{
				this.Resultats.Clear();
				// The text is lowercased before both searches, and pistes are listed before
				// artistes.
				var results = await ds.SearchPistes(searchText.ToLower());
				if (results != null)
				{
					foreach (var p in results)
						this.Resultats.Add(p);
					// The height is recomputed after each non-null batch, so if both searches
					// return null the cleared list keeps its old height.
					ResultatsHeight = Resultats.Count * itemsize;
				}

				var artistes = await ds.SearchArtistes(searchText.ToLower());
				if(artistes != null)
				{
					foreach (var a in artistes)
						this.Resultats.Add(a);
					ResultatsHeight = Resultats.Count * itemsize;
				}
			}
		}

	}
}
