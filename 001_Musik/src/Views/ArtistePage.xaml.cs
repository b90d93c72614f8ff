/*
 * Creates its own ArtisteViewModel as the binding context and forwards the page's appearing and
 * disappearing events to it, so the fan count and heart state refresh each time the page is shown.
 */
using Musik.Helpers;
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtistePage : ContentPage
    {
        ArtisteViewModel _viewModel;

        public ArtistePage()
        {
            InitializeComponent();

            BindingContext = _viewModel = new ArtisteViewModel();
            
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
