/*
 * Backs the sign-up form. It checks sex, birth date, name, email, both passwords, their match and
 * password strength, in that order, stopping at the first failure with an alert. When all checks
 * pass, it registers through a new TelrovoDataStore, which returns null on success, "EmailExists"
 * for a duplicate address, or other error text. On success the modal page closes; _isSigningUp
 * blocks repeated taps meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxtaRo.Services;
using IxtaRo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxtaRo.ViewModels
{
    public class SignUpViewModel : TelrovoBaseViewModel
    {
        public List<Onboarding> Onboardings { get; set; }        
        public string VideoPubUrl { get; set; }
        public string ImageUrl { get; set; }
        /// <summary>
        /// Set only on Android by the constructor: major version 6 or lower gives IsOldVersion, and
        /// later versions give IsNewVersion. Elsewhere both stay false.
        /// </summary>
        public bool IsOldVersion { get; set; }
        public bool IsNewVersion { get; set; }
        public Command btnSignUp { get; }

        string _username;
        string _email;
        string _password;
        string _confirmpassword;
        bool _isSigningUp;

        INavigation _navigationPage;

        string _Sexe;
        DateTime _Birthday;

        /// <summary>
        /// Fixed choices for Sexe, which must be non-empty before registration goes ahead.
        /// </summary>
        List<string> _sexeList = new List<string> { "Masculin", "Féminin" };
        public List<string> SexeList { get { return _sexeList; } }



        public SignUpViewModel(INavigation navigationPage, List<Onboarding> OnboardingsList, string videopubUrl, string imageUrl)
        {
            Onboardings = OnboardingsList;
            VideoPubUrl = videopubUrl;
            ImageUrl = imageUrl;


            btnSignUp = new Command(OnSignUpClicked);

            _navigationPage = navigationPage;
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
        }

       

        public string UserName
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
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

        public string ConfirmPassword
        {
            get { return _confirmpassword; }
            set { SetProperty(ref _confirmpassword, value); }
        }

        public string Sexe
        {
            get { return _Sexe; }
            set { SetProperty(ref _Sexe, value); }
        }

        public DateTime Birthday
        {
            get { return _Birthday; }
            set { SetProperty(ref _Birthday, value); }
        }

        private async void OnSignUpClicked(object obj)
        {
            DateTime minDate = new DateTime(1920, 1, 1);
            // 4745 days is 13 × 365 with no leap days counted, so the cutoff lands three or four
            // days short of thirteen calendar years.
            DateTime maxDate = DateTime.Today - new TimeSpan(4745, 0, 0, 0); // < = 13 ans

            if (_isSigningUp)                
                return;

            if (string.IsNullOrEmpty(Sexe))
            {
                await DisplayAlertAsync("Veuillez svp renseigner le champ Sexe");
                return;
            }

            // An unset Birthday keeps DateTime's default, year 1, which falls before minDate and
            // is rejected here.
            if (Birthday < minDate || Birthday > maxDate)
            {
                await DisplayAlertAsync("Veuillez renseigner convenablement votre date de naissance");
                return;
            }

            if (string.IsNullOrEmpty(UserName))
            {
                await DisplayAlertAsync("Veuillez renseigner votre nom");
                return;
            }

            if (string.IsNullOrEmpty(Email))
            {
                await DisplayAlertAsync("Veuillez renseigner votre Email");
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                await DisplayAlertAsync("Veuillez renseigner votre mot de passe");
                return;
            }

            if (string.IsNullOrEmpty(ConfirmPassword))
            {
                await DisplayAlertAsync("Veuillez confirmer votre mot de passe");
                return;
            }

            if (Password != ConfirmPassword)
            {
                await DisplayAlertAsync("Les deux mots de passe sont différents");
                return;
            }
            // For example, "abcdefgh" fails for lacking a digit, "abc1" fails for length, and
            // "abcdefg1" passes.
            if ((Password.Length < 8) || !Password.Any(char.IsDigit))
            {
                await DisplayAlertAsync("Le mot de passe doit faire au moins 8 caractères et contenir au moins un chiffre");
                return;
            }

            try
            {
                _isSigningUp = true;
                // A fresh store is built here instead of the one resolved through DataStore.
                TelrovoDataStore ds = new TelrovoDataStore();
                if (ds != null)
                {
                    var ResponseMessage = await ds.RegisterUser(_username, _email, _password, Sexe, Birthday);
                    if (ResponseMessage == null)
                    {
                        await DisplayAlertAsync("Votre compte a été crée avec succès");
                        // Token is set to "False" as at the start of a login, and popping the
                        // modal returns to the page beneath it.
                        Preferences.Set("Token", "False");
                        await _navigationPage.PopModalAsync();
                    }
                    else if (ResponseMessage == "EmailExists")
                    {
                        await DisplayAlertAsync("Cet Email existe déjà dans la base d'authentification");
                    }
                    else
                    {
                        await DisplayAlertAsync("Nous n'avons pas réussi à créer votre compte { " +  ResponseMessage + " } veuillez recommencer");
                    }
                }
            }

            catch (Exception ex)
            {
                await DisplayAlertAsync("Erreur " + ex.Message);
            }
            finally
            {
                // Cleared in finally, so a refused or thrown registration still allows another
                // attempt.
                _isSigningUp = false;
            }
        }
    }
}
