// Stand-in for the PreviewLabs PlayerPrefs store (outside code): int, float and string values by
// key, kept in memory and written by Save to one file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> store = new Dictionary<string, object>();
        static int run = -1;

        /// <summary>The store lives as long as the program run.</summary>
        static Dictionary<string, object> Store
        {
            get
            {
                if (run != EngineHost.run)
                {
                    store = new Dictionary<string, object>();
                    run = EngineHost.run;
                }
                return store;
            }
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        /// <summary>
        /// Replaces the store with the saved file's content (none yet: empty). Like the real store,
        /// it answers later: the callback comes on the next frame.
        /// </summary>
        public static void Initialize(Action onInitialized, Action onTimeout, Action<string> onFailed)
        {
            new GameObject("PlayerPrefs Loader").AddComponent<Loader>().load = () => Load(onInitialized, onFailed);
        }

        class Loader : MonoBehaviour
        {
            public Action load;

            void Update()
            {
                Destroy(gameObject);
                load();
            }
        }

        static void Load(Action onInitialized, Action<string> onFailed)
        {
            var loaded = new Dictionary<string, object>();
            try
            {
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] parts = line.Split('\t');
                        string key = Unescape(parts[1]), value = Unescape(parts[2]);
                        loaded[key] = parts[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                            : parts[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
                    }
                }
            }
            catch (Exception e)
            {
                onFailed(e.Message);
                return;
            }
            run = EngineHost.run;
            store = loaded;
            onInitialized();
        }

        /// <summary>One line a value: type letter, key and value, tab-separated and escaped.</summary>
        public static void Save()
        {
            var lines = new List<string>();
            foreach (KeyValuePair<string, object> entry in Store)
            {
                string type = entry.Value is int ? "i" : entry.Value is float ? "f" : "s";
                string value = Convert.ToString(entry.Value, CultureInfo.InvariantCulture);
                lines.Add(type + "\t" + Escape(entry.Key) + "\t" + Escape(value));
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, lines);
        }

        /// <summary>Empties the store and deletes the saved file.</summary>
        public static void DeleteAll()
        {
            Store.Clear();
            if (File.Exists(FilePath)) File.Delete(FilePath);
        }

        public static void DeleteKey(string key) => Store.Remove(key);
        public static bool HasKey(string key) => Store.ContainsKey(key);
        public static int GetInt(string key) => Store.TryGetValue(key, out object v) && v is int i ? i : 0;
        public static float GetFloat(string key) => Store.TryGetValue(key, out object v) && v is float f ? f : 0f;
        public static string GetString(string key) => Store.TryGetValue(key, out object v) && v is string s ? s : "";
        public static void SetInt(string key, int value) => Store[key] = value;
        public static void SetFloat(string key, float value) => Store[key] = value;
        public static void SetString(string key, string value) => Store[key] = value;

        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    c = s[++i];
                    c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
