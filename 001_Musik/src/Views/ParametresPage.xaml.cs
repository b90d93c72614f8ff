/*
 * Xamarin.Forms page that loads its XAML layout, then binds it to a view model built with this
 * page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Musik.ViewModels;

namespace Musik.Views
{
    public partial class ParametresPage : ContentPage
    {
        ParametresViewModel _viewModel;

        public ParametresPage()
        {
            InitializeComponent();
            BindingContext = _viewModel = new ParametresViewModel(this);
        }
    }
}
