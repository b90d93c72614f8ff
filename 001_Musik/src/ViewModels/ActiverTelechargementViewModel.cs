/*
 * Lets the user pay for downloading one track with Airtel Money. Once the payment is validated, it
 * journals the purchase and starts the download in the background. The constructor stores the
 * track, page, price and Airtel credentials and binds a parameterless command, so the price is
 * fixed when the view model is created. OnActiveAirtelForfait finds the payer's number, asks for a
 * cash-out, waits for validation, then records and starts the download. MessageAlert reports each
 * stage to the bound page, and IsBusy is set around the payment.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Musik.Models;
using Musik.Services;
using Musik.Views;

using IxtaRo.Services;
using IxtaRo.Models;

using Xamarin.CommunityToolkit.Helpers;

/// @file ActiverTelechargementViewModel.cs
namespace Musik.ViewModels
{
    /**
     * ActiverTelechargementViewModel
     * @extends MusikBaseViewModel
     * */
    class ActiverTelechargementViewModel: MusikBaseViewModel
    {

        /**
         * Attribut definition
         * @{
         * */
        private string _activeimageurl;
        /// <summary>
        /// The page that hosts every prompt and alert shown by the handler.
        /// </summary>
        private ActiverTelechargementPage _page;
        /// <summary>
        /// The only constructor passes null here, so only _titre identifies what is bought.
        /// </summary>
        private Piste _piste;
        private Titre _titre;
        /// <summary>
        /// Credentials passed unchanged to CashOut.
        /// </summary>
        private string _login;
        private string _password;
        private double _Amount;
        private string _airtelstring;
        private string _MessageAlert; 
        /** @} */// end of Attribut definition

        /**
         * @publicsection
         * */
        /**
         * @{
         * */
        /// Modifie ou retourne l'url de l'image représentant l'état du compte utilisateur     
        public string ActiveImageUrl { get => _activeimageurl; set => SetProperty(ref _activeimageurl, value); }
        /// Modifie ou retourne le montant du forfait    
        public double Amount { get => _Amount; set => SetProperty(ref _Amount, value); }
        /// Modifie ou retourne le numéro de téléphone pour l'operateur mobile
        public string AirtelString { get => _airtelstring; set => SetProperty(ref _airtelstring, value); }
        /// Modifie ou retourne le message d'alert à delivrer à l'utilisateur
        public string MessageAlert { get => _MessageAlert; set => SetProperty(ref _MessageAlert, value); }

        /**
         * @brief objet ICommand expose pour payer le téléchargement via l'operateur Airtel money.
         *
         * Utilisation : ActiveForfaitAirtelCommand
         * 
         * */
        public Command ActiveForfaitAirtelCommand { get; set; }
        /** @} */ // end of public Methods Interfaces

        /// @privatesection
        ///  Constructeur de la classe ActiverTelechargementViewModel
        private void ActiverTelechargementCommonConstruct(Piste piste, Titre titre, ActiverTelechargementPage page, double cout)
        {
            _page = page;
            _piste = piste;
            _titre = titre;
            // The backing field is assigned directly, so no change notification is raised for
            // Amount during construction.
            _Amount = cout;
           
            // The command takes no parameter, so the charged amount always comes from _Amount, set
            // by the constructor.
            ActiveForfaitAirtelCommand = new Command(OnActiveAirtelForfait);
        }
        
        /**
         * @brief Constructeur de la classe ActiverTelechargementViewModel
         *
         * @param titre : models
         *
         * @param page : Page contenant l'affichage
         *
         * @param cout: cout de téléchargement du titre
         *
         * Utilisation : 
         * */
        public ActiverTelechargementViewModel(Titre titre, ActiverTelechargementPage page, double cout, string airtel_login, string airtel_password)
        {
            // titre must not be null, because its ImageUrl and Name are both read here.
            ActiveImageUrl = titre.ImageUrl;
            _login = airtel_login;
            _password = airtel_password;
            ActiverTelechargementCommonConstruct(null, titre, page, cout);
            // The {0:#.00} format always shows two decimals in the current culture, so 1500
            // appears as 1500.00 or 1500,00.
            MessageAlert = "Pour télécharger le titre " + titre.Name + string.Format(", nous vous conseillons d'avoir {0:#.00} XAF dans votre porteuille mobile", cout);
        }

        /** @endcond */// end of pravatesection

        /// Payer le téléchargement du titre
        protected async void OnActiveAirtelForfait()
        {
            // Cast needed for the MockDataStore members used below, such as Tarifs, AddUserJournal
            // and InsertDownload.
            MockDataStore ds = (MockDataStore)DataStore;
            TelrovoUser user = TelrovoDataStore.CurrentUser;
            TelrovoPhone phone = user?.GetDefaultPhoneMoney(PhoneOperator.AirtelCongo);
            // Gives an empty string when the user has no default Airtel Congo phone.
            string msisdn = phone?.Indicatif + phone?.PhoneNumber;

            // Only a signed-in user can pay. Anyone else gets an alert and nothing is charged.
            if (user != null)
            {
                if(ds.Tarifs != null)
                {
                    if (phone == null)
                    {
                        bool NotOK = true;
                        // L'utilisateur n'a pas de compte AirtelMoney par défaut, il faut probablement fournir son numéro
                        string saisirnumero = "Saisissez votre numéro Airtel Money";
                        MessageAlert = saisirnumero;

                        // Repeats until a valid 9-digit number starting with 04 or 05 is entered.
                        // Cancelling closes the modal page before any charge.
                        do
                        {
                            string result = await _page.DisplayPromptAsync(saisirnumero, "exemple : 051234567", "OK", "Annuler");
                            if(result == null)
                            {
                                await Application.Current.MainPage.Navigation.PopModalAsync();
                                return;
                            }
                            // Si le resultat est correct (9 chiffres, commence par 04 ou 05)
                            if (result.Length == 9 && result.All(char.IsDigit))
                                if (result.StartsWith("04") || result.StartsWith("05"))
                                {
                                    // On ajoute le code pays Congo-Branzaville 242
                                    msisdn = "242" + result;
                                    // For example, 051234567 becomes 242051234567, and continue
                                    // exits the loop without the retry alert.
                                    NotOK = false;
                                    continue;
                                }
                            await _page.DisplayAlert("Sonara Player", "Merci de bien saisir votre numéro airtel money", "Recommencez");
                        } while (NotOK);
                    }
                }
            }
            else
            {
                MessageAlert = "Vous n'êtes pas identifié, alors nous ne pouvons pas engager le téléchargement";
                await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                return;
            }
            AirtelMoney airtel = new AirtelMoney();

            Random r = new Random();
            DateTime date = DateTime.Now;
            // Random number plus unpadded year, month and day between the WMP and .CO markers. It
            // keys the validation wait, the journal entry and the download record.
            string transacID = "WMP" + r.Next().ToString() + "." + date.Year.ToString() + date.Month.ToString() + date.Day.ToString() + ".CO";
            // Keeps at most two decimals and replaces a comma separator with a dot, so 2500.75 is
            // sent as "2500.75" in any culture.
            string transacAmount = string.Format("{0:0.##}", _Amount);
            transacAmount = transacAmount.Replace(",", ".");

            IsBusy = true;
            MessageAlert = "La demande de paiement est en cours. Veuillez attendre la fenêtre Airtel Money pour saisir votre code secret ...";
            // Key 0 is treated as an accepted request with a USSD code in the first 18 characters
            // of Value. Key 98 and all other keys are failures.
            var cashresult = await airtel.CashOut(TelrovoDataStore.WebClient, _login, _password, transacID, transacAmount, msisdn);
            switch (cashresult.Key)
            {
                // Cash out Ok
                case 0:
                    string ussdcode = (cashresult.Value as string).Substring(0,18);
                    // A code with this prefix is reported as a transaction that did not start, and
                    // no download is begun.
                    if (ussdcode.StartsWith("*128*128**PIN#"))
                    {
                        IsBusy = false;
                        MessageAlert = "La transaction avec Airtel Money n'a pas pu démarré pour des raisons inconnues. Veuillez recommencer";
                        await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                    }
                    else
                    {
                        MessageAlert = "Si la fenêtre d'Airtel Money ne s'affiche pas dans les 5 secondes qui suivent, alors saisissez directement dans votre téléphone la séquence suivante :" + ussdcode;
                        // A non-null result is shown as the outcome and stops the purchase. Only
                        // null goes on to recording and download.
                        var res = await airtel.WaitTransactionValidation(TelrovoDataStore.WebClient, transacID);
                        if (res != null)
                        {
                            MessageAlert = res;
                            await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                        }
                        else
                        {
                            MessageAlert = "Veuillez patienter et ne pas fermer la fenêtre, le téléchargement démarre...";

                            try
                            {
                                // One journal line for the full price, labelled with the track
                                // name. Unlike the streaming purchase, no cash entry is written.
                                await ds.AddUserJournal(TelrovoDataStore.CurrentUser, transacID, $"Achat du titre ( {_titre.Name} )", _Amount, date);
                            }
                            catch (Exception ex)
                            {
                                MessageAlert = "La transaction n° " + transacID + " n'a pas pu être enregistrée. Voici le message d'erreur = ' " + ex.Message + " '";
                                await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                                // Leaves the switch without starting the download when the journal
                                // entry fails.
                                break;
                            }
                            // The download runs on a thread-pool task that is not awaited. The
                            // success alert and page closing do not wait for it, and a failure
                            // inside it is not observed here.
                            if (_titre != null)
                                Task.Run(() => { return ds.InsertDownload(transacID, _titre); });

                            IsBusy = false;
                            // Indication pour l'utilisateur
                            await _page.DisplayAlert("Sonara Player", $"Le téléchargement s'est bien engagé avec le numéro de transaction suivant : [{transacID}]", "OK");

                            // Revenir au niveau précédent
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }
                    break;
                // Something wrong happens
                case 98:
                    // This failure path clears IsBusy itself before the alert.
                    IsBusy = false;
                    MessageAlert = "La transaction n° " + transacID + " semble ne pas avoir fonctionné";
                    await _page.DisplayAlert("Sonara Player", "Le téléchargement ne s'est pas bien engagé\nMessage d'erreur = " + cashresult.Value, "OK");
                    break;
                default:
                    // Other keys show the Value text, and IsBusy is cleared after the switch.
                    MessageAlert = "Un erreur s'est produite. Voici le message d'erreur = ' " + cashresult.Value + " '";
                    await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                    break;
            }

            // Final reset that covers every branch, including the journal failure and a non-null
            // validation result.
            IsBusy = false;
        }
        /** @} */ // end of privatesection 
    }
}
