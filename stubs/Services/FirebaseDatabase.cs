// Stand-in for FirebaseDatabase.net (Firebase.Database, Firebase.Database.Query) and the Firebase
// Realtime Database server: the database is one JSON tree (a Newtonsoft JObject) kept in a file in
// Stubs.StubSettings.DataFolder, one file per database URL host, so data outlives the process like
// the real server's. Every operation reads the file, works on the tree and writes it back, under a
// lock. Objects go through Newtonsoft.Json with its default settings ([JsonIgnore] is honoured).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    /// <summary>Options of a client: the factory of the token sent with each request.</summary>
    public class FirebaseOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
    }

    /// <summary>A child of a node: its key and its value as a T.</summary>
    public class FirebaseObject<T>
    {
        public FirebaseObject(string key, T obj)
        {
            Key = key;
            Object = obj;
        }

        public string Key { get; }

        public T Object { get; }
    }

    /// <summary>A database error: a corrupt data file, a bad path, a value that cannot be read as T.</summary>
    public class FirebaseException : Exception
    {
        public FirebaseException(string message) : base(message)
        {
        }

        public FirebaseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }

    /// <summary>A client of the database named by a URL.</summary>
    public class FirebaseClient
    {
        private static readonly object FileLock = new object();

        private readonly string _databaseName;

        public FirebaseClient(string baseUrl, FirebaseOptions options)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
                throw new ArgumentNullException(nameof(baseUrl));
            BaseUrl = baseUrl.Trim();
            Options = options ?? new FirebaseOptions();
            _databaseName = DatabaseNameOf(BaseUrl);
        }

        public string BaseUrl { get; }

        public FirebaseOptions Options { get; }

        /// <summary>The node called name under the root.</summary>
        public ChildQuery Child(string name)
        {
            return new ChildQuery(this, new string[0]).Child(name);
        }

        private string DataFile => Path.Combine(Stubs.StubSettings.DataFolder, "firebase-database-" + _databaseName + ".json");

        // "https://musik-1234.firebaseio.com/" -> "musik-1234.firebaseio.com"; anything else is
        // reduced to the characters a file name can hold.
        private static string DatabaseNameOf(string url)
        {
            string name = Uri.TryCreate(url, UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host) ? uri.Host : url;
            var sb = new StringBuilder();
            foreach (char c in name.ToLowerInvariant())
                sb.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_');
            return sb.ToString();
        }

        // Asks the options for the request's token, as each request to the server does.
        internal async Task AuthorizeAsync()
        {
            if (Options.AuthTokenAsyncFactory != null)
                await Options.AuthTokenAsyncFactory().ConfigureAwait(false);
        }

        /// <summary>Reads the tree, lets change work on it and, if it says so, writes the tree back.</summary>
        internal TResult Use<TResult>(Func<JObject, (TResult result, bool changed)> change)
        {
            lock (FileLock)
            {
                string file = DataFile;
                var root = Load(file);
                var (result, changed) = change(root);
                if (changed)
                    File.WriteAllText(file, root.ToString(Formatting.Indented));
                return result;
            }
        }

        private static JObject Load(string file)
        {
            if (!File.Exists(file))
                return new JObject();
            string text = File.ReadAllText(file);
            if (string.IsNullOrWhiteSpace(text))
                return new JObject();
            try
            {
                // Dates stay strings in the tree; a T's DateTime members are read back from them.
                using (var reader = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    if (token is JObject root)
                        return root;
                    if (token.Type == JTokenType.Null)
                        return new JObject();
                    throw new FirebaseException("The database file " + file + " does not hold a JSON object.");
                }
            }
            catch (JsonException ex)
            {
                throw new FirebaseException("The database file " + file + " is corrupt: " + ex.Message, ex);
            }
        }
    }
}

namespace Firebase.Database.Query
{
    /// <summary>A node of the tree, named by its path from the root.</summary>
    public class ChildQuery
    {
        private static readonly object KeyLock = new object();
        private const string PushChars = "-0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ_abcdefghijklmnopqrstuvwxyz";
        private static long _lastPushTime;
        private static readonly int[] LastRandom = new int[12];

        private readonly FirebaseClient _client;
        private readonly string[] _path;

        internal ChildQuery(FirebaseClient client, string[] path)
        {
            _client = client;
            _path = path;
        }

        /// <summary>The path from the root, e.g. "Money/Journal".</summary>
        public string Path => string.Join("/", _path);

        /// <summary>The node called name (a key, or a path "a/b") under this one.</summary>
        public ChildQuery Child(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            var parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                throw new FirebaseException("A child name cannot be empty.");
            foreach (var part in parts)
                if (part.IndexOfAny(new[] { '.', '#', '$', '[', ']' }) >= 0)
                    throw new FirebaseException("The key \"" + part + "\" holds a character Firebase refuses (. # $ [ ]).");
            return new ChildQuery(_client, _path.Concat(parts).ToArray());
        }

        /// <summary>The children of this node, ordered by key; empty when the node is missing.</summary>
        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            await _client.AuthorizeAsync().ConfigureAwait(false);
            return _client.Use(root =>
            {
                var list = new List<FirebaseObject<T>>();
                var node = Find(root);
                if (node is JObject obj)
                {
                    foreach (var prop in obj.Properties().OrderBy(p => p.Name, StringComparer.Ordinal))
                        list.Add(new FirebaseObject<T>(prop.Name, Read<T>(prop.Value)));
                }
                else if (node is JArray array)
                {
                    for (int i = 0; i < array.Count; i++)
                        if (array[i].Type != JTokenType.Null)
                            list.Add(new FirebaseObject<T>(i.ToString(), Read<T>(array[i])));
                }
                return ((IReadOnlyCollection<FirebaseObject<T>>)list.AsReadOnly(), false);
            });
        }

        /// <summary>This node as a T; default(T) when it is missing.</summary>
        public async Task<T> OnceSingleAsync<T>()
        {
            await _client.AuthorizeAsync().ConfigureAwait(false);
            return _client.Use(root =>
            {
                var node = Find(root);
                return (node == null || node.Type == JTokenType.Null ? default(T) : Read<T>(node), false);
            });
        }

        /// <summary>Stores obj under a new time-ordered key below this node and returns it with that key.</summary>
        public async Task<FirebaseObject<T>> PostAsync<T>(T obj, bool generateKeyOffline = true)
        {
            await _client.AuthorizeAsync().ConfigureAwait(false);
            var value = Write(obj);
            return _client.Use(root =>
            {
                string key = NewKey();
                if (value != null)
                    Set(root, _path.Concat(new[] { key }).ToArray(), value);
                return (new FirebaseObject<T>(key, obj), value != null);
            });
        }

        /// <summary>Writes obj at this node, replacing what was there (null removes the node).</summary>
        public async Task PutAsync<T>(T obj)
        {
            await _client.AuthorizeAsync().ConfigureAwait(false);
            var value = Write(obj);
            _client.Use(root =>
            {
                if (value == null)
                    return (Remove(root), true);
                Set(root, _path, value);
                return (true, true);
            });
        }

        /// <summary>Removes this node and everything under it.</summary>
        public async Task DeleteAsync()
        {
            await _client.AuthorizeAsync().ConfigureAwait(false);
            _client.Use(root => (Remove(root), true));
        }

        private JToken Find(JObject root)
        {
            JToken node = root;
            foreach (var key in _path)
            {
                if (node is JObject obj)
                    node = obj[key];
                else if (node is JArray array && int.TryParse(key, out int i) && i >= 0 && i < array.Count)
                    node = array[i];
                else
                    return null;
                if (node == null)
                    return null;
            }
            return node;
        }

        // Puts value at path, making the missing nodes on the way (a value in the way is replaced).
        private static void Set(JObject root, string[] path, JToken value)
        {
            if (path.Length == 0)
            {
                if (!(value is JObject newRoot))
                    throw new FirebaseException("The root of the database can only hold an object.");
                root.RemoveAll();
                foreach (var prop in newRoot.Properties().ToList())
                    root.Add(prop.Name, prop.Value);
                return;
            }
            var node = root;
            for (int i = 0; i < path.Length - 1; i++)
            {
                if (!(node[path[i]] is JObject next))
                {
                    next = new JObject();
                    node[path[i]] = next;
                }
                node = next;
            }
            node[path[path.Length - 1]] = value;
        }

        // Removes the node at this path, then the parents it leaves empty, as the server keeps no
        // empty nodes. Returns whether there was a node.
        private bool Remove(JObject root)
        {
            if (_path.Length == 0)
            {
                bool had = root.HasValues;
                root.RemoveAll();
                return had;
            }
            var parents = new List<JObject> { root };
            for (int i = 0; i < _path.Length - 1; i++)
            {
                if (!(parents[i][_path[i]] is JObject next))
                    return false;
                parents.Add(next);
            }
            bool removed = parents[_path.Length - 1].Remove(_path[_path.Length - 1]);
            for (int i = _path.Length - 1; i > 0 && !parents[i].HasValues; i--)
                parents[i - 1].Remove(_path[i - 1]);
            return removed;
        }

        private static T Read<T>(JToken token)
        {
            try
            {
                return token.ToObject<T>(JsonSerializer.CreateDefault());
            }
            catch (JsonException ex)
            {
                throw new FirebaseException("The value " + token.ToString(Formatting.None) + " cannot be read as " + typeof(T).Name + ": " + ex.Message, ex);
            }
        }

        private static JToken Write<T>(T obj)
        {
            if (obj == null)
                return null;
            var token = JToken.FromObject(obj, JsonSerializer.CreateDefault());
            return token.Type == JTokenType.Null ? null : token;
        }

        // A 20-character key: 8 characters of the time in milliseconds, then 12 random ones, in an
        // alphabet that sorts like its values, so keys sort in the order they were made. Two keys
        // made in one millisecond get the same random part plus one.
        private static string NewKey()
        {
            lock (KeyLock)
            {
                long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
                if (now <= _lastPushTime)
                {
                    now = _lastPushTime;
                    int i = LastRandom.Length - 1;
                    while (i >= 0 && LastRandom[i] == PushChars.Length - 1)
                        LastRandom[i--] = 0;
                    if (i >= 0)
                        LastRandom[i]++;
                    else
                        now++;
                }
                else
                {
                    var bytes = new byte[LastRandom.Length];
                    using (var rng = RandomNumberGenerator.Create())
                        rng.GetBytes(bytes);
                    for (int i = 0; i < LastRandom.Length; i++)
                        LastRandom[i] = bytes[i] % PushChars.Length;
                }
                _lastPushTime = now;

                var key = new char[20];
                long t = now;
                for (int i = 7; i >= 0; i--)
                {
                    key[i] = PushChars[(int)(t % PushChars.Length)];
                    t /= PushChars.Length;
                }
                for (int i = 0; i < LastRandom.Length; i++)
                    key[8 + i] = PushChars[LastRandom[i]];
                return new string(key);
            }
        }
    }
}
