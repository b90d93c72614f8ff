/*
 * Compiled XAML view that creates its own FlyoutUserViewModel and binds its markup to it.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlyoutUserView : ContentView
    {
        private FlyoutUserViewModel _viewModel;
        
        public FlyoutUserView()
        {
            InitializeComponent();

            // The field and the binding context hold the same instance.
            BindingContext = _viewModel = new FlyoutUserViewModel();
        }
    }
}
