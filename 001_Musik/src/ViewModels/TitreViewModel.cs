/*
 * Drives the page for one title. Navigation supplies an id, and LoadTitreById fetches that title
 * from the data store and fills the display properties, the player state, the heart icon and the
 * download switch. Commands let the user heart or unheart the title, share it, open another title
 * or open the streaming plan page. OnToggled handles the download switch by reading the user's
 * balance and then either recording a single-track download or opening a payment page. The
 * bDontToggle flag and the shared _titre field link loading and toggling, so switch changes are
 * ignored until a load has set them up.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using FFImageLoading.Forms;
using MediaManager;
using Acr.UserDialogs;
using Musik.Views;
using Musik.Models;
using Musik.Services;

using Musik.Helpers;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Xamarin.Essentials;
using IxtaRo.Services;
using MediaManager.Media;

namespace Musik.ViewModels
{
	/// <summary>
	/// Shell navigation sets TitreId from the query string, and its setter starts loading that
	/// title.
	/// </summary>
	[QueryProperty(nameof(TitreId), nameof(TitreId))]
	public class TitreViewModel : MusikBaseViewModel
	{
		Titre _titre = null;

		public ImageSource TitreImageSource { get; set; }

		string _id;
		string _Coeur;
		public string Coeur
		{
			get { return _Coeur; }
			set
			{
				SetProperty(ref _Coeur, value);
			}
		}

		string _DownloadToggled;
		public string DownloadToggled
		{
			get { return _DownloadToggled; }
			set
			{
				SetProperty(ref _DownloadToggled, value);
			}
		}

		bool _IsDownloadEnabled;
		public bool IsDownloadEnabled
		{
			get { return _IsDownloadEnabled; }
			set
			{
				SetProperty(ref _IsDownloadEnabled, value);
			}
		}

		/// <summary>
		/// Set only while a download insert runs in OnToggled. While it is set, a further toggle
		/// does not start a second insert.
		/// </summary>
		bool PaiementSemaphore = false;

		TitrePage _page;
		/// <summary>
		/// Starts true, so the switch is ignored until a title has loaded. LoadTitreById sets it
		/// again while it assigns IsDownloadToggled from the store, so OnToggled does not treat
		/// that assignment as a user request.
		/// </summary>
		bool bDontToggle = true;
		bool _IsDownloadToggled;
		public bool IsDownloadToggled
		{
			get { return _IsDownloadToggled; }
			set
			{
				SetProperty(ref _IsDownloadToggled, value);
			}
		}

		bool _vintage;
		public bool Vintage
        {
			get { return _vintage; }
			set
			{
				SetProperty(ref _vintage, value);
			}
		}
		bool _IsCoeur;
		public bool IsCoeur
		{
			get { return _IsCoeur; }
			set
			{
				SetProperty(ref _IsCoeur, value);
			}
		}

		public List<Titre> _dumemeartiste;
		public List<Titre> DuMemeArtiste { 
			get { return _dumemeartiste; } 
			set 
			{ 
				SetProperty(ref _dumemeartiste, value); 
			} 
		}

		private bool _isDuMemeArtisteVisible;
		public bool IsDuMemeArtisteVisible
		{ 
			get 
			{ 
				return _isDuMemeArtisteVisible; 
			} 
			set 
			{ 
				SetProperty(ref _isDuMemeArtisteVisible, value); 
			} 
		}

		public string TitreId
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
				LoadTitreById(value);
			}
		}
		public override void OnAppearing()
		{
			base.OnAppearing();

			// Re-reads the heart state on each appearance so the icon matches the title's current
			// state. The icon is unlike.png when the title already has a heart.
			if (_titre != null)
			{
				if (_titre.GetCoeur())
				{
					Coeur = "unlike.png";
					IsCoeur = true;
				}
				else
				{
					Coeur = "like.png";
					IsCoeur = false;
				}
			}
		}

		public TitreViewModel(TitrePage page)
		{
			_titre = null;
			_page = page;

			PlayCommand = new Command<Titre>(OnPlay);

			PartageCommand = new Command(OnPartage);
			DonneUnCoeurCommand = new Command(OnDonneUnCoeurAuTitre);
			ActiverForfaitStreamingCommand = new Command(OnActiverForfaitStreaming);
			DownloadToggled = "Téléchargement";
			IsDownloadToggled = false;
			IsDownloadEnabled = true;
		}

		protected async void OnDonneUnCoeurAuTitre()
		{
			var ds = (MockDataStore)DataStore;
			if (ds != null)
			{
				if (_titre != null)
				{
					// Works as a toggle: a title without a heart gets one, a hearted title loses
					// it, and the icon changes only after the store call completes.
					if (!_titre.GetCoeur())
					{
						await ds.DonnerUnCoeurAsync(_titre);
						IsCoeur = true;
						Coeur = "unlike.png";
					}
					else
					{
						await ds.ReprendreUnCoeurAsync(_titre);
						IsCoeur = false;
						Coeur = "like.png";
					}
				}
			}
		}
		protected async void OnPlay(Titre titre)
		{
			// Navigates to a TitrePage for the chosen title. The TitreId query value drives that
			// page's load.
			var route = $"{nameof(TitrePage)}?TitreId={titre.Id}";
			await Shell.Current.GoToAsync(route);
		}
		protected async void OnPartage()
		{
			var dataStore = (MockDataStore)DataStore;

			if (_titre != null)
			{
				string textshared = "Ma recommandation du jour : <<" + _titre.Name +
									">> de " + dataStore.BuildArtistesNames(_titre) + "\n\n";
				textshared += "Un titre à écouter absolument dans l'application Wilkaï Musik : https://app.example/telecharger \n\n";

				textshared += "Plateforme ya béto. \n";
				textshared += "https://app.example/titre/" + _titre.Id + ".link";

				try
				{
					await Task.Run(() =>
					{
						// The image URL is sent as the message sender and the composed text as the
						// payload on the Share channel.
						MessagingCenter.Send<string, string>(_titre.ImageUrl, "Share", textshared);
					});
				}
				catch (Exception)
				{
				}
			}
		}

		protected async void OnActiverForfaitStreaming()
		{
			await App.Current.MainPage.Navigation.PushModalAsync(new ActiverForfaitStreamingPage(_titre?.ImageUrl, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword));
		}

		public async void LoadTitreById(string id)
		{
			var dataStore = (MockDataStore)DataStore;

			// When a full reload is forced and nothing else is busy, all entities are loaded
			// before the title is looked up. The flag is then cleared so later loads skip this
			// step.
			if (App.ForceLoadingEntities && !IsBusy)
			{
				IsBusy = true;
				await dataStore.LoadEntites(null);
				IsBusy = false;
				App.ForceLoadingEntities = false;
				App.IsEntitiesLoaded = true;
				App.RefreshMusiquesPage = true;
			}

			try
			{
				_titre = await dataStore.GetTitreAsync(id);
				if (_titre != null)
				{
					IsBusy = true;
					ImageUrl = _titre.ImageUrl;
					Title = _titre.Name;
					Name = _titre.Name;
					ArtistesNames = dataStore.BuildArtistesNames(_titre);
					DuMemeArtiste = dataStore.GetDuMemeArtiste(_titre);
					FormatDuDisque = _titre.GetFormatDuDisque() + " / " + _titre.GenreName;
					if (dataStore.GetDuMemeArtiste(_titre).Count > 0)
						IsDuMemeArtisteVisible = true;
					else
						IsDuMemeArtisteVisible = false;
					Vintage = _titre.OnWorldPlaform;
					PlayerState.CurrentSelected = _titre;
					DateOfRelease = _titre.DateOfRelease.ToShortDateString();
					PistesAndDuration = _titre.GetTitresAndDuration();
					Copyrights = _titre.GetCopyrights();

					SetPlayerProperties();

					if (_titre.GetCoeur())
					{
						Coeur = "unlike.png";
						IsCoeur = true;
					}
					else
					{
						Coeur = "like.png";
						IsCoeur = false;
					}

					bDontToggle = true;
					IsDownloadToggled = await dataStore.IsDownloadActive(TelrovoDataStore.CurrentUser, _titre);
					// An active or finished download disables the switch and changes its label.
					// Otherwise the switch stays enabled with the purchase label.
					if (IsDownloadToggled)
					{
						DownloadToggled = "Déjà téléchargé ou encours";
						IsDownloadEnabled = false;
					}
					else
					{
						DownloadToggled = "Télécharger le single";
						IsDownloadEnabled = true;
					}
					bDontToggle = false;
					IsBusy = false;
				}
				else
				{
					// For an unknown id, the page shows placeholder text and a default image.
					Title = "Titre Inexistant";
					Name = "Titre Inexistant";
					ImageUrl = "musik.png";
					Encours = "Désolé, nous n'avons pas trouvé le titre que vous recherchez";
				}
			}
			catch (Exception)
			{
				Encours = "Une erreur s'est produite pendant l'accès au titre";
				IsBusy = false;
			}
		}

		public void OnToggled(object sender, ToggledEventArgs e)
		{
			var ds = (MockDataStore)DataStore;

			// Acts only when the user turns the switch on after loading, and only when tariffs are
			// loaded. Turning the switch off does nothing.
			if (IsDownloadToggled && !bDontToggle)
			{
				if (ds.Tarifs != null)
				{
					double Tarif;
					double nbsoldecourant;

					// The price is always the single rate, because exactly one track is bought.
					Tarif = ds.Tarifs.Single;
					const int nbpisteselected = 1;
					var pistes = _titre.GetPistes();

					if (nbpisteselected > 0)
                    {
						IsBusy = true;
						var pSolde = Task.Run(async () =>
						{
							return await ds.GetCurrentUserSolde();
						});
						try
						{
							// The balance is read by blocking on the task. A failure shows a
							// message and abandons the purchase.
							pSolde.Wait();
						}
						catch (Exception)
						{
							Encours = "Une erreur s'est produite pendant la lecture de votre solde";
							IsBusy = false;
							return;
						}
						nbsoldecourant = pSolde.Result;
						IsBusy = false;

						if (pistes != null && pistes.Count > 0 && pistes[0] != null)
                        {
							// Example: a balance of 100 with a single rate of 150 opens the
							// payment page for 150, while a balance of 200 records the download
							// directly.
							if (nbsoldecourant < Tarif)
							{
								Application.Current.MainPage.Navigation.PushModalAsync(new ActiverTelechargementPage(_titre, Tarif, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword));
							}
							else
							{
								if (PaiementSemaphore == false)
								{
									PaiementSemaphore = true;
									IsBusy = true;
									Task.Run(async () =>
									{
										await ds.InsertDownload("", _titre);
									}).Wait();
									IsBusy = false;
									PaiementSemaphore = false;
								}
							}
						}
					}
				}
			}
		}
	}
}
