/*
 * Backs the login screen: it holds the typed email and password, signs in through the shared data
 * store, sends password resets and opens sign-up modally. After a successful login, the email and
 * the returned token go to Preferences, and then SetRealMainPage runs. Token is set to "False"
 * before each attempt, so it holds a real token only after a login that returned one. IsBusy
 * blocks a second login while one is running.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using IxtaRo.Services;
using IxtaRo.Views;
using Firebase.Auth;

namespace IxtaRo.ViewModels
{
    /// <summary>
    /// Heading and caption of one onboarding slide; the list is handed on unchanged to the sign-up
    /// page.
    /// </summary>
    public class Onboarding
    {
        public string Heading { get; set; }
        public string Caption { get; set; }
    }

    public class LoginViewModel : TelrovoBaseViewModel
    {
        public List<Onboarding> Onboardings { get; set; }

        public string VideoPubUrl { get; set; }
        public string ImageUrl { get; set; }

        public Command btnLogin { get; }
        public Command btnSignIn { get; }
        public Command ResetPasswordLink { get; }

        /// <summary>
        /// Set only on Android: major version 6 or lower makes IsOldVersion true, and later
        /// versions make IsNewVersion true. On other platforms both stay false.
        /// </summary>
        public bool IsOldVersion { get; set; }

        public bool IsNewVersion { get; set; }

        string _name;
        string _email;
        string _password;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public string Email
        {
            get { return _email; }
            set { SetProperty(ref _email, value); }
        }
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }
        INavigation _navigationPage;

        /// <summary>
        /// Called only after a non-null token has been saved; it does nothing here, so switching
        /// pages depends on a subclass override.
        /// </summary>
        public virtual void SetRealMainPage()
        {
        }

        public LoginViewModel(INavigation navigationPage, List<Onboarding> OnboardingsList, string videopubUrl, string imageUrl, string email)
        {
            Onboardings = OnboardingsList;
            VideoPubUrl = videopubUrl;
            ImageUrl = imageUrl;
            Email = email;

            btnLogin = new Command(OnLoginClicked);
            btnSignIn = new Command(OnSignUpClicked);
            ResetPasswordLink = new Command(OnResetPasswordLink);

            if (Device.RuntimePlatform == Device.Android)
            {
                if (DeviceInfo.Version.Major <= 6)
                {
                    IsOldVersion = true;
                    IsNewVersion = false;
                }
                else
                {
                    IsOldVersion = false;
                    IsNewVersion = true;
                }

            }

           

            _navigationPage = navigationPage;
        }


        public LoginViewModel(INavigation navigationPage, string WebApiKey, List<Onboarding> OnboardingsList, string videopubUrl, string imageUrl, string email)
        {
            Onboardings = OnboardingsList;
            VideoPubUrl = videopubUrl;
            ImageUrl = imageUrl;
            Email = email;



            btnLogin = new Command(OnLoginClicked);
            btnSignIn = new Command(OnSignUpClicked);
            ResetPasswordLink = new Command(OnResetPasswordLink);

            if (Device.RuntimePlatform == Device.Android)
            {
                if (DeviceInfo.Version.Major <= 6)
                {
                    IsOldVersion = true;
                    IsNewVersion = false;
                }
                else
                {
                    IsOldVersion = false;
                    IsNewVersion = true;
                }
             
            }

            _navigationPage = navigationPage;
        }

        async void OnLoginClicked()
        {
            // The cast runs before the busy check and outside the try, so a store of another type
            // throws here. A null DataStore leaves ds null, and the attempt then only resets
            // Token.
            var ds = (TelrovoDataStore)DataStore;
            if (IsBusy)
                return;
            Preferences.Set("Token", "False");
            try
            {
                string token = "";
                // The catch blocks only record the exception. The alert is chosen afterwards from
                // typeEx: 1 for authentication errors, 2 for any other, and 0 when nothing was
                // thrown.
                Exception ex = null;
                int typeEx = 0;
                try
                {
                    IsBusy = true;
                    if (ds != null)
                    {
                        token = await ds.LoginUser (_email, _password);
                        if (token != null)
                        {
                            Preferences.Set("Email", _email);
                            Preferences.Set("Token", token);
                            SetRealMainPage();                            
                        }
                        else
                            await DisplayAlertAsync("Il y a eu une erreur dans le processus d'authentification");
                    }                        
                }
                catch (FirebaseAuthException faex)
                {
                    ex = faex;
                    typeEx = 1;
                }
                catch (Exception e)
                {
                    ex = e;
                    typeEx = 2;
                }

                switch (typeEx)
                {
                    case 1: // FirebaseAuthException
                        // Only Undefined and WrongPassword produce an alert; any other reason ends
                        // the attempt with no message.
                        switch (((FirebaseAuthException)ex).Reason)
                        {
                            case AuthErrorReason.Undefined:
                                await DisplayAlertAsync("Pour une raison inconnue,\nl'identification a échoué !\nVeuillez recommencer svp.");
                                break;
                            case AuthErrorReason.WrongPassword:
                                await DisplayAlertAsync("Mot de passe incorrect");
                                break;
                        }
                        break;
                    case 2:
                        await DisplayAlertAsync("Erreur " + ex.Message);
                        break;
                }

            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Ignored while a login runs; otherwise it pushes the sign-up page modally with the same
        /// onboarding, video and image data.
        /// </summary>
        private async void OnSignUpClicked()
        {
            if (IsBusy)

                return;

            await _navigationPage.PushModalAsync(new SignupPage(Onboardings, VideoPubUrl, ImageUrl));
        }


        /// <summary>
        /// An alert reports that the email was sent once ResetPassword returns, or the error when
        /// the store refuses the address.
        /// </summary>
        private async void OnResetPasswordLink()
        {

            // Uses the email currently in the form; any exception from ResetPassword is shown with
            // its message, and the success alert appears only after the call returns.
            var ds = (TelrovoDataStore)DataStore;
            if (IsBusy)
                return;

            if (ds != null)
            {
                try
                {
                    await ds.ResetPassword(_email);
                    await DisplayAlertAsync("L'email de réinitialisation de votre mot de passe a été envoyé à votre adresse");
                }
                catch (Exception ex)
                {
                    await DisplayAlertAsync("Erreur " + ex.Message);
                }
            }

        }
    }
}
