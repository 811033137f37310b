// Stand-in for Xamarin.Essentials (Preferences, DeviceInfo): preferences are kept as typed values
// in a JSON file in the personal folder, where the app's database lives too. As on Android, reading
// a key under another type than it was stored with throws.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        class Entry
        {
            public string Type { get; set; }
            public string Value { get; set; }
        }

        static readonly object Sync = new object();
        static string _loadedPath;
        static Dictionary<string, Entry> _values;

        static Dictionary<string, Entry> Values()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "xamarin.essentials.preferences.json");
            if (path != _loadedPath)
            {
                _values = File.Exists(path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(path))
                    : new Dictionary<string, Entry>();
                _loadedPath = path;
            }
            return _values;
        }

        static void Save() => File.WriteAllText(_loadedPath, JsonConvert.SerializeObject(_values, Formatting.Indented));

        static T Read<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (Sync)
            {
                if (!Values().TryGetValue(key, out var entry))
                    return defaultValue;
                if (entry.Type != typeof(T).Name)
                    throw new InvalidCastException($"Preference '{key}' is a {entry.Type}, not a {typeof(T).Name}");
                return parse(entry.Value);
            }
        }

        static void Write<T>(string key, T value, string text)
        {
            lock (Sync)
            {
                if (value == null)
                    Values().Remove(key);
                else
                    Values()[key] = new Entry { Type = typeof(T).Name, Value = text };
                Save();
            }
        }

        public static bool ContainsKey(string key)
        {
            lock (Sync)
                return Values().ContainsKey(key);
        }

        public static void Remove(string key)
        {
            lock (Sync)
            {
                Values().Remove(key);
                Save();
            }
        }

        /// <summary>
        /// Only string and int overloads exist here, unlike Xamarin.Essentials, which also has
        /// bool, long, float, double and DateTime overloads and ones that take a shared name.
        /// </summary>
        public static string Get(string key, string defaultValue) => Read(key, defaultValue, v => v);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, int.Parse);

        public static void Set(string key, string value) => Write(key, value, value);

        public static void Set(string key, int value) => Write(key, value, value.ToString());
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// This reports the host machine's OS version, whereas Xamarin.Essentials gives the version
        /// of the device's operating system.
        /// </summary>
        public static Version Version => Environment.OSVersion.Version;
    }
}
