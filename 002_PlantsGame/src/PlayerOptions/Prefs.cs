/*
 * Keeps player settings in memory as string keys and string values and persists them as JSON
 * through `Main.StorageBackend`. `Initialize` must finish before any get, set, `HasKey` or
 * `DeleteKey` call, since those throw until then. Callbacks passed during loading are queued and
 * run once when loading ends; callbacks passed afterwards run immediately. Every set and every
 * delete rewrites the whole file. Numbers are stored as invariant-culture strings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Debug = UnityEngine.Debug;


namespace PlantsGame.PlayerOptions
{
    /// <summary>
    ///     Our PlayerPrefs-type class.
    ///     Values are stored in a json file as key-value pairs.
    /// </summary>
    public static class Prefs
    {
        private const string PrefsFilename = "prefs.json";
        private static bool _loading;
        private static bool _loaded;
        private static Dictionary<string, string> _prefs;

        public static void Initialize(Action onLoadedCallback)
        {
            if (_loaded)
            {
                if (onLoadedCallback != null) onLoadedCallback();
                return;
            }
            else
            {
                if (onLoadedCallback != null) Loaded += onLoadedCallback;
                // A call made while loading is already in progress only queues its callback and
                // returns.
                if (_loading) return;
                _loading = true;
            }


            // A missing file starts with empty prefs; the file is first written by the next set or
            // delete.
            if (!Main.StorageBackend.Exists(PrefsFilename))
            {
                Debug.Log("Initializing Empty Prefs");
                _prefs = new Dictionary<string, string>();
            }
            else
            {
                try
                {
                    // A corrupt, unreadable or empty file starts empty prefs. The next Set or
                    // DeleteKey then overwrites the file.
                    _prefs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(
                        Main.StorageBackend.ReadAllText(PrefsFilename)) ?? new Dictionary<string, string>();
                }
                catch (Exception e)
                {
                    Debug.LogError("Could not load Prefs");
                    Debug.LogException(e);
                    _prefs = new Dictionary<string, string>();
                }
            }

            // `_loaded` is set before the callbacks run so they can read values; `Loaded` is then
            // cleared, so each queued callback runs only once.
            _loaded = true;
            Loaded?.Invoke();
            Loaded = null;
            _loading = false;
        }

        private static event Action Loaded;

        private static void Save()
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(_prefs);
            Main.StorageBackend.Save(PrefsFilename, json);
        }

        private static void CheckLoaded()
        {
            if (!_loaded) throw new Exception("Prefs must be loaded before accessing values");
        }


        public static float GetFloat(string key, float defaultValue = 0)
        {
            CheckLoaded();
            // A missing or unparsable value returns the default; invariant culture with thousands
            // separators allowed reads "1,000.5" as 1000.5.
            if (_prefs.TryGetValue(key, out var s) && float.TryParse(s,
                    System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                    System.Globalization.CultureInfo.InvariantCulture, out var value))
                return value;
            return defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            CheckLoaded();
            // Invariant culture always writes "." as the decimal point, so `GetFloat` parses the
            // value back the same way on any system locale.
            _prefs[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            CheckLoaded();
            return _prefs.TryGetValue(key, out var s) ? s : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            CheckLoaded();
            _prefs[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            CheckLoaded();
            // As with floats, a missing key or a non-integer string returns `defaultValue`.
            if (_prefs.TryGetValue(key, out var s) && int.TryParse(s, out var value))
                return value;
            return defaultValue;
        }

        public static void SetInt(string key, int value = 0)
        {
            CheckLoaded();
            _prefs[key] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Save();
        }


        public static bool HasKey(string key)
        {
            CheckLoaded();
            return _prefs.TryGetValue(key, out _);
        }

        public static void DeleteKey(string key)
        {
            CheckLoaded();
            // Removing a key that is not present still rewrites the file.
            _prefs.Remove(key);
            Save();
        }
    }
}
