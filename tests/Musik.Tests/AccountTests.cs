/*
 * Drives the app's sign-up, sign-in, password reset and settings pages as a user would, and checks
 * what each leaves behind. A test seeds accounts with AppHarness.SignUp or StoreToken, starts the
 * app with h.Start(), and reaches each view model through the BindingContext of the page that
 * WaitForPage finds shown. It then runs its commands as a tap would. Results are read from the
 * alerts recorded in Phone.Log, from Preferences (the JSON kept in the device folder), from the
 * harness store and from TelrovoDataStore's static state.
 */
using System;
using System.IO;
using System.Linq;
using IxtaRo.Services;
using IxtaRo.ViewModels;
using IxtaRo.Views;
using Musik.Models;
using Musik.ViewModels;
using Musik.Views;
using Stubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace Musik.Tests
{
    public class AccountTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own harness, which
        /// Dispose releases after it.
        /// </summary>
        readonly AppHarness h = new AppHarness();

        public void Dispose() => h.Dispose();

        /// <summary>
        /// Blocks until a LoginPageMusik is the visible page, then casts its binding context; any
        /// other view model there throws InvalidCastException.
        /// </summary>
        static LoginViewModelMusik LoginPage() => (LoginViewModelMusik)AppHarness.WaitForPage<LoginPageMusik>().BindingContext;

        /// <summary>
        /// The newest log entry that starts with "alert:", or null when no alert was shown.
        /// </summary>
        static string LastAlert() => Phone.Log.LastOrDefault(l => l.StartsWith("alert:"));

        /// <summary>
        /// Only the newest alert is checked, and the message is matched inside double quotes, so a
        /// longer alert that merely contains the text does not pass; while no alert exists, the
        /// null from LastAlert compares false and the wait goes on.
        /// </summary>
        static void WaitForAlert(string message) =>
            AppHarness.WaitFor(() => LastAlert()?.Contains("\"" + message + "\"") == true, "alert " + message);

        /// <summary>The login page's "S'enregistrer", then the form filled as the user types it.</summary>
        static SignUpViewModel OpenSignup(string name, string email, string password, string confirm, string sexe, DateTime birthday)
        {
            // The login page's sign-up button opens SignupPage; the fields below are set after it
            // is shown, so they land on that page's own view model.
            LoginPage().btnSignIn.Execute(null);
            var vm = (SignUpViewModel)AppHarness.WaitForPage<SignupPage>().BindingContext;
            vm.UserName = name;
            vm.Email = email;
            vm.Password = password;
            vm.ConfirmPassword = confirm;
            vm.Sexe = sexe;
            vm.Birthday = birthday;
            return vm;
        }

        [Fact]
        public void SignUpCreatesTheAccountAndItsUserAndClosesThePage()
        {
            h.Start();
            var vm = OpenSignup("Ana", "ana@example.com", "secret123", "secret123", "Féminin", new DateTime(1990, 5, 4));

            // The command returns before its work ends, so every check below waits for the page,
            // the alert or the data.
            vm.btnSignUp.Execute(null);

            WaitForAlert("Votre compte a été crée avec succès");
            AppHarness.WaitForPage<LoginPageMusik>();
            // Read back through the harness store, so this proves the user row was written, with
            // the name, sex and birthday typed.
            var user = h.Store.GetUserAsync("ana@example.com").Result;
            Assert.Equal("Ana", user.Name);
            Assert.Equal("Féminin", user.Sexe);
            Assert.Equal(new DateTime(1990, 5, 4), user.Birthday);
            // A second TelrovoDataStore signing in with the typed password proves the account
            // exists in authentication, not only as a user row.
            Assert.NotNull(new TelrovoDataStore().LoginUser("ana@example.com", "secret123").Result);
            // The default here is "", so reading "False" proves the sign-up wrote it: the new
            // account is left signed out.
            Assert.Equal("False", Preferences.Get("Token", ""));
        }

        /// <summary>
        /// Each row breaks one field or rule and expects its own alert: an empty sex, a birth year
        /// of 1919, an empty name, email, password or confirmation, mismatched passwords, a
        /// password shorter than 8 characters or without a digit, a malformed email and an email
        /// already registered.
        /// </summary>
        [Theory]
        [InlineData("", "Ana", "ana@example.com", "secret123", "secret123", 1990, "Veuillez svp renseigner le champ Sexe")]
        [InlineData("Féminin", "Ana", "ana@example.com", "secret123", "secret123", 1919, "Veuillez renseigner convenablement votre date de naissance")]
        [InlineData("Féminin", "", "ana@example.com", "secret123", "secret123", 1990, "Veuillez renseigner votre nom")]
        [InlineData("Féminin", "Ana", "", "secret123", "secret123", 1990, "Veuillez renseigner votre Email")]
        [InlineData("Féminin", "Ana", "ana@example.com", "", "secret123", 1990, "Veuillez renseigner votre mot de passe")]
        [InlineData("Féminin", "Ana", "ana@example.com", "secret123", "", 1990, "Veuillez confirmer votre mot de passe")]
        [InlineData("Féminin", "Ana", "ana@example.com", "secret123", "secret124", 1990, "Les deux mots de passe sont différents")]
        [InlineData("Féminin", "Ana", "ana@example.com", "secret1", "secret1", 1990, "Le mot de passe doit faire au moins 8 caractères et contenir au moins un chiffre")]
        [InlineData("Féminin", "Ana", "ana@example.com", "secretxyz", "secretxyz", 1990, "Le mot de passe doit faire au moins 8 caractères et contenir au moins un chiffre")]
        [InlineData("Féminin", "Ana", "ana.example.com", "secret123", "secret123", 1990, "Nous n'avons pas réussi à créer votre compte { InvalidEmailAddress } veuillez recommencer")]
        [InlineData("Féminin", "Ana", "known@example.com", "secret123", "secret123", 1990, "Cet Email existe déjà dans la base d'authentification")]
        public void EachSignupCheckStopsWithItsAlert(string sexe, string name, string email, string password, string confirm, int year, string message)
        {
            // Registered before the app starts, so the last row meets an existing account; the
            // other rows never use this email.
            AppHarness.SignUp("known@example.com");
            h.Start();
            var vm = OpenSignup(name, email, password, confirm, sexe, new DateTime(year, 6, 1));

            vm.btnSignUp.Execute(null);

            WaitForAlert(message);
            // A refused sign-up leaves the form on screen for correction.
            Assert.IsType<SignupPage>(Phone.VisiblePage);
            // Only the pre-registered email has a user row (1); for every other row the count is
            // 0, so no check lets a user row through.
            Assert.Equal(email == "known@example.com" ? 1 : 0, TelrovoDataStore._client.Child(TelrovoDataStore.UsersTable)
                .OnceAsync<IxtaRo.Models.TelrovoUser>().Result.Count(u => u.Object.Email == email));
            // Exactly one alert overall: the checks stop at the first failure instead of piling up
            // messages.
            Assert.Single(Phone.Log, l => l.StartsWith("alert:"));
        }

        [Fact]
        public void ASignUpWhoseUserCannotBeStoredSaysSo()
        {
            h.Start();
            var vm = OpenSignup("Ana", "ana@example.com", "secret123", "secret123", "Féminin", new DateTime(1990, 5, 4));
            // Broken only after the pages are open, so navigation works and only the write of the
            // new user fails.
            AppHarness.BreakDatabase();

            vm.btnSignUp.Execute(null);

            WaitForAlert("Nous n'avons pas réussi à créer votre compte { Erreur d'enregistrement dans la base de données } veuillez recommencer");
            Assert.IsType<SignupPage>(Phone.VisiblePage);
        }

        [Fact]
        public void SignInSavesTheTokenLoadsTheUserAndShowsTheShell()
        {
            AppHarness.SignUp("ana@example.com");
            var app = h.Start();
            var vm = LoginPage();
            vm.Email = "ana@example.com";
            vm.Password = "secret123";

            vm.btnLogin.Execute(null);

            // Sign-in replaces the app's MainPage with the shell, whose first page is
            // MusiquesPage.
            AppHarness.WaitFor(() => app.MainPage is AppShell, "the AppShell");
            AppHarness.WaitForPage<MusiquesPage>();
            Assert.Equal("ana@example.com", Preferences.Get("Email", ""));
            // The Token preference holds the whole FirebaseAuth serialized as JSON, whose user is
            // the one who signed in.
            Assert.Equal("ana@example.com", Newtonsoft.Json.JsonConvert.DeserializeObject<Firebase.Auth.FirebaseAuth>(Preferences.Get("Token", "False")).User.Email);
            Assert.Equal("Ana", TelrovoDataStore.CurrentUser.Name);
            // Sign-in fills the user's Ip and LocCountry as well as the fields saved at sign-up.
            Assert.NotNull(TelrovoDataStore.CurrentUser.Ip);
            Assert.NotNull(TelrovoDataStore.CurrentUser.LocCountry);

            // The next start of the app, with that token, opens the shell directly.
            Phone.Reset();
            // Cleared so that the next start must restore the user from the saved token by itself.
            TelrovoDataStore.CurrentUser = null;
            // The shell is already the MainPage when Start returns, so a valid token skips the
            // login page entirely.
            Assert.IsType<AppShell>(h.Start().MainPage);
            AppHarness.WaitForPage<MusiquesPage>();
        }

        /// <summary>
        /// A wrong password gives its alert; an unknown email ends with no alert at all.
        /// </summary>
        [Theory]
        [InlineData("ana@example.com", "wrong1234", "Mot de passe incorrect")]
        [InlineData("nobody@example.com", "secret123", null)]
        public void ARefusedSignInLeavesTokenFalseOnTheLoginPage(string email, string password, string message)
        {
            AppHarness.SignUp("ana@example.com");
            // A token set before start, so the "False" read at the end proves the refused sign-in
            // overwrote it.
            Preferences.Set("Token", "stale");
            h.Start();
            var vm = LoginPage();
            vm.Email = email;
            vm.Password = password;

            vm.btnLogin.Execute(null);

            // IsBusy turns false when the attempt ends; only then can the absence of an alert be
            // asserted.
            AppHarness.WaitFor(() => !vm.IsBusy, "the login to end");
            if (message != null)
                WaitForAlert(message);
            else
                Assert.Null(LastAlert());
            Assert.Equal("False", Preferences.Get("Token", ""));
            Assert.IsType<LoginPageMusik>(Phone.VisiblePage);
            Assert.Null(TelrovoDataStore.CurrentUser);
        }

        [Fact]
        public void ResetPasswordRecordsTheResetAndSaysTheMailWasSent()
        {
            AppHarness.SignUp("ana@example.com");
            h.Start();
            var vm = LoginPage();
            vm.Email = "ana@example.com";

            vm.ResetPasswordLink.Execute(null);

            WaitForAlert("L'email de réinitialisation de votre mot de passe a été envoyé à votre adresse");
            // Password resets are appended to firebase-auth-password-resets.json under the data
            // folder; the address appearing there shows the reset was requested for it.
            var resets = File.ReadAllText(Path.Combine(StubSettings.DataFolder, "firebase-auth-password-resets.json"));
            Assert.Contains("ana@example.com", resets);
        }

        [Fact]
        public void ResetPasswordForAnUnknownEmailShowsTheError()
        {
            h.Start();
            var vm = LoginPage();
            vm.Email = "nobody@example.com";

            vm.ResetPasswordLink.Execute(null);

            // The alert carries the error code returned for an address with no account.
            WaitForAlert("Erreur EMAIL_NOT_FOUND");
        }

        [Fact]
        public void SettingsShowTheUserBalanceAndPlanAndOpenTheJournal()
        {
            // Only Ana's journal (1000 - 250.5 = 749.5) counts toward her balance; Bob's 5000
            // deposit must not.
            var user = AppHarness.SignUp("ana@example.com", profil: "Administrateur");
            var other = AppHarness.SignUp("bob@example.com");
            AppHarness.StoreToken("ana@example.com");
            h.Store.AddUserJournal(user, "T1", "Dépôt Airtel", 1000, new DateTime(2024, 1, 1)).Wait();
            h.Store.AddUserJournal(user, "T2", "Forfait 7 jours", -250.5, new DateTime(2024, 3, 1)).Wait();
            h.Store.AddUserJournal(other, "T3", "Dépôt", 5000, new DateTime(2024, 2, 1)).Wait();
            var start = new DateTime(2024, 3, 1, 10, 0, 0);
            // A seven-day plan starting 1 March 10:00, which ForfaitDates shows as "Du start\nAu
            // end".
            h.Store.AddAsync(new StreamingForfait { UserId = user.Id, Start = start, End = start.AddDays(7) }).Wait();
            h.Start();
            var musiques = AppHarness.WaitForPage<MusiquesPage>();

            ((MusikBaseViewModel)musiques.BindingContext).ParametresCommand.Execute(null);

            var vm = (ParametresViewModel)AppHarness.WaitForPage<ParametresPage>().BindingContext;
            Assert.Equal("Ana", vm.Name);
            Assert.Equal("ana@example.com", vm.Email);
            Assert.Equal("Administrateur", vm.Profil);
            // Formatted in fr-FR, so 749.5 shows with a comma and no trailing zero.
            Assert.Equal("749,5 FCFA", vm.SoldeTelrovoMoney);
            // Both dates go through DateTime's default ToString in the current culture, so the
            // expectation is built the same way.
            Assert.Equal("Du " + start + "\nAu " + start.AddDays(7), vm.ForfaitDates);

            vm.OpenWebCommand.Execute(null);
            Assert.Equal(new[] { "https://www.musicapp.example/confidentialite" }, Browser.Opened);

            vm.SoldeDetailTelrovoMoney.Execute(null);
            var journal = (JournalViewModel)AppHarness.WaitForPage<JournalPage>().BindingContext;
            // The journal lists newest first: the March entry comes before the January one.
            Assert.Equal(new[] { "Forfait 7 jours", "Dépôt Airtel" }, journal.JournalList.Select(j => j.Name));
        }

        [Fact]
        public void SettingsWithoutJournalOrPlanShowZeroAndNoPlan()
        {
            AppHarness.SignUp("ana@example.com");
            AppHarness.StoreToken("ana@example.com");
            h.Start();
            var musiques = AppHarness.WaitForPage<MusiquesPage>();

            ((MusikBaseViewModel)musiques.BindingContext).ParametresCommand.Execute(null);

            var vm = (ParametresViewModel)AppHarness.WaitForPage<ParametresPage>().BindingContext;
            // With no journal rows the balance is "0 FCFA", and with no StreamingForfait the dates
            // read "Pas de forfait identifié".
            Assert.Equal("0 FCFA", vm.SoldeTelrovoMoney);
            Assert.Equal("Pas de forfait identifié", vm.ForfaitDates);
            vm.SoldeDetailTelrovoMoney.Execute(null);
            Assert.Empty(((JournalViewModel)AppHarness.WaitForPage<JournalPage>().BindingContext).JournalList);
        }
    }
}
