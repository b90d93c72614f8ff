/*
 * Wires the page to a TitreViewModel and builds the item template for the DuMemeArtisteView list
 * in code. Both the constructor and OnAppearing copy the XAML image's Source into the view model
 * before its lifecycle hooks run, and the switch's toggle event is passed on unchanged.
 */
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Musik.ViewModels;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitrePage : ContentPage
    {
        TitreViewModel _viewModel;
        public TitrePage()
        {
            InitializeComponent();
            DuMemeArtisteView.ItemTemplate = CreateTitreTemplate();

            BindingContext = _viewModel = new TitreViewModel(this);
            _viewModel.TitreImageSource = TitreImage.Source;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Copied again on each appearance so the view model holds the image's current Source,
            // not only the one from construction.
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

        private static DataTemplate CreateTitreTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage { WidthRequest = 100 };
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");

                var tap = new TapGestureRecognizer();
                // Each item's own BindingContext is the list item, so PlayCommand is resolved from
                // the nearest ancestor whose BindingContext is a TitreViewModel.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TitreViewModel))));
                // "." binds the whole tapped item as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                image.GestureRecognizers.Add(tap);

                var label = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                    WidthRequest = 100
                };
                label.SetBinding(Label.TextProperty, "Name");
                // Black text in the light theme, white in the dark theme.
                label.SetOnAppTheme(Label.TextColorProperty, Color.Black, Color.White);

                var layout = new StackLayout { Padding = new Thickness(10, 0, 0, 0) };
                layout.Children.Add(image);
                layout.Children.Add(label);
                return layout;
            });
        }
    }
}
