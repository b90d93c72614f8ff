/*
 * Builds the page from its compiled XAML, makes one RadioViewModel its binding context, and passes
 * each appearing and disappearing event on to it after the base handler.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RadioPage : ContentPage
    {
        RadioViewModel _viewModel;

        public RadioPage()
        {
            InitializeComponent();

            // One instance serves both the bindings and the lifecycle calls below, through the
            // field.
            BindingContext = _viewModel = new RadioViewModel();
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
