/*
 * A content page that creates one view model when it is built, uses it as the binding source, and
 * passes each page appearance on to it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortiesPage : ContentPage
    {
        ViewModels.SortiesViewModel _viewModel;

        public SortiesPage()
        {
            InitializeComponent();
            // The field keeps this same instance, so OnAppearing calls the model the page is bound
            // to.
            BindingContext = _viewModel = new ViewModels.SortiesViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }
    }
}
