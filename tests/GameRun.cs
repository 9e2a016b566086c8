using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlantsGame.Tests
{
    /// <summary>
    /// Starts the game the way the host does, with a new user's data folder, and feeds it the
    /// host's input lines.
    /// </summary>
    public static class GameRun
    {
        public static readonly List<string> Log = new List<string>();

        /// <summary>
        /// The errors and exceptions the game logged.
        /// </summary>
        public static readonly List<string> Errors = new List<string>();

        public static string DataFolder { get; private set; }

        static GameRun()
        {
            Debug.Logged += (message, type) =>
            {
                Log.Add(message);
                if (type == LogType.Error || type == LogType.Exception)
                {
                    Errors.Add(message);
                }
            };
        }

        /// <summary>
        /// Boots into the first level (or what the progress in the data folder says).
        /// </summary>
        public static void Start(string dataFolder = null)
        {
            Engine.Reset();
            Log.Clear();
            Errors.Clear();
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("plantsgame").FullName;
            Environment.SetEnvironmentVariable("PLANTSGAME_DATA", DataFolder);
            Main.StorageBackend = null;
            Main.PlayerProfile = null;
            // A new process reads prefs.json again.
            typeof(PlayerOptions.Prefs).GetField("_loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // ... and lists the saved games of its own data folder again.
            typeof(Saving.SavedGames).GetField("_savedGameFiles", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Saving.SavedGames.LastLoadedSavedGame = null;
            // ... and knows no game version before it reads game_v2.
            typeof(Saving.GlobalProgress).GetProperty("LastPlayedGameVersion").SetValue(null, null);
            Host.Host.Start();
            Run("wait 4");
        }

        public static void Run(params string[] lines)
        {
            foreach (var line in lines)
            {
                Host.Host.Execute(line);
            }
        }

        public static string DataFile(string name) => Path.Combine(DataFolder, name);
    }
}
