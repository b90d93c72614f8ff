/*
 * Builds the compiled XAML signup page, then binds a SignUpViewModel that receives the page's
 * Navigation, the onboarding list and both URLs.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IxtaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxtaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupPage : ContentPage
    {
        /// <summary>
        /// Only the second constructor sets this, so it stays null when the first constructor is
        /// used.
        /// </summary>
        private string _webApiKey;

        public SignupPage(List<Onboarding> onboardingsList,
            string videopubUrl,
            string imageUrl)
        {
            InitializeComponent();

            BindingContext = new SignUpViewModel(Navigation,
                onboardingsList, videopubUrl, imageUrl);
        }

        public SignupPage(string WebApiKey, List<Onboarding> onboardingsList,
            string videopubUrl,
            string imageUrl)
        {
            _webApiKey = WebApiKey;

            InitializeComponent();

            // This sets up the same view model as the first constructor, and the stored key is not
            // passed to it.
            BindingContext = new SignUpViewModel(Navigation,
                onboardingsList, videopubUrl, imageUrl);
        }
    }
}
