using System;
using System.IO;

namespace Ixbelor.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Returns path if nothing exists there, otherwise the first free "name-1.ext",
        /// "name-2.ext" ... in the same folder.
        /// </summary>
        public static string FindUniquePath(string path, Func<string, bool> exists)
        {
            if (!exists(path)) return path;

            var directory = Path.GetDirectoryName(path) ?? "";
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            for (var i = 1;; i++)
            {
                var candidate = Path.Combine(directory, $"{name}-{i}{extension}");
                if (!exists(candidate)) return candidate;
            }
        }
    }
}
