using Xamarin.Forms;
using Musik.ViewModels;
using IxtaRo;
using Acr.UserDialogs;
using Musik.Models;
using FFImageLoading.Forms;

namespace Musik.Views {
	public partial class PlaylistPage : ContentPage {

		/// <summary>
		/// Row template for one track; each bound path resolves against the track item, while
		/// commands are looked up on the enclosing PlaylistViewModel.
		/// </summary>
		readonly DataTemplate pisteTemplate = new DataTemplate(() => {

			var tapImage = new TapGestureRecognizer();
			// The item's context is the track, so the play command must be found on the nearest
			// ancestor whose BindingContext is a PlaylistViewModel.
			tapImage.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayPisteCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlaylistViewModel))));
			// "." passes the whole track item as the command parameter.
			tapImage.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var imagePiste = new CachedImage {
				HeightRequest = 60,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(-22),
				GestureRecognizers = {
					tapImage
				}
			};
			// The negative margin of 22 on every side lets the cover spill past its 55-wide column
			// and the 18-high frame.
			imagePiste.SetBinding(CachedImage.SourceProperty, "ImageUrl");

			var imageCoeur = new Image {
				Source = ImageSource.FromFile("coeur.png")
			};
			// Shown only when the track's IsCoeur is true; the tappable heart in column 2 takes
			// its image from Coeur.
			imageCoeur.SetBinding(VisualElement.IsVisibleProperty, "IsCoeur");

			var frame = new Frame {
				HeightRequest = 18,
				CornerRadius = 5,
				Content = new StackLayout {
					Children = {
						imagePiste,
						imageCoeur
					}
				}
			};
			Grid.SetColumn(frame, 0);

			var tapNom = new TapGestureRecognizer();
			// A gesture recognizer can belong to only one view, so the name label gets its own
			// instance with the same command and parameter.
			tapNom.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayPisteCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlaylistViewModel))));
			tapNom.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var nom = new Label {
				GestureRecognizers = {
					tapNom
				}
			};
			nom.SetBinding(Label.TextProperty, "Name");
			// Black text on the light theme, white on the dark.
			nom.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

			var colonneNom = new StackLayout {
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					nom
				}
			};
			Grid.SetColumn(colonneNom, 1);

			var tapCoeur = new TapGestureRecognizer();
			tapCoeur.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("DonneUnCoeurCommandAlapiste", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlaylistViewModel))));
			tapCoeur.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var boutonCoeur = new CachedImage {
				HeightRequest = 20,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0),
				GestureRecognizers = {
					tapCoeur
				}
			};
			boutonCoeur.SetBinding(CachedImage.SourceProperty, "Coeur");

			var colonneCoeur = new StackLayout {
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Children = {
					boutonCoeur
				}
			};
			Grid.SetColumn(colonneCoeur, 2);

			var grid = new Grid {
				ColumnDefinitions = {
					new ColumnDefinition{ Width = new GridLength(55, GridUnitType.Absolute)},
					new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition{ Width = new GridLength(50, GridUnitType.Absolute)}
				},
				Margin = new Thickness(20,5,0,0)
			};
			// Each child's column is set before it is added.
			grid.Children.Add(frame);
			grid.Children.Add(colonneNom);
			grid.Children.Add(colonneCoeur);

			return new StackLayout {
				Children = {
					grid
				}
			};

		});

	}
}
