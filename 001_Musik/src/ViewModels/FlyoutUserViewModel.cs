/*
 * Copies the current user's profile, email and name into bindable properties once, at
 * construction, so later user changes do not reach them. With no current user, all three keep
 * their defaults.
 */
using Musik.Models;
using Musik.Services;
using IxtaRo.Models;
using IxtaRo.Services;
using IxtaRo.ViewModels;
using Xamarin.Forms;

namespace Musik.ViewModels
{
    public class FlyoutUserViewModel : MusikBaseViewModel
    {
        private string _email;
        public string Email { get => _email; set => SetProperty(ref _email, value); }

        private string _profil;
        public string Profil { get => _profil; set => SetProperty(ref _profil, value); }

        public FlyoutUserViewModel()
        {

            if (TelrovoDataStore.CurrentUser != null)
            {
                Profil = TelrovoDataStore.CurrentUser.Profil;
                Email = TelrovoDataStore.CurrentUser.Email;
                Name = TelrovoDataStore.CurrentUser.Name;
            }
        }
    }
}
