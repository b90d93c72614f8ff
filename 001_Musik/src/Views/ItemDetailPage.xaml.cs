/*
 * Xamarin.Forms page that loads its XAML layout, then binds it to a new item-detail view model.
 */
using Musik.ViewModels;
using IxtaRo.ViewModels;
using Xamarin.Forms;

namespace Musik.Views
{
    public partial class ItemDetailPage : ContentPage
    {
        public ItemDetailPage()
        {
            InitializeComponent();
            BindingContext = new ItemDetailViewModel();
        }
    }
}
