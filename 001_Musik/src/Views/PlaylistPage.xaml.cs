/*
 * Builds a playlist page in code and binds every control by property name to a PlaylistViewModel,
 * which the constructor creates and sets as BindingContext. InitializeComponent lays out a
 * scrolling column (cover, album text, subscription button, download switch, progress, playback
 * controls, track list, release details) above a bottom player bar. Page lifecycle events and the
 * download switch's Toggled event are passed on to the view model. Track rows come from
 * pisteTemplate, whose taps reach the view model's commands while passing the tapped track as the
 * parameter.
 */
using Xamarin.Forms;
using FFImageLoading.Forms;
using Musik.ViewModels;

namespace Musik.Views
{
    public partial class PlaylistPage : ContentPage
    {
        PlaylistViewModel _viewModel;
        /// <summary>
        /// Created in InitializeComponent, so it stays null until the constructor has run that
        /// method.
        /// </summary>
        CachedImage TitreImage;
        TapGestureRecognizer TapPausePlay;

        public PlaylistPage()
        {
            InitializeComponent();
            // Bindings made in InitializeComponent are name-only and resolve once this assignment
            // happens; _viewModel must also be set here because the lifecycle overrides below
            // dereference it.
            BindingContext = _viewModel = new PlaylistViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnDisappearing();
        }

        /// <summary>
        /// Toggled fires on every change of IsToggled, including changes pushed from
        /// IsDownloadToggled through the binding, so the view model sees those changes too.
        /// </summary>
        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            _viewModel.OnToggled(sender, e);
        }

        /// <summary>
        /// Instance field initializers run before the constructor body, so this template already
        /// exists when InitializeComponent assigns it to the CollectionView.
        /// </summary>
        readonly DataTemplate pisteTemplate = new DataTemplate(() => {

            var tapImage = new TapGestureRecognizer();
            // Inside a row the BindingContext is the track item, so the command is looked up on
            // the nearest ancestor whose context is a PlaylistViewModel, and "." passes the item
            // itself as the parameter.
            tapImage.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayPisteCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlaylistViewModel))));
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
            imagePiste.SetBinding(CachedImage.SourceProperty, "ImageUrl");

            var imageCoeur = new Image {
                Source = ImageSource.FromFile("coeur.png")
            };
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
            // Column indexes match the row grid below: fixed 55 for the image, star for the name,
            // fixed 50 for the heart button.
            Grid.SetColumn(frame, 0);

            var tapNom = new TapGestureRecognizer();
            tapNom.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("PlayPisteCmd", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(PlaylistViewModel))));
            tapNom.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

            var nom = new Label {
                GestureRecognizers = {
                    tapNom
                }
            };
            nom.SetBinding(Label.TextProperty, "Name");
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
            // Per-track heart command, separate from DonneUnCoeurCommand used by the page-level
            // heart.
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

            // After the margin and the two fixed columns, the star column takes whatever width
            // remains, so long names wrap there.
            var grid = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(55, GridUnitType.Absolute)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(50, GridUnitType.Absolute)}
                },
                Margin = new Thickness(20,5,0,0)
            };
            grid.Children.Add(frame);
            grid.Children.Add(colonneNom);
            grid.Children.Add(colonneCoeur);

            return new StackLayout {
                Children = {
                    grid
                }
            };

        });

        /// <summary>
        /// Builds the whole tree by hand; playerFrame uses EndAndExpand so the bar stays below the
        /// scroll view, and IsPlayerVisible hides it.
        /// </summary>
        private void InitializeComponent()
        {
            this.SetBinding(Page.TitleProperty, "Name");
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#f0f0f0"), Color.FromHex("#180120"));

            var parametresItem = new ToolbarItem { IconImageSource = "parametres.png" };
            parametresItem.SetBinding(MenuItem.CommandProperty, "ParametresCommand");
            ToolbarItems.Add(parametresItem);

            // Cover
            TitreImage = new CachedImage
            {
                HeightRequest = 200,
                WidthRequest = 200
            };
            TitreImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");

            var vintageImage = new Image
            {
                Source = "vintage.png",
                HorizontalOptions = LayoutOptions.End,
                Margin = new Thickness(0, -50, 10, 0)
            };
            vintageImage.SetBinding(VisualElement.IsVisibleProperty, "Vintage");

            var coverFrame = new Frame
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 200,
                WidthRequest = 200,
                Padding = new Thickness(0, 0, 0, 0),
                Content = new StackLayout
                {
                    Children = { TitreImage, vintageImage }
                }
            };

            var coeurImage = new Image
            {
                Source = "coeur.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            coeurImage.SetBinding(VisualElement.IsVisibleProperty, "IsCoeur");

            // Album information
            var artistesLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            artistesLabel.SetBinding(Label.TextProperty, "ArtistesNames");
            artistesLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var formatLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            formatLabel.SetBinding(Label.TextProperty, "FormatDuDisque");
            formatLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var encoursLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            encoursLabel.SetBinding(Label.TextProperty, "Encours");
            encoursLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var busyIndicator = new ActivityIndicator();
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            // Subscription
            var forfaitButton = new Button
            {
                Text = "Veuillez cliquer pour activer un forfait d'écoute"
            };
            forfaitButton.SetBinding(Button.CommandProperty, "ActiverForfaitStreamingCommand");

            var forfaitFrame = new Frame { Content = forfaitButton };
            forfaitFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#740897"), Color.FromHex("#250230"));
            forfaitFrame.SetBinding(VisualElement.IsVisibleProperty, "ShowForfaitView");

            // Download
            var downloadSwitch = new Switch
            {
                OnColor = Color.FromRgb(255, 91, 61),
                ThumbColor = Color.Green
            };
            downloadSwitch.SetBinding(Switch.IsToggledProperty, "IsDownloadToggled");
            downloadSwitch.SetBinding(VisualElement.IsEnabledProperty, "IsDownloadEnabled");
            downloadSwitch.Toggled += Switch_Toggled;

            var downloadLabel = new Label();
            downloadLabel.SetBinding(Label.TextProperty, "DownloadToggled");
            downloadLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var downloadStack = new StackLayout
            {
                Margin = new Thickness(20, 0, 20, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Children = { downloadSwitch, downloadLabel }
            };

            // Progress
            var progressBar = new ProgressBar();
            progressBar.SetBinding(ProgressBar.ProgressProperty, "ProgressBarPosition");

            var startLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.Start
            };
            startLabel.SetBinding(Label.TextProperty, "TitreStartTime");
            startLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var endLabel = new Label
            {
                FontSize = 10,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            endLabel.SetBinding(Label.TextProperty, "TitreEndTime");
            endLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var timesStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(10, -10, 10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                Children = { startLabel, endLabel }
            };

            // Playback controls
            var partageTap = new TapGestureRecognizer();
            partageTap.SetBinding(TapGestureRecognizer.CommandProperty, "PartageCommand");
            var partageImage = new Image
            {
                Source = "partage.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-7)
            };
            Grid.SetColumn(partageImage, 0);
            partageImage.GestureRecognizers.Add(partageTap);

            var partageFrame = new Frame
            {
                HeightRequest = 7,
                WidthRequest = 7,
                CornerRadius = 28,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = true,
                Content = partageImage
            };
            Grid.SetColumn(partageFrame, 0);
            partageFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#740897"), Color.FromHex("#250230"));

            var previousTap = new TapGestureRecognizer();
            previousTap.SetBinding(TapGestureRecognizer.CommandProperty, "PreviousCommand");
            var previousImage = new Image
            {
                Source = "previous.png",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.Start
            };
            previousImage.GestureRecognizers.Add(previousTap);

            var pausePlayTap = new TapGestureRecognizer();
            pausePlayTap.SetBinding(TapGestureRecognizer.CommandProperty, "PausePlayCommand");
            var pausePlayImage = new Image
            {
                HeightRequest = 70,
                WidthRequest = 70,
                HorizontalOptions = LayoutOptions.Center
            };
            pausePlayImage.SetBinding(Image.SourceProperty, "PausePlayImgUrl");
            pausePlayImage.GestureRecognizers.Add(pausePlayTap);

            var nextTap = new TapGestureRecognizer();
            nextTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextCommand");
            var nextImage = new Image
            {
                Source = "next.png",
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(nextImage, 6);
            nextImage.GestureRecognizers.Add(nextTap);

            var lectureFrame = new Frame
            {
                HeightRequest = 30,
                CornerRadius = 30,
                HorizontalOptions = LayoutOptions.Center,
                HasShadow = true,
                Content = new StackLayout
                {
                    Margin = new Thickness(-12),
                    Orientation = StackOrientation.Horizontal,
                    Children = { previousImage, pausePlayImage, nextImage }
                }
            };
            Grid.SetColumn(lectureFrame, 1);
            lectureFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#740897"), Color.FromHex("#250230"));

            var coeurTap = new TapGestureRecognizer();
            coeurTap.SetBinding(TapGestureRecognizer.CommandProperty, "DonneUnCoeurCommand");
            var donneCoeurImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(-7)
            };
            Grid.SetColumn(donneCoeurImage, 0);
            donneCoeurImage.SetBinding(Image.SourceProperty, "Coeur");
            donneCoeurImage.GestureRecognizers.Add(coeurTap);

            var coeurFrame = new Frame
            {
                HeightRequest = 7,
                WidthRequest = 7,
                CornerRadius = 28,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HasShadow = true,
                Content = donneCoeurImage
            };
            Grid.SetColumn(coeurFrame, 2);
            coeurFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#740897"), Color.FromHex("#250230"));

            var controlsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            controlsGrid.Children.Add(partageFrame);
            controlsGrid.Children.Add(lectureFrame);
            controlsGrid.Children.Add(coeurFrame);

            var controlsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(20, 0, 20, 0),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { controlsGrid }
            };

            // Tracks
            var pistesView = new CollectionView
            {
                HorizontalOptions = LayoutOptions.Start,
                ItemTemplate = pisteTemplate
            };
            pistesView.SetBinding(ItemsView.ItemsSourceProperty, "Pistes");
            pistesView.SetBinding(VisualElement.HeightRequestProperty, "PistesHeight");

            var pistesStack = new StackLayout
            {
                Children = { controlsStack, pistesView }
            };

            // Release details
            var dateLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            dateLabel.SetBinding(Label.TextProperty, "DateOfRelease");
            dateLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.White);

            var durationLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = new Thickness(0, -10, 0, 0)
            };
            durationLabel.SetBinding(Label.TextProperty, "PistesAndDuration");
            durationLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Gray);

            var copyrightsLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                Margin = new Thickness(0, -10, 0, 0)
            };
            copyrightsLabel.SetBinding(Label.TextProperty, "Copyrights");
            copyrightsLabel.SetAppThemeColor(Label.TextColorProperty, Color.Black, Color.Gray);

            var infoStack = new StackLayout
            {
                Margin = new Thickness(20, 0, 0, 0),
                Children = { dateLabel, durationLabel, copyrightsLabel }
            };

            var scrollView = new ScrollView
            {
                Content = new StackLayout
                {
                    Children =
                    {
                        coverFrame,
                        coeurImage,
                        artistesLabel,
                        formatLabel,
                        encoursLabel,
                        busyIndicator,
                        forfaitFrame,
                        downloadStack,
                        progressBar,
                        timesStack,
                        pistesStack,
                        infoStack
                    }
                }
            };

            // Player bar
            TapPausePlay = new TapGestureRecognizer();
            TapPausePlay.SetBinding(TapGestureRecognizer.CommandProperty, "PausePlayBarCommand");

            var playingPausePlayImage = new CachedImage
            {
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(playingPausePlayImage, 0);
            playingPausePlayImage.SetBinding(CachedImage.SourceProperty, "PlayingPausePlayUrl");
            playingPausePlayImage.GestureRecognizers.Add(TapPausePlay);

            var playingNameLabel = new Label
            {
                Padding = new Thickness(0, 0, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold
            };
            playingNameLabel.SetBinding(Label.TextProperty, "PlayingName");
            playingNameLabel.SetAppThemeColor(Label.TextColorProperty, Color.White, Color.White);

            var playingArtistesLabel = new Label
            {
                Margin = new Thickness(0, -13, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            playingArtistesLabel.SetBinding(Label.TextProperty, "PlayingArtistes");
            playingArtistesLabel.SetAppThemeColor(Label.TextColorProperty, Color.White, Color.White);

            var playingStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Children = { playingNameLabel, playingArtistesLabel }
            };
            Grid.SetColumn(playingStack, 1);

            var playingImage = new CachedImage
            {
                HeightRequest = 40,
                WidthRequest = 40,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(playingImage, 2);
            playingImage.SetBinding(CachedImage.SourceProperty, "PlayingImageUrl");

            var playerGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, -10, 0, -10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };
            playerGrid.Children.Add(playingPausePlayImage);
            playerGrid.Children.Add(playingStack);
            playerGrid.Children.Add(playingImage);

            var playerFrame = new Frame
            {
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.EndAndExpand,
                CornerRadius = 0,
                Content = playerGrid
            };
            playerFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, Color.FromHex("#740897"), Color.FromHex("#740897"));
            playerFrame.SetBinding(VisualElement.IsVisibleProperty, "IsPlayerVisible");

            Content = new StackLayout
            {
                Margin = new Thickness(0, 20, 0, 0),
                Children = { scrollView, playerFrame }
            };
        }
    }
}
