/*
 * Passes every constructor argument to the base login view model and overrides SetRealMainPage to
 * make a new AppShell the application's main page.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using IxtaRo;
using IxtaRo.ViewModels;

namespace Musik.ViewModels
{
    public class LoginViewModelMusik : LoginViewModel
    {
        public LoginViewModelMusik(INavigation navigationPage, List<Onboarding> onboardingsList, string videopubUrl, string imageUrl, string email)
            : base(navigationPage, onboardingsList, videopubUrl, imageUrl, email)
        {
        }
        public override void SetRealMainPage()
        {
            Application.Current.MainPage = new AppShell();
        }

    }
}
