/*
 * Specializes a login page from another assembly, forwarding onboarding entries, media URLs and
 * email to it, then binding a Musik login view model.
 */
using IxtaRo.ViewModels;
using System.Collections.Generic;
using Musik.ViewModels;

using Xamarin.Forms;

namespace Musik.Views
{
    public class LoginPageMusik : IxtaRo.Views.LoginPage
    {


        public LoginPageMusik(List<Onboarding> list,string videopubUrl,string imageUrl, string email) : base (list, videopubUrl,imageUrl,email)
        {
            // Runs after the base constructor, so any binding context the base page set is
            // replaced; the view model also gets this page's Navigation.
            BindingContext = new LoginViewModelMusik(Navigation, list, videopubUrl, imageUrl, email);
        }
    }
}
