/*
 * Keeps a static cache of saved game files, keyed by full path. GetSavedGames rescans the save
 * directory on each call but opens only files not seen before. Create adds new files through
 * AddSavedGame, which disposes any entry it replaces. Storage paths split between the persistent
 * data folder (global data and saves) and a documents folder (screenshots and recordings).
 * MigrateSaveFolder moves saves from the older documents location into the new one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PlantsGame
{
	public static class SavedGames
	{
		/// <summary>
		/// Checking against the metadata version of the save game file.
		/// 
		/// Save versions:
		/// 1. Old encoding of LevelContainerData and difficulty setting. (July 12, 2020)
		/// 2. New encoding, supports level seeds. (July 15, 2020)
		/// </summary>
		public const int SaveVersion = 2;

		public enum StorageType
		{
			Global,
			SavedGame,
			Screenshot,
			Recording
		}

		private static Dictionary<string, SavedGameFile> _savedGameFiles;

		public static IEnumerable<SavedGameFile> GetSavedGames()
		{
			FindSavedGameFiles();
			// FindSavedGameFiles always creates the dictionary first, so Values is available here.
			return _savedGameFiles?.Values;
		}

		public static string GetMyDocumentsGameFolder()
		{
			var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			// Explicitly add documents on macOS
			if (Application.platform == RuntimePlatform.OSXEditor ||
			    Application.platform == RuntimePlatform.OSXPlayer)
				path = Path.Combine(path, "Documents");
			return Path.Combine(path, Application.productName);
		}

		public static string GetStoragePath(StorageType type)
		{
			var rootPath = Application.persistentDataPath;
			string path;
			switch (type)
			{
				case StorageType.Global:
					path = rootPath;
					break;
				case StorageType.SavedGame:
					path = Path.Combine(rootPath, "Save");
					break;
				case StorageType.Screenshot:
					path = Path.Combine(GetMyDocumentsGameFolder(), "Screenshots");
					break;
				case StorageType.Recording:
					path = Path.Combine(GetMyDocumentsGameFolder(), "Movies");
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}

			// The directory is created as a side effect, so callers can write to the returned path
			// immediately.
			if (!Directory.Exists(path)) Directory.CreateDirectory(path);
			return path;
		}

		public static void AddSavedGame(SavedGameFile file)
		{
			if (_savedGameFiles == null)
				_savedGameFiles = new Dictionary<string, SavedGameFile>();
			if (_savedGameFiles.TryGetValue(file.FullName, out var replaced))
				replaced.Dispose();
			_savedGameFiles[file.FullName] = file;
		}

		/// <summary>
		/// Migrate saved game and global saved data over from their original locations in My Documents.
		/// </summary>
		public static void MigrateSaveFolder()
		{
			try
			{
				// Global save
				string globalSaveFile = Path.Combine(GetMyDocumentsGameFolder(), "game");
				string globalSaveFileNew = Path.Combine(GetStoragePath(StorageType.Global), "game");
				// An existing file at the new location is never overwritten.
				if (File.Exists(globalSaveFile) && !File.Exists(globalSaveFileNew))
				{
					File.Move(globalSaveFile, globalSaveFileNew);
					Debug.Log("Successfully migrated " + globalSaveFile + " to " + globalSaveFileNew);
				}

				// Saved game
				var savedGameDir = new DirectoryInfo(Path.Combine(GetMyDocumentsGameFolder(), "Save"));
				var savedGameDirNew = new DirectoryInfo(GetStoragePath(StorageType.SavedGame));
				if (savedGameDir.Exists)
				{
					savedGameDirNew.Create();
					foreach (var file in savedGameDir.EnumerateFiles())
					{
						var filename = file.Name;
						// Only .zip files are moved, and each one only if the target name is free.
						if (filename.EndsWith(".zip"))
						{
							var newPath = Path.Combine(savedGameDirNew.FullName, filename);
							if (!File.Exists(newPath))
							{
								file.MoveTo(newPath);
								Debug.Log(string.Format("Successfully migrated {0} to {1}", file, newPath));
							}
							else
							{
								Debug.LogWarning(
									string.Format("Did not migrate {0} to {1} because it already exists.", file,
										newPath));
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// One exception aborts the rest of the migration. For example, a failed move of
				// the global file skips the saved games.
				Debug.LogError("Migrating saved games from MyDocuments failed.\n" + e);
			}
		}

		/// <summary>
		/// Find files in the save folder if we haven't found them yet.
		/// </summary>
		private static void FindSavedGameFiles()
		{
			if (_savedGameFiles == null)
			{
				// create dict
				_savedGameFiles = new Dictionary<string, SavedGameFile>();
			}

			var dir = GetStoragePath(StorageType.SavedGame);
			var dirInfo = new DirectoryInfo(dir);
			foreach (var fileInfo in dirInfo.EnumerateFiles())
			{
				// Dot files and paths already in the cache are skipped. Files that fail to open
				// are not cached, so they are tried again on every scan.
				if (fileInfo.Name.StartsWith(".") || _savedGameFiles.ContainsKey(fileInfo.FullName)) continue;
				if (SavedGameFile.TryOpenSavedGameFile(fileInfo, out var saveFile))
				{
					_savedGameFiles.Add(fileInfo.FullName, saveFile);
				}
			}
		}
	}
}
