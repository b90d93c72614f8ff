/*
 * Lets the user buy a 1-, 7- or 30-day streaming plan with Airtel Money, then records the payment
 * and extends the user's streaming period. The constructor copies the three plan prices from the
 * mock data store and binds a command that takes the chosen price as its parameter.
 * OnActiveAirtelForfait finds the payer's number, asks the AirtelMoney service for a cash-out and
 * waits for validation. It then writes journal and cash entries and moves the end date of the
 * user's StreamingForfait. MessageAlert is rewritten at each stage so the bound page can show
 * progress, and IsBusy is set around the payment call.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.CommunityToolkit.Helpers;
using IxtaRo.Services;
using IxtaRo.Models;
using Musik.Services;
using Musik.Models;




/// @file ActiverForfaitStreamingViewModel.cs
namespace Musik.ViewModels
{
    /**
     * Class ActiverForfaitStreamingViewModel
     * */
    public class ActiverForfaitStreamingViewModel : MusikBaseViewModel
    {
        /**
         * Attribut definition
         * @{
         * */
        private ContentPage _page;
        /// <summary>
        /// Airtel Money credentials, passed unchanged to CashOut and read nowhere else in this
        /// class.
        /// </summary>
        private string _login;
        private string _password;
        private string _activeimageurl;
        private double _Amount;
        private string _airtelstring;
        private string _MessageAlert;
        /// <summary>
        /// Plan prices copied from the tariffs. The handler picks the number of days by comparing
        /// against ds.Tarifs, not against these fields.
        /// </summary>
        private double _UnJour;
        private double _SeptJours;
        private double _TrenteJours;
        /** @} */ // end of attribut definition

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
        /// Modifie ou retourne le tarif journalier du forfait de 1 jour en abonnement
        public double UnJour { get => _UnJour; set => SetProperty(ref _UnJour, value); }
        /// Modifie ou retourne le tarif journalier du forfait de 7 jour en abonnement
        public double SeptJours { get => _SeptJours; set => SetProperty(ref _SeptJours, value); }
        /// Modifie ou retourne le tarif journalier du forfait de 30 jour en abonnement
        public double TrenteJours { get => _TrenteJours; set => SetProperty(ref _TrenteJours, value); }

        /**
         * @brief objet ICommand expose pour souscrire via l'operateur Airtel money a un forfait de 1, 7 ou 30 jours.
         *
         * Utilisation : ActiveForfaitAirtelCommand
         * */
        public Command ActiveForfaitAirtelCommand { get; set; }
        /** @} */ // end of public Methods Interfaces


        /**
         * @brief Constructeur de la classe ActiverForfaitSTreamingViewModel
         *
         * @param page : Page contenant l'affichage
         * 
         * @param imageurl : Chemin vers le fichier image de l'etat du compte
         * @param login: login de connexion pour le paiement mobile
         * @param password : mot de passe de connexion pour le paiement mobile
         *
         * Utilisation : 
         * */
        public ActiverForfaitStreamingViewModel(ContentPage page, string imageurl, string login, string password)
        {
            // DataStore is cast to MockDataStore to reach Tarifs. The cast throws if DataStore
            // holds another type.
            MockDataStore ds = (MockDataStore)DataStore;
            _page = page;
            _login = login;
            _password = password;
            // A null or empty URL keeps the field's previous value. The backing field is assigned
            // directly, so SetProperty raises no change notification here.
            if (!string.IsNullOrEmpty(imageurl))
                _activeimageurl = imageurl;
            // When no tariffs are loaded, the three prices keep their default of 0.
            if (ds.Tarifs != null)
            {
                UnJour = ds.Tarifs.Un;
                SeptJours = ds.Tarifs.Sept;
                TrenteJours = ds.Tarifs.Trente;
            }
            MessageAlert = "Veuillez activer un forfait pour profiter d'une écoute inédite et originale de plusieurs titres.";
            // Command<double> makes the view supply the plan price as the command parameter, which
            // arrives as the handler's argument.
            ActiveForfaitAirtelCommand = new Command<double>(OnActiveAirtelForfait);

        }
        /** @} */// end of publicsection

        /**
         * @privatesection
         * */
        /// Souscrire au forfait de 1, 7 ou 30 jours en utilisant AirtelMoney
        protected async void OnActiveAirtelForfait(double _Amount)
        {
            // The parameter hides the _Amount field, so every use of _Amount below means the price
            // passed by the command.
            MockDataStore ds = (MockDataStore)DataStore;
            TelrovoUser user = TelrovoDataStore.CurrentUser;
            TelrovoPhone phone = user?.GetDefaultPhoneMoney(PhoneOperator.AirtelCongo);
            // With no default phone, both operands are null and the concatenation gives an empty
            // string, which the prompt below must replace.
            string msisdn = phone?.Indicatif + phone?.PhoneNumber;

            // A signed-in user without a default Airtel Congo phone is prompted for a number. A
            // user who has one goes straight to payment.
            if (user != null && phone == null)
            {
                bool NotOK = true;
                // L'utilisateur n'a pas de compte AirtelMoney par défaut, il faut probablement fournir son numéro
                string saisirnumero = "Saisissez votre numéro Airtel Money";
                MessageAlert = saisirnumero;

                // Repeats until a valid number is entered. Cancelling returns null, which closes
                // the modal page and abandons the purchase before any charge.
                do
                {
                    string result = await _page.DisplayPromptAsync(saisirnumero, "exemple : 051234567", "OK", "Annuler");
                    if (result == null)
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
                            // continue jumps to the while test, which now ends the loop and skips
                            // the retry alert. For example, 051234567 passes and becomes
                            // 242051234567, while 061234567 or an 8-digit entry shows the alert
                            // and prompts again.
                            NotOK = false;
                            continue;
                        }
                    await _page.DisplayAlert("Sonara Player", "Merci de bien saisir votre numéro airtel money", "Recommencez");
                } while (NotOK);
            }
            else if (user == null)
            {
                // Without a signed-in user, nothing is charged.
                MessageAlert = "Vous n'êtes pas identifié, alors nous ne pouvons pas activer le forfait";
                await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                return;
            }
            AirtelMoney airtel = new AirtelMoney();

            Random r = new Random();
            DateTime date = DateTime.Now;
            // The ID is WMP, a random non-negative int, a dot, then year, month and day joined
            // without padding, then .CO. The same ID is used for the validation wait, the journal
            // entries, the cash entry and the final message.
            string transacID = "WMP" + r.Next().ToString() + "." + date.Year.ToString() + date.Month.ToString() + date.Day.ToString() + ".CO";
            // Keeps at most two decimals and forces a dot separator whatever the culture. For
            // example, 1500 gives "1500", and 1250.5 gives "1250.5" even where the culture writes
            // "1250,5".
            string transacAmount = string.Format("{0:0.##}", _Amount);
            transacAmount = transacAmount.Replace(",", ".");

            // IsBusy stays true through validation and recording. The reset after the switch
            // clears it on paths that do not.
            IsBusy = true;
            MessageAlert = "La demande de paiement est en cours. Veuillez attendre la fenêtre Airtel Money pour saisir votre code secret ...";
            // Key 0 is treated as an accepted request whose Value text begins with an 18-character
            // USSD code. Key 98 and every other key are reported as failures.
            var cashresult = await airtel.CashOut(TelrovoDataStore.WebClient, _login, _password, transacID, transacAmount, msisdn);
            switch (cashresult.Key)
            {
                // Cash out Ok
                case 0:
                    string ussdcode = (cashresult.Value as string).Substring(0, 18);
                    // A code with this prefix is treated as a transaction that did not start, so
                    // nothing is recorded and the plan is unchanged.
                    if (ussdcode.StartsWith("*128*128**PIN#"))
                    {
                        IsBusy = false;
                        MessageAlert = "La transaction avec Airtel Money n'a pas pu démarré pour des raisons inconnues. Veuillez recommencer";
                        await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                    }
                    else
                    {
                        MessageAlert = "Si la fenêtre d'Airtel Money ne s'affiche pas dans les 5 secondes qui suivent, alors saisissez directement dans votre téléphone la séquence suivante :" + ussdcode;
                        // A non-null result is shown as the outcome and nothing is recorded. Only
                        // a null result continues to recording and activation.
                        var res = await airtel.WaitTransactionValidation(TelrovoDataStore.WebClient, transacID);
                        if (res != null)
                        {
                            MessageAlert = res;
                            await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                        }
                        else
                        {
                            MessageAlert = "Veuillez patienter et ne pas fermer la fenêtre, pendant l'activation du forfait...";

                            try
                            {
                                // Two journal lines of +amount and −amount under the same ID are
                                // written first. Then a cash entry records the share Amount ×
                                // Tarifs.Telrovo / 100, so 1000 at 15 gives 150.
                                await ds.AddUserJournal(TelrovoDataStore.CurrentUser, transacID, "Achat d'un forfait streaming", _Amount, date);
                                await ds.AddUserJournal(TelrovoDataStore.CurrentUser, transacID, "Activation d'un forfait streaming", -_Amount, date);
                                await ds.AddCaisse(TelrovoDataStore.CurrentUser, transacID, "Activation d'un forfait streaming", _Amount * ds.Tarifs.Telrovo / 100.0, date);
                            }
                            catch (Exception ex)
                            {
                                MessageAlert = "La transaction n° " + transacID + " n'a pas pu être enregistrée. Voici le message d'erreur = ' " + ex.Message + " '";
                                await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                                // break leaves the switch, so the plan is not extended when any
                                // recording call throws.
                                break;
                            }
                            // Fetches the user's plan record or creates one. A new record starts
                            // and ends now, so the next test treats it like an expired plan.
                            StreamingForfait streamingForfait = await ds.GetStreamingForfait(TelrovoDataStore.CurrentUser.Id);
                            if (streamingForfait == null)
                            {
                                string UserId = TelrovoDataStore.CurrentUser.Id;
                                streamingForfait = new StreamingForfait { UserId = UserId, Start = date , End = date };
                                await ds.AddAsync(streamingForfait);
                            }
                            // An expired plan restarts from now, while an active one is extended
                            // from its current end, so purchases stack. For example, a plan ending
                            // in 3 days plus a 7-day purchase ends in 10 days.
                            if (streamingForfait.End < date)
                            {
                                streamingForfait.Start = date;
                                streamingForfait.End = date;
                            }
                            int days = 0;
                            // Days are chosen by exact equality with the tariffs. An amount that
                            // matches none leaves 0 days, so End does not move.
                            if (_Amount == ds.Tarifs.Un)
                                days = 1;
                            else if (_Amount == ds.Tarifs.Sept)
                                days = 7;
                            else if (_Amount == ds.Tarifs.Trente)
                                days = 30;
                            TimeSpan duration = new TimeSpan(days, 00, 00, 00);
                            // The artist share Amount × Tarifs.Artiste / 100 is recorded with the
                            // exact window bought, from the old End to the new End. This must be
                            // built before End is advanced on the next line.
                            StreamingAmount streamingAmount = new StreamingAmount { Amount = _Amount * ds.Tarifs.Artiste / 100.0, Date = date, Days = days, Start = streamingForfait.End, End = streamingForfait.End + duration };
                            streamingForfait.End += duration;
                            // The plan is saved before the amount record. The success alert and
                            // page closing come only after both.
                            await ds.UpdateAsync(streamingForfait);
                            await ds.AddAsync(streamingAmount);

                            IsBusy = false;
                            // Indication pour l'utilisateur
                            await _page.DisplayAlert("Sonara Player", "L'activation du forfait s'est bien passé avec la transaction : [" + transacID + "]", "OK");

                            // Revenir au niveau précédent
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                        }
                    }
                    break;
                // Something wrong happens
                case 98:
                    // This failure path clears IsBusy before showing the error.
                    IsBusy = false;
                    MessageAlert = "La transaction n° " + transacID + " semble ne pas avoir fonctionné";
                    await _page.DisplayAlert("Sonara Player", "L'activation du forfait ne s'est pas bien engagé\nMessage d'erreur = " + cashresult.Value, "OK");
                    break;
                default:
                    // Any other key is shown with its Value text. IsBusy is cleared after the
                    // switch.
                    MessageAlert = "Un erreur s'est produite. Voici le message d'erreur = ' " + cashresult.Value + " '";
                    await _page.DisplayAlert("Sonara Player", MessageAlert, "OK");
                    break;
            }

            // Final reset that also covers the recording-failure break and the non-null validation
            // result.
            IsBusy = false;
        }
        /** @} */// end of privateSection
    }
}
