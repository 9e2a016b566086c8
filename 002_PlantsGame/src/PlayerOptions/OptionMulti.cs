/*
 * Stores an integer option that must match one of a fixed list of choices, each with a value, an
 * internal name and a localized description. `Load` reads the stored int from `Prefs` and returns
 * it only if some choice has that value; otherwise it logs the valid choices and falls back to the
 * first choice. An empty or missing list logs an error and returns the default. `Store` writes the
 * int back under the option's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.Localization;

namespace PlantsGame.PlayerOptions
{
    public class OptionMulti : OptionValue<int>
    {
        [SerializeField] private List<OptionDescriptor> _options;
        public IReadOnlyList<OptionDescriptor> Options => _options;

        protected override int Load()
        {
            if (_options == null || _options.Count == 0)
            {
                Debug.LogError("No Options set for " + name);
                return DefaultValue;
            }

            // The current `Value` serves as the fallback for a missing or unparsable key;
            // `LoadValue` has already set it to the default before calling `Load`.
            var storedValue = Prefs.GetInt(PrefsKey, Value);
            if (_options.Any(o => o.Value == storedValue)) return storedValue;

            var availableOptions = ListUtils.StringJoin(_options.Select(o => o.ToString()), ",");
            Debug.LogWarning(string.Format(
                "{0} loaded value {1}, not found in options: {2}", Name, storedValue, availableOptions));
            // For example, a stored 5 with choices valued 1 and 2 returns 1.
            return _options[0].Value;
        }

        protected override void Store(int value)
        {
            Prefs.SetInt(PrefsKey, value);
        }

        [Serializable]
        public class OptionDescriptor
        {
            [SerializeField] private int _value;
            [SerializeField] private string _internalName;
            [SerializeField] private LocalizedString _localizedDescription;

            public OptionDescriptor(int value)
            {
                _value = value;
                // The internal name is derived from the value, so value 3 becomes "Option3".
                _internalName = $"Option{value}";
            }

            public int Value => _value;
            public string InternalName => _internalName;

            public LocalizedString LocalizedDescription => _localizedDescription;


            public override string ToString()
            {
                return string.Format("{0}: {1}", Value, InternalName);
            }
        }
    }
}
