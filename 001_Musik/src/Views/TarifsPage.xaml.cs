using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TarifsPage : ContentPage
    {
        /// <summary>
        /// Holds the same view model instance that is assigned as the page's binding context.
        /// </summary>
        TarifsViewModel _viewModel;

        public TarifsPage()
        {
            InitializeComponent();

            // The view model receives this page, and becomes the source for the page's XAML
            // bindings.
            BindingContext = _viewModel = new TarifsViewModel(this);
        }
    }
}
