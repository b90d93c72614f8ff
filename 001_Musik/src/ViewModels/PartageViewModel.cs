/*
 * Adds a revenue share to a track from a modal page. The entered email must belong to a known
 * user, and the percentage is normalised and parsed. The share is then appended to the track given
 * to the constructor, and the modal closes. Cancel just closes the modal.
 */
using System;
using System.Globalization;
using Musik.Models;
using Musik.Services;
using Musik.Views;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class PartageViewModel : MusikBaseViewModel
    {
        private Piste _piste;
        private PartagePage _page;
        private string _Email;
        private string _Pourcentage;
        public string Email
        {
            get => _Email;
            set
            {
                SetProperty(ref _Email, value);
            }
        }
        public string Pourcentage
        {
            get => _Pourcentage;
            set
            {
                SetProperty(ref _Pourcentage, value);
            }
        }
        public Command ConfirmerCommand { get; }
        public Command AnnulerCommand { get; }

        public PartageViewModel(Piste piste, PartagePage page)
        {
            _piste = piste;
            _page = page;
            ConfirmerCommand = new Command(OnConfirmer);
            AnnulerCommand = new Command(OnAnnuler);
        }

        public async void OnConfirmer()
        {
            if ( await ((MockDataStore)DataStore).GetUserAsync(Email) != null)
            {
                // The backing field is changed directly, so no change notification reaches the
                // bound entry. "12,5%" becomes "12.5" and parses as 12.5 under the invariant
                // culture.
                _Pourcentage = _Pourcentage?.Replace(",", ".");
                _Pourcentage = _Pourcentage?.Replace("%", "");
                if (!Double.TryParse(_Pourcentage, NumberStyles.Float, CultureInfo.InvariantCulture, out double pourcentage))
                {
                    await _page.DisplayAlert("Wilkaï Musik", "Merci de bien saisir le pourcentage de partage", "OK");
                    return;
                }
                // The percentage has no range check, so values such as 0 or 150 are kept as
                // entered.
                Partage partage = new Partage() { Email = Email, Pourcentage = pourcentage };
                // A null track means it has not been saved. The share is then discarded and the
                // modal stays open.
                if (_piste != null)
                {
                    _piste.Add(partage);
                    await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                    await _page.DisplayAlert("Wilkaï Musik", "Enregistrez la piste avant d'y ajouter un partage", "OK");
            }
            else
            {
                await _page.DisplayAlert("Wilkaï Musik", "L'email n'est pas enregistré dans Wilkaï", "OK"); 
            }

        }

        public async void OnAnnuler()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
            
        }
    }
}
