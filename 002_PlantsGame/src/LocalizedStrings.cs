/*
 * Gathers the game's LocalizedString references in one ScriptableObject asset so UI code can fetch
 * translated text by field. Most fields are plain references that callers resolve themselves;
 * Loader, for example, sets PlatformWelcome's Arguments and then requests the string
 * asynchronously. HoldInteractionLocalized is the only member with logic: it caches the
 * HoldInteraction text and updates the cache whenever the string's StringChanged event fires.
 */
using UnityEngine;
using UnityEngine.Localization;

namespace PlantsGame {
    /// <summary>
    /// fileName sets the default asset name that the Create menu suggests.
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Create LocalizedStrings", fileName = "LocalizedStrings")]
    public class LocalizedStrings : ScriptableObject {
        public LocalizedString ConfirmStartSandboxHeader;
        public LocalizedString ConfirmStartSandbox;
        public LocalizedString ConfirmGoToOverworldHeader;
        public LocalizedString ConfirmGoToOverworld;
        public LocalizedString ConfirmLoadHeader;
        public LocalizedString ConfirmLoad;
        public LocalizedString ConfirmRestartHeader;
        public LocalizedString ConfirmRestart;
        public LocalizedString ConfirmOverwriteHeader;
        public LocalizedString ConfirmOverwrite;
        public LocalizedString ConfirmRenameHeader;
        public LocalizedString ConfirmRename;
        public LocalizedString ConfirmDeleteHeader;
        public LocalizedString ConfirmDelete;
        public LocalizedString ConfirmUnlockEverythingHeader;
        public LocalizedString ConfirmUnlockEverything;
        public LocalizedString ConfirmResetProgressHeader;
        public LocalizedString ConfirmResetProgress;
        public LocalizedString CouldNotSaveHeader;
        public LocalizedString CouldNotSave;
        public LocalizedString RebindHeader;
        public LocalizedString Rebind;
        public LocalizedString ConfirmChangeResolutionHeader;
        public LocalizedString ConfirmChangeResolution;
        public LocalizedString ConfirmSwitchUserHeader;
        public LocalizedString ConfirmSwitchUser;
        public LocalizedString HoldInteraction;
        public LocalizedString LightingPresetCurrent;
        public LocalizedString LightingPresetCustom;
        public LocalizedString LightingPresetBuiltIn;
        public LocalizedString ProgressMeterContinue;
        public LocalizedString ProgressMeterNextScene;
        public LocalizedString ProgressMeterRestart;
        public LocalizedString CorruptSavedGameHeader;
        public LocalizedString CorruptSavedGame;
        public LocalizedString PlatformNotSignedIn;
        public LocalizedString PlatformWelcome;
        public LocalizedString PlatformNoPlayerWarning;
        public LocalizedString TimeInTheFuture;
        public LocalizedString TimeJustNow;
        public LocalizedString TimeOneMinuteAgo;
        public LocalizedString TimeMinutesAgo;
        public LocalizedString TimeOneHourAgo;
        public LocalizedString TimeHoursAgo;
        public LocalizedString TimeYesterday;
        public LocalizedString TimeDaysAgo;
        public LocalizedString TimeWeeksAgo;

        #region Hold Interaction

        /// <summary>
        /// Guards the one-time subscription. Because the asset instance keeps this flag, later
        /// reads return the cached string without subscribing again.
        /// </summary>
        private bool _didAddHoldInteractionStringChangedListener;
        private string _holdInteractionLocalized;
        public string HoldInteractionLocalized {
            get {
                // The first read subscribes to StringChanged and fetches the current text
                // synchronously. After that, updates arrive through the handler, which writes
                // through the private setter.
                if (!_didAddHoldInteractionStringChangedListener) {
                    HoldInteraction.StringChanged += s => HoldInteractionLocalized = s;
                    _holdInteractionLocalized = HoldInteraction.GetLocalizedString();
                    _didAddHoldInteractionStringChangedListener = true;
                }
                return _holdInteractionLocalized;
            }
            // Only the StringChanged handler above writes through this setter.
            private set => _holdInteractionLocalized = value;
        }

        #endregion
    }
}
