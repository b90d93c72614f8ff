/*
 * Code-behind for a compiled XAML page that builds its layout, then binds it to a view model made
 * from an image URL, login and password.
 */
using Musik.ViewModels;
using IxtaRo.Services;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActiverForfaitStreamingPage : Xamarin.Forms.ContentPage
    {
        private ActiverForfaitStreamingViewModel _viewModel;

        public ActiverForfaitStreamingPage(string imageurl,string login, string password)
        {
            InitializeComponent();
            // The view model also gets the page itself, and one instance is both stored in
            // _viewModel and used as the binding source.
            BindingContext = _viewModel = new ActiverForfaitStreamingViewModel(this,imageurl,login,password);
        }
    }
}
