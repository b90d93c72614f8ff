/*
 * Shows the signed-in user's profile, account balance and streaming-plan dates, and runs a
 * transfer from that balance to a mobile-money number. The constructor copies the current user's
 * fields, then blocks on the store for the balance and the plan, and replaces a failed balance
 * read with fallback text. OnCashInCommand takes the user's stored phone or prompts for one, asks
 * for an amount and checks it against a fresh balance, then calls the transfer service. On the
 * RequestHasNotBeenHandledCode result it records a negative journal entry and refreshes the
 * displayed balance. The page reference is kept so the commands can show prompts and alerts.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Musik.Services;
using Musik.Models;
using Musik.Views;
using IxtaRo.Models;
using Xamarin.Essentials;
using IxtaRo.Services;

using Xamarin.Forms;
using IxtaRo.ViewModels;
using Debug = System.Diagnostics.Debug;

namespace Musik.ViewModels
{
    public class ParametresViewModel : TelrovoBaseViewModel
    {
        /// <summary>
        /// Page used for DisplayPromptAsync and DisplayAlert in the cash-in flow; the commands show
        /// every prompt through it.
        /// </summary>
        private ParametresPage _page;
        private string _email;
        private string _profil;
        private string _name;

        public string Email
        {
            get => _email; set
            {
                SetProperty(ref _email, value);
            }
        }


        public string Profil
        {
            get => _profil;
            set
            {
                SetProperty(ref _profil, value);
            }
        }

        public string Name
        {
            get => _name; set
            {
                SetProperty(ref _name, value);
            }
        }
        private string _SoldeTelrovoMoney;
        public string SoldeTelrovoMoney
        {
            get => _SoldeTelrovoMoney;
            set
            {
                SetProperty(ref _SoldeTelrovoMoney, value);
            }
        }
        public string _ForfaitDates;
        public string ForfaitDates
        {
            get => _ForfaitDates;
            set
            {
                SetProperty(ref _ForfaitDates, value);
            }
        }
        public Xamarin.Forms.Command OpenWebCommand { get; }
        public Xamarin.Forms.Command CashInCommand { get; }
        public Xamarin.Forms.Command SoldeDetailTelrovoMoney { get; }

        public ParametresViewModel(ParametresPage page)
        {
            MockDataStore ds = (MockDataStore)DataStore;
            _page = page;
            Title = "Paramètres";
            OpenWebCommand = new Xamarin.Forms.Command(async () => await Browser.OpenAsync("https://www.musicapp.example/confidentialite"));
            CashInCommand = new Xamarin.Forms.Command(OnCashInCommand);
            SoldeDetailTelrovoMoney = new Xamarin.Forms.Command(OnSoldeDetailTelrovoMoney);


            if (TelrovoDataStore.CurrentUser != null)
            {
                Profil = TelrovoDataStore.CurrentUser.Profil;
                Email = TelrovoDataStore.CurrentUser.Email;
                Name = TelrovoDataStore.CurrentUser.Name;
            }







            string solde_wm;
            try
            {
                // Wait rethrows a store failure as an AggregateException, which the catch turns
                // into the unavailable text. "{0:0.##}" keeps up to two decimals with the current
                // culture's separator. For example, 1500.5 becomes "1500.5 FCFA" and 1500 becomes
                // "1500 FCFA".
                Task<double> task1 = Task.Run(async () => await ds.GetCurrentUserSolde());
                task1.Wait();
                solde_wm = String.Format("{0:0.##} FCFA", task1.Result);
            }
            catch (Exception)
            {
                solde_wm = "Solde indisponible";
            }
            StreamingForfait streamingForfait = null;
            if (TelrovoDataStore.CurrentUser != null)
            {
                // The plan is queried only for a signed-in user. Unlike the balance read, this
                // call has no try/catch around it, so its exception leaves the constructor.
                Task<StreamingForfait> task2 = Task.Run(async () => await ds.GetStreamingForfait(TelrovoDataStore.CurrentUser.Id));
                task2.Wait();
                streamingForfait = task2.Result;
            }

            if (streamingForfait != null)
            {
                // Produces two lines, the start value and then the end value, each converted with
                // its own ToString.
                ForfaitDates = "Du " + streamingForfait.Start.ToString() + "\nAu " + streamingForfait.End.ToString();
            }
            else
            {
                ForfaitDates = "Pas de forfait identifié";
            }


            SoldeTelrovoMoney = solde_wm;

        }


        /// <summary>
        /// Opens the journal page modally; nothing happens without a signed-in user.
        /// </summary>
        protected async void OnSoldeDetailTelrovoMoney()
        {
            if (TelrovoDataStore.CurrentUser != null)
            {
                await Application.Current.MainPage.Navigation.PushModalAsync(new IxtaRo.Views.JournalPage());
            }
        }

        protected async void OnCashInCommand()
        {
            MockDataStore ds = (MockDataStore)DataStore;
            TelrovoUser user = TelrovoDataStore.CurrentUser;
            // With a stored phone, msisdn is its prefix followed by its number. Otherwise both
            // operands are null and the concatenation gives an empty string.
            TelrovoPhone phone = user?.GetDefaultPhoneMoney(PhoneOperator.AirtelCongo);
            string msisdn = phone?.Indicatif + phone?.PhoneNumber;
            if (user != null)
            {

                // Without a stored number, the user is prompted again and again until the input is
                // accepted or cancelled.
                if (phone == null)
                {
                    bool NotOK = true;
                    do
                    {
                        var result = await _page.DisplayPromptAsync("Saisissez votre numéro Airtel Money", "exemple : 051234567", "OK", "Annuler");
                        // Cancelling the prompt gives null; the modal is popped and the whole
                        // command ends.
                        if (result == null)
                        {
                            await Application.Current.MainPage.Navigation.PopModalAsync();
                            return;
                        }
                        // The input is accepted only when it is exactly nine digits starting with
                        // "04" or "05". For example, "051234567" becomes msisdn "242051234567";
                        // anything else shows the retry alert and loops. The continue jumps to the
                        // while test, which now ends the loop, so the alert is skipped on success.
                        if (result.Length == 9)
                        {
                            if (result.All(Char.IsDigit))
                            {
                                if (result.StartsWith("04") || result.StartsWith("05"))
                                {
                                    msisdn = "242" + result;
                                    NotOK = false;
                                    continue;
                                }
                            }
                        }

                        await _page.DisplayAlert("Wilkaï Musik", "Merci de bien saisir votre numéro airtel money", "Recommencez");

                    } while (NotOK);
                }
                AirtelMoney airtel = new AirtelMoney();
                Random rnd = new Random();
                DateTime date = DateTime.Now;
                // Joins a random non-negative int with the year, month and day, none zero-padded,
                // so month 3 and day 5 contribute "35". The same id is later written to the
                // journal.
                string transacID = "WMP" + rnd.Next() + "." + date.Year + date.Month + date.Day + ".CI";
                var result3 = await _page.DisplayPromptAsync("Saissez le montant du transfert sans la monnaie", "50 FCFA au minimum", "OK", "Annuler");
                if (result3 != null)
                {
                    // Parsing uses the current culture; input that is not a number shows an alert
                    // and stops the command.
                    if (!Double.TryParse(result3, out double dmontant))
                    {
                        await _page.DisplayAlert("Wilkaï Musik", "Merci de bien saisir le montant du transfert", "OK");
                        return;
                    }
                    // The fee is zero, so the check below compares the balance with the amount
                    // alone.
                    double fmomocom = 0.00;
                    double paiement = dmontant;
                    // The string is rounded to at most two decimals and always uses a dot. For
                    // example, 75.456 becomes "75.46", or "75,46" first under a comma culture and
                    // then "75.46".
                    string amount = String.Format("{0:0.##}", paiement);
                    amount = amount.Replace(",", ".");

                    double solde;
                    try
                    {
                        // The balance is read again rather than taken from the displayed text, so
                        // the check uses the store's current figure. A failure shows its message
                        // and stops.
                        solde = await ds.GetCurrentUserSolde();
                    }
                    catch (Exception ex)
                    {
                        await _page.DisplayAlert("Wilkaï Musik", "Erreur " + ex.Message, "OK");
                        return;
                    }
                    // Both limits must hold. With a balance of 100, an amount of 60 passes, 40
                    // fails the minimum and 150 fails the balance. Because the minimum is tested
                    // first in the else-if, an amount under 50 reports the minimum even when it
                    // also exceeds the balance.
                    if (solde >= dmontant + fmomocom && dmontant >= 50)
                    {
                        var resultairtel = await airtel.CashIn(TelrovoDataStore.WebClient, MockDataStore.AirtelLogin, MockDataStore.AirtelPassword, transacID, amount, msisdn);
                        // The key is compared with HttpResponseCode values. Any other key shows
                        // the service's own message taken from Value.
                        switch (resultairtel.Key)
                        {
                            case (int)HttpResponseCode.PendingSecurityValidationCode:

                                await _page.DisplayAlert("Wilkaï Musik", "Vous devez faire un transfert d'un montant supérieur. Veuillez vous rapprocher d'Airtel le cas échéant", "OK");
                                break;
                            case (int)HttpResponseCode.AuthorizationReturnedCode:
                                await _page.DisplayAlert("Wilkaï Musik", "Il y a un problème temporaire d'autorisation chez Airtel. Veuillez réessayer plus tard l'opération", "OK");
                                break;
                            // Only this result records the debit: a journal entry of minus the
                            // amount under transacID, then a fresh balance read and display. A
                            // failure in these steps only shows an alert.
                            case (int)HttpResponseCode.RequestHasNotBeenHandledCode:
                                try
                                {
                                    await ds.AddUserJournal(TelrovoDataStore.CurrentUser, transacID, "Transfert Wilkaï Money vers +" + msisdn, -paiement, date);
                                    await _page.DisplayAlert("Wilkaï Musik", "Votre transaction a été prise en compte", "OK");
                                    solde = await ds.GetCurrentUserSolde();
                                    SoldeTelrovoMoney = String.Format("{0:0.##} FCFA", solde);
                                }
                                catch (Exception ex)
                                {
                                    await _page.DisplayAlert("Wilkaï Musik", "Erreur " + ex.Message, "OK");
                                }
                                break;
                            default:
                                await _page.DisplayAlert("Airtel Money", resultairtel.Value, "OK");
                                break;
                        }
                    }
                    else if (dmontant < 50)
                    {
                        await _page.DisplayAlert("Wilkaï Musik", "Le montant saisi est inférieur à 50 FCFA", "OK");
                    }
                    else
                    {
                        await _page.DisplayAlert("Wilkaï Musik", "Le montant saisi est supérieur au solde", "OK");
                    }
                }

            }
        }
    }
}
