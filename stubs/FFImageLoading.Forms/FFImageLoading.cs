// Stand-in for FFImageLoading (FFImageLoading.Forms): the CachedImage view with its Source, the
// ImageService that keeps the app's configuration (its HttpClient), and CachedImageRenderer.Init.
using System;
using System.Net.Http;
using FFImageLoading.Config;
using Xamarin.Forms;

namespace FFImageLoading.Config
{
    /// <summary>How images are fetched: the HttpClient the app configured.</summary>
    public class Configuration
    {
        public HttpClient HttpClient { get; set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        /// <summary>The configuration given to Initialize; null until then.</summary>
        public Configuration Config { get; private set; }

        public void Initialize(Configuration configuration)
        {
            Config = configuration ?? throw new ArgumentNullException(nameof(configuration));
        }
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>An image view; Source takes an ImageSource, a file name or an address (as in XAML).</summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null,
                propertyChanged: OnSourceChanged);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (Source != null)
                SetInheritedBindingContext(Source, BindingContext);
        }

        static void OnSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var image = (CachedImage)bindable;
            if (newValue is ImageSource source)
                SetInheritedBindingContext(source, image.BindingContext);
            image.InvalidateMeasure();
        }
    }
}

namespace FFImageLoading.Forms.Platform
{
    /// <summary>The Android renderer of CachedImage: Init registers it before the app loads.</summary>
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static bool FastRenderers { get; private set; }

        public static void Init(bool enableFastRenderer)
        {
            IsInitialized = true;
            FastRenderers = enableFastRenderer;
        }
    }
}
