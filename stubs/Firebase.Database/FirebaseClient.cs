// Stand-in for FirebaseDatabase.net: one JSON tree per database address, kept in a file in the
// personal folder. Child, OnceSingleAsync, PutAsync and DeleteAsync read, put and delete its
// nodes for real; like the network calls they stand for, they complete off the calling thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseOptions
    {
        public Func<Task<string>> AuthTokenAsyncFactory { get; set; }
    }

    public class FirebaseClient
    {
        readonly string _host;

        public FirebaseClient(string baseUrl, FirebaseOptions options = null)
        {
            _host = new Uri(baseUrl).Host;
        }

        public ChildQuery Child(string resourceName) => new ChildQuery(_host, new List<string>()).Child(resourceName);
    }
}

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        static readonly object Sync = new object();
        readonly string _host;
        readonly List<string> _path;

        internal ChildQuery(string host, List<string> path)
        {
            _host = host;
            _path = path;
            FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".firebase", host + ".json");
        }

        public ChildQuery Child(string resourceName)
        {
            var path = new List<string>(_path);
            path.AddRange(resourceName.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            return new ChildQuery(_host, path);
        }

        public Task<T> OnceSingleAsync<T>(TimeSpan? timeout = null) =>
            Task.Run(() =>
            {
                lock (Sync)
                {
                    JToken node = Load();
                    foreach (var key in _path)
                        node = (node as JObject)?[key];
                    return node == null || node.Type == JTokenType.Null ? default(T) : node.ToObject<T>();
                }
            });

        public Task PutAsync(string data, TimeSpan? timeout = null) => Task.Run(() => Update(JToken.Parse(data)));

        // A string is JSON text, as the overload above takes it (the library's PutAsync<T> is an
        // extension, which an instance PutAsync(string) always wins over).
        public Task PutAsync<T>(T obj) => obj is string data ? PutAsync(data, null) : Task.Run(() => Update(JToken.FromObject(obj)));

        public Task DeleteAsync(TimeSpan? timeout = null) => Task.Run(() => Update(null));

        // The device's file when the query was made: work that runs later stays on that device.
        readonly string FilePath;

        JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        void Update(JToken value)
        {
            lock (Sync)
            {
                var root = Load();
                var parent = root;
                for (int i = 0; i < _path.Count - 1; i++)
                {
                    if (!(parent[_path[i]] is JObject child))
                    {
                        if (value == null)
                            return;
                        parent[_path[i]] = child = new JObject();
                    }
                    parent = child;
                }
                var key = _path[_path.Count - 1];
                if (value == null || value.Type == JTokenType.Null)
                    parent.Remove(key);
                else
                    parent[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, root.ToString(Formatting.Indented));
            }
        }
    }
}
