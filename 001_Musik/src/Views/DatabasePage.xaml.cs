/*
 * Xamarin.Forms page whose XAML bindings resolve against a DatabaseViewModel created fresh for
 * each page instance.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DatabasePage : ContentPage
    {
        private DatabaseViewModel _viewModel;
        public DatabasePage()
        {
            InitializeComponent();
            // Assigned after InitializeComponent, so the XAML-built controls already exist when
            // the context reaches them.
            BindingContext = _viewModel = new DatabaseViewModel();
        }

    }
}
