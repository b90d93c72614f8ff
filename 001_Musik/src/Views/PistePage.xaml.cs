/*
 * Code-behind for a Xamarin.Forms page that creates its view model, binds it as the page's
 * context, and forwards each appearance to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IxtaRo;
using Musik.ViewModels;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PistePage : ContentPage
    {
        private PisteViewModel _viewModel;
        public PistePage()
        {
            InitializeComponent();

            // The field keeps the same instance the bindings read, so OnAppearing notifies that
            // object.
            BindingContext = _viewModel = new PisteViewModel();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
