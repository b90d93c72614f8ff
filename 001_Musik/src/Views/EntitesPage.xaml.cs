using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EntitesPage : ContentPage
    {
        EntitesViewModel _viewModel;

        public EntitesPage()
        {
            InitializeComponent();

            // One view model instance is both stored and used as the binding context, so the
            // appearance call below reaches the same object the XAML bindings read.
            BindingContext = _viewModel = new EntitesViewModel();
            Title = "Entités";
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each time the page appears, the view model is notified after the base handling.
            _viewModel.OnAppearing();
        }
    }
}
