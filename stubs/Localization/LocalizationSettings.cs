// Stand-in for Unity Localization's settings and locales (UnityEngine.Localization.Settings): string tables read from <ResourcesRoot>/Localization/<table>.<locale>.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SmartFormat;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public static implicit operator LocaleIdentifier(string code) => new LocaleIdentifier(code);
        public override string ToString() => Code;
    }

    public class Locale
    {
        public LocaleIdentifier Identifier { get; set; }
        public string LocaleName { get; set; }

        public static Locale CreateLocale(string code) => new Locale { Identifier = code, LocaleName = code };

        public override string ToString() => LocaleName;
    }
}

namespace UnityEngine.Localization.Pseudo
{
    public class PseudoLocale : Locale
    {
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(LocaleIdentifier id) => Locales.FirstOrDefault(l => string.Equals(l.Identifier.Code, id.Code, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Ready at once. The locales are the codes in the table file names (at least "en"); "en" is selected
    /// first if present. A table file is a flat JSON object: entry key -> text (SmartFormat when given arguments).
    /// </summary>
    public class LocalizationSettings
    {
        private static readonly Dictionary<string, Dictionary<string, string>> s_Tables = new Dictionary<string, Dictionary<string, string>>();
        private static LocalesProvider s_Locales;
        private static Locale s_Selected;

        public static event Action<Locale> SelectedLocaleChanged;

        static LocalizationSettings()
        {
            Engine.Resetting += () =>
            {
                s_Tables.Clear();
                s_Locales = null;
                s_Selected = null;
                SelectedLocaleChanged = null;
            };
        }

        private static string Folder => Path.Combine(Engine.ResourcesRoot, "Localization");

        /// <summary>
        /// Complete at once, with a new settings object as Result. In Unity Localization this
        /// handle may still be running when first read, so callers there wait on Completed.
        /// </summary>
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(new LocalizationSettings());

        public static LocalesProvider AvailableLocales
        {
            get
            {
                if (s_Locales != null) return s_Locales;
                s_Locales = new LocalesProvider();
                var codes = Directory.Exists(Folder)
                    ? Directory.GetFiles(Folder, "*.json").Select(f => Path.GetExtension(Path.GetFileNameWithoutExtension(f)).TrimStart('.'))
                        .Where(c => c.Length > 0).Distinct().OrderBy(c => c).ToList()
                    : new List<string>();
                if (codes.Count == 0) codes.Add("en");
                s_Locales.Locales.AddRange(codes.Select(Locale.CreateLocale));
                return s_Locales;
            }
        }

        public static Locale SelectedLocale
        {
            // The first read picks "en", or else the first code in name order. Unity Localization
            // instead asks its startup locale selectors.
            get => s_Selected ??= AvailableLocales.GetLocale("en") ?? AvailableLocales.Locales[0];
            set
            {
                if (value == SelectedLocale) return;
                s_Selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Also complete at once. In Unity Localization the selected locale can still be loading
        /// when this is read.
        /// </summary>
        public static AsyncOperationHandle<Locale> SelectedLocaleAsync => new AsyncOperationHandle<Locale>(SelectedLocale);

        /// <summary>The entry's text in the selected locale, formatted with the arguments if any are given.</summary>
        internal static string GetString(string table, string entry, object[] arguments)
        {
            string code = SelectedLocale.Identifier.Code;
            string key = table + "." + code;
            if (!s_Tables.TryGetValue(key, out var entries))
            {
                string file = Path.Combine(Folder, key + ".json");
                entries = File.Exists(file)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file))
                    : new Dictionary<string, string>();
                s_Tables[key] = entries;
            }
            if (entry == null || !entries.TryGetValue(entry, out var text))
                return $"No translation found for '{entry}' in {table}";
            return arguments == null || arguments.Length == 0 ? text : Smart.Format(text, arguments);
        }
    }
}
