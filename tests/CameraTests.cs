/*
 * Drives the game through GameRun scripts of taps, clicks, key presses, pointer and stick values
 * and waits. It checks the orbiting game camera, photo mode's free camera and viewpoints,
 * screenshots, movie recording and lighting presets against the game's objects, its log and the
 * files it writes. Each test begins with GameRun.Start. Tests that reload start a second run on
 * GameRun.DataFolder so that it reads what the first run wrote. The constructor and Dispose
 * bracket each test with its own home folder, so the media helpers look only at that test's
 * captures. Most tests end by requiring GameRun.Errors to be empty.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Ixbelor.Utils;
using Newtonsoft.Json.Linq;
using PlantsGame.Lighting;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// The game camera, photo mode, screenshots, movies and lighting, played from the start. HOME
    /// points at a new folder with a Documents folder, so the captures go there.
    /// </summary>
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the folder exists and the old
        /// HOME is read before HOME is changed; xUnit builds a new instance for each test, so each
        /// test gets its own folder.
        /// </summary>
        private readonly string _home = Directory.CreateTempSubdirectory("plantsgame-home").FullName;
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");

        public CameraTests()
        {
            Directory.CreateDirectory(Path.Combine(_home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", _home);
        }

        public void Dispose()
        {
            // HOME is restored before the folder is deleted; a null _oldHome removes the variable
            // again. The recursive delete takes any captures with it.
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Directory.Delete(_home, true);
        }

        /// <summary>
        /// Builds Documents/PlantsGame/&lt;folder&gt; under this test's home, where screenshots and
        /// movies are looked for.
        /// </summary>
        private string Media(string folder) => Path.Combine(_home, "Documents", "PlantsGame", folder);

        /// <summary>
        /// GameObject.Find only finds active objects, so .transform throws if the photo camera is
        /// not active when this is read; it is looked up afresh on each use.
        /// </summary>
        private static Transform PhotoCamera => GameObject.Find("PhotoMode/PhotoModeCamera").transform;

        /// <summary>
        /// DeltaAngle from 0 maps OrbitAngle into -180..180, so an orbit of 300 reads as -60, and
        /// turns either way can be checked with plain ranges.
        /// </summary>
        private static float Angle => Mathf.DeltaAngle(0, Main.CameraController.OrbitAngle);

        /// <summary>
        /// Parses the save zip's entry named data as JSON; GetEntry gives null when there is no
        /// such entry, which fails the test at Open.
        /// </summary>
        private static JObject SaveData(string zip)
        {
            using var archive = ZipFile.OpenRead(zip);
            using var reader = new StreamReader(archive.GetEntry("data").Open());
            return JObject.Parse(reader.ReadToEnd());
        }

        /// <summary>
        /// Clicks the SavedGameTemplate clone in the save/load list, closes the menu and returns
        /// the Save folder's zip; Single fails unless exactly one zip is there, so it suits only a
        /// run that has not saved before.
        /// </summary>
        private static string SaveNewGame()
        {
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/SaveLoad", "wait 1",
                "click UI/SaveLoad/SavedGames/SavedGameTemplate(Clone)", "wait 1", "tap UI/Menu", "wait 1");
            return Directory.GetFiles(GameRun.DataFile("Save"), "*.zip").Single();
        }

        [Fact]
        public void GameCameraOrbitsRaisesAndZoomsWithinTheAnchor()
        {
            GameRun.Start();
            var camera = Main.CameraController;
            var height = camera.HeightOffset;

            // Half a second of D leaves the orbit between 50 and 70 degrees, so it turns at
            // roughly 100 to 140 degrees a second.
            GameRun.Run("press <Keyboard>/d", "wait 0.5", "release <Keyboard>/d", "wait 0.2");
            Assert.InRange(Angle, 50, 70);
            // A quarter second of W lifts HeightOffset by 1.5 to 2.5 over its value before any
            // input, about 6 to 10 units a second.
            GameRun.Run("press <Keyboard>/w", "wait 0.25", "release <Keyboard>/w", "wait 0.2");
            Assert.InRange(camera.HeightOffset - height, 1.5f, 2.5f);

            // A mouse drag to the left turns on; the turn stops with the drag.
            GameRun.Run("pointer 1100 500", "press Camera/DragMoveCamera", "frames 2", "pointer 1050 500", "frames 1",
                "pointer 1000 500", "frames 1", "pointer 900 500", "frames 3", "release Camera/DragMoveCamera", "wait 1");
            // The drag moves the pointer 200 pixels left over several frames and brings the angle
            // into 40..55 from where D left it. The check a second later needs the angle exactly
            // unchanged.
            var dragged = Angle;
            Assert.InRange(dragged, 40, 55);
            GameRun.Run("wait 1");
            Assert.Equal(dragged, Angle);

            // A scroll of 5000 is far past the zoom range, so the distance must sit exactly on
            // OrbitDistanceMin. A scroll of -10000 drives it out to 60, and the camera's real
            // distance from _focus must agree to one decimal place.
            GameRun.Run("value <Mouse>/scroll 0 5000", "frames 1", "value <Mouse>/scroll 0 0", "wait 3");
            Assert.Equal(camera.OrbitDistanceMin, camera.OrbitDistance);
            Assert.True(camera.OrbitDistanceMin > 1);
            GameRun.Run("value <Mouse>/scroll 0 -10000", "frames 1", "value <Mouse>/scroll 0 0", "wait 3");
            Assert.Equal(60, camera.OrbitDistance);
            Assert.Equal(60, Vector3.Distance(Main.MainCamera.transform.position, camera._focus.position), 1);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void OrbitStopsAtTheEdgeOfTheLevelAnchorRange()
        {
            GameRun.Start();
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1", "click UI/Settings/SkipLevel", "wait 4",
                "click UI/UnlockedProps/Continue", "wait 1", "tap UI/Menu", "wait 1");
            // Skipping from the settings menu reaches level 1-2, whose OrbitRange is 180.
            Assert.Equal("1-2", Main.Game.CurrentLevel.LevelId);
            Assert.Equal(180, Main.CameraController.OrbitRange);

            // At the rate seen above, two seconds of A would pass -90, so landing on -90 to three
            // decimals shows the orbit clamped at half of the 180-degree range. Half a second of D
            // then gives -40..-20, about 60 degrees back, so no overshoot was kept past the edge.
            GameRun.Run("press <Keyboard>/a", "wait 2", "release <Keyboard>/a", "wait 0.2");
            Assert.Equal(-90, Angle, 3);
            GameRun.Run("press <Keyboard>/d", "wait 0.5", "release <Keyboard>/d", "wait 0.2");
            Assert.InRange(Angle, -40, -20);
        }

        [Fact]
        public void PhotoModeFliesTheFreeCameraAndLeavesTheGameCameraNearIt()
        {
            GameRun.Start();
            // Taken before photo mode opens: the free camera must start exactly here, and the game
            // camera must have moved away from it by the end.
            var before = Main.MainCamera.transform.position;
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5");
            var photo = PhotoCamera;
            Assert.True(Main.PhotoMode.Visible);
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Equal(before, photo.position);

            GameRun.Run("tap PhotoMode/ToggleHideUI", "wait 0.5");
            Assert.False(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            // The first eight mouse moves after the cursor locks are skipped.
            for (var i = 1; i <= 12; i++)
            {
                GameRun.Run($"pointer {1000 + 10 * i} {500 + 5 * i}");
            }
            // Each step moves the pointer 10 in x and 5 in y, from 1010,505 to 1120,560. With
            // eight skipped, four count, 40 pixels in x, matching the 40-degree yaw at the one
            // degree per pixel that the later look shows.
            Assert.Equal(10, photo.eulerAngles.x, 3);
            Assert.Equal(40, photo.eulerAngles.y, 3);

            var start = photo.position;
            // One second of W moves the camera one unit to one decimal place. A dot above 0.9 with
            // the camera's forward keeps a one-unit move within about 25 degrees of the way it
            // faces.
            GameRun.Run("press <Keyboard>/w", "wait 1", "release <Keyboard>/w", "wait 1");
            Assert.Equal(1, Vector3.Distance(start, photo.position), 1);
            Assert.True(Vector3.Dot(photo.position - start, photo.forward) > 0.9f);

            // In photo mode a scroll of 120 sets the main camera's field of view to 34 within two
            // frames.
            GameRun.Run("value <Mouse>/scroll 0 120", "frames 1", "value <Mouse>/scroll 0 0", "frames 2");
            Assert.Equal(34, Main.MainCamera.fieldOfView);

            // Holding SaveViewpoint while tapping ViewpointA stores the current pose in slot A. A
            // later tap of ViewpointA alone flies back to it, and 2.5 seconds must bring it there
            // to three decimals.
            GameRun.Run("press PhotoMode/SaveViewpoint", "tap PhotoMode/ViewpointA", "release PhotoMode/SaveViewpoint");
            var stored = photo.position;
            var storedAngles = photo.eulerAngles;
            // D and the 100-by-50-pixel pointer jump move and turn the camera away from the stored
            // pose, and leave the pointer at 1220,610 for the next look.
            GameRun.Run("press <Keyboard>/d", "wait 1", "release <Keyboard>/d", "pointer 1220 610", "wait 1");
            Assert.True(Vector3.Distance(stored, photo.position) > 0.5f);
            GameRun.Run("tap PhotoMode/ViewpointA", "wait 2.5");
            Assert.Equal(0, Vector3.Distance(stored, photo.position), 3);
            // The next look turns on from the viewpoint.
            GameRun.Run("pointer 1230 615");
            // The 10-by-5-pixel step from 1220,610 must change yaw by +10 and pitch by -5 from the
            // viewpoint's angles, not from the angles held before the return.
            Assert.Equal(storedAngles.x - 5, photo.eulerAngles.x, 3);
            Assert.Equal(storedAngles.y + 10, photo.eulerAngles.y, 3);

            GameRun.Run("tap PhotoMode/ToggleHideUI", "wait 0.5");
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            GameRun.Run("tap UI/Cancel", "wait 0.5");
            Assert.False(Main.PhotoMode.Visible);
            Assert.False(Main.UI.PhotoModeUI.Active);
            // Leaving photo mode puts the game camera at the stored viewpoint's x and z, to two
            // decimals; its height is not compared.
            var game = Main.MainCamera.transform.position;
            Assert.NotEqual(before, game);
            Assert.Equal(0, Vector2.Distance(new Vector2(game.x, game.z), new Vector2(stored.x, stored.z)), 2);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void PhotoModeOptionsScaleAndInvertTheGamepadLook()
        {
            GameRun.Start();
            GameRun.Run("value <Gamepad>/leftStick 0.5 0", "frames 2", "value <Gamepad>/leftStick 0 0",
                "tap UI/OpenPhotoModeGamepad", "wait 0.5");
            var photo = PhotoCamera;

            // The first eight looks after the cursor locks are skipped.
            GameRun.Run("value <Gamepad>/rightStick 1 0", "frames 10", "value <Gamepad>/rightStick 0 0", "frames 2");
            // Ten frames of full right stick use up the eight skipped looks, so the baseline yaw
            // is read after them and the half-second turn that follows counts in full.
            var yaw = photo.eulerAngles.y;
            GameRun.Run("value <Gamepad>/rightStick 1 0", "wait 0.5", "value <Gamepad>/rightStick 0 0", "frames 2");
            var turned = Mathf.DeltaAngle(yaw, photo.eulerAngles.y);
            Assert.True(turned > 10);

            GameRun.Run("click UI/PhotoModeSettings/Tabs/Camera", "move UI/PhotoModeSettings/Camera/LookSensitivity/_slider right",
                "click UI/PhotoModeSettings/Camera/InvertHorizontal");
            Assert.True(PlayerOptions.Option.GamepadInvertPhotoModeHorizontal.Value);
            GameRun.Run("value <Gamepad>/rightStick 1 0", "wait 0.5", "value <Gamepad>/rightStick 0 0", "frames 2");
            // Subtracting the first turn from the total since the baseline leaves the second turn.
            // It must be -1.275 times the first: inverted, and 27.5 percent larger after one
            // slider step. A first turn of 40 needs a second of -51, to two decimals.
            Assert.Equal(-1.275f * turned, Mathf.DeltaAngle(yaw, photo.eulerAngles.y) - turned, 2);
        }

        [Fact]
        public void ViewpointsAreWrittenIntoSavesAndComeBackOnLoad()
        {
            GameRun.Start();
            // Moves forward for one second with the UI hidden, then stores the pose in slot B.
            GameRun.Run("tap UI/TogglePhotoMode", "tap PhotoMode/ToggleHideUI", "press <Keyboard>/w", "wait 1", "release <Keyboard>/w",
                "wait 1", "press PhotoMode/SaveViewpoint", "tap PhotoMode/ViewpointB", "release PhotoMode/SaveViewpoint");
            var stored = PhotoCamera.position;
            GameRun.Run("tap UI/Cancel", "tap UI/Cancel", "wait 0.5");

            // Slot A was never set, so index 0 is null, and slot B at index 1 carries the stored
            // z.
            var viewpoints = (JArray)SaveData(SaveNewGame())["viewpoints"];
            Assert.Equal(JTokenType.Null, viewpoints[0].Type);
            Assert.Equal(stored.z, (float)viewpoints[1]["pos"]["z"], 3);

            // A second run on the same data folder has no viewpoints until the save is loaded.
            GameRun.Start(GameRun.DataFolder);
            Assert.Null(Main.PhotoMode.Viewpoints);
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/SaveLoad", "wait 1");
            // The second entry under SavedGames is clicked on the object itself through
            // EventSystem.HostClick.
            EventSystem.HostClick(GameObject.Find("UI/SaveLoad/SavedGames").transform.GetChild(1).gameObject);
            // Loading asks for confirmation. After the load, ViewpointB must fly the photo camera
            // back to the saved position.
            GameRun.Run("click UI/SaveLoad/Load", "click UI/Confirm/OK", "wait 4", "tap UI/TogglePhotoMode", "tap PhotoMode/ViewpointB", "wait 2.5");
            Assert.True(Main.PhotoMode.Visible);
            Assert.Equal(0, Vector3.Distance(stored, PhotoCamera.position), 3);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void ScreenshotIsAJpegInTheDocumentsScreenshotsFolder()
        {
            GameRun.Start();
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5", "tap PhotoMode/TakeScreenshot", "wait 1");

            // Single requires exactly one file. The name carries the date and the time, with dots
            // between hours, minutes and seconds, and the log must give the full path.
            var file = Directory.GetFiles(Media("Screenshots")).Single();
            Assert.Matches(@"^Screenshot \d{4}-\d\d-\d\d at \d\d\.\d\d\.\d\d\.jpg$", Path.GetFileName(file));
            Assert.Contains("Saving Screenshot at " + file, GameRun.Log);
            using (var stream = File.OpenRead(file))
            {
                // FromStream reads the image header; the capture must be 3840 by 2160.
                var info = StbImageSharp.ImageInfo.FromStream(stream).Value;
                Assert.Equal((3840, 2160), (info.Width, info.Height));
            }
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void RecordWritesATwentySecondMovieWhileTheIndicatorShows()
        {
            GameRun.Start();
            // Two frames after Record, the indicator is on and the log names the 1920x1080 size.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5", "tap PhotoMode/Record", "frames 2");
            Assert.True(Main.UI.PhotoModeUI.RecordingIndicator.activeSelf);
            Assert.Contains(GameRun.Log, l => l.StartsWith("Recording movie with") && l.EndsWith(" at 1920x1080"));

            // No screenshot while recording.
            GameRun.Run("tap PhotoMode/TakeScreenshot", "wait 19");
            // About 19 seconds in, the Screenshots folder was never created, the indicator still
            // shows and no write has begun. The next 1.5 seconds carries the run past twenty
            // seconds.
            Assert.False(Directory.Exists(Media("Screenshots")));
            Assert.True(Main.UI.PhotoModeUI.RecordingIndicator.activeSelf);
            Assert.DoesNotContain(GameRun.Log, l => l.StartsWith("Started file write"));

            GameRun.Run("wait 1.5");
            Assert.False(Main.UI.PhotoModeUI.RecordingIndicator.activeSelf);
            // The movie file is read as text and must state its size and rate. Its name allows
            // digits, underscores and dashes after PlantsGame-.
            var file = Directory.GetFiles(Media("Movies")).Single();
            Assert.Matches(@"^PlantsGame-[\d_-]+\.mp4$", Path.GetFileName(file));
            Assert.Contains("Started file write " + file, GameRun.Log);
            Assert.Contains("1920x1080 at 30 fps", File.ReadAllText(file));
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);

            // The square size is recorded as chosen, not at the window's size.
            File.Delete(file);
            // One step right on RecordingAspectRatio picks the square size. A one-second recording
            // stopped by Cancel still writes its file, which must say 720x720.
            GameRun.Run("click UI/PhotoModeSettings/Tabs/Camera", "move UI/PhotoModeSettings/Camera/RecordingAspectRatio right",
                "tap PhotoMode/Record", "wait 1", "tap UI/Cancel", "wait 1");
            Assert.Contains("720x720 at 30 fps", File.ReadAllText(Directory.GetFiles(Media("Movies")).Single()));
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void RecordingOptionsApplyAndCancelStopsTheMovieEarly()
        {
            GameRun.Start();
            // The options chosen are the square size, 60 fps, super-sampling and the next camera
            // motion.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5", "click UI/PhotoModeSettings/Tabs/Camera",
                "move UI/PhotoModeSettings/Camera/RecordingAspectRatio right", "click UI/PhotoModeSettings/Camera/Recording60FPS",
                "click UI/PhotoModeSettings/Camera/RecordingSuperSample", "move UI/PhotoModeSettings/Camera/RecordingCameraMotion right");
            var photo = PhotoCamera;
            var start = photo.position;

            // The camera turns to the island and circles it.
            GameRun.Run("tap PhotoMode/Record", "wait 3");
            // The log gives 1152x1152 while the file states 720x720, 1.6 times the output size
            // (720 × 1.6 = 1152).
            Assert.Contains(GameRun.Log, l => l.StartsWith("Recording movie with") && l.EndsWith(" at 1152x1152"));
            var island = Main.CameraController.CameraAnchor.transform.position;
            Assert.True(Vector3.Distance(start, photo.position) > 1);
            // After three seconds the camera has moved more than a unit, yet its horizontal
            // distance from the anchor is unchanged to two decimals.
            Assert.Equal(Vector2.Distance(start.XZ(), island.XZ()), Vector2.Distance(photo.position.XZ(), island.XZ()), 2);

            GameRun.Run("tap UI/Cancel", "wait 1");
            var file = Directory.GetFiles(Media("Movies")).Single();
            // With these options the name starts PlantsGame_HQ60-. After Cancel the camera is back
            // exactly at its start, and photo mode stays open.
            Assert.StartsWith("PlantsGame_HQ60-", Path.GetFileName(file));
            Assert.Contains("720x720 at 60 fps", File.ReadAllText(file));
            Assert.Equal(start, photo.position);
            Assert.True(Main.PhotoMode.Visible);
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
        }

        [Fact]
        public void StageAndOverworldLightingFadeToTheirPresets()
        {
            GameRun.Start();
            var day = Resources.Load<LightingPresetBuiltIn>("Lighting/Day");
            var dusk = Resources.Load<LightingPresetBuiltIn>("Lighting/Dusk");
            // Same checks that the current preset is the very object loaded from Resources, not an
            // equal copy.
            Assert.Same(day, Main.LightingSystem.Current);

            // Two frames after level select opens, the system is already blending. Four seconds
            // later it has settled on Dusk, with the sun's colour set to Dusk's filter.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/LevelSelect", "frames 2");
            Assert.IsType<LightingPresetMix>(Main.LightingSystem.Current);
            GameRun.Run("wait 4");
            Assert.Same(dusk, Main.LightingSystem.Current);
            Assert.Equal(dusk.SunLightColorFilter, GameObject.Find("Lighting/Sun").GetComponent<Light>().color);

            // Playing from the overworld blends again and ends on Day in level 1-1.
            GameRun.Run("click Overworld/PlayButton", "frames 2");
            Assert.IsType<LightingPresetMix>(Main.LightingSystem.Current);
            GameRun.Run("wait 4");
            Assert.Equal("1-1", Main.Game.CurrentLevel.LevelId);
            Assert.Same(day, Main.LightingSystem.Current);
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void CustomLightingIsKeptInTheProgressFileAndInSaves()
        {
            GameRun.Start();
            // Two Next clicks, then a sun colour change in the picker, turn the current lighting
            // into a custom preset.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5", "click UI/PhotoModeSettings/Lighting/Preset/Next",
                "click UI/PhotoModeSettings/Lighting/Preset/Next", "click UI/PhotoModeSettings/Lighting/SunColor", "wait 0.5");
            Assert.True(Main.UI.ColorPicker.Window.Visible);
            GameRun.Run("move UI/ColorPicker/_hue right", "wait 0.5");
            var custom = Assert.IsType<LightingPresetCustom>(Main.LightingSystem.Current);
            // Color32 turns each channel into a byte, so it compares exactly with the bytes
            // written to JSON.
            Color32 sun = custom.SunLightColorFilter;

            GameRun.Run("tap UI/Cancel", "tap UI/Cancel", "wait 0.5");
            // The second line of game_v2 is parsed as JSON. Its three lighting presets list the
            // custom one first, and a new save's lighting must carry the same sun colour.
            var presets = (JArray)JObject.Parse(File.ReadAllLines(GameRun.DataFile("game_v2"))[1])["lighting_presets"];
            Assert.Equal(3, presets.Count);
            Assert.Equal(sun.g, (byte)presets[0]["sun"]["g"]);
            Assert.Equal(sun.b, (byte)SaveData(SaveNewGame())["lighting"]["sun"]["b"]);

            // A new session lists it after the lighting in use and the two built-in presets.
            GameRun.Start(GameRun.DataFolder);
            GameRun.Run("tap UI/TogglePhotoMode", "wait 0.5");
            // Index 0 is the lighting in use and 1 and 2 are the built-ins, so three Next clicks
            // reach the custom preset at 3.
            for (var i = 0; i < 3; i++)
            {
                GameRun.Run("click UI/PhotoModeSettings/Lighting/Preset/Next");
            }
            GameRun.Run("wait 1");
            Assert.Equal(sun, (Color32)Main.LightingSystem.Current.SunLightColorFilter);
            Assert.Empty(GameRun.Errors);
        }
    }
}
