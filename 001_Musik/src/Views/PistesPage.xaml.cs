/*
 * Xamarin.Forms page that creates its own view model, binds it, and tells it each time the page is
 * shown.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PistesPage : ContentPage
    {
        //Props
        PistesViewModel _viewModel;

        //Constructor
        public PistesPage()
        {
            InitializeComponent();
            // One instance serves both the XAML bindings and OnAppearing, so the refresh reaches
            // what the page displays.
            BindingContext = _viewModel = new PistesViewModel();
        }

        //Methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first.
            _viewModel.OnAppearing();
        }
    }
}
