/*
 * Boots a new user through GameRun and checks the startup log lines, that the startup scene is
 * unloaded, and that play begins in level 1-1 with a non-empty Clump. It then opens the main menu,
 * clicks Exit, and expects a quit request and no logged errors.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace PlantsGame.Tests
{
    public class BootTests
    {
        [Fact]
        public void NewUserBootsIntoTheFirstLevelAndQuitsFromTheMenu()
        {
            GameRun.Start();

            // StartsWith and EndsWith let these log lines carry other text around the parts
            // checked.
            Assert.Contains(GameRun.Log, l => l.StartsWith("Loaded Databases: 3 Blocks, 2 Plants, 3 Seeds"));
            Assert.Contains(GameRun.Log, l => l.StartsWith("InputHandler Initialized. ControlMode:"));
            Assert.Contains(GameRun.Log, l => l.EndsWith("Splash Screen End. Loading Main Scene"));
            Assert.False(SceneManager.GetSceneByName(Host.Host.StartupScene).isLoaded);
            Assert.Equal(GameState.Playing, Main.Game.State);
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
            Assert.True(Main.Clump.Count > 0);

            // The one-second wait lets the menu open before its Visible flag is read.
            GameRun.Run("tap UI/Menu", "wait 1");
            Assert.True(Main.UI.MainMenu.Visible);
            GameRun.Run("click UI/MainMenu/Exit");
            Assert.True(Engine.QuitRequested);
            Assert.Empty(GameRun.Errors);
        }
    }
}
