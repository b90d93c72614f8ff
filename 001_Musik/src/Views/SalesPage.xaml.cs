/*
 * Code-behind for a sales page that builds its view model, makes it the binding context, and hands
 * each picker's new selected index to the view model on a thread-pool task.
 */
using Musik.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SalesPage : ContentPage
    {
        SalesViewModel _viewModel;

        public SalesPage()
        {
            InitializeComponent();

            // The view model gets the page itself, and is also kept in a field so both selection
            // handlers can reach it.
            this.BindingContext = _viewModel = new SalesViewModel(this);
        }

        private void picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            var pick = sender as Picker;

            // The selected index is read inside the task, when it runs, not when the event fires.
            Task.Run(() =>
            {
                _viewModel.OnSelectDateChanged(pick.SelectedIndex);
            });
        }

        private void picker_marge_SelectedIndexChanged(object sender, EventArgs e)
        {
            var pick = sender as Picker;

            Task.Run(() =>
            {
                _viewModel.OnSelectDateMargeChanged(pick.SelectedIndex);
            });
        }
    }
}
