using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Pseudo;
using UnityEngine.Localization.Settings;

namespace PlantsGame.PlayerOptions
{
    /// <summary>
    ///     An option for language
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Player Options/Language", fileName = "Language")]
    public class OptionLanguage : OptionValue<string>
    {
        /// <summary>
        ///     Gets the locals available in game.
        ///     The locales are only initialized after the properties Option.Language has been loaded.
        /// </summary>
        public List<Locale> Locales { get; private set; }

        /// <summary>
        /// Subscribes to ValueChanged before localization is ready, but Locales stays null until
        /// the localization initialization operation completes.
        /// </summary>
        public override void LoadValue()
        {
            base.LoadValue();
            // Subscribe to value change event to dynamically update the Selected Local
            ValueChanged += SetLocaleFromIdentifier;
            LocalizationSettings.InitializationOperation.Completed += _ =>
            {
                // Pseudo-locales are left out of Locales, so they are not offered as a language
                // choice.
                Locales = LocalizationSettings.AvailableLocales.Locales
                    .Where(l => !(l is PseudoLocale)).ToList();
                // An empty stored code means no language was chosen yet. The option then takes the
                // code of the locale already selected, and setting Value stores it.
                if (string.IsNullOrEmpty(Value))
                {
                    // If no language option is set use the default system language
                    // which should already be started in the currently selected locale.
                    LocalizationSettings.SelectedLocaleAsync.Completed += handle =>
                    {
                        // Set the option
                        Value = handle.Result.Identifier.Code;
                    };
                }
                else
                {
                    SetLocaleFromIdentifier(Value);
                }
            };
        }

        private void SetLocaleFromIdentifier(string identifier)
        {
            var locale = LocalizationSettings.AvailableLocales.GetLocale(identifier);
            // An unknown code leaves the current locale as it is.
            if (locale != null) LocalizationSettings.SelectedLocale = locale;
        }

        protected override string Load()
        {
            // A missing key loads as empty, which LoadValue treats as no language chosen.
            return Prefs.GetString(PrefsKey);
        }

        protected override void Store(string value)
        {
            Prefs.SetString(PrefsKey, value);
        }
    }
}
