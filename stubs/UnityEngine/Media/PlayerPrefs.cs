// Stand-in for Unity's PlayerPrefs: typed keys kept in PlayerPrefs.json under persistentDataPath,
// written on every change and read again after the stand-in's reset.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Prefs
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                }
                return store;
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(store));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Prefs.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Prefs.Strings.Remove(key);
            Prefs.Ints[key] = value;
            // Writes the whole store to disk on each set, while Unity holds changes in memory
            // until Save or quit.
            Write();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Prefs.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Prefs.Ints.Remove(key);
            Prefs.Strings[key] = value;
            Write();
        }

        // Every change is already on disk.
        public static void Save()
        {
        }

        internal static void ResetForStandIn()
        {
            store = null;
        }
    }
}
