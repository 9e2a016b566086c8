/*
 * Keeps the player's persistent progress in one static serialized object and writes it as a text
 * file through Main.StorageBackend. The progress covers unlocked seeds and sandbox items,
 * completed and unlocked levels, lighting presets, the last played level and stats.
 * TryLoadOrInitializeNew has to run before any other member, because every property and mutator
 * dereferences the shared _data. Most mutators change a list and call Save right away; Save stamps
 * the running game version and writes a version line followed by JSON. Some mutators also report
 * counts to Achievements.Stats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PlantsGame.Levels;
using PlantsGame.Saving.V3;
using UnityEngine;

namespace PlantsGame.Saving
{
    public static class GlobalProgress
    {
        /// <summary>
        /// Save versions that can be read, in lookup order. The newest file name is tried first, so
        /// an older file is read only when no newer one loads.
        /// </summary>
        private static readonly int[] SupportedVersions = {2, 1};

        /// <summary>
        /// Version written by Save. It picks both the file name and the first line of the file.
        /// </summary>
        private const int SaveVersion = 2;

        private static GlobalProgressSerializedData _data;

        public static IReadOnlyList<uint> UnlockedSeeds => _data.UnlockedSeeds;
        public static IReadOnlyList<uint> UnlockedSandboxItems => _data.UnlockedSandboxItems;
        public static IReadOnlyList<uint> NewSandboxItems => _data.NewSandboxItems;
        public static IReadOnlyList<string> CompletedLevels => _data.CompletedLevels;
        public static IReadOnlyList<string> UnlockedLevels => _data.UnlockedLevels;
        public static IReadOnlyList<ILightingPresetCustomData> LightingPresets => _data.LightingPresets;
        public static string LastPlayedLevel => _data.LastPlayedLevel;
        /// <summary>
        /// Set from the loaded data before any Save replaces GameVersion, so it holds the version
        /// that last wrote the file rather than the running one.
        /// </summary>
        public static string LastPlayedGameVersion { get; private set; }
        public static IReadOnlyDictionary<int, float> Stats => _data.Stats;

        /// <summary>
        /// Tries to load Gameprogress from file.
        /// Returns true if save file was loaded, false if a new one was created.
        /// </summary>
        public static bool TryLoadOrInitializeNew()
        {
            foreach (var version in SupportedVersions)
            {
                var filename = GetSaveFilenameForVersion(version);
                // If a file is present but fails to parse, the error is logged and the next, older
                // file name is tried. If none loads, empty progress is created and false is
                // returned.
                if (Main.StorageBackend.Exists(filename))
                {
                    try
                    {
                        var text = Main.StorageBackend.ReadAllText(filename);
                        // Splits at the first newline only: line one holds the version, and the
                        // JSON stays whole even if it contains newlines. Example: "2\n{...}\n"
                        // gives ["2", "{...}\n"].
                        var lines = text.Split(new[] {'\n'}, 2);
                        if (lines.Length < 2) throw new Exception("Game Progress File is not complete: \"" + text + "\"");
                        if (!int.TryParse(lines[0].Trim(), out var readVersion)) throw new Exception("Could not read version from Game Progress File");
                        // The version number inside the file decides acceptance, not the file
                        // name. Both supported versions are parsed into the same data class, whose
                        // compat setters accept the older keys.
                        if (!SupportedVersions.Contains(readVersion)) throw new Exception($"Game Progress File has incompatible version V{readVersion}. Can't load");
                        _data = JsonConvert.DeserializeObject<GlobalProgressSerializedData>(lines[1]);
                        // A save without a stored game version gets a fixed fallback string.
                        LastPlayedGameVersion = string.IsNullOrEmpty(_data.GameVersion) ? "0.11.0" : _data.GameVersion;
                        return true;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Failed to load GlobalProgress file");
                        Debug.LogException(e);
                        continue;
                    }
                }
            }
            
            Debug.Log("Did not find Game Progress File. Creating new.");
            _data = new GlobalProgressSerializedData();
            return false;
        }

        private static string GetSaveFilenameForVersion(int version)
        {
            // Version 1 uses the plain name "game"; later versions append the number, e.g. 2 gives
            // "game_v2".
            return version == 1 ? "game" : "game_v" + version.ToString();
        }

        public static void Save()
        {
            _data.GameVersion = Application.version;
            var filename = GetSaveFilenameForVersion(SaveVersion);
            // Failures are logged, not thrown, so callers carry on with the in-memory state.
            try
            {
                var jsonData = JsonConvert.SerializeObject(_data);
                // The layout read back by TryLoadOrInitializeNew: version, newline, JSON, trailing
                // newline.
                var textToWrite = $"{SaveVersion}\n{jsonData}\n";
                Main.StorageBackend.Save(filename, textToWrite);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to write progress to " + filename);
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Returns true if levelId was not completed before
        /// </summary>
        public static bool AddCompletedLevel(string levelId)
        {
            // A newly completed level is moved out of the unlocked list into the completed list
            // and saved at once.
            if (!_data.CompletedLevels.Contains(levelId))
            {
                _data.UnlockedLevels.Remove(levelId);
                _data.CompletedLevels.Add(levelId);
                Save();
                Achievements.Stats.Set(Achievements.Stat.NumberOfCompletedLevels, _data.CompletedLevels.Count);
                return true;
            }

            // The completed-level stat is reported even when nothing changed, keeping it in step
            // with the stored count.
            Achievements.Stats.Set(Achievements.Stat.NumberOfCompletedLevels, _data.CompletedLevels.Count);
            return false;
        }

        public static bool AddUnlockedLevel(string levelId)
        {
            if (!_data.UnlockedLevels.Contains(levelId))
            {
                _data.UnlockedLevels.Add(levelId);
                Save();
                return true;
            }

            return false;
        }

        public static void SetLastPlayedLevel(string levelId)
        {
            // Not saved here; the value is written with the next Save made by any other method.
            _data.LastPlayedLevel = levelId;
        }


        /// <summary>
        /// Unlocks all not yet completed levels of the main chapters up to the given chapter index.
        /// </summary>
        public static void UnlockAllLevels(int unlockUpTo = int.MaxValue)
        {
            for (var chapterIndex = 0; chapterIndex < Configs.Chapters.MainChapters.Count; chapterIndex++)
            {
                // Inclusive bound, so unlockUpTo 1 covers chapters 0 and 1, and the default
                // int.MaxValue covers every main chapter. Levels that are already completed are
                // not added back to the unlocked list.
                if (chapterIndex <= unlockUpTo)
                {
                    foreach (var level in Configs.Chapters.MainChapters[chapterIndex].Levels)
                    {
                        if (!_data.UnlockedLevels.Contains(level.Id) &&
                            !_data.CompletedLevels.Contains(level.Id))
                        {
                            _data.UnlockedLevels.Add(level.Id);
                        }
                    }
                }
            }

            // One Save after the whole loop instead of one per level.
            Save();
        }

        public static bool UnlockBlock(uint databaseId)
        {
            if (!_data.UnlockedSandboxItems.Contains(databaseId))
            {
                _data.UnlockedSandboxItems.Add(databaseId);
                // Newly unlocked items are also flagged as new until RemoveNewSandboxItem clears
                // them.
                _data.NewSandboxItems.Add(databaseId);
                Save();
                return true;
            }

            return false;
        }

        public static void UnlockBlock(Sandbox.SandboxProp item)
        {
            // Invalid props are ignored without saving.
            if (item.IsValid)
            {
                UnlockBlock(item.DatabaseId);
            }
        }

        public static bool UnlockSeed(uint databaseId)
        {
            if (!_data.UnlockedSeeds.Contains(databaseId))
            {
                _data.UnlockedSeeds.Add(databaseId);
                Save();
                // The stat reports the total number of unlocked seeds after the addition.
                Achievements.Stats.Set(Achievements.Stat.NumUnlockedSeeds, _data.UnlockedSeeds.Count);
                return true;
            }

            return false;
        }

        public static void LockAllSeeds()
        {
            _data.UnlockedSeeds.Clear();
            Save();
        }

        public static void RemoveNewSandboxItem(uint databaseId)
        {
            // Saves only when the id was actually flagged as new.
            if (_data.NewSandboxItems.Remove(databaseId))
            {
                Save();
            }
        }

        public static void SaveLightingPresets(IEnumerable<Lighting.LightingPresetCustom> playerPresets)
        {
            // Replaces the whole stored preset list with converted copies of the given presets.
            _data.LightingPresets = playerPresets.Select(p => new LightingPresetCustomSerializedDataV3(p)).ToList();
            Save();
        }

        public static void UnlockEverything(int lastIncludedChapter = int.MaxValue)
        {
            Debug.Log("Unlocking everything");
            // Each UnlockSeed call saves on its own when the seed was not yet unlocked.
            UnlockSeed(366);
            UnlockSeed(531);
            UnlockSeed(367);
            UnlockSeed(368);
            UnlockSeed(369);
            UnlockSeed(370);
            UnlockSeed(372);
            UnlockSeed(373);
            UnlockSeed(374);
            UnlockSeed(738);
            UnlockSeed(688);
            UnlockSeed(542);
            UnlockSeed(371);
            UnlockSeed(750);

            foreach (var item in Configs.SandboxCatalog.Items)
            {
                if (item.UnlockedIn.HasValue)
                {
                    var levelInfo = item.UnlockedIn.LevelInfo;
                    // An item is unlocked only when it names the level that unlocks it and that
                    // level's chapter index is within lastIncludedChapter. The truthiness test
                    // uses Unity's object check, so missing level info is skipped.
                    if (levelInfo && levelInfo.Chapter.Index <= lastIncludedChapter)
                    {
                        UnlockBlock(item);
                    }
                }
            }

            UnlockAllLevels(lastIncludedChapter);

            // Pushes the updated seed list to the card UI.
            Main.UI.Cards.SetUnlockedSeeds(UnlockedSeeds);

            Save();

            // Level visibility is refreshed only while the overworld is active.
            if (Main.Overworld.Active)
            {
                Main.Overworld.RefreshLevelVisibility();
            }
        }

        public static void ResetProgress()
        {
            _data.UnlockedSeeds.Clear();
            _data.UnlockedSandboxItems.Clear();
            _data.NewSandboxItems.Clear();
            _data.CompletedLevels.Clear();
            _data.UnlockedLevels.Clear();
            // After the reset, only the first level of the first main chapter is unlocked, so at
            // least one chapter with one level must exist. Lighting presets, the last played level
            // and stats are kept.
            _data.UnlockedLevels.Add(Configs.Chapters.MainChapters[0].Levels[0].Id);

            Main.UI.Cards.SetUnlockedSeeds(UnlockedSeeds);

            Save();
        }

        public static void SaveStats(Dictionary<int, float> persistedStats)
        {
            // Stores the given dictionary reference itself, not a copy.
            _data.Stats = persistedStats;
            Save();
        }
    }

    /// <summary>
    /// With OptIn, only members marked JsonProperty are serialized. The snake_case fields are what
    /// Save writes. The compat properties have no getter, so they only route older key names into
    /// the same fields when a file is read.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    internal class GlobalProgressSerializedData
    {
        [JsonProperty("game_version")] public string GameVersion;
        /// <summary>
        /// The initializers give a fresh object empty collections, and a loaded file that lacks a
        /// key keeps that empty default.
        /// </summary>
        [JsonProperty("unlocked_seeds")] public List<uint> UnlockedSeeds = new List<uint>();
        [JsonProperty("unlocked_sandbox_items")] public List<uint> UnlockedSandboxItems = new List<uint>();
        [JsonProperty("new_sandbox_items")] public List<uint> NewSandboxItems = new List<uint>();
        [JsonProperty("completed_levels")] public List<string> CompletedLevels = new List<string>();
        [JsonProperty("unlocked_levels")] public List<string> UnlockedLevels = new List<string>();
        [JsonProperty("lighting_presets")] public List<LightingPresetCustomSerializedDataV3> LightingPresets = new List<LightingPresetCustomSerializedDataV3>();
        [JsonProperty("last_played_level")] public string LastPlayedLevel;
        [JsonProperty("stats")] public Dictionary<int, float> Stats = new Dictionary<int, float>();

        // V1 compatibility
        [JsonProperty("GameVersion")] public string GameVersionCompat {set { GameVersion = value; }}
        [JsonProperty("UnlockedSeeds")] public List<uint> UnlockedSeedsCompat {set { UnlockedSeeds = value; }}
        /// <summary>
        /// The older key for sandbox items is "UnlockedBlocks", which is routed into
        /// UnlockedSandboxItems.
        /// </summary>
        [JsonProperty("UnlockedBlocks")] public List<uint> UnlockedSandboxItemsCompat {set { UnlockedSandboxItems = value; }}
        [JsonProperty("NewSandboxItems")] public List<uint> NewSandboxItemsCompat {set { NewSandboxItems = value; }}
        [JsonProperty("CompletedLevels")] public List<string> CompletedLevelsCompat {set { CompletedLevels = value; }}
    }
}
