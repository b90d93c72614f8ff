/*
 * Keeps the app's music catalogue in memory and reads and writes it in Firebase, with one table
 * per model type under the application name. AddAsync and UpdateAsync store each written item in a
 * dictionary chosen by its runtime type, which lets DeleteItemAsync and GetItemAsync later find it
 * by Id alone. LoadEntites rereads the tables and keeps already-loaded objects through Reprendre.
 * It then links titles, tracks, artists and the current user's hearts, and fills the Musiques view
 * model on the main thread. Search, artist names, same-artist titles and the Musiques lists read
 * only the dictionaries, so they reflect the last LoadEntites. Counts, download checks, rankings
 * and royalties read the tables directly.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using Firebase.Database;
using Firebase.Database.Query;
using IxtaRo.Models;
using IxtaRo.Services;
using Musik.Models;
using Musik.ViewModels;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Musik.Services
{
    /// <summary>
    /// Le magasin de données de l'application sur Firebase : chaque type a sa table sous
    /// Child(ApplicationName).Child(nom du type) ; les utilisateurs et le journal restent où
    /// TelrovoDataStore les tient.
    /// </summary>
    public class MockDataStore : TelrovoDataStore, ITelrovoDataStore<TelrovoItem>
    {
        public static string AirtelLogin = "YOUR_AIRTEL_LOGIN";
        public static string AirtelPassword = "YOUR_AIRTEL_PASSWORD";

        /// <summary>
        /// Catalogue dictionaries keyed by Id. LoadEntites assigns new dictionaries to them; for
        /// tracks, titles and artists the objects inside are the ones already loaded whenever their
        /// Id existed before.
        /// </summary>
        public Dictionary<string, Genre> Genres { get; set; } = new Dictionary<string, Genre>();
        public Dictionary<string, Artiste> Artistes { get; set; } = new Dictionary<string, Artiste>();
        public Dictionary<string, Titre> Titres { get; set; } = new Dictionary<string, Titre>();
        public Dictionary<string, Piste> Pistes { get; set; } = new Dictionary<string, Piste>();
        // Les téléchargements de l'utilisateur courant
        public Dictionary<string, Download> Downloads { get; set; } = new Dictionary<string, Download>();
        // Les coeurs de l'utilisateur courant
        public Dictionary<string, Titre> FavorisTitres { get; set; } = new Dictionary<string, Titre>();
        public Dictionary<string, Artiste> FavorisArtistes { get; set; } = new Dictionary<string, Artiste>();
        public Dictionary<string, Piste> FavorisPistes { get; set; } = new Dictionary<string, Piste>();
        // Les tarifs en vigueur : le plus récent, null tant qu'il n'y en a pas
        public Tarif Tarifs { get; set; }
        // Le forfait de l'utilisateur courant, null tant qu'il n'y en a pas
        public StreamingForfait myStreamingForfait { get; set; }

        // Les autres éléments écrits ou lus (Stream, StreamingForfait, Coeur...), par Id
        private readonly ConcurrentDictionary<string, TelrovoItem> _autres = new ConcurrentDictionary<string, TelrovoItem>();

        public MockDataStore()
        {
        }

        /// <summary>
        /// Every table path is ApplicationName/&lt;class name&gt;, so a model's class name is also
        /// its table name.
        /// </summary>
        private static ChildQuery Table(string name)
        {
            return _client.Child(ApplicationName).Child(name);
        }

        // Toute la table du type T ; chaque objet reprend sa clé comme Id.
        private static async Task<List<T>> LoadAsync<T>() where T : TelrovoItem
        {
            // Nodes whose object is null are dropped, and each Firebase key is written into Id, so
            // Id always matches the node key.
            return (await Table(typeof(T).Name).OnceAsync<T>())
                .Where(item => item.Object != null)
                .Select(item => { item.Object.Id = item.Key; return item.Object; })
                .ToList();
        }

        private static async Task<T> LoadOneAsync<T>(string id) where T : TelrovoItem
        {
            // Id is set only when an object came back for that key.
            var item = await Table(typeof(T).Name).Child(id).OnceSingleAsync<T>();
            if (item != null)
                item.Id = id;
            return item;
        }

        // Appelle LoadAsync ou LoadOneAsync pour un type connu seulement à l'exécution.
        private static async Task<object> LoadByTypeAsync(string method, Type type, params object[] args)
        {
            // Generic methods need a type known at compile time. The private static method is
            // therefore found by name, closed over the runtime type and invoked, and its Task<T>
            // is awaited as a plain Task before Result is read by reflection. Example:
            // ("LoadAsync", typeof(Genre)) yields a List<Genre> boxed as object. method must name
            // a private static generic method of this class, and args must match its parameters.
            var task = (Task)typeof(MockDataStore).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type).Invoke(null, args);
            await task;
            return task.GetType().GetProperty("Result").GetValue(task);
        }

        /// <summary>
        /// Picks the dictionary by runtime type. Types without their own dictionary, such as Coeur,
        /// Tarif or StreamingForfait, share _autres, where an equal Id from another type replaces
        /// the earlier item.
        /// </summary>
        private IDictionary CollectionOf(TelrovoItem item)
        {
            switch (item)
            {
                case Piste _: return Pistes;
                case Titre _: return Titres;
                case Artiste _: return Artistes;
                case Genre _: return Genres;
                case Download _: return Downloads;
                default: return _autres;
            }
        }

        /// <summary>
        /// DeleteItemAsync and GetItemAsync search these in this order, and the first dictionary
        /// holding the Id wins.
        /// </summary>
        private IDictionary[] Collections()
        {
            return new IDictionary[] { Pistes, Titres, Artistes, Genres, Downloads, _autres };
        }

        /// <summary>
        /// Stores an item after a write or read. A subscription belonging to the current user also
        /// becomes myStreamingForfait, so the last one kept replaces the previous one.
        /// </summary>
        private void Garder(TelrovoItem item)
        {
            CollectionOf(item)[item.Id] = item;
            if (item is StreamingForfait forfait && CurrentUser != null && forfait.UserId == CurrentUser.Id)
                myStreamingForfait = forfait;
        }

        /// <summary>
        /// Une piste passe par son propre Add ; tout autre élément est posté sous une nouvelle clé
        /// qui devient son Id, réécrit sous celle-ci et gardé dans sa collection.
        /// </summary>
        public async Task<bool> AddAsync(TelrovoItem item)
        {
            try
            {
                // A track goes through Piste.Add with this store, and its result is returned
                // without calling Garder here.
                if (item is Piste piste)
                    return await piste.Add(this);

                var table = Table(item.GetType().Name);
                // PostAsync creates a node under a generated key. The item is then rewritten at
                // that key after its Id is set.
                var rs = await table.PostAsync(item, true);
                if (rs != null)
                {
                    item.Id = rs.Key;
                    await table.Child(item.Id).PutAsync(item);
                    Garder(item);
                    return true;
                }
            }
            catch (Exception)
            {

            }
            // Reached when the post returns null or when any exception is thrown.
            return false;
        }

        /// <summary>
        /// N'écrit qu'un élément ajouté ou lu auparavant : un élément inconnu (une écoute de moins
        /// de 30 s jamais ajoutée) donne false.
        /// </summary>
        public async Task<bool> UpdateAsync(TelrovoItem item)
        {
            try
            {
                // Only an Id already present in its dictionary is written, so UpdateAsync never
                // creates a node. Tracks are checked here too, before being passed on to
                // Piste.Update.
                if (!CollectionOf(item).Contains(item.Id))
                    return false;

                if (item is Piste piste)
                    return await piste.Update(this);

                // PutAsync replaces the whole node with the item's current fields.
                await Table(item.GetType().Name).Child(item.Id).PutAsync(item);
                Garder(item);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public Task<bool> AddItemAsync(TelrovoItem item)
        {
            return AddAsync(item);
        }

        public Task<bool> UpdateItemAsync(TelrovoItem item)
        {
            return UpdateAsync(item);
        }

        public async Task<bool> DeleteItemAsync(string id)
        {
            try
            {
                // The table comes from the stored object's runtime type. The local copy is removed
                // only after the remote delete has succeeded.
                var collection = Collections().FirstOrDefault(c => c.Contains(id));
                if (collection != null)
                {
                    await Table(collection[id].GetType().Name).Child(id).DeleteAsync();
                    collection.Remove(id);
                    return true;
                }
            }
            catch (Exception)
            {

            }
            return false;
        }

        public async Task<TelrovoItem> GetItemAsync(string id, Type type = null)
        {
            try
            {
                // A cached item is returned without any network call. Otherwise, when a type is
                // given, one node is read from that type's table; it is not added to the
                // dictionaries, so UpdateAsync later returns false for it.
                var collection = Collections().FirstOrDefault(c => c.Contains(id));
                if (collection != null)
                    return (TelrovoItem)collection[id];
                if (type != null)
                    return (TelrovoItem)await LoadByTypeAsync(nameof(LoadOneAsync), type, id);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// La table du type donné, en List&lt;type&gt; (RadioViewModel la lit en List&lt;WebRadio&gt;).
        /// </summary>
        public async Task<IEnumerable<TelrovoItem>> GetItemsAsync(bool forceRefresh = false, Type type = null)
        {
            try
            {
                // Without a type, an empty list is returned. With a type, the whole table is read
                // on every call, forceRefresh is ignored and nothing is cached. The list keeps its
                // concrete List<T> type, so callers can cast it back.
                if (type == null)
                    return new List<TelrovoItem>();
                return (IEnumerable<TelrovoItem>)await LoadByTypeAsync(nameof(LoadAsync), type);
            }
            catch (Exception)
            {

            }
            // This null, unlike the empty list above, signals a failed read.
            return null;
        }

        /// <summary>
        /// Les titres et les artistes dont le nom contient le texte, en List&lt;TelrovoItem&gt;.
        /// </summary>
        public Task<IEnumerable<TelrovoItem>> SearchAsync(string searchText, Type type = null)
        {
            // Matches substrings of Name, case-insensitively, through Contient. Titles come before
            // artists, and a null search text matches nothing.
            var resultats = new List<TelrovoItem>();
            if (type == null || type == typeof(Titre))
                resultats.AddRange(Titres.Values.Where(t => Contient(t, searchText)));
            if (type == null || type == typeof(Artiste))
                resultats.AddRange(Artistes.Values.Where(a => Contient(a, searchText)));
            return Task.FromResult<IEnumerable<TelrovoItem>>(resultats);
        }

        public Task<List<Piste>> SearchPistes(string searchText)
        {
            return Task.FromResult(Pistes.Values.Where(p => Contient(p, searchText)).ToList());
        }

        public Task<List<Artiste>> SearchArtistes(string searchText)
        {
            return Task.FromResult(Artistes.Values.Where(a => Contient(a, searchText)).ToList());
        }

        private static bool Contient(TelrovoItem item, string text)
        {
            return item.Name != null && text != null && item.Name.ToLower().Contains(text.ToLower());
        }

        public async Task<bool> LoadGenresAsync()
        {
            try
            {
                // Only Genres is replaced; the other dictionaries keep their contents.
                Genres = (await LoadAsync<Genre>()).ToDictionary(g => g.Id);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        public Genre GetGenre(string name)
        {
            // Exact, case-sensitive match on the name. When several genres share a name, the first
            // in dictionary order wins.
            return Genres.Values.FirstOrDefault(g => g.Name == name);
        }

        /// <summary>
        /// Charge tout le catalogue et le relie : chaque titre reçoit ses pistes, chaque artiste
        /// les titres en ligne auxquels il contribue, chaque élément aimé par l'utilisateur
        /// courant son coeur ; avec vm, remplit les rangées de la page Musiques.
        /// </summary>
        public async Task<bool> LoadEntites(MusiquesViewModel vm)
        {
            try
            {
                // All tables are read before any catalogue dictionary is changed, so a failure in
                // these reads returns false and leaves the previous catalogue in place.
                var genres = (await LoadAsync<Genre>()).ToDictionary(g => g.Id);
                var pistes = (await LoadAsync<Piste>()).ToDictionary(p => p.Id);
                var titres = (await LoadAsync<Titre>()).ToDictionary(t => t.Id);
                var artistes = (await LoadAsync<Artiste>()).ToDictionary(a => a.Id);
                // Only the tariff with the latest Date is kept. With no rows it is null, and
                // InsertDownload then refuses.
                var tarif = (await LoadAsync<Tarif>()).OrderByDescending(t => t.Date).FirstOrDefault();
                var coeurs = new List<Coeur>();
                var downloads = new List<Download>();
                if (CurrentUser != null)
                {
                    // The whole tables are read and then filtered to the current user. Without a
                    // current user, both lists stay empty and no subscription is looked up.
                    coeurs = (await LoadAsync<Coeur>()).Where(c => c.UserId == CurrentUser.Id).ToList();
                    downloads = (await LoadAsync<Download>()).Where(d => d.UserId == CurrentUser.Id).ToList();
                    await GetStreamingForfait(CurrentUser.Id);
                }
                // Reprendre runs before linking, so the links below are rebuilt on the objects the
                // page rows already hold.
                pistes = Reprendre(Pistes, pistes);
                titres = Reprendre(Titres, titres);
                artistes = Reprendre(Artistes, artistes);
                // Un élément repris ne garde que les liens lus cette fois.
                foreach (var artiste in artistes.Values)
                    artiste.GetTitres().Clear();

                // Each title's tracks are rebuilt in PistesId order, and Ids with no loaded track
                // are skipped. An artist gets a title only if the title is enabled and names the
                // artist in ArtistesId or in a contribution. Example: an enabled title with
                // ArtistesId [a] and a contribution by b is added to both a and b.
                foreach (var titre in titres.Values)
                {
                    titre.GetPistes().Clear();
                    foreach (var id in (titre.PistesId ?? new List<string>()).ToList())
                    {
                        if (pistes.TryGetValue(id, out var piste))
                            titre.Add(piste);
                    }
                    foreach (var id in ArtistesDe(titre))
                    {
                        if (titre.IsEnabled && artistes.TryGetValue(id, out var artiste))
                            artiste.Add(titre);
                    }
                }

                // The new catalogue is published only after linking is complete.
                Genres = genres;
                Pistes = pistes;
                Titres = titres;
                Artistes = artistes;
                Tarifs = tarif;
                Downloads = downloads.ToDictionary(d => d.Id);
                // Favourites are rebuilt from scratch, so a heart removed on the server disappears
                // here too.
                FavorisTitres = new Dictionary<string, Titre>();
                FavorisArtistes = new Dictionary<string, Artiste>();
                FavorisPistes = new Dictionary<string, Piste>();
                foreach (var coeur in coeurs.Where(c => c.ObjectId != null))
                {
                    // Casting one branch to IDictionary gives the three dictionaries a common
                    // type, and its indexer returns null for a missing key instead of throwing.
                    // Any other Type, or an ObjectId that is not loaded, gives no favourite.
                    var aimes = coeur.Type == nameof(Titre) ? titres
                        : coeur.Type == nameof(Artiste) ? artistes
                        : coeur.Type == nameof(Piste) ? (IDictionary)pistes : null;
                    if (aimes?[coeur.ObjectId] is TelrovoItem item)
                        SetFavori(item, true);
                }

                if (vm != null)
                {
                    // The lists are computed from the dictionaries just assigned. The ranking
                    // falls back to an empty list when its read fails.
                    var plusEcoutes = await LoadTitresLesplusecoutes() ?? new List<Titre>();
                    var recents = await GetTitresRecents(false);
                    var originals = await GetOriginalsMusik(false);
                    var aleatoires = await GetAleatoireArtistes();
                    // The rows are ObservableCollections shown by the page, so they are changed on
                    // the main thread. This call only queues the work, and true is returned before
                    // the rows are filled.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Ajouter skips items already in a row, so a later load only appends new
                        // ones and does not remove existing ones.
                        Ajouter(vm.PlusEcouteesList, plusEcoutes.Where(t => t.IsEnabled), vm.AddPlusEcoutes);
                        Ajouter(vm.TitresRecents, recents.Where(t => t.IsEnabled), vm.TitresRecents.Add);
                        Ajouter(vm.TelrovoMusikOriginals, originals.Where(t => t.IsEnabled), vm.TelrovoMusikOriginals.Add);
                        Ajouter(vm.ArtistesList, aleatoires, vm.ArtistesList.Add);
                        // Each enabled title with a genre name goes into that genre's row. vm.Add
                        // is called both when the row does not exist yet and when the row lacks
                        // the title.
                        foreach (var t in titres.Values.Where(t => t.IsEnabled && !string.IsNullOrEmpty(t.GenreName)))
                        {
                            var rangee = vm.GetGenreCollection(t.GenreName);
                            if (rangee == null || !rangee.Contains(t))
                                vm.Add(t.GenreName, t);
                        }
                    });
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        // Un élément déjà chargé reste le même objet, que les rangées de la page Musiques
        // comparent, et reprend les valeurs lues.
        private static Dictionary<string, T> Reprendre<T>(Dictionary<string, T> charges, Dictionary<string, T> lus) where T : TelrovoItem
        {
            // Example: if Titres already holds "t1" and the fresh read of "t1" has a new Name, the
            // old object is kept and its fields are overwritten from the JSON of the fresh one. An
            // Id that was not loaded keeps the fresh object, and Ids gone from the table are
            // dropped. Replace makes lists and nested objects be replaced rather than appended to.
            return lus.Values.ToDictionary(lu => lu.Id, lu =>
            {
                if (!charges.TryGetValue(lu.Id, out var charge))
                    return lu;
                JsonConvert.PopulateObject(JsonConvert.SerializeObject(lu), charge, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                return charge;
            });
        }

        /// <summary>
        /// Contains uses the items' Equals. add is the row's own adder, for example
        /// vm.AddPlusEcoutes.
        /// </summary>
        private static void Ajouter<T>(ObservableCollection<T> rangee, IEnumerable<T> items, Action<T> add)
        {
            foreach (var item in items)
            {
                if (!rangee.Contains(item))
                    add(item);
            }
        }

        // Les artistes d'un titre : ArtistesId et ceux de ses contributions.
        private static IEnumerable<string> ArtistesDe(Titre titre)
        {
            // Null lists count as empty, null Ids are dropped and duplicates removed, so an artist
            // listed both ways appears once.
            return (titre.ArtistesId ?? new List<string>())
                .Concat((titre.Contributions ?? new List<Contribution>()).Select(c => c.ArtisteId))
                .Where(id => id != null)
                .Distinct();
        }

        public async Task<Titre> GetTitreAsync(string id)
        {
            try
            {
                // Read from the table only when the title is not loaded. The title read this way
                // is neither cached nor linked to tracks or artists.
                if (Titres.TryGetValue(id, out var titre))
                    return titre;
                return await LoadOneAsync<Titre>(id);
            }
            catch (Exception)
            {

            }
            return null;
        }

        public async Task<Artiste> GetArtisteAsync(string id)
        {
            try
            {
                if (Artistes.TryGetValue(id, out var artiste))
                    return artiste;
                return await LoadOneAsync<Artiste>(id);
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Les noms des artistes : les principaux d'abord, les autres joints par leur type de
        /// contribution, par exemple "A Featuring B" ou "A vs B".
        /// </summary>
        public string BuildArtistesNames(Titre titre)
        {
            return titre == null ? "" : NomsDesArtistes(titre.Contributions);
        }

        /// <summary>
        /// Une piste sans contributions propres prend celles de son titre.
        /// </summary>
        public string BuildArtistesNames(Piste piste, Titre titre)
        {
            if (piste?.Contributions != null && piste.Contributions.Count > 0)
                return NomsDesArtistes(piste.Contributions);
            return BuildArtistesNames(titre);
        }

        private string NomsDesArtistes(List<Contribution> contributions)
        {
            if (contributions == null)
                return "";
            // Contributions with an empty type or the Principal type are joined by " & ", and
            // every other one is appended as " <type> <name>". Example: A and B principal with C
            // as "Featuring" gives "A & B Featuring C". With no principal, the leading space is
            // trimmed, giving "Featuring C".
            var principaux = contributions
                .Where(c => string.IsNullOrEmpty(c.TypeContribution) || c.TypeContribution == Contribution.Principal)
                .ToList();
            string noms = string.Join(" & ", principaux.Select(NomDe));
            foreach (var c in contributions.Except(principaux))
                noms += " " + c.TypeContribution + " " + NomDe(c);
            return noms.Trim();
        }

        private string NomDe(Contribution contribution)
        {
            // A contribution linked to a loaded artist shows that artist's current name; otherwise
            // it shows its own Name, which may be null.
            if (contribution.ArtisteId != null && Artistes.TryGetValue(contribution.ArtisteId, out var artiste))
                return artiste.Name;
            return contribution.Name;
        }

        /// <summary>
        /// Les autres titres en ligne qui partagent un artiste avec ce titre.
        /// </summary>
        public List<Titre> GetDuMemeArtiste(Titre titre)
        {
            if (titre == null)
                return new List<Titre>();
            // The artist Ids are computed once. A title matches when any of its artists, from
            // either source, is among them.
            var ids = ArtistesDe(titre).ToList();
            return Titres.Values
                .Where(t => t.IsEnabled && t.Id != titre.Id && ArtistesDe(t).Any(ids.Contains))
                .ToList();
        }

        public async Task<bool> DonnerUnCoeurAsync(TelrovoItem item)
        {
            if (CurrentUser == null || item == null)
                return false;
            // Type stores the runtime class name, which LoadEntites compares with Titre, Artiste
            // and Piste to restore the heart.
            var coeur = new Coeur
            {
                UserId = CurrentUser.Id,
                Type = item.GetType().Name,
                ObjectId = item.Id,
                Name = item.Name,
                Date = DateTime.Now
            };
            // The local favourite is set only after the heart is stored. Calling this twice stores
            // two Coeur rows, and ReprendreUnCoeurAsync removes every matching one.
            if (!await AddAsync(coeur))
                return false;
            SetFavori(item, true);
            return true;
        }

        public async Task<bool> ReprendreUnCoeurAsync(TelrovoItem item)
        {
            if (CurrentUser == null || item == null)
                return false;
            try
            {
                // Every heart of this user on this Id is deleted, matching on ObjectId only and
                // not on Type.
                var coeurs = (await LoadAsync<Coeur>()).Where(c => c.UserId == CurrentUser.Id && c.ObjectId == item.Id);
                foreach (var coeur in coeurs)
                {
                    await Table(nameof(Coeur)).Child(coeur.Id).DeleteAsync();
                    _autres.TryRemove(coeur.Id, out _);
                }
                // The favourite is cleared even when no heart was found.
                SetFavori(item, false);
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Items of any other type are left unchanged.
        /// </summary>
        private void SetFavori(TelrovoItem item, bool ok)
        {
            switch (item)
            {
                case Titre titre:
                    titre.SetCoeur(ok);
                    SetFavori(FavorisTitres, titre, ok);
                    break;
                case Artiste artiste:
                    artiste.SetCoeur(ok);
                    SetFavori(FavorisArtistes, artiste, ok);
                    break;
                case Piste piste:
                    piste.SetCoeur(ok);
                    SetFavori(FavorisPistes, piste, ok);
                    break;
            }
        }

        private static void SetFavori<T>(Dictionary<string, T> favoris, T item, bool ok) where T : TelrovoItem
        {
            if (ok)
                favoris[item.Id] = item;
            else
                favoris.Remove(item.Id);
        }

        public async Task<string> GetFansCountAsync(Artiste artiste)
        {
            try
            {
                // Counts the hearts of all users on this Id by reading the whole Coeur table. A
                // null artist or a failure gives the text "0".
                if (artiste != null)
                    return (await LoadAsync<Coeur>()).Count(c => c.ObjectId == artiste.Id).ToString();
            }
            catch (Exception)
            {

            }
            return "0";
        }

        public async Task<int> GetStreamsCountAsync(Piste piste)
        {
            try
            {
                return (await LoadAsync<Stream>()).Count(s => s.PisteId == piste.Id);
            }
            catch (Exception)
            {

            }
            return 0;
        }

        public async Task<int> GetStreamsCount(DateTime start, DateTime end)
        {
            try
            {
                // Both bounds are inclusive.
                return (await LoadAsync<Stream>()).Count(s => s.Date >= start && s.Date <= end);
            }
            catch (Exception)
            {

            }
            return 0;
        }

        public async Task<List<StreamingAmount>> GetStreamingAmounts(DateTime start, DateTime end)
        {
            try
            {
                return (await LoadAsync<StreamingAmount>()).Where(a => a.Date >= start && a.Date <= end).ToList();
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Le forfait de cet utilisateur (celui qui finit le plus tard), ou null.
        /// </summary>
        public async Task<StreamingForfait> GetStreamingForfait(string userId)
        {
            try
            {
                // When a user has several subscriptions, the one with the latest End is kept
                // through Garder, which also sets myStreamingForfait for the current user. When
                // the current user has none, myStreamingForfait is reset to null.
                var forfait = (await LoadAsync<StreamingForfait>())
                    .Where(f => f.UserId == userId)
                    .OrderByDescending(f => f.End)
                    .FirstOrDefault();
                if (forfait != null)
                    Garder(forfait);
                else if (CurrentUser != null && userId == CurrentUser.Id)
                    myStreamingForfait = null;
                return forfait;
            }
            catch (Exception)
            {

            }
            return null;
        }

        public async Task<bool> IsDownloadActive(TelrovoUser user, Titre titre)
        {
            if (user == null || titre == null)
                return false;
            try
            {
                // True when any download row links this user to this title, whatever its
                // IsComplete value.
                return (await LoadAsync<Download>()).Any(d => d.UserId == user.Id && d.TitreId == titre.Id);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Le téléchargement d'un titre acheté : son prix (Single, MaxiSingle, EP ou Album selon
        /// le nombre de pistes) n'est débité du journal de l'utilisateur, et la part Telrovo versée à
        /// la caisse, qu'une fois chaque piste copiée sur le téléphone ; chacune est alors gardée
        /// comme Download. Un téléchargement échoué ne coûte rien et ne laisse aucun Download.
        /// </summary>
        public async Task<bool> InsertDownload(string transacID, Titre titre)
        {
            var user = CurrentUser;
            var pistes = titre?.GetPistes().ToList();
            if (user == null || Tarifs == null || pistes == null || pistes.Count == 0)
                return false;

            try
            {
                // The price depends on the track count: 1 is Single, 2 to 3 MaxiSingle, 4 to 7 EP,
                // 8 or more Album. Example: 5 tracks use EP, and each Download records EP / 5.
                double prix = pistes.Count == 1 ? Tarifs.Single
                    : pistes.Count <= 3 ? Tarifs.MaxiSingle
                    : pistes.Count <= 7 ? Tarifs.EP
                    : Tarifs.Album;
                DateTime date = DateTime.Now;
                string libelle = $"Téléchargement du titre ( {titre.Name} )";
                var downloads = new List<Download>();
                foreach (var piste in pistes)
                {
                    var download = new Download
                    {
                        UserId = user.Id,
                        PisteId = piste.Id,
                        TitreId = titre.Id,
                        Name = piste.Name,
                        SongUrl = piste.SongUrl,
                        ImageUrl = piste.ImageUrl,
                        Date = date,
                        Amount = prix / pistes.Count
                    };
                    // Each file is written before anything is charged. If a write fails, false is
                    // returned before the journal, the caisse or any Download row is written.
                    if (!(download.IsComplete = App.TelrovoPlateform.WriteBytesInLocalMusikFolder(ref download, piste)))
                        return false;
                    downloads.Add(download);
                }

                // The user is debited the full price, and the caisse is credited Tarifs.Telrovo
                // percent of it. Example: a price of 1000 with Telrovo at 30 debits 1000 and
                // credits 300.
                await AddUserJournal(user, transacID, libelle, -prix, date);
                await AddCaisse(user, transacID, libelle, prix * Tarifs.Telrovo / 100.0, date);
                bool ok = true;
                // Because the await comes before && ok, every Download is added even after a
                // failed one, and ok ends false if any add failed.
                foreach (var download in downloads)
                    ok = await AddAsync(download) && ok;
                return ok;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Enregistre de nouveaux tarifs datés de maintenant, qui deviennent les tarifs en vigueur.
        /// </summary>
        public async Task<bool> PutTarifs(double titre, double single, double maxiSingle, double ep, double album,
            double un, double sept, double trente, double telrovo, double artiste)
        {
            // Dated now, it becomes Tarifs only once stored. LoadEntites later picks the tariff
            // with the latest Date.
            var tarif = new Tarif
            {
                Date = DateTime.Now,
                Titre = titre,
                Single = single,
                MaxiSingle = maxiSingle,
                EP = ep,
                Album = album,
                Un = un,
                Sept = sept,
                Trente = trente,
                Telrovo = telrovo,
                Artiste = artiste
            };
            if (!await AddAsync(tarif))
                return false;
            Tarifs = tarif;
            return true;
        }

        /// <summary>
        /// Classe les titres par leurs écoutes (celles de leurs pistes) de la période et remplace
        /// le classement enregistré par celui-ci.
        /// </summary>
        public async Task<bool> BatchTitresPlusEcoutees(TimeSpan period)
        {
            try
            {
                DateTime date = DateTime.Now;
                // Counts the streams of each track within [now - period, now], with both ends
                // inclusive. Example: with a 7-day period, a track streamed 3 times this week maps
                // to 3.
                var ecoutes = (await LoadAsync<Stream>())
                    .Where(s => s.PisteId != null && s.Date >= date - period && s.Date <= date)
                    .GroupBy(s => s.PisteId)
                    .ToDictionary(g => g.Key, g => g.Count());
                // A title's score is the sum of its tracks' counts, so tracks with 3 and 2 streams
                // give 5. Titles with no stream in the window are left out.
                var classement = (await LoadAsync<Titre>())
                    .Select(t => new { Titre = t, Streams = (t.PistesId ?? new List<string>()).Sum(id => (ecoutes.TryGetValue(id, out int n) ? n : 0)) })
                    .Where(c => c.Streams > 0)
                    .OrderByDescending(c => c.Streams)
                    .ToList();

                // The new ranking fully replaces the stored one. Ranks start at 1, and Days keeps
                // the whole days of the period.
                await Table(nameof(TitrePlusEcoute)).DeleteAsync();
                bool ok = true;
                for (int i = 0; i < classement.Count; i++)
                {
                    ok = await AddAsync(new TitrePlusEcoute
                    {
                        Rang = i + 1,
                        Date = date,
                        Days = period.Days,
                        TitreId = classement[i].Titre.Id,
                        Name = classement[i].Titre.Name
                    }) && ok;
                }
                return ok;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// Les titres chargés du classement enregistré, dans l'ordre des rangs.
        /// </summary>
        public async Task<List<Titre>> LoadTitresLesplusecoutes()
        {
            try
            {
                // Ranks are sorted before filtering, so titles missing from the loaded Titres are
                // skipped while the rest keep their order. The result depends on LoadEntites
                // having filled Titres.
                return (await LoadAsync<TitrePlusEcoute>())
                    .OrderBy(r => r.Rang)
                    .Where(r => r.TitreId != null && Titres.ContainsKey(r.TitreId))
                    .Select(r => Titres[r.TitreId])
                    .ToList();
            }
            catch (Exception)
            {

            }
            return null;
        }

        // Les listes de la page Musiques viennent du catalogue chargé, que LoadEntites rafraîchit.
        public Task<List<Titre>> GetTitresRecents(bool forceRefresh)
        {
            // Newest release first, disabled titles included, since LoadEntites filters on
            // IsEnabled. forceRefresh is not used.
            return Task.FromResult(Titres.Values.OrderByDescending(t => t.DateOfRelease).ToList());
        }

        // Les titres sans distribution mondiale
        public Task<List<Titre>> GetOriginalsMusik(bool forceRefresh)
        {
            return Task.FromResult(Titres.Values.Where(t => !t.OnWorldPlaform).ToList());
        }

        public Task<List<Artiste>> GetAleatoireArtistes()
        {
            var random = new Random();
            // Only artists that LoadEntites linked to at least one enabled title are included, in
            // a new random order on every call.
            return Task.FromResult(Artistes.Values.Where(a => a.GetTitres().Count > 0).OrderBy(a => random.Next()).ToList());
        }

        /// <summary>
        /// Lit le CSV du distributeur et enregistre une Vente par ligne, rattachée à la piste de
        /// même ISRC (Valide quand il y en a une).
        /// </summary>
        public async Task<bool> ImportVentesCSV(string path)
        {
            try
            {
                // The delimiter is detected from the file, and values are parsed with the
                // invariant culture. All lines are read before any Vente is written.
                var pistes = await LoadAsync<Piste>();
                List<SalesLine> lines;
                using (var reader = new System.IO.StreamReader(path))
                using (var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture) { DetectDelimiter = true }))
                {
                    lines = csv.GetRecords<SalesLine>().ToList();
                }

                bool ok = true;
                foreach (var line in lines)
                {
                    // ISRCs are compared after removing dashes and spaces and upper-casing, so
                    // "AB-CDE-12-34567" matches "abcde1234567". The first matching track wins. A
                    // line with no match still becomes a Vente with a null PisteId and Valide
                    // false.
                    var piste = pistes.FirstOrDefault(p => !string.IsNullOrEmpty(p.ISRC) && Isrc(p.ISRC) == Isrc(line.ISRC));
                    ok = await AddAsync(new Vente
                    {
                        Name = line.TrackTitle,
                        Date = line.SalesDate,
                        StatementDate = line.StatementDate,
                        PisteId = piste?.Id,
                        Country = line.Country,
                        Platform = line.Shop,
                        TransactionType = line.TransactionType,
                        Quantity = line.Quantity,
                        Revenue = line.Revenue,
                        Valide = piste != null
                    }) && ok;
                }
                return ok;
            }
            catch (Exception)
            {

            }
            return false;
        }

        private static string Isrc(string isrc)
        {
            return isrc?.Replace("-", "").Replace(" ", "").ToUpperInvariant();
        }

        /// <summary>
        /// Partage les montants de streaming de la période entre les pistes selon leurs écoutes
        /// de la période, et crédite dans le journal chaque ayant droit de son pourcentage.
        /// </summary>
        public async Task<bool> DispatchRoyalties(DateTime start, DateTime end)
        {
            try
            {
                // The pool is the sum of all streaming amounts dated within [start, end]. Each
                // track's part is the pool times its share of all streams in the window. Example:
                // a pool of 1000 with 10 streams, 4 of them on one track, gives that track 400,
                // and a 25 percent partage credits 100. Streams on tracks that are missing or have
                // no Partages still count in the total.
                double montant = (await GetStreamingAmounts(start, end)).Sum(a => a.Amount);
                var streams = (await LoadAsync<Stream>()).Where(s => s.PisteId != null && s.Date >= start && s.Date <= end).ToList();
                var pistes = (await LoadAsync<Piste>()).ToDictionary(p => p.Id);
                DateTime date = DateTime.Now;

                foreach (var ecoutes in streams.GroupBy(s => s.PisteId))
                {
                    if (!pistes.TryGetValue(ecoutes.Key, out var piste) || piste.Partages == null)
                        continue;
                    double part = montant * ecoutes.Count() / streams.Count;
                    foreach (var partage in piste.Partages)
                    {
                        // Each share holder is looked up by email, and an unknown email is
                        // skipped. The journal line has an empty transaction Id.
                        var user = await GetUserAsync(partage.Email);
                        if (user != null)
                            await AddUserJournal(user, "", $"Royalties de ( {piste.Name} ) du {start.ToShortDateString()} au {end.ToShortDateString()}",
                                part * partage.Pourcentage / 100.0, date);
                    }
                }
                return true;
            }
            catch (Exception)
            {

            }
            return false;
        }
    }
}
