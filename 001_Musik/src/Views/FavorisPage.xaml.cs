/*
 * Builds the page from its compiled XAML, makes one FavorisViewModel its binding context, and
 * hands the page's appearing and disappearing events on to that view model.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavorisPage : ContentPage
    {
        FavorisViewModel _viewModel;

        public FavorisPage()
        {
            InitializeComponent();

            // The same instance is kept in _viewModel, so the lifecycle overrides reach the object
            // the XAML bindings read.
            BindingContext = _viewModel = new FavorisViewModel();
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
