// Stand-in for the engine (Unity): PlayerPrefs — typed key/value preferences kept in a small text
// file at EngineHost.PrefsPath (read on first use or when the path changes; Save writes it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private static string loadedFrom;
        private static readonly object gate = new object();

        private static void Ensure()
        {
            // Unity keeps preferences in a per-platform store such as the registry or a plist;
            // this stub uses a tab-separated text file at EngineHost.PrefsPath, and when that path
            // changes every value held in memory, unsaved ones too, is dropped and the new file is
            // read.
            string path = EngineHost.PrefsPath;
            if (loadedFrom != null && loadedFrom == path) return;
            values.Clear();
            loadedFrom = path;
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[1]);
                    string raw = Unescape(parts[2]);
                    switch (parts[0])
                    {
                        case "i":
                            int i;
                            if (int.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) values[key] = i;
                            break;
                        case "f":
                            float f;
                            if (float.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) values[key] = f;
                            break;
                        case "s":
                            values[key] = raw;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs could not be read from " + path + ": " + e.Message);
            }
        }

        /// <summary>Drops what is held in memory (unsaved changes too); the next use reads the file again.</summary>
        internal static void Forget()
        {
            lock (gate)
            {
                values.Clear();
                loadedFrom = null;
            }
        }

        private static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(c);
            }
            return sb.ToString();
        }

        private static void Put(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (gate)
            {
                Ensure();
                values[key] = value;
            }
        }

        private static bool TryGet<T>(string key, out T value)
        {
            lock (gate)
            {
                Ensure();
                object o;
                if (key != null && values.TryGetValue(key, out o) && o is T)
                {
                    value = (T)o;
                    return true;
                }
            }
            value = default(T);
            return false;
        }

        public static void SetInt(string key, int value) { Put(key, value); }
        public static void SetFloat(string key, float value) { Put(key, value); }
        public static int GetInt(string key, int defaultValue) { int v; return TryGet(key, out v) ? v : defaultValue; }
        public static float GetFloat(string key, float defaultValue) { float v; return TryGet(key, out v) ? v : defaultValue; }

        public static void DeleteKey(string key)
        {
            lock (gate)
            {
                Ensure();
                if (key != null) values.Remove(key);
            }
        }

        /// <summary>Writes every preference to the file (only once they have been read or set).</summary>
        public static void Save()
        {
            lock (gate)
            {
                if (loadedFrom == null || loadedFrom != EngineHost.PrefsPath) return;
                string path = loadedFrom;
                if (string.IsNullOrEmpty(path)) return;
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    StringBuilder sb = new StringBuilder();
                    foreach (KeyValuePair<string, object> kv in values)
                    {
                        string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                        string text = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture)
                            : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                        sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
                    }
                    string tmp = path + ".tmp";
                    File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
                    File.Move(tmp, path, true);
                }
                catch (Exception e)
                {
                    Debug.LogError("PlayerPrefs could not be saved to " + path + ": " + e.Message);
                }
            }
        }
    }
}
