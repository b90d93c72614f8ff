using MediaManager;
using Musik.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Musik.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TitrePage : ContentPage
    {
        public TitrePage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The casts assume the BindingContext is a TitreViewModel. Any exception is only
            // reported through SentryCapture, so base.OnAppearing still runs.
            try
            {
                ((TitreViewModel)(BindingContext)).UpdateMergedContent();
                ((TitreViewModel)(BindingContext)).UpdatePlayer();
                ((TitreViewModel)(BindingContext)).UpdateCoeurs();
                
                // These subscriptions are added on every appearance of the page.
                CrossMediaManager.Current.PlayingChanged += ((TitreViewModel)(BindingContext)).OnPlayingChanged;
                CrossMediaManager.Current.PositionChanged += ((TitreViewModel)(BindingContext)).VideoPlayer_PositionChanged;
                // Playback is started whenever the page appears, after content, player and likes
                // have been refreshed.
                CrossMediaManager.Current.Play();
            }
            catch (Exception ex)
            {
                (BindingContext as TitreViewModel).SentryCapture("message", ex.Message);
            }

            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            try
            {
                ((TitreViewModel)(BindingContext)).OnTimerElapsed(null,null);
                CrossMediaManager.Current.StopPlayer();
            }
            catch (Exception ex)
            {
                (BindingContext as TitreViewModel).SentryCapture("message", ex.Message);
            }
            base.OnDisappearing();
            
        }
        public void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            string SwitchCategory = ((Switch)sender).Parent.StyleId;

            // A toggle reaches SwitchToggled only while the track is valid and the parent's
            // StyleId equals "Switch".
            if (((TitreViewModel)(BindingContext)).IsTitreValide)
            {
                if (SwitchCategory.Equals("Switch"))
                {
                    ((TitreViewModel)(BindingContext)).SwitchToggled();
               }
            }
         }
    }
}
