// Stand-in for UnityEngine.PlayerPrefs (Unity engine): keyed ints, floats and strings kept in a file under
// Application.persistentDataPath; Save writes the file, as does the application's quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string storePath;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Store Prefs
        {
            get
            {
                // When Application.persistentDataPath changes, the values not yet saved are
                // dropped and the file in the new folder is read; Unity's prefs do not depend on
                // that path.
                if (store == null || storePath != FilePath)
                {
                    storePath = FilePath;
                    store = File.Exists(storePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(storePath)) : new Store();
                }
                return store;
            }
        }

        /// <summary>Drops the values not saved, so the next read comes from the file.</summary>
        internal static void Unload() { store = null; }

        public static bool HasKey(string key)
        {
            return Prefs.Ints.ContainsKey(key) || Prefs.Floats.ContainsKey(key) || Prefs.Strings.ContainsKey(key);
        }

        static void Remove(string key)
        {
            Prefs.Ints.Remove(key);
            Prefs.Floats.Remove(key);
            Prefs.Strings.Remove(key);
        }

        public static void SetInt(string key, int value) { Remove(key); Prefs.Ints[key] = value; }
        public static void SetFloat(string key, float value) { Remove(key); Prefs.Floats[key] = value; }
        public static void SetString(string key, string value) { Remove(key); Prefs.Strings[key] = value; }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Prefs.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            float value;
            return Prefs.Floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string value;
            return Prefs.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }
}
