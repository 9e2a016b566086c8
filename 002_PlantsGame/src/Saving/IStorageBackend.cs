using System.Collections.Generic;
using System.IO;

namespace PlantsGame.Saving
{
    /// <summary>
    /// Where the game keeps its files; every path is relative to the platform's storage root.
    /// </summary>
    public interface IStorageBackend
    {
        Stream Open(string storagePath);
        string ReadAllText(string storagePath);

        /// <summary>
        /// Paths of the files directly in a folder, relative to the storage root.
        /// </summary>
        IEnumerable<string> ListFiles(string storagePath);

        /// <summary>
        /// storagePath itself if it is free, otherwise a numbered variant that is.
        /// </summary>
        string FindUniquePath(string storagePath);
        bool Exists(string storagePath);
        void Save(string storagePath, MemoryStream memoryStream);
        void Save(string storagePath, string text);
        void Move(string fromStoragePath, string toStoragePath);
        void Delete(string storagePath);
    }
}
