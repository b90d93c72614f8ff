/*
 * Builds a page bound to a view model made from a Titre, a cost, login credentials and the page
 * itself.
 */
using Musik.Models;
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiverTelechargementPage : ContentPage {
        
        ActiverTelechargementViewModel _viewModel;
        public ActiverTelechargementPage(Titre titre,
            double cout, string login, string password) {
            InitializeComponent();

            // The view model is kept in a field as well as set as BindingContext.
            BindingContext = _viewModel = new ActiverTelechargementViewModel(
                titre, this, cout, login, password);
        }
    }
}
