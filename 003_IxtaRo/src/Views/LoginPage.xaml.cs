/*
 * Code-behind for a login screen that gives its constructor data and navigation to a view model
 * used as binding context, and closes modally on back-arrow tap.
 */
using System;
using System.Collections.Generic;
using IxtaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxtaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private LoginViewModel _viewModel;

        public LoginPage(List<Onboarding> onboardingsList, string videopubUrl, string imageUrl, string email)
        {
            InitializeComponent();

            // One instance serves as both the field and the BindingContext, so XAML bindings and
            // code-behind share its state.
            BindingContext = _viewModel = new LoginViewModel(Navigation, onboardingsList, videopubUrl, imageUrl, email);
        }

        private void TapBackArrow_Tapped(object sender, EventArgs e)
        {
            // This removes the top modal page, so the page must have been pushed modally to close
            // itself.
            Navigation.PopModalAsync();
        }
    }
}
