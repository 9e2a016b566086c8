/*
 * Maps relative storage paths onto files under Unity's persistent data folder and reads, writes,
 * lists, moves and deletes them through System.IO. Each method combines the given path with
 * Application.persistentDataPath, so callers pass paths relative to that root. ListFiles returns
 * paths in the same relative form, so its results can be passed straight back into Open, Exists or
 * Delete. Create builds an instance and logs a warning on mobile or console platforms.
 */
using System.Collections.Generic;
using System.IO;
using Ixbelor.Utils;
using UnityEngine;

namespace PlantsGame.Saving
{
    internal class DefaultFileStorageBackend : IStorageBackend
    {
        public Stream Open(string storagePath)
        {
            return File.OpenRead(Path.Combine(Application.persistentDataPath, storagePath));
        }
        public string ReadAllText(string storagePath)
        {
            return File.ReadAllText(GetFullPath(storagePath));
        }
        public byte[] ReadAllBytes(string storagePath)
        {
            return File.ReadAllBytes(GetFullPath(storagePath));
        }
        /// <summary>
        /// Lists only the direct children of the folder and yields them relative to the storage
        /// root. A missing folder yields nothing instead of throwing. Because this is an iterator,
        /// the directory is read only when the result is enumerated.
        /// </summary>
        public IEnumerable<string> ListFiles(string storagePath)
        {
            var root = Application.persistentDataPath;
            var fullPath = Path.Combine(root, storagePath);
            // Number of characters to cut from each full path: the root plus one separator, unless
            // the root already ends in one. Example: the root "/data/game" (10 chars) gives 11, so
            // "/data/game/Save/a.zip" becomes "Save/a.zip".
            var rootLength = root.Length + (HasTrailingSeparator(root) ? 0 : 1);
            if (Directory.Exists(fullPath))
            {
                var files = Directory.GetFiles(fullPath, "*", SearchOption.TopDirectoryOnly);
                foreach (var filePath in files)
                {
                    // skip hidden files
                    var filename = Path.GetFileName(filePath);
                    // Names starting with a dot count as hidden and are left out of the listing.
                    if (filename.StartsWith(".")) continue;
                    yield return filePath.Remove(0, rootLength);
                }
            }
        }

        /// <summary>
        /// The naming scheme comes from FileUtils.FindUniquePath; this supplies the existence
        /// check, resolving each candidate against the storage root.
        /// </summary>
        public string FindUniquePath(string storagePath) => FileUtils.FindUniquePath(storagePath, path => File.Exists(GetFullPath(path)));
        public bool Exists(string storagePath)
        {
            return File.Exists(Path.Combine(Application.persistentDataPath, storagePath));
        }
        
        public void Save(string storagePath, MemoryStream memoryStream)
        {
            var fullPath = Path.Combine(Application.persistentDataPath, storagePath);
            // Missing parent folders are created first, so a new subfolder such as "Save" needs no
            // separate setup.
            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
            if (File.Exists(fullPath))
            {
                // Resets attributes such as read-only on an existing file so that overwriting it
                // does not fail.
                File.SetAttributes(fullPath, FileAttributes.Normal);
            }
            // FileMode.Create truncates an existing file, so no bytes from a longer earlier save
            // remain.
            using (var fileStream = new FileStream(fullPath, FileMode.Create))
            {
                memoryStream.Seek(0, SeekOrigin.Begin);
                // WriteTo copies the memory stream's whole buffer into the file.
                memoryStream.WriteTo(fileStream);
            }
        }

        public void Save(string storagePath, string text)
        {
            var fullPath = Path.Combine(Application.persistentDataPath, storagePath);
            if (File.Exists(fullPath))
            {
                File.SetAttributes(fullPath, FileAttributes.Normal);
            }
            File.WriteAllText(fullPath, text);
        }

        /// <summary>
        /// File.Move fails when the target already exists, which is why TryRename picks a unique
        /// target path before calling this.
        /// </summary>
        public void Move(string fromStoragePath, string toStoragePath)
        {
            var fromPath = GetFullPath(fromStoragePath);
            var toPath = GetFullPath(toStoragePath);
            File.Move(fromPath, toPath);
        }

        public void Delete(string storagePath)
        {
            File.Delete(GetFullPath(storagePath));
        }

        private static string GetFullPath(string storagePath)
        {
            return Path.Combine(Application.persistentDataPath, storagePath);
        }
        
        public static DefaultFileStorageBackend Create()
        {
            if (Application.isMobilePlatform || Application.isConsolePlatform)
            {
                Debug.LogWarning("Initializing File Storage Backend on Mobile/Console. That probably will not work.");
            }
            return new DefaultFileStorageBackend();
        }
        
        /// <summary>
        /// Reads the last character, so the path must not be empty.
        /// </summary>
        private bool HasTrailingSeparator(string path)
        {
            return path[path.Length - 1] == Path.DirectorySeparatorChar ||
                   path[path.Length - 1] == Path.AltDirectorySeparatorChar;
        }
    }
}
