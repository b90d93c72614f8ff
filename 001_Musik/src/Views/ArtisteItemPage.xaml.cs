/*
 * Creates an ArtisteItemViewModel and uses it as this page's binding context.
 */
using Xamarin.Forms;
using Musik.ViewModels;

namespace Musik.Views
{
    public partial class ArtisteItemPage : ContentPage
    {

        ArtisteItemViewModel _viewModel;

        public ArtisteItemPage()
        {
            InitializeComponent();

            // The field and BindingContext hold the same view model instance.
            BindingContext = _viewModel = new ArtisteItemViewModel();
        }
    }
}
