/*
 * Builds a Xamarin.Forms page from its compiled XAML layout and binds that layout to a new journal
 * view model.
 */
using IxtaRo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxtaRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JournalPage : ContentPage
    {
        readonly JournalViewModel _viewModel;

        public JournalPage()
        {
            InitializeComponent();
            // The field and the XAML bindings share one view model instance.
            BindingContext = _viewModel = new JournalViewModel();
        }
    }
}
