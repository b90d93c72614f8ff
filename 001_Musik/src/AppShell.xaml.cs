/*
 * Sets up the app shell: registers named routes for the detail pages so Shell navigation can open
 * them by string, binds the shell to a new view model, and sends a menu click to the login route.
 */
using Musik.ViewModels;
using Musik.Views;
using System;
using Xamarin.Forms;

namespace Musik
{
    public partial class AppShell : Xamarin.Forms.Shell
    {
        AppShellViewModel _viewModel;

        public AppShell()
        {
            InitializeComponent();


            // These registrations run in the constructor, so any GoToAsync call using these names
            // can resolve them.
            Routing.RegisterRoute("TitrePage", typeof(TitrePage));
            Routing.RegisterRoute("ArtistePage", typeof(ArtistePage));
            Routing.RegisterRoute("PlaylistPage", typeof(PlaylistPage));
            Routing.RegisterRoute("GenrePage", typeof(GenrePage));
            Routing.RegisterRoute("PistePage", typeof(PistePage));
            Routing.RegisterRoute("SortiePage", typeof(SortiePage));
            Routing.RegisterRoute("ArtisteItemPage", typeof(ArtisteItemPage));
            Routing.RegisterRoute("DatabasePage", typeof(DatabasePage));
            Routing.RegisterRoute("TarifsPage", typeof(TarifsPage));
            BindingContext = _viewModel = new AppShellViewModel();
        }

        private async void OnMenuItemClicked(object sender, EventArgs e)
        {
            // The leading double slash makes this an absolute route, which replaces the navigation
            // stack instead of pushing onto it.
            await Shell.Current.GoToAsync("//LoginPage");
        }



    }
}
