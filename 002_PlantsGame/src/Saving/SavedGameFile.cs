/*
 * Represents one saved game stored as a zip archive through Main.StorageBackend, holding its
 * storage path, format version and timestamp. Every archive has version, meta and data entries;
 * version 3 archives written by CreateV3 also hold a binary data entry and a JPG thumbnail.
 * CreateV3 builds the archive in memory and stores it with a single backend call.
 * TryOpenSavedGameFile only validates the archive and reads its version and metadata; ReadData
 * parses the game data later, and the Thumbnail property loads the image on first use. Instances
 * sort by timestamp, and Dispose frees the cached thumbnail texture.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Ixbelor.Utils;
using PlantsGame.Saving.V2;
using PlantsGame.Saving.V3;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PlantsGame.Saving
{
    /// <summary>
    /// Manages file operations for saved games.
    /// </summary>
    public class SavedGameFile : IComparable<SavedGameFile>
    {
        /// <summary>
        /// Entry names inside the zip; writing and reading must use the same constants.
        /// </summary>
        private const string VersionFilename = "version";
        private const string DataFilename = "data";
        private const string DataBinaryFilename = "data_bin";
        private const string MetaFilename = "meta";
        private const string ThumbnailFilenamePNG = "thumb.png";
        private const string ThumbnailFilenameJPG = "thumb.jpg";

        public const string AutoSaveFilename = "autosave";
        public const string DefaultName = "cloud-gardens";

        /// <summary>
        /// Unanchored, so IsMatch is true for any file name containing the default name, with or
        /// without a "-number" suffix, e.g. "cloud-gardens-2.zip".
        /// </summary>
        private static readonly Regex DefaultFilenameRegex = new Regex(DefaultName + @"(-\d+)?");
        /// <summary>
        /// Format version read from the version entry; ReadData picks its parser from it.
        /// </summary>
        private readonly int _version;
        private Texture2D _thumbnail;

        private SavedGameFile(int version, DateTime timestamp, string storagePath)
        {
            _version = version;
            Timestamp = timestamp;
            StoragePath = storagePath;
        }

        public string StoragePath { get; private set; }

        public string FileName => Path.GetFileName(StoragePath);

        /// <summary>
        /// A prefix match, so "autosave-1.zip" counts as an autosave too.
        /// </summary>
        public bool IsAutoSave => FileName.StartsWith(AutoSaveFilename);

        public bool HasDefaultName => DefaultFilenameRegex.IsMatch(FileName);

        public DateTime Timestamp { get; }

        /// <summary>
        /// Loaded on first access, preferring the PNG entry over the JPG one. If an exception
        /// occurs, a blank 2x2 texture is cached so later reads do not retry. If there is no
        /// thumbnail entry or the image cannot be decoded, the getter returns null and tries again
        /// on the next access.
        /// </summary>
        public Texture2D Thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    try
                    {
                        using (var stream = Main.StorageBackend.Open(StoragePath))
                        using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                        {
                            var entry = archive.GetEntry(ThumbnailFilenamePNG) ??
                                        archive.GetEntry(ThumbnailFilenameJPG);
                            if (entry != null)
                            {
                                // The initial size does not matter, because LoadImage resizes the
                                // texture to the decoded image.
                                var texture = new Texture2D(2, 2);
                                using (var entryStream = entry.Open())
                                using (var memoryStream = new MemoryStream())
                                {
                                    entryStream.CopyTo(memoryStream);
                                    var thumbData = memoryStream.ToArray();
                                    if (texture.LoadImage(thumbData))
                                    {
                                        _thumbnail = texture;
                                    }
                                    else
                                    {
                                        // A texture that failed to decode is destroyed instead of
                                        // being left unreferenced.
                                        UnityEngine.Object.Destroy(texture);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Could not load Thumbnail from " + StoragePath);
                        Debug.LogException(e);
                        _thumbnail = new Texture2D(2, 2);
                    }
                }

                return _thumbnail;
            }
        }


        public string DisplayName => Path.GetFileNameWithoutExtension(FileName);
        public bool Deleted { get; private set; }

        /// <summary>
        /// Sorts oldest first by timestamp; a null file sorts before any file.
        /// </summary>
        public int CompareTo(SavedGameFile other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;
            return Timestamp.CompareTo(other.Timestamp);
        }

        /// <summary>
        /// Version 2 data is parsed with Unity's JsonUtility and version 3 data with Newtonsoft.
        /// Any other version throws. The data entry is expected to exist, which
        /// TryOpenSavedGameFile checks when it opens the file.
        /// </summary>
        public ISavedGameData ReadData()
        {
            using (var stream = Main.StorageBackend.Open(StoragePath))
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                if (_version == 2)
                {
                    using (var reader = new StreamReader(archive.GetEntry(DataFilename).Open(), Encoding.UTF8))
                    {
                        return JsonUtility.FromJson<SavedGameSerializedDataV2>(reader.ReadToEnd());
                    }
                }

                if (_version == 3)
                {
                    SavedGameSerializedDataV3 result;

                    using (var reader = new StreamReader(archive.GetEntry(DataFilename).Open(), Encoding.UTF8))
                    {
                        result = JsonConvert.DeserializeObject<SavedGameSerializedDataV3>(reader.ReadToEnd());
                    }

                    // The binary part is optional. A version 3 archive without it returns only
                    // what was parsed from the JSON.
                    var binaryEntry = archive.GetEntry(DataBinaryFilename);
                    if (binaryEntry != null)
                    {
                        MemoryStream memoryStream;
                        using (var binaryStream = binaryEntry.Open())
                        {
                            // The entry is copied into memory and its stream is closed before the
                            // binary reader parses the copy.
                            memoryStream = BinaryUtils.CopyToMemoryStream(binaryStream);
                        }
                        var binaryReader = new BinaryReader(memoryStream, Encoding.UTF8);
                        result.ReadBinary(binaryReader);
                        binaryReader.Dispose();
                    }

                    return result;
                }

                throw new Exception($"Unsupported save version {_version}");
            }
        }

        public static string GetValidSaveFileName(string filename)
        {
            // Every character outside the pattern's allowed set of word characters, spaces and the
            // listed punctuation becomes '_'. Example: "My/Garden?" becomes "My_Garden_".
            filename = new Regex("[^\\w-_ ]").Replace(filename, "_");
            // Cuts the name to at most 32 characters; Mathf.Min keeps Substring in range for
            // shorter names.
            filename = filename.Substring(0, Mathf.Min(filename.Length, 32));
            filename = filename.TrimStart();
            return filename;
        }

        /// <summary>
        /// Save files always go into the "Save" folder. Unless allowOverwrite is set, the backend
        /// picks a free path instead of replacing an existing file.
        /// </summary>
        public static SavedGameFile CreateV3(ISavedGameData gameData, Texture2D thumbnail, string displayName, bool allowOverwrite = false)
        {
            var savedGameData = new SavedGameSerializedDataV3(gameData);

            // The same local timestamp goes into the object and into the meta entry that
            // TryOpenSavedGameFile reads back.
            var timestamp = DateTime.Now;
            var metadata = new Metadata(timestamp);

            var filename = displayName + ".zip";
            var outputPath = Path.Combine("Save", filename);
            if (!allowOverwrite)
            {
                outputPath = Main.StorageBackend.FindUniquePath(outputPath);
            }

            // The thumbnail passed in is cached on the object, so reading it later does not reopen
            // the archive. It is also the source of the JPG entry, so it must not be null.
            var saveFile = new SavedGameFile(3, timestamp, outputPath)
            {
                _thumbnail = thumbnail
            };
            using (var memoryStream = new MemoryStream())
            {
                // leaveOpen keeps memoryStream usable after the archive is disposed. Disposing the
                // archive at the end of this block completes the zip, so the Save call must come
                // after the block.
                using (var writeZip = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    using (var writer = new StreamWriter(writeZip.CreateEntry(VersionFilename).Open()))
                    {
                        writer.WriteLine(saveFile._version.ToString());
                    }

                    using (var writer = new StreamWriter(writeZip.CreateEntry(MetaFilename).Open()))
                    {
                        writer.Write(JsonUtility.ToJson(metadata));
                    }

                    using (var writer = new StreamWriter(writeZip.CreateEntry(DataFilename).Open()))
                    {
                        var json = savedGameData.ToJson();
                        writer.Write(json);
                    }

                    using (var writer = new BinaryWriter(writeZip.CreateEntry(DataBinaryFilename).Open()))
                    {
                        savedGameData.WriteBinary(writer);
                    }

                    using (var writer = new BinaryWriter(writeZip.CreateEntry(ThumbnailFilenameJPG).Open()))
                    {
                        // JPG quality 85 on Unity's 1 to 100 scale.
                        var jpgData = thumbnail.EncodeToJPG(85);
                        writer.Write(jpgData);
                    }
                }

                Main.StorageBackend.Save(outputPath, memoryStream);
            }

            Debug.Log("Saved to " + saveFile.StoragePath);
            // Registers the new file with SavedGames before returning it.
            SavedGames.AddSavedGame(saveFile);
            return saveFile;
        }

        /// <summary>
        /// Checks that the version, data and meta entries exist and that the version is supported.
        /// On any failure it logs the error and returns false with saveFile set to null.
        /// </summary>
        public static bool TryOpenSavedGameFile(string storagePath, out SavedGameFile saveFile)
        {
            saveFile = null;
            try
            {
                using (var stream = Main.StorageBackend.Open(storagePath))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    int version;
                    var versionEntry = archive.GetEntry(VersionFilename);
                    if (versionEntry != null)
                    {
                        using (var reader = new StreamReader(versionEntry.Open(), Encoding.UTF8))
                        {
                            // An empty version entry makes ReadLine return null and Trim throw,
                            // which the catch below turns into a false result.
                            if (int.TryParse(reader.ReadLine().Trim(), out version))
                            {
                                if (!SavedGames.SupportedVersions.Contains(version))
                                {
                                    throw new Exception($"Incompatible save version {version}");
                                }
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
                    {
                        throw new Exception("Data file missing");
                    }

                    var metaEntry = archive.GetEntry(MetaFilename);
                    if (metaEntry == null)
                    {
                        throw new Exception("Meta file missing from saved game");
                    }

                    Metadata metadata;
                    using (var reader = new StreamReader(metaEntry.Open(), Encoding.UTF8))
                    {
                        metadata = JsonUtility.FromJson<Metadata>(reader.ReadToEnd());
                    }

                    // The timestamp comes from the meta entry, not from the file system.
                    saveFile = new SavedGameFile(version, metadata.time, storagePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Debug.Log($"Could not read saved game {storagePath}: {ex}");
                saveFile = null;
                return false;
            }
        }

        /// <summary>
        /// The new name is sanitized, trimmed at both ends and given ".zip", e.g. "  My Garden "
        /// becomes "My Garden.zip". The file is then moved to a unique path in the "Save" folder.
        /// </summary>
        public bool TryRename(string newDisplayName)
        {
            try
            {
                newDisplayName = GetValidSaveFileName(newDisplayName);
                newDisplayName = newDisplayName.Trim();
                newDisplayName += ".zip";
                var oldFileName = FileName;
                // Checked before FindUniquePath; otherwise the existing file would make it choose
                // a different name and renaming to the same name would produce a numbered copy.
                if (oldFileName == newDisplayName) throw new Exception("New name (" + newDisplayName + ") is same as current name (" + FileName + ")");

                var outputPath = Path.Combine("Save", newDisplayName);
                outputPath = Main.StorageBackend.FindUniquePath(outputPath);

                Main.StorageBackend.Move(StoragePath, outputPath);

                // Updated right after the move, so the object follows the file even if the
                // existence check below throws.
                StoragePath = outputPath;

                if (!Main.StorageBackend.Exists(StoragePath))
                    throw new Exception("Renamed file does not exist at " + StoragePath);

                return true;
            }
            catch (Exception e)
            {
                Debug.Log("Rename Failed: \n" + e);
                return false;
            }
        }

        public bool TryDelete()
        {
            try
            {
                Main.StorageBackend.Delete(StoragePath);
                Deleted = true;
                // Frees the cached thumbnail once the file is gone.
                Dispose();
                return true;
            }
            catch (Exception e)
            {
                Debug.Log("Delete Failed: \n" + e);
                return false;
            }
        }

        public void Dispose()
        {
            // Does nothing while the game is quitting.
            if (!Main.Game.IsQuitting && _thumbnail != null)
            {
                UnityEngine.Object.Destroy(_thumbnail);
            }
        }

        [Serializable]
        public class Metadata
        {
            /// <summary>
            /// Stored as SerializableDateTime so that JsonUtility can write it; the constructor
            /// assigns a DateTime to it through a conversion on that type.
            /// </summary>
            [SerializeField] public SerializableDateTime time;

            public Metadata(DateTime timestamp)
            {
                time = timestamp;
            }
        }
    }
}
