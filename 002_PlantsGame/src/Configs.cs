/*
 * Acts as a lazily loaded registry of configuration assets. The first static access loads the
 * asset named "Configs" from Resources, and each static property then caches the sub-asset that
 * asset references in its own static field. The checks use Unity's object truthiness, so a
 * destroyed or missing object counts as empty. If a serialized reference is unassigned, every read
 * reloads through Instance and still returns null.
 */
using PlantsGame.Levels;
using PlantsGame.PlayerOptions;
using PlantsGame.Sandbox;
using UnityEngine;
using UnityEngine.InputSystem;

namespace PlantsGame
{
    public class Configs : ScriptableObject
    {
        /// <summary>
        /// Static, so the loaded asset is shared by every caller.
        /// </summary>
        static Configs _instance;

        static Configs Instance
        {
            get
            {
                // This is qualified as UnityEngine.Resources because the class's own static
                // Resources property would otherwise shadow the engine class.
                if (!_instance) return _instance = UnityEngine.Resources.Load<Configs>("Configs");
                return _instance;
            }
        }

        [SerializeField] SoundConfig SoundConfig;
        static SoundConfig _sound;

        public static SoundConfig Sound
        {
            get
            {
                // The same pattern is repeated for each config below: serialized reference on the
                // asset, static cache, getter that fills the cache on first read.
                if (!_sound) return _sound = Instance.SoundConfig;
                return _sound;
            }
        }

        [SerializeField] GameConfig GameConfig;
        static GameConfig _game;

        public static GameConfig Game
        {
            get
            {
                if (!_game) return _game = Instance.GameConfig;
                return _game;
            }
        }


        [SerializeField] ChapterConfig ChapterConfig;
        static ChapterConfig _chapters;
        public static ChapterConfig Chapters
        {
            get
            {
                if (!_chapters) return _chapters = Instance.ChapterConfig;
                return _chapters;
            }
        }

        [SerializeField] SandboxPropsCatalog SandboxPropsCatalog;
        static SandboxPropsCatalog _sandboxCatalog;
        public static SandboxPropsCatalog SandboxCatalog
        {
            get
            {
                if (!_sandboxCatalog) return _sandboxCatalog = Instance. SandboxPropsCatalog;
                return _sandboxCatalog;
            }
        }

        [SerializeField] ResourceLinks ResourceLinks;
        static ResourceLinks _resources;
        public static ResourceLinks Resources
        {
            get
            {
                if (!_resources) return _resources = Instance.ResourceLinks;
                return _resources;
            }
        }

        [SerializeField] Option OptionConfig;
        static Option _option;
        public static Option Option
        {
            get
            {
                if (!_option) return _option = Instance.OptionConfig;
                return _option;
            }
        }

        [SerializeField] LocalizedStrings LocalizedStrings;
        static LocalizedStrings _strings;
        public static LocalizedStrings Strings
        {
            get
            {
                if (!_strings) return _strings = Instance.LocalizedStrings;
                return _strings;
            }
        }

        [SerializeField] PlantsGame.Achievements.AchievementConfig AchievementList;
        static PlantsGame.Achievements.AchievementConfig _achievements;
        public static PlantsGame.Achievements.AchievementConfig Achievements
        {
            get
            {
                if (!_achievements) return _achievements = Instance.AchievementList;
                return _achievements;
            }
        }

        [SerializeField] InputActionAsset InputActionAsset;
        private static InputActionAsset _inputActionAsset;
        /// <summary>
        /// Exposes the serialized input action asset under the name Actions.
        /// </summary>
        public static InputActionAsset Actions
        {
            get
            {
                if (!_inputActionAsset) return _inputActionAsset = Instance.InputActionAsset;
                return _inputActionAsset;
            }
        }
    }
}
