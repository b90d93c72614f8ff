/*
 * Code-behind that makes its own SortieViewModel the binding context, passes page appearing and
 * disappearing to it, and sends search bar text to its search command.
 */
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SortiePage : ContentPage
    {
        private SortieViewModel _viewModel;

        public SortiePage()
        {
            InitializeComponent();
            // Kept in a field so the lifecycle handlers reach the same instance the bindings use.
            BindingContext = _viewModel = new SortieViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        /// <summary>
        /// Every keystroke runs a search over the catalogue already loaded in memory.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the bar sends empty text, which the command ignores.
            _viewModel.SearchPistesCommand.Execute(e.NewTextValue);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }
    }
}
