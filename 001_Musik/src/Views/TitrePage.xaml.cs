using Xamarin.Forms;
using Musik.ViewModels;

namespace Musik.Views
{
    public partial class TitrePage : ContentPage
    {
        TitreViewModel _viewModel;
        public TitrePage()
        {
            InitializeComponent();

            // The view model gets this page, and the same instance serves as binding context and
            // as the target of every forwarded event.
            BindingContext = _viewModel = new TitreViewModel(this);
            _viewModel.TitreImageSource = TitreImage.Source;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Copied again on every appearance, since the image source may have changed while the
            // page was hidden; it is set before OnAppearing so the view model works with the
            // current source.
            _viewModel.TitreImageSource = TitreImage.Source;
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            _viewModel.OnToggled(sender, e);
        }

    }
}
