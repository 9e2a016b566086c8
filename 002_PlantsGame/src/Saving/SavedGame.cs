/*
 * Keeps an in-memory catalogue of saved games and drives saving, overwriting, deleting and
 * renaming them. The cached list is built lazily by FindSavedGameFiles, which scans the storage
 * backend's "Save" folder and opens any .zip file it has not seen before. Every public query
 * rescans first, so new files on disk show up, but entries already cached are never dropped by a
 * scan. New saves go through Save, which captures a screenshot and hands the current game to
 * SavedGameFile.CreateV3. AutoSave rotates through a fixed number of slots by overwriting the
 * oldest one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Blocks;
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Saving
{
    public static class SavedGames
    {
        public enum StorageType
        {
            // The application data path
            Global,
            // The save game path, PersistentDataPath/Save
            SavedGame,
        }

        /// <summary>
        /// Cap on auto-save slots; once this many exist, AutoSave overwrites the oldest instead of
        /// adding one.
        /// </summary>
        public const int NumAutoSaves = 5;

		public static readonly int[] SupportedVersions = new int[]
		{
			2, 3
		};

        /// <summary>
        /// Null until FindSavedGameFiles first runs; after changes it is sorted and then reversed,
        /// so it is in descending order of SavedGameFile's own comparison.
        /// </summary>
        private static List<SavedGameFile> _savedGameFiles;

        public static SavedGameFile LastLoadedSavedGame { get; set; }

        public static IReadOnlyList<SavedGameFile> GetSavedGames()
        {
            FindSavedGameFiles();
            return _savedGameFiles;
        }

        private static List<SavedGameFile> _autoSaves = new List<SavedGameFile>();

        public static IReadOnlyList<SavedGameFile> GetAutoSaves()
        {
            FindSavedGameFiles();
            // The same list instance is reused and refilled on every call, so a list returned
            // earlier changes when this runs again.
            _autoSaves.Clear();
            _autoSaves.AddRange(_savedGameFiles.Where((s) => s.IsAutoSave));
            return _autoSaves;
        }

        public static string GetStoragePath(StorageType type)
        {
            var result = Application.persistentDataPath;

            switch (type)
            {
                case StorageType.Global:
                    break;
				case StorageType.SavedGame:
					// For example, the SavedGame type resolves to the persistent data path plus a
					// "Save" subfolder.
					result = System.IO.Path.Combine(result, "Save");
					break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }

            // The folder is created on demand so callers can write into the returned path straight
            // away.
            if (!System.IO.Directory.Exists(result))
            {
                System.IO.Directory.CreateDirectory(result);
            }

            return result;
		}

		public static void AddSavedGame(SavedGameFile file)
        {
            // Entries are matched by StoragePath; a replaced entry is disposed before it leaves
            // the list, so the list never holds two entries for one path.
            var overwriteFile = _savedGameFiles.FirstOrDefault((s) => s.StoragePath == file.StoragePath);
            if (overwriteFile != null)
            {
                overwriteFile.Dispose();
                _savedGameFiles.Remove(overwriteFile);
            }

            _savedGameFiles.Add(file);
            // Sorting and then reversing gives descending order of SavedGameFile's comparison.
            _savedGameFiles.Sort();
            _savedGameFiles.Reverse();
        }

        public static void AutoSave()
        {
            var existingAutoSaves = GetAutoSaves();
            // With 3 auto-saves a new one is made; with 5, the one with the smallest Timestamp is
            // overwritten and its display name is reused.
            if (existingAutoSaves.Count < NumAutoSaves)
            {
                Save(SavedGameFile.AutoSaveFilename, false);
                return;
            }

            var fileToOverwrite = existingAutoSaves.OrderBy((s) => s.Timestamp).First();
            SaveAndOverwrite(fileToOverwrite);
        }

        public static SavedGameFile SaveNew(string displayName = SavedGameFile.DefaultName)
        {
            return Save(displayName, false);
        }

        public static void SaveAndOverwrite(SavedGameFile file)
        {
            // Only the display name is passed on, with overwriting allowed; the file's own path is
            // not used here.
            Save(file.DisplayName, true);
        }

        public static void Delete(SavedGameFile savedGame)
        {
            // The list entry is removed only if the file was actually deleted, so a failed delete
            // leaves the catalogue unchanged.
            if (savedGame.TryDelete())
            {
                _savedGameFiles.Remove(savedGame);
            }
        }

        public static void Rename(SavedGameFile savedGame, string newDisplayName)
        {
            // Renaming to the current name is skipped; whether TryRename succeeds is not checked.
            if (savedGame.DisplayName != newDisplayName)
            {
                savedGame.TryRename(newDisplayName);
            }
        }

		private static SavedGameFile Save(string displayName, bool allowOverwrite)
        {
            // A 300 by 300 screenshot is captured and stored with the save as its thumbnail.
            var screenshot = Main.Game.GetScreenshotTexture(300, 300);
			return SavedGameFile.CreateV3(Main.Game, screenshot, displayName, allowOverwrite);
		}

		private static void FindSavedGameFiles()
        {
            if (_savedGameFiles == null)
            {
                _savedGameFiles = new List<SavedGameFile>();
            }

            // Paths already cached are collected so that a rescan only opens files it has not seen
            // before.
            HashSet<string> existingFileIds = new HashSet<string>();
            foreach (var file in _savedGameFiles)
            {
                existingFileIds.Add(file.StoragePath);
            }

            bool addedItems = false;

            foreach (var file in Main.StorageBackend.ListFiles("Save"))
            {
				// The extension check ignores case; files that fail to open are skipped without an
				// error.
				if (!existingFileIds.Contains(file) && file.ToLower().EndsWith(".zip") && SavedGameFile.TryOpenSavedGameFile(file, out var saveFile))
				{
					_savedGameFiles.Add(saveFile);
					addedItems = true;
				}
            }

            // Sorting only happens when something was added, which keeps repeated scans cheap.
            if (addedItems)
            {
                _savedGameFiles.Sort();
                _savedGameFiles.Reverse();
			}
        }
    }

    /// <summary>
    /// Immutable state of a level object; the defaults give an object with id 0, its light off and
    /// a closed seed container.
    /// </summary>
    internal readonly struct StatefulLevelObjectData : IStatefulLevelObjectData
    {
        public StatefulLevelObjectData(uint objectId = 0, bool lightOn = false, SeedContainerState containerState = SeedContainerState.Closed)
        {
            ObjectId = objectId;
            LightOn = lightOn;
            SeedContainerState = containerState;
        }

        public uint ObjectId { get; }
        public bool LightOn { get; }

        public SeedContainerState SeedContainerState { get; }
    }
}
