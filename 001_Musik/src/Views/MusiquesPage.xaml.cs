/*
 * Builds the music browsing page in code rather than in XAML: a busy indicator on top, then a
 * scrolling column of horizontal carousels of titles and artists. The constructor makes a
 * MusiquesViewModel the page's BindingContext and prepares its genre collections. Unless
 * App.OutOfConnexion is set, it then calls BuildMusikInterface, which stacks carousels bound by
 * property name to view model lists, plus one carousel per genre. Each cover image carries a tap
 * gesture whose CommandParameter is its bound item, and OnTappedTelrovoItem turns that item into a
 * Shell route for a title, playlist or artist page. Page appearance and disappearance are passed
 * on to the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Musik.Models;
using Musik.ViewModels;
using Acr.UserDialogs;
using IxtaRo.Models;
using Musik.Services;

namespace Musik.Views
{
    public partial class MusiquesPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and used by every builder. Because it is also the page's
        /// BindingContext, the string paths given to the list builders resolve against this view
        /// model through inherited binding context.
        /// </summary>
        MusiquesViewModel _viewModel;
        public MusiquesPage()
        {
            InitializeComponent();
            // The same instance becomes both the field and the BindingContext, so the page's
            // bindings and the code below read one shared view model.
            BindingContext = _viewModel = new MusiquesViewModel();
            // Builds the genre collections before BuildMusikInterface runs, because that method
            // reads them through GetGenresCollections. Moving this call below the build would
            // leave the genre rows without their data.
            _viewModel.BuildGenresLists();

            // Holds only the activity indicator, so it stays above the scroll view and does not
            // scroll away with the carousels.
            StackLayout principallayout = new StackLayout();
            ActivityIndicator activity = new ActivityIndicator { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // Both visibility and spinning follow IsBusy, so the indicator takes up no visible
            // space and stops once the view model clears the flag.
            activity.SetBinding(IsVisibleProperty, "IsBusy");
            activity.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            principallayout.Children.Add(activity);
            StackLayout mainstacklayout = new StackLayout();

            // The connection flag is read only here, at construction. When offline,
            // mainstacklayout stays empty and the page shows just the indicator. Nothing in this
            // page rebuilds the carousels if the flag changes later.
            if (!App.OutOfConnexion)
            {
                // The layout is passed by ref, but BuildMusikInterface only adds children to it
                // and never replaces it, so the same instance then goes into the scroll view.
                BuildMusikInterface(ref mainstacklayout);
            }
            ScrollView scrollview = new ScrollView();
            scrollview.Content = mainstacklayout;
            StackLayout finalstack = new StackLayout();
            finalstack.Children.Add(principallayout);
            finalstack.Children.Add(scrollview);
            // Replaces the page content in one step with the indicator stack followed by the
            // scrolling carousels.
            Content = finalstack;
            // Copied once, so a later change to the view model's Title does not update the page
            // title from here.
            Title = _viewModel.Title;
        }
        /// <summary>
        /// Builds a titled horizontal carousel over a given collection, using wide 160 by 80 purple
        /// frames, each with a cover image, a play icon and a badge. The row is 152 high, taller
        /// than the 122 of the square-cover rows, to fit the wider frames.
        /// </summary>
        protected StackLayout BuildHorizontalLongRectangleTitresList(string titre, ObservableCollection<Titre> titres)
        {
            StackLayout vertilayout = new StackLayout();
            vertilayout.Margin = new Thickness(20, 5, 0, 0);
            Label lbltitre = new Label { Text = titre, LineBreakMode = LineBreakMode.NoWrap, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            lbltitre.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
            vertilayout.Children.Add(lbltitre);
            // The collection is assigned directly rather than bound, so the carousel follows this
            // exact instance. Items added to or removed from the ObservableCollection appear, but
            // swapping in a different collection does not.
            CollectionView collectionView = new CollectionView
            {
                ItemsSource = titres,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HeightRequest = 152
                
            };


            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                // The negative padding and the negative top margins on the icons below shift the
                // overlays up over the cover image inside the frame instead of stacking them
                // underneath it.
                StackLayout horilayout = new StackLayout { Padding=new Thickness(-45,-20,0,0),HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center };
                Frame frame = new Frame { BackgroundColor = Color.FromHex("#740897"), HeightRequest = 80, WidthRequest = 160,HorizontalOptions=LayoutOptions.Center,VerticalOptions=LayoutOptions.Center, CornerRadius = 10 };
               // The cover image type depends on the platform. Android and UWP use the
               // FFImageLoading cached image, iOS uses a plain Image. On any other platform no
               // image and no tap gesture are added, so the item shows only its icons and cannot
               // be tapped.
               if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
                {
                    FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
                    {
                        WidthRequest = 512,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                   
                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    // The "." binding makes the tapped item itself the CommandParameter.
                    // OnTappedTelrovoItem reads it back from the first gesture recognizer.
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    Image image = new Image
                    {
                        WidthRequest = 512,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image); 
                }
                // The play icon is placed by margin alone. For example, a top margin of -105 lifts
                // this 50 high icon up over the cover, and the vintage badge's -55 lifts it up
                // beside it.
                Image iconeMusik = new Image { Source = ImageSource.FromFile("musikplay.png"),  HeightRequest = 50,  HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start,  Margin = new Thickness(30, -105, 0, 0) };
                Image iconeVintage =new Image { Source = ImageSource.FromFile("vintage.png"),  HeightRequest = 50,  HorizontalOptions = LayoutOptions.End,VerticalOptions = LayoutOptions.Start,  Margin = new Thickness(0, -55, 20, 0) };
                // The vintage badge shows only for items whose OnWorldPlaform property is true.
                // The path is resolved against each item, not against the view model.
                iconeVintage.SetBinding(IsVisibleProperty, "OnWorldPlaform");
                horilayout.Children.Add(iconeMusik);
                horilayout.Children.Add(iconeVintage);
                StackLayout slmain = new StackLayout { Margin = 4 };
                frame.Content = horilayout;
                
                slmain.Children.Add(frame);
                return slmain;
            });
            vertilayout.Children.Add(collectionView);
            return vertilayout;
        }
        /// <summary>
        /// Builds a square-cover carousel whose ItemsSource is bound to the view model property
        /// named by listbinding. Unlike the overload taking a collection, it follows the property
        /// if the view model replaces the list and raises a change notification for it.
        /// </summary>
        protected StackLayout BuildHorizontalSimpleTitresList(string titre, string listbinding)
        {
            StackLayout vertilayout = new StackLayout();
            vertilayout.Margin = new Thickness(20, 5, 0, 0);
            Label lbltitre = new Label { Text = titre, LineBreakMode = LineBreakMode.NoWrap, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            lbltitre.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
            vertilayout.Children.Add(lbltitre);

            CollectionView collectionView = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HeightRequest = 122

            };
            // An unknown path leaves ItemsSource unset, which shows a header with an empty row
            // rather than throwing.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, listbinding,BindingMode.Default);
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                // The -50 margin on every side lets the 100 wide image spill past the 50 by 50
                // frame. IsClippedToBounds on the frame then crops it to the rounded square.
                StackLayout horilayout = new StackLayout { Margin=new Thickness(-50),HorizontalOptions = LayoutOptions.Center, VerticalOptions=LayoutOptions.Center};
                // The shadow is turned off here and in the other square-cover templates, unlike
                // the genre chips, which keep theirs.
                Frame frame = new Frame { HeightRequest = 50, WidthRequest = 50, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, CornerRadius = 10,HasShadow=false,IsClippedToBounds=true };
                if(Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
                {
                    FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
                    {
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image);
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    Image image = new Image
                    {
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image);
                }
                // The offsets differ from the wide-card template (10 and -50 instead of 30 and
                // -105) to place the icons over the smaller square frame.
                Image iconeMusik = new Image { Source = ImageSource.FromFile("musikplay.png"), HeightRequest = 50, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(10, -50, 0, 0) };
                Image iconeVintage = new Image { Source = ImageSource.FromFile("vintage.png"), HeightRequest = 50, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, -57, 10, 0) };
                iconeVintage.SetBinding(IsVisibleProperty, "OnWorldPlaform");
                horilayout.Children.Add(iconeMusik);
                horilayout.Children.Add(iconeVintage);
                StackLayout slmain = new StackLayout { Margin = 4 };
                frame.Content = horilayout;
                slmain.Children.Add(frame);
                return slmain;
            });
            vertilayout.Children.Add(collectionView);
            return vertilayout;
        }
        /// <summary>
        /// Same square-cover template as the string overload, but over a fixed collection.
        /// BuildMusikInterface uses it for each genre row, whose collections come from the view
        /// model's dictionary rather than from named properties.
        /// </summary>
        protected StackLayout BuildHorizontalSimpleTitresList(string titre, ObservableCollection<Titre> titres)
        {
            StackLayout vertilayout = new StackLayout();
            vertilayout.Margin = new Thickness(20, 5, 0, 0);
            Label lbltitre = new Label { Text = titre, LineBreakMode = LineBreakMode.NoWrap, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            lbltitre.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
            vertilayout.Children.Add(lbltitre);
            CollectionView collectionView = new CollectionView
            {
                ItemsSource = titres,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HeightRequest = 122

            };


            // This template repeats the string overload's template, so changes to the cover layout
            // or the tap handling need to be made in both.
            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout horilayout = new StackLayout { Margin = new Thickness(-50), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
                Frame frame = new Frame { HeightRequest = 50, WidthRequest = 50, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, CornerRadius=10,HasShadow=false, IsClippedToBounds=true };
                               if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
                {
                    FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
                    {
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image);
                                  }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    Image image = new Image
                    {
                        WidthRequest = 100,
                        HorizontalOptions = LayoutOptions.StartAndExpand
                    };
                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    horilayout.Children.Add(image);
                }
                Image iconeMusik = new Image { Source=ImageSource.FromFile("musikplay.png"),HeightRequest=50 ,HorizontalOptions=LayoutOptions.Start,VerticalOptions=LayoutOptions.Start,Margin=new Thickness(10,-50,0,0)};
                Image iconeVintage = new Image { Source = ImageSource.FromFile("vintage.png"), HeightRequest = 50, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, -57, 10, 0) };
                iconeVintage.SetBinding(IsVisibleProperty, "OnWorldPlaform");
                horilayout.Children.Add(iconeMusik);
                horilayout.Children.Add(iconeVintage);
                StackLayout slmain = new StackLayout { Margin = 4 };
                frame.Content = horilayout;
                slmain.Children.Add(frame);
                return slmain;
            });
            vertilayout.Children.Add(collectionView);
            return vertilayout;
        }

        /// <summary>
        /// Builds a titled carousel of rounded text chips, one per genre, showing each genre's
        /// Name. The template adds no gesture recognizer, so these chips do not navigate.
        /// </summary>
        protected StackLayout BuildHorizontalGenresList(string titre, List<Genre> genres)
        {
            StackLayout vertilayout = new StackLayout();
            vertilayout.Margin = new Thickness(20, 5, 0, 0);
            Label lbltitre = new Label { Text = titre, LineBreakMode = LineBreakMode.NoWrap, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            lbltitre.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
            vertilayout.Children.Add(lbltitre);
            CollectionView collectionView = new CollectionView
            {
                ItemsSource = genres,
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HeightRequest = 122
            };


            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout slmain = new StackLayout { Margin = 4 };

                Frame frame = new Frame { HasShadow=true, HeightRequest = 30, WidthRequest = 100, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Azure, CornerRadius = 15 };
                // The fixed black TextColor is replaced right after by the theme color: black in
                // light mode, white in dark mode.
                Label title = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin=new Thickness(-10) };
                title.SetAppThemeColor(
                    Label.TextColorProperty,
                    Color.Black,
                    Color.White);
                title.SetBinding(Label.TextProperty, "Name");
                frame.Content = title;
                slmain.Children.Add(frame);
                return slmain;
            });

            vertilayout.Children.Add(collectionView);
            return vertilayout;
        }

        /// <summary>
        /// Builds the artist carousel from the view model property named by bindinglist. Each item
        /// is a round-cornered clipped frame with the artist image and the name under it. The row
        /// is 200 high to hold both the 100 high frame and the label.
        /// </summary>
        protected StackLayout BuildHorizontalArtistesList(string titre, string bindinglist)
        {
            StackLayout vertilayout = new StackLayout();
            vertilayout.Margin = new Thickness(20, 5, 0, 0);
            Label lbltitre = new Label { Text = titre, LineBreakMode = LineBreakMode.NoWrap, FontAttributes = FontAttributes.Bold, FontSize = 18 };
            lbltitre.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
            vertilayout.Children.Add(lbltitre);
            CollectionView collectionView = new CollectionView
            {
                ItemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                HeightRequest = 200
            };
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, bindinglist, BindingMode.Default);




            collectionView.ItemTemplate = new DataTemplate(() =>
            {
                StackLayout slmain = new StackLayout { Margin = 4 };
                // The image becomes the frame's content directly, with no overlay icons. Its -20
                // margin lets it fill the clipped frame past the edges.
                Frame frame = new Frame { HeightRequest = 100, WidthRequest = 100, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Azure, CornerRadius = 68.75f, HasShadow = false, IsClippedToBounds = true };
               if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
                {
                    FFImageLoading.Forms.CachedImage image = new FFImageLoading.Forms.CachedImage
                    {
                        WidthRequest = 512,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Margin =new Thickness(-20)
                    };

                    image.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    // The tap gesture sits on the image, so on platforms outside the two branches
                    // the frame stays empty and the artist cannot be opened.
                    frame.Content = image;
                }
                else if(Device.RuntimePlatform == Device.iOS)
                {
                    Image image = new Image
                    {
                        WidthRequest = 512,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(-20)
                    };

                    image.SetBinding(Image.SourceProperty, "ImageUrl");
                    TapGestureRecognizer tap = new TapGestureRecognizer();
                    tap.Tapped += OnTappedTelrovoItem;
                    tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                    image.GestureRecognizers.Add(tap);
                    frame.Content = image;
                }
               
                // The label sits under the frame in slmain rather than inside it, so the frame's
                // clipping does not cut the name.
                Label title = new Label { TextColor = Color.Black, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, 0) };
                title.SetAppThemeColor(
                   Label.TextColorProperty,
                   Color.Black,
                   Color.White);
                title.SetBinding(Label.TextProperty, "Name");
                slmain.Children.Add(frame);
                slmain.Children.Add(title);
                return slmain;

            });

            vertilayout.Children.Add(collectionView);
            return vertilayout;
        }

        /// <summary>
        /// Construit l'interface pour l'application avec les collections de titres récents, plusEcoutées des 7 derniers jours, les originaux de WilkaÏ, les coups de coeurs des artistes 
        /// Les titres triés ensuite par genres musicaux.
        /// </summary>
        protected void BuildMusikInterface(ref StackLayout mainstacklayout)
        {
            
            
            // The cast requires the view model's DataStore to be a MockDataStore. Any other store
            // type throws InvalidCastException here, during page construction.
            MockDataStore datastore = (MockDataStore)_viewModel.DataStore;
            
            // The order of these calls sets the order of the rows on screen: most played, recent,
            // originals, artists, then the genre rows.
            StackLayout plusecoutees = BuildHorizontalSimpleTitresList("Les plus écoutées ces 7 derniers jours", "PlusEcouteesList");
            mainstacklayout.Children.Add(plusecoutees);
            // Each string argument must match a property name on the view model, since these
            // strings are used as binding paths.
            StackLayout recents = BuildHorizontalSimpleTitresList("Musiques récentes", "TitresRecents");
            mainstacklayout.Children.Add(recents);
            StackLayout telrovoMusikOriginals = BuildHorizontalSimpleTitresList("Wilkaï Musik Originals", "TelrovoMusikOriginals");
            mainstacklayout.Children.Add(telrovoMusikOriginals);
            StackLayout artistes = BuildHorizontalArtistesList("Vous devriez les encourager", "ArtistesList");
            mainstacklayout.Children.Add(artistes);

           // Genre rows follow the dictionary's enumeration order, which Dictionary does not
           // guarantee to match insertion order.
           Dictionary<string,ObservableCollection<Titre>> genresWithTitres = _viewModel.GetGenresCollections();
            
            foreach(KeyValuePair< string, ObservableCollection<Titre>> keyValuePair in genresWithTitres)
            {
                ObservableCollection<Titre> titres = keyValuePair.Value;
                // A genre with a null collection gets no row at all. An empty collection still
                // gets a header over an empty carousel.
                if (titres != null)
                {
                    StackLayout genretitres = BuildHorizontalSimpleTitresList(keyValuePair.Key, titres);
                    mainstacklayout.Children.Add(genretitres);
                }
            }
        }

        /// <summary>
        /// Works out where a tapped cover leads. The item is read from the tap's CommandParameter.
        /// A Titre with exactly one piste opens TitrePage, one with several opens PlaylistPage, and
        /// an Artiste opens ArtistePage. For example, a Titre with Id 7 and 3 pistes gives
        /// "PlaylistPage?TitreId=7". As an async void handler, it catches every exception itself
        /// and shows it in an alert.
        /// </summary>
        protected async void OnTappedTelrovoItem(object sender,EventArgs e)
        {
            try
            {
                // The sender is the image that the templates attached the tap to. Each image gets
                // exactly one recognizer, so index 0 is that tap.
                View image = (View)sender;
                TapGestureRecognizer gestureReco = (TapGestureRecognizer)image.GestureRecognizers[0];
                // A parameter that is not a TelrovoItem throws InvalidCastException here, which
                // ends in the catch alert below.
                TelrovoItem item = (TelrovoItem)gestureReco.CommandParameter;
                // An item that is neither a Titre nor an Artiste keeps this empty route and still
                // reaches GoToAsync.
                string route = "";
                // A null parameter, such as an item not yet bound, ends the handler without
                // navigation or alert.
                if (item != null)
                {
                    // The check compares exact types, so an object of a class derived from Titre
                    // or Artiste matches neither branch.
                    if (item.GetType() == typeof(Titre))
                    {
                        Titre titre = (Titre)item;
                        // A pistes count of 1 goes to the single-title page. Counts above 1 go to
                        // the playlist branch below. A null list or a count of 0 is read as
                        // loading that has not finished.
                        if (titre.GetPistes() != null && titre.GetPistes().Count == 1)
                        {
                            route = "TitrePage?TitreId=" + item.Id;
                        }
                        else if (titre.GetPistes() != null && titre.GetPistes().Count > 1)
                        {
                            route = "PlaylistPage?TitreId=" + item.Id;
                        }
                        else
                        {
                           // Returning here skips navigation, so the user can tap again once the
                           // pistes are loaded.
                           UserDialogs.Instance.Alert("Le chargement du titre en tache de fond n'est pas terminé. Veuillez réessayer");
                            return;
                        }
                    }
                    else if (item.GetType() == typeof(Artiste))
                    {
                        route = "ArtistePage?ArtisteId=" + item.Id;
                    }
                    // Navigation errors, including a rejected route, are thrown from this await
                    // and caught below.
                    await Shell.Current.GoToAsync(route);
                       
                }
               
            }
            catch (Exception ex)
            {
                // The alert shows the page name as its title and the raw exception message as its
                // text.
                await DisplayAlert("MusiquesPage", ex.Message, "Ok");
            }
        }
    
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs after the base handler, so the view model's own appearing logic, such as any
            // loading behind IsBusy, starts each time the page is shown.
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Passes disappearance on to the view model after the base handler, mirroring
            // OnAppearing.
            _viewModel.OnDisappearing();
        }
    }
}
