/*
 * Wraps Firebase authentication and the Firebase realtime database for user accounts and money
 * journals. All of its state is static, so every instance shares the same client, configuration
 * values and CurrentUser. InitConstantes must run first, because Init, RegisterUser, LoginUser and
 * ResetPassword read the API key, database URL and secret it stores. Registration creates the auth
 * account and then posts a profile under Users. Login signs in, rebuilds the client, loads the
 * profile with IP location and sets CurrentUser. Journal entries are written under Money/Journal
 * and Money/Caisse, and the readers download whole nodes and filter on the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Database.Query;
using IpInfo;
using IxtaRo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace IxtaRo.Services
{
    public class TelrovoDataStore
    {

        /// <summary>
        /// One shared HttpClient, passed to the IP location lookup on each login.
        /// </summary>
        public static readonly System.Net.Http.HttpClient WebClient = new System.Net.Http.HttpClient();
        /// <summary>
        /// Null until Init or LoginUser runs. Any database method called before that fails, and
        /// each method handles the failure in its own way.
        /// </summary>
        public static FirebaseClient _client;
        public static SQLite.SQLiteAsyncConnection _sqlitedatabase;

        public static string DatabaseUrl;
        public static string StorageUrl;
        public static string WebApiKey;
        public static string DatabaseSecret;
        public static string IPInfoToken = "YOUR_IPINFO_TOKEN";
        public static string ApplicationName;
        /// <summary>
        /// Set by LoginUser and GetUserToken; it stays null if no profile matches the signed-in
        /// email. GetCurrentUserSolde reads it.
        /// </summary>
        public static TelrovoUser CurrentUser = null;

        public const string UsersTable = "Users";
        public const string JournalTable = "Journal";

        public const string TelrovoMoney = "Money";
        public const string TelrovoCaisse = "Caisse";

        public const string CategoriesTable = "Categories";
        public const string EtablissementsTable = "Etablissements";
        public const string ProductsTable = "Produits";

        public TelrovoDataStore()
        {
        }


        /// <summary>
        /// Values are stored in static fields, so they apply to every instance and to calls made
        /// afterwards.
        /// </summary>
        public void InitConstantes(string applicationname, string webapikey, string databaseUrl, string storageUrl, string databasesecret)
        {
            ApplicationName = applicationname;
            WebApiKey = webapikey;
            DatabaseUrl = databaseUrl;
            StorageUrl = storageUrl;
            DatabaseSecret = databasesecret;
        }

        /// <summary>
        /// The token factory always hands the database secret to Firebase as the auth token. Any
        /// exception is swallowed and reported as false.
        /// </summary>
        public bool Init()
        {
            try
            {
                _client = new FirebaseClient(DatabaseUrl, new FirebaseOptions { AuthTokenAsyncFactory = () => Task.FromResult(DatabaseSecret) });
                return true;
            }
            catch(Exception)
            {
                
            }
            return false;
        }

        public async Task<bool> IsUserExistsAsync(string email)
        {
            try
            {
                if ((await _client
                    .Child(UsersTable)
                    .OnceAsync<TelrovoUser>())
                    .Where(u => u.Object.Email == email)
                    .FirstOrDefault() != null)
                {
                    return true;
                }
            }
            catch(Exception)
            {
                // The exception reaches the caller; RegisterUserInDatabaseAsync catches it and
                // returns false.
                throw;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when no profile with this email exists and the post completes. It
        /// returns false for an existing email or any exception. The stored Id is the Guid from the
        /// TelrovoItem constructor, not the Firebase node key.
        /// </summary>
        public async Task<bool> RegisterUserInDatabaseAsync(string name, string email, string sexe, DateTime birthday)
        {
            try
            {
                // check si il existe 
                if (!await IsUserExistsAsync(email))
                {
                    await _client
                    .Child(UsersTable).PostAsync(new TelrovoUser
                    {
                        Name = name,
                        Email = email,
                        Sexe = sexe,
                        Birthday = birthday,
                    });
                    return true;
                }
            }
            catch(Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Returns null on success and an error message otherwise. If the profile insert fails
        /// after the auth account has been created, the account stays in place and only the message
        /// comes back.
        /// </summary>
        public async Task<string> RegisterUser(string name, string email, string password, string sexe, DateTime birthday)
        {
            try
            {
                var authProvider = new FirebaseAuthProvider(new FirebaseConfig(WebApiKey));
                var auth = await authProvider.CreateUserWithEmailAndPasswordAsync(email, password);
                var signedIn = await authProvider.SignInWithEmailAndPasswordAsync(email, password);
                if (signedIn != null)
                {
                    if (!await RegisterUserInDatabaseAsync(name, email, sexe, birthday))
                        return "Erreur d'enregistrement dans la base de données";
                }
            }
            catch (FirebaseAuthException fx)
            {
                // Returns the name of the Firebase failure reason rather than a full message.
                return fx.Reason.ToString();
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Makes up to three attempts, and only exceptions count against them. A query that
        /// succeeds but finds no match returns null at once. A stored record with a null Email
        /// throws inside the comparison, so the user list cannot be searched and the method returns
        /// null after three failures.
        /// </summary>
        public async Task<TelrovoUser> GetUserAsync(string email)
        {
            int tentative = 3;
            while (tentative > 0)
            {
                try
                {
                    var user = (await _client.Child(UsersTable).OnceAsync<TelrovoUser>())
                        .Where(u => u.Object.Email.ToLower() == email.ToLower())
                        .FirstOrDefault();
                        
                    if (user != null)
                        return user.Object;
                    return null;
                }
                catch(Exception)
                {
                    tentative--;
                }
            }
            return null;
        }

        /// <summary>
        /// The location fields are set only on the returned object; this method does not write them
        /// back. returnUser is assigned before the IP lookup, so a failure there still returns the
        /// user without location.
        /// </summary>
        public async Task<TelrovoUser> LoginUserInDatabaseAsync(string email)
        {
            TelrovoUser returnUser = null;
            try
            {
                var user = await GetUserAsync(email);
                returnUser = user;
                if (user != null)
                {
                    IpInfoApi ipApi = new IpInfoApi(IPInfoToken, WebClient);
                    var loc = await ipApi.GetCurrentInformationAsync();
                    if (loc != null)
                    {
                        user.LocCity = loc.City;
                        user.LocCountry = loc.Country;
                        user.LocRegion = loc.Region;
                        user.Ip = loc.Ip;
                        user.Loc = loc.Loc;
                        user.LocOrg = loc.Org;
                    }
                    return user;
                }
            }
            catch(Exception)
            {

            }
            return returnUser;
        }

        /// <summary>
        /// Has no catch, so auth errors reach the caller.
        /// </summary>
        public async Task ResetPassword(string email)
        {
            var authProvider = new FirebaseAuthProvider(new FirebaseConfig(TelrovoDataStore.WebApiKey));
            await authProvider.SendPasswordResetEmailAsync(email);
        }

        /// <summary>
        /// Returns the serialized refreshed auth as JSON, which is the format GetUserToken later
        /// accepts. All exceptions propagate to the caller. Because the client is rebuilt here,
        /// login works without an earlier Init, but it still needs InitConstantes.
        /// </summary>
        public async Task<string> LoginUser(string email, string password)
        {
            var authProvider = new FirebaseAuthProvider(new FirebaseConfig(TelrovoDataStore.WebApiKey));
            try
            {
                var auth = await authProvider.SignInWithEmailAndPasswordAsync(email, password);
                if (auth != null)
                {
                    //Iniialiser la db
                    _client = new FirebaseClient(DatabaseUrl, new FirebaseOptions
                    {
                        AuthTokenAsyncFactory = () => Task.FromResult(DatabaseSecret)
                    });
                    // put in user in Database
                    CurrentUser = await LoginUserInDatabaseAsync(email);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(await auth.GetFreshAuthAsync());
                }
            }
            catch (FirebaseAuthException fx)
            {
                throw fx;
            }
            catch (Exception)
            {
                throw;
            }
            return null;
        }

        /// <summary>
        /// Expects the JSON string from LoginUser or from an earlier call to this method. It
        /// reloads CurrentUser from the email saved in app preferences before checking the refresh
        /// result. Any failure returns null, and the existing _client is reused as is.
        /// </summary>
        public async Task<string> GetUserToken(string token)
        {
            var authProvider = new FirebaseAuthProvider(new FirebaseConfig(TelrovoDataStore.WebApiKey));
            try
            {
                var auth = Newtonsoft.Json.JsonConvert.DeserializeObject<FirebaseAuth>(token);
                var refreshedAuth = await authProvider.RefreshAuthAsync(auth);
                // put in user in Database
                var email = Preferences.Get("Email", string.Empty);
                if(!string.IsNullOrEmpty(email))
                    CurrentUser = await LoginUserInDatabaseAsync(email);
                if (refreshedAuth != null)
                {
                    return Newtonsoft.Json.JsonConvert.SerializeObject(refreshedAuth);
                }
            }
            catch (FirebaseAuthException)
            {
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Writes in two steps. The post creates a node, then its key replaces the Guid Id and the
        /// record is rewritten at that key, so the stored Id equals the node key. A null user
        /// throws before the try block.
        /// </summary>
        public async Task AddCaisse(TelrovoUser user, string transacID, string name, double amount, DateTime date)
        {
            var j = new Journal
            {
                TransacID = transacID,
                UserId = user.Id,
                Name = name,
                Amount = amount,
                Date = date
            };

            try
            {
                var rs = await _client.Child(TelrovoMoney).Child(TelrovoCaisse).PostAsync(j, true);
                if(rs != null)
                {
                    j.Id = rs.Key;
                    await _client.Child(TelrovoMoney).Child(TelrovoCaisse).Child(j.Id).PutAsync(j);
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Uses the same two-step write as AddCaisse, but under Money/Journal; the balance and
        /// history readers read this node.
        /// </summary>
        public async Task AddUserJournal(TelrovoUser user, string transacID, string name, double amount, DateTime date)
        {
            var j = new Journal
            {
                TransacID = transacID,
                UserId = user.Id,
                Name = name,
                Amount = amount,
                Date = date
            };

            try
            {
                var rs = await _client.Child(TelrovoMoney).Child(JournalTable).PostAsync(j, true);
                if(rs != null)
                {
                    j.Id = rs.Key;
                    await _client.Child(TelrovoMoney).Child(JournalTable).Child(j.Id).PutAsync(j);
                }
            }
            catch(Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns every Caisse entry with start &lt;= Date &lt;= end, both bounds included. If end
        /// is midnight of a day, an entry at 10:00 that day is left out. TransacID is not copied
        /// into the results, and any exception yields null.
        /// </summary>
        public async Task<List<Journal>> GetMargeAmounts(DateTime start, DateTime end)
        {
            try
            {
                var ds = (await _client.Child(TelrovoMoney).Child(TelrovoCaisse).OnceAsync<Journal>()).Select(item => new Journal
                {
                    UserId = item.Object.UserId,
                    Amount = item.Object.Amount,
                    Date = item.Object.Date,
                    Id = item.Object.Id,
                    Name = item.Object.Name
                }).Where(j => j.Date >= start && j.Date <= end);
                return ds.ToList();
            }
            catch (FirebaseException)
            {

            }
            catch(Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Adds up Amount over every journal entry whose UserId equals CurrentUser.Id; entries of
        /// 500 and -200 give 300. It returns 0 when CurrentUser is null or has no entries.
        /// </summary>
        public async Task<double> GetCurrentUserSolde()
        {
            double amount = 0;
            try
            {
                if(CurrentUser != null)
                {
                    var ds = (await _client.Child(TelrovoMoney).Child(JournalTable).OnceAsync<Journal>()).Select(item => new Journal
                    {
                        UserId = item.Object.UserId,
                        Amount = item.Object.Amount,
                        Date = item.Object.Date,
                        Id = item.Object.Id,
                        Name = item.Object.Name
                    }).Where(journal => journal.UserId == CurrentUser.Id);
                    foreach(var j in ds.ToList())
                    {
                        amount += j.Amount;
                    }
                }
            }
            catch(Exception)
            {
                throw;
            }
            return amount;
        }

        /// <summary>
        /// Has no exception handling, so database errors and a null user reach the caller. Results
        /// are ordered newest first, and TransacID is left null as in GetMargeAmounts.
        /// </summary>
        public async Task<List<Journal>> GetJournals(TelrovoUser user)
        {
            var jrs =  (await _client.Child(TelrovoMoney).Child(JournalTable).OnceAsync<Journal>()).Select(item => new Journal
            {
                UserId = item.Object.UserId,
                Amount = item.Object.Amount,
                Date = item.Object.Date,
                Id = item.Object.Id,
                Name = item.Object.Name
            }).Where(journal => journal.UserId == user.Id)
            .OrderByDescending(journal => journal.Date);

            

            return jrs.ToList();
        }

    }
}
