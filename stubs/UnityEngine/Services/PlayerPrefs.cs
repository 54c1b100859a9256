// Stands in for UnityEngine.PlayerPrefs: int, float and string values kept in a JSON file, loaded on first use
// and written on every change. Host side: FilePath (default "playerprefs.json" under
// Application.persistentDataPath) and Reload(), which drops the values held so the file is read again.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object _lock = new object();
        private static string _filePath;
        private static Store _store;

        public static string FilePath
        {
            get => _filePath ?? Path.Combine(Application.persistentDataPath, "playerprefs.json");
            set
            {
                _filePath = value;
                Reload();
            }
        }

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

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (_lock)
            {
                return Values.Floats.TryGetValue(key, out var value) ? value : defaultValue;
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

        public static void SetFloat(string key, float value)
        {
            lock (_lock)
            {
                Remove(key);
                Values.Floats[key] = value;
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

        public static bool HasKey(string key)
        {
            lock (_lock)
            {
                return Values.Ints.ContainsKey(key) || Values.Floats.ContainsKey(key) || Values.Strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (_lock)
            {
                Remove(key);
                Save();
            }
        }

        public static void DeleteAll()
        {
            lock (_lock)
            {
                _store = new Store();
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
            Values.Floats.Remove(key);
            Values.Strings.Remove(key);
        }

        private class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();

            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();

            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }
    }
}
