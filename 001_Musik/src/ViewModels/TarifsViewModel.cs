/*
 * Lets the user edit the ten prices kept by the data store. The constructor copies the store's
 * current tariffs into bindable properties, and the page edits them. EnregistrerCommand then asks
 * for confirmation and sends all ten values back in a single PutTarifs call. The page reference is
 * kept only to show that confirmation dialog.
 */
using System;
using Musik.Services;
using Musik.Models;

using Xamarin.Forms;
using Musik.Views;
using Newtonsoft.Json;
using IxtaRo.Services;
using IxtaRo.Models;

namespace Musik.ViewModels
{
    public class TarifsViewModel : MusikBaseViewModel
	{
		/// <summary>
		/// Page that shows the confirmation dialog before saving.
		/// </summary>
		private TarifsPage _page;
		/// <summary>
		/// Each Tarif property raises change notifications through SetProperty, so bound fields on
		/// the page update when the constructor fills them.
		/// </summary>
		private double _TarifTitre;
		public double TarifTitre
		{
			get
			{
				return _TarifTitre;
			}
			set
			{
				SetProperty(ref _TarifTitre, value);
			}
		}
		private double _TarifSingle;
		public double TarifSingle
		{
			get
			{
				return _TarifSingle;
			}
			set
			{
				SetProperty(ref _TarifSingle, value);
			}
		}
		private double _TarifMaxiSingle;
		public double TarifMaxiSingle
		{
			get
			{
				return _TarifMaxiSingle;
			}
			set
			{
				SetProperty(ref _TarifMaxiSingle, value);
			}
		}
		private double _TarifEP;
		public double TarifEP
		{
			get
			{
				return _TarifEP;
			}
			set
			{
				SetProperty(ref _TarifEP, value);
			}
		}
		private double _TarifAlbum;
		public double TarifAlbum
		{
			get
			{
				return _TarifAlbum;
			}
			set
			{
				SetProperty(ref _TarifAlbum, value);
			}
		}
		private double _TarifStreamingUn;
		public double TarifStreamingUn
		{
			get
			{
				return _TarifStreamingUn;
			}
			set
			{
				SetProperty(ref _TarifStreamingUn, value);
			}
		}
		private double _TarifStreamingSept;
		public double TarifStreamingSept
		{
			get
			{
				return _TarifStreamingSept;
			}
			set
			{
				SetProperty(ref _TarifStreamingSept, value);
			}
		}
		private double _TarifStreamingTrente;
		public double TarifStreamingTrente
		{
			get
			{
				return _TarifStreamingTrente;
			}
			set
			{
				SetProperty(ref _TarifStreamingTrente, value);
			}
		}
		private double _TarifTelrovo;
		public double TarifTelrovo
		{
			get
			{
				return _TarifTelrovo;
			}
			set
			{
				SetProperty(ref _TarifTelrovo, value);
			}
		}
		private double _TarifArtiste;
		public double TarifArtiste
		{
			get
			{
				return _TarifArtiste;
			}
			set
			{
				SetProperty(ref _TarifArtiste, value);
			}
		}

		public Command EnregistrerCommand { get; set; }


		public TarifsViewModel(TarifsPage page)
        {
			var ds = (MockDataStore)DataStore;

			Title = "Tarifs";

			_page = page;

			EnregistrerCommand = new Command(OnEnregistrer);

			// If the store has no tariffs yet, every property keeps its default of 0, so the page
			// shows zeros and saving writes zeros.
			if (ds.Tarifs != null)
			{
				TarifTitre = ds.Tarifs.Titre;
				TarifSingle = ds.Tarifs.Single;
				TarifMaxiSingle = ds.Tarifs.MaxiSingle;
				TarifEP = ds.Tarifs.EP;
				TarifAlbum = ds.Tarifs.Album;
				TarifStreamingUn = ds.Tarifs.Un;
				TarifStreamingSept = ds.Tarifs.Sept;
				TarifStreamingTrente = ds.Tarifs.Trente;
				TarifTelrovo = ds.Tarifs.Telrovo;
				TarifArtiste = ds.Tarifs.Artiste;
			}
		}

		protected async void OnEnregistrer()
		{
			var ds = (MockDataStore)DataStore;
			// Nothing is written unless the user confirms. Answering no leaves the store
			// unchanged, while the edited values stay on screen.
			bool bOk = await _page.DisplayAlert("Wilkaï Musik", "Souhaitez-vous vraiment modifier les tarifs en vigueur ?", "Oui", "Non");
			if (bOk)
			{
				// The values are passed by position, in the same order the constructor reads them
				// from the store, from Titre through Artiste.
				await ds.PutTarifs(TarifTitre, TarifSingle, TarifMaxiSingle, TarifEP, TarifAlbum, TarifStreamingUn, TarifStreamingSept, TarifStreamingTrente, TarifTelrovo, TarifArtiste);
			}
		}
	}
}
