/*
 * Builds the page from its compiled XAML, makes one RechercherViewModel its binding context, and
 * passes each appearing and disappearing event on to it after the base handler.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RechercherPage : ContentPage
    {
        RechercherViewModel _viewModel;

        public RechercherPage()
        {
            InitializeComponent();

            // One instance serves both the bindings and the lifecycle calls below, through the
            // stored field.
            BindingContext = _viewModel = new RechercherViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }
    }
}
