// Stand-in for the Unity engine: PlayerPrefs, kept in the file "prefs" (JSON) under Application.persistentDataPath.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static JObject values;

        /// <summary>
        /// This file is the only store on every platform here, where Unity keeps these preferences
        /// in the registry on Windows and in a plist on macOS.
        /// </summary>
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs"); } }

        static JObject Values
        {
            get
            {
                if (values != null) return values;
                values = new JObject();
                try
                {
                    if (File.Exists(FilePath)) values = JObject.Parse(File.ReadAllText(FilePath));
                }
                catch (JsonException) { }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        }

        public static void SetInt(string key, int value) { Values[key] = new JValue(value); }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var v) && v.Type == JTokenType.String ? (string)v : defaultValue;
        }

        public static void SetString(string key, string value) { Values[key] = new JValue(value ?? ""); }

        public static void Save()
        {
            if (values != null) File.WriteAllText(FilePath, values.ToString(Formatting.Indented));
        }
    }
}
