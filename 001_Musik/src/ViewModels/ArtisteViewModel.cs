using System;
using System.Threading.Tasks;
using Musik.Models;
using Musik.Helpers;
using System.Collections.ObjectModel;
using System.Dynamic;
using ObservableCollectionFilter;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using IxtaRo.Models;

namespace Musik.ViewModels
{
    public class ArtisteViewModel : CategoriesViewModel
    {
        private string _coeur;
        public string Coeur
        {
            get
            {
                return _coeur;
            }
            set
            {
                SetProperty(ref _coeur, value);
            }
        }

        private bool _isCoeur;
        public bool IsCoeur
        {
            get
            {
                return _isCoeur;
            }
            set
            {
                SetProperty(ref _isCoeur, value);
            }
        }

        
        #region Command

        /// <summary>
        /// Command to donner un coeur.
        /// </summary>
        public Command DonneUnCoeurCommand
        {
            get
            {
                return new Command(
                    async () => await ExecuteDonneUnCoeurCommand());
            }
        }

        /// <summary>
        /// Donne ou retire un coeur à l'artiste.
        /// </summary>
        private async Task ExecuteDonneUnCoeurCommand()
        {
            // IsBusy drives the page's ActivityIndicator. The finally block clears it on success
            // and on error.
            IsBusy = true;
            try
            {
                // The heart state is flipped before awaiting the API, so the icon toggles
                // immediately. The shown count is then replaced by the total the server returns.
                if(!IsCoeur)
                {
                    IsCoeur = true;

                    int totalCoeur = await IxtaRo.API.Coeur.DonneUnCoeurAArtisteAsync(AppHelpers.ReserveImpression.Id);

                    Coeur = totalCoeur.ToString();

                    await Application.Current.MainPage.DisplayToastAsync("Merci beaucoup !");
                }
                else
                {
                    IsCoeur = false;

                    int totalCoeur = await IxtaRo.API.Coeur.RetireUnCoeurDArtisteAsync(AppHelpers.ReserveImpression.Id);

                    Coeur = totalCoeur.ToString();
                }
                
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Erreur", "Problème lors du vote pour le coeur." + e.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
        #endregion

        public override void OnStaticAppearing()
        {
            // The artist data comes from the static ArtisteModelStatic, not from a parameter.
            SetData(ArtisteModelStatic);
            
        }

        public void SetData(ArtisteModel model)
        {
            IsCoeur = model.IsCoeur;
            Coeur = model.Coeur;

            Titres = new ObservableCollection<TitreModel>();
            int cpt = 0;
            // Up to nine titles are collected in Titres. Once the ninth is added (cpt 8), that
            // collection becomes NeufPremiersTitres and Titres restarts empty for the rest. With
            // 12 titles, that is 9 and 3; with 9 or fewer, NeufPremiersTitres is left as it was.
            foreach (var art in model.Titres)
            {
                art.Culture = model.Culture;
                // A title with an OGG path is marked as downloaded. Otherwise, an offer user's
                // title is marked IsOffer, so a title never gets both flags from here.
                if (!string.IsNullOrWhiteSpace(art.FullPistePath_OGG))
                {
                    art.IsDownload = true;
                }
                else if (AppHelpers.User.IsOffer)
                {
                    art.IsOffer = true;
                }

                Titres.Add(art);
                if(cpt == 8)
                {
                    NeufPremiersTitres = Titres;
                    Titres = new ObservableCollection<TitreModel>();
                }
                cpt++;
            }
        }

        public void ClearData()
        {
            IsCoeur = false;
            Coeur = "";

            ImageUrl = "";
            Name = "";
            Titres = new ObservableCollection<TitreModel>();

            FormatDuDisque = "";
            FormatAproposHtml = "";

        }


    }
}
