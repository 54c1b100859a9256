// Stands in for UnityEngine.PlayerPrefs: int and string values kept in a JSON file, loaded on first use
// and written on every change: the file is "playerprefs.json" under Application.persistentDataPath.
// Host side: Reload(), which drops the values held so the file is read again.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        /// <summary>
        /// Every member locks on this, so any thread may call them, where Unity allows PlayerPrefs
        /// only from the main thread.
        /// </summary>
        private static readonly object _lock = new object();
        private static Store _store;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        public static void Reload()
        {
            lock (_lock)
            {
                _store = null;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_lock)
            {
                return Values.Ints.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (_lock)
            {
                return Values.Strings.TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (_lock)
            {
                Remove(key);
                Values.Ints[key] = value;
                Save();
            }
        }

        public static void SetString(string key, string value)
        {
            lock (_lock)
            {
                Remove(key);
                Values.Strings[key] = value;
                Save();
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                var path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                File.WriteAllText(path, JsonSerializer.Serialize(Values));
            }
        }

        private static Store Values
        {
            get
            {
                if (_store == null)
                {
                    var path = FilePath;
                    _store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                }
                return _store;
            }
        }

        private static void Remove(string key)
        {
            Values.Ints.Remove(key);
            Values.Strings.Remove(key);
        }

        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();

            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
    }
}
