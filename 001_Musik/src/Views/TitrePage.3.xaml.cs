using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Musik.ViewModels;


namespace Musik.Views
{
    public partial class TitrePage : ContentPage
    {
        private static DataTemplate CreateTitreTemplate()
        {
            return new DataTemplate(() =>
            {
                var image = new CachedImage { WidthRequest = 100 };
                image.SetBinding(CachedImage.SourceProperty, "ImageUrl");

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayCommand", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(TitreViewModel))));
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
                label.SetOnAppTheme(Label.TextColorProperty, Color.Black, Color.White);

                var layout = new StackLayout { Padding = new Thickness(10, 0, 0, 0) };
                layout.Children.Add(image);
                layout.Children.Add(label);
                return layout;
            });
        }
    }
}
