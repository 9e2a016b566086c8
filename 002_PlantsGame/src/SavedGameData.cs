/*
 * SavedGameData is the serializable snapshot of a game. SavedGameFile wraps a zip archive that
 * holds a version line, a metadata JSON, that snapshot as JSON, and a PNG thumbnail. Create writes
 * all four entries and registers the file with SavedGames. TryOpenSavedGameFile checks the version
 * and the required entries, but reads only the timestamp. Data and Thumbnail each reopen the
 * archive on first access and cache what they read. The constructor is private, so instances come
 * only from these two factories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Ixbelor.Utils;
using UnityEngine;

namespace PlantsGame
{
	/// <summary>
	/// Its public fields are what JsonUtility writes to, and reads from, the data entry.
	/// </summary>
	[Serializable]
	public class SavedGameData
	{
		public string LevelId;
		public List<LevelContainerState> LevelContainerStates;
		public int StageIndex;
		public List<uint> BlocksOnPile;
		public List<uint> SeedsOnPile;
		public float IncubatorEnergy;
		public ItemDispenserState FreeItemDispenserState;
	}

	public class SavedGameFile
	{
		// File names for individual entries
		private const string VersionFilename = "version";
		private const string DataFilename = "data";
		private const string MetaFilename = "meta";
		private const string ThumbnailFilename = "thumb.png";
		
		private FileInfo _fileInfo;
		private Texture2D _thumbnail;
		private SavedGameData _data;

		public enum Type
		{
			Timestamp,
			Autosave,
			Completed
		}

		private SavedGameFile()
		{
		}

		public string Name => _fileInfo.Name;
		public string FullName => _fileInfo.FullName;
		public DateTime Timestamp { get; private set; }

		public Texture2D Thumbnail
		{
			get
			{
				// A missing or undecodable thumbnail leaves _thumbnail null. The getter then
				// returns null, and the next access opens the archive again.
				if (_thumbnail == null)
				{
					using (var archive = ZipFile.OpenRead(_fileInfo.FullName))
					{
						var thumbnailEntry = archive.GetEntry(ThumbnailFilename);
						if (thumbnailEntry != null)
						{
							// The 2×2 size is a placeholder; LoadImage resizes the texture to the
							// PNG.
							var img = new Texture2D(2, 2);
							using (var entryStream = thumbnailEntry.Open())
							{
								using (var memoryStream = new MemoryStream())
								{
									entryStream.CopyTo(memoryStream);
									var bytes = memoryStream.ToArray();
									if (img.LoadImage(bytes))
									{
										_thumbnail = img;
									}
									else
									{
										UnityEngine.Object.Destroy(img);
									}
								}
							}
						}
					}
				}

				return _thumbnail;
			}
		}

		public SavedGameData Data
		{
			get
			{
				if (_data == null)
				{
					using (var archive = ZipFile.OpenRead(_fileInfo.FullName))
					{
						// TryOpenSavedGameFile has already checked that this entry exists, for
						// files opened from disk.
						_data = ParseJsonZipEntry<SavedGameData>(archive.GetEntry(DataFilename));
					}
				}

				return _data;
			}
		}

		/// <summary>
		/// Saves a new zip file containing save game data, with given thumbnail image.
		/// </summary>
		public static void Create(
			SavedGameData saveData, Texture2D thumbnail, Type filenamePattern = Type.Timestamp)
		{
			var now = DateTime.Now;
			var dateString = now.ToString("yyyy.MM.dd");
			string filename;
			switch (filenamePattern)
			{
				case Type.Timestamp:
					filename = $"cloud-gardens-{dateString}.zip";
					break;
				case Type.Autosave:
					filename = "autosave.zip";
					break;
				case Type.Completed:
					filename = "completed.zip";
					break;
				default:
					throw new ArgumentOutOfRangeException(nameof(filenamePattern), filenamePattern, null);
			}

			// Only timestamped names are made unique. Autosave and completed saves reuse their
			// fixed names, and FileMode.Create overwrites the existing file.
			var findUniquePath = filenamePattern == Type.Timestamp;
			var meta = new Metadata(now);
			var dir = SavedGames.GetStoragePath(SavedGames.StorageType.SavedGame);
			var fullPath = Path.Combine(dir, filename);
			if (findUniquePath)
				fullPath = FileUtils.FindUniquePath(fullPath);
			var thumbnailBytes = thumbnail.EncodeToPNG();

			var file = new SavedGameFile
			{
				_data = saveData,
				_thumbnail = thumbnail,
				_fileInfo = new FileInfo(fullPath),
				Timestamp = now
			};
			
			using (var fileStream = new FileStream(fullPath, FileMode.Create))
			{
				using (var archive =
					new ZipArchive(fileStream, ZipArchiveMode.Create))
				{
					using (var writer = new StreamWriter(archive.CreateEntry(VersionFilename).Open()))
						writer.WriteLine(SavedGames.SaveVersion.ToString());
					
					using (var writer = new StreamWriter(archive.CreateEntry(MetaFilename).Open()))
						writer.Write(JsonUtility.ToJson(meta));
					
					using (var writer = new StreamWriter(archive.CreateEntry(DataFilename).Open()))
						writer.Write(JsonUtility.ToJson(saveData));
					
					using (var writer = new BinaryWriter(archive.CreateEntry(ThumbnailFilename).Open()))
						writer.Write(thumbnailBytes);
				}
			}
			
			Debug.Log("Saved to " + file._fileInfo.FullName);
			// Registering after the archive is closed means the cache points at a complete file.
			SavedGames.AddSavedGame(file);
		}

		public static bool TryOpenSavedGameFile(FileInfo fileInfo, out SavedGameFile saveFile)
		{
			saveFile = null;
			try
			{
				Metadata meta;
				using (var archive = ZipFile.OpenRead(fileInfo.FullName))
				{
					var versionEntry = archive.GetEntry(VersionFilename);
					if (versionEntry != null)
					{
						using (var reader = new StreamReader(versionEntry.Open(), Encoding.UTF8))
						{
							// An empty version entry makes ReadLine return null. The resulting
							// exception is caught below like any other failure.
							if (int.TryParse(reader.ReadLine().Trim(), out var version))
							{
								if (version != SavedGames.SaveVersion)
									throw new Exception($"Incompatible save version {version}");
							}
							else
							{
								throw new Exception("Could not read version");
							}
						}
					}
					else
					{
						throw new Exception("Version file missing");
					}

					if (archive.GetEntry(DataFilename) == null)
						throw new Exception("Data file missing");
					var metaEntry = archive.GetEntry(MetaFilename);
					if (metaEntry == null)
						throw new Exception("Meta file missing from saved game");
					meta = ParseJsonZipEntry<Metadata>(metaEntry);
					
					// Only the path and timestamp are set here; Data and Thumbnail load lazily
					// later.
					saveFile = new SavedGameFile
					{
						_fileInfo = fileInfo,
						Timestamp = meta.time
					};
				}
				return true;
			}
			catch (Exception e)
			{
				// Any failure, whether an unreadable zip, a wrong version or a missing entry, is
				// logged and reported as false rather than thrown.
				Debug.Log($"Could not read saved game {fileInfo.FullName}: {e}");
				saveFile = null;
				return false;
			}
		}

		/// <summary>
		/// Destroys the thumbnail on the main thread; SavedGames calls it when a save replaces this
		/// one.
		/// </summary>
		public void Dispose()
		{
			if (_thumbnail != null)
			{
				UnityEngine.Object.Destroy(_thumbnail);
			}
		}
		
		private static T ParseJsonZipEntry<T>(ZipArchiveEntry entry)
		{
			using (var reader = new StreamReader(entry.Open(), Encoding.UTF8))
			{
				return JsonUtility.FromJson<T>(reader.ReadToEnd());
			}
		}

		/// <summary>
		/// Metadata stored alongside the game data
		/// </summary>
		[Serializable]
		public class Metadata
		{
			[SerializeField] public SerializableDateTime time;
			public Metadata(DateTime timestamp)
			{
				time = timestamp;
			}
		}
	}
}
