/*
 * Builds a Xamarin.Forms page for one Piste, binding its XAML to a PartageViewModel made from that
 * Piste and this page.
 */
using Musik.Models;
using Musik.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PartagePage : ContentPage
    {
        private PartageViewModel _viewModel;

        public PartagePage(Piste piste)
        {
            InitializeComponent();

            // This runs after InitializeComponent, so the XAML-declared elements exist when the
            // binding context is applied.
            BindingContext = _viewModel = new PartageViewModel(piste,this);
        }
    }
}
