/*
 * Creates an ArtistesViewModel as the page's binding context and tells it each time the page
 * appears.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtistesPage : ContentPage
    {
        ArtistesViewModel _viewModel;

        public ArtistesPage()
        {
            InitializeComponent();

            // The field keeps the same instance as BindingContext, so OnAppearing can call it
            // without a cast.
            BindingContext = _viewModel = new ArtistesViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            _viewModel.OnAppearing();
        }
    }
}
