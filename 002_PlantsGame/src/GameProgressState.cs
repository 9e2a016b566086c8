/*
 * Holds progress kept across chapters, namely the unlocked seed and block ids and the last
 * completed level, and writes it to one global file. The file is a version line followed by
 * JsonUtility JSON. TryLoad accepts it only when the version matches SaveVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace PlantsGame
{
    [Serializable]
    public class GameProgressState
    {
        /// <summary>
        /// TryLoad rejects a file with any other version number rather than converting it.
        /// </summary>
        private const int SaveVersion = 1;
        public const string Filename = "game";

        public List<uint> UnlockedSeeds = new List<uint>();
        public List<uint> UnlockedBlocks = new List<uint>();
        public List<uint> NeverUsedBlocks = new List<uint>();
        public string LastCompletedLevel;

        /// <summary>
        /// Overwrites the file at the global storage path on each call.
        /// </summary>
        public void Save()
        {
            var path = Path.Combine(SavedGames.GetStoragePath(SavedGames.StorageType.Global), Filename);

            var json = JsonUtility.ToJson(this);

            using (var writer = new StreamWriter(path))
            {
                writer.WriteLine(SaveVersion.ToString());
                writer.WriteLine(json);
            }
        }

        /// <summary>
        /// A missing file returns false without logging. An unreadable version, a version mismatch,
        /// an empty file, or a read or JSON error is logged and also returns false. In each failing
        /// case, result is null.
        /// </summary>
        public static bool TryLoad(out GameProgressState result)
        {
            var path = Path.Combine(SavedGames.GetStoragePath(SavedGames.StorageType.Global), Filename);

            if (File.Exists(path))
            {
                try
                {
                    using (var reader = new StreamReader(path))
                    {
                        if (!int.TryParse(reader.ReadLine().Trim(), out var version))
                        {
                            throw new Exception("Could not read version from GameProgressState");
                        }

                        if (version != SaveVersion)
                        {
                            throw new Exception($"GameProgressState has incompatible version {version}");
                        }

                        // The text after the version line is the JSON written by Save.
                        var json = reader.ReadToEnd();

                        result = JsonUtility.FromJson<GameProgressState>(json);
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to load {path} because {e}");
                }
            }

            result = null;
            return false;
        }
    }
}
