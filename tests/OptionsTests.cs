/*
 * Drives the game with scripted input steps sent through GameRun to change player options in the
 * settings and photo-mode windows. Each test then checks the Option values, the FMOD master bus,
 * the selected locale, UI labels and the text of prefs.json. To check persistence, several tests
 * quit and call GameRun.Start with GameRun.DataFolder, so the second run loads the prefs the first
 * one wrote. The helpers read prefs.json, a TMP_Text at a scene path and the control hint label.
 * OpenSettings opens the settings window from the main menu before running any further steps.
 */
using System.IO;
using FMODUnity;
using PlantsGame.Lighting;
using PlantsGame.PlayerOptions;
using PlantsGame.Tutorial;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

namespace PlantsGame.Tests
{
    /// <summary>
    /// Player options changed through their displays in the settings and photo-mode windows, kept
    /// in prefs.json, and input rebinding.
    /// </summary>
    public class OptionsTests
    {
        /// <summary>
        /// Reads the whole prefs file as text, so tests can look for serialized fragments such as
        /// "ControlHints":"0", where values are stored as quoted strings.
        /// </summary>
        private static string Prefs() => File.ReadAllText(GameRun.DataFile("prefs.json"));

        /// <summary>
        /// GameObject.Find returns null for an absent or inactive object, so a wrong path throws a
        /// NullReferenceException here instead of failing an assertion.
        /// </summary>
        private static string Text(string path) => GameObject.Find(path).GetComponent<TMP_Text>().text;

        /// <summary>
        /// FindObjectOfType returns one active ControlHint, so this assumes the scene has a single
        /// hint display.
        /// </summary>
        private static string HintText() => Object.FindObjectOfType<ControlHint>().Label.text;

        private static void OpenSettings(params string[] more)
        {
            // Opens the menu first, then the Settings button; each one-second wait lets a window
            // open before the next step targets objects inside it.
            GameRun.Run("tap UI/Menu", "wait 1", "click UI/MainMenu/Settings", "wait 1");
            // The extra steps run only after the settings window is open, so they can address
            // paths under UI/Settings.
            GameRun.Run(more);
        }

        /// <summary>
        /// Also the option test of the contracts: set, saved through Prefs, read back and applied
        /// on the next start.
        /// </summary>
        [Fact]
        public void OnOffAndSliderOptionsChangeAndAreReadBackOnTheNextStart()
        {
            // An empty prefs.json reads as no options set.
            var folder = Directory.CreateTempSubdirectory("plantsgame").FullName;
            // The prefs file is written before Start so that the game finds it when it loads
            // options.
            File.WriteAllText(Path.Combine(folder, "prefs.json"), "");
            GameRun.Start(folder);
            // Two left moves take the volume slider down to 0.8, as the asserts show. A click, a
            // submit and a right move each leave their on/off option false, so all three input
            // kinds toggle.
            OpenSettings("move UI/Settings/General/GlobalVolume/_slider left", "move UI/Settings/General/GlobalVolume/_slider left",
                "click UI/Settings/General/ControlHints", "submit UI/Settings/General/AutoGrabNextItem",
                "move UI/Settings/General/EnableSelectingProps right", "wait 1");
            // The third argument is the decimal precision, so 0.8 is compared to three places.
            Assert.Equal(0.8f, Option.GlobalVolume.Value, 3);
            // The FMOD master bus "bus:/" must carry the same volume, which shows the option is
            // applied and not only stored.
            RuntimeManager.GetBus("bus:/").getVolume(out var moved);
            Assert.Equal(0.8f, moved, 3);
            Assert.False(Option.ControlHints.Value);
            Assert.False(Option.AutoGrabNextItem.Value);
            Assert.False(Option.EnableSelectingProps.Value);
            // A false option is written as the string "0".
            Assert.Contains("\"ControlHints\":\"0\"", Prefs());

            GameRun.Run("quit");
            // Restarting on the same data folder makes the new run load the prefs file written
            // above.
            GameRun.Start(GameRun.DataFolder);
            Assert.Equal(0.8f, Option.GlobalVolume.Value, 3);
            Assert.False(Option.ControlHints.Value);
            Assert.False(Option.AutoGrabNextItem.Value);
            RuntimeManager.GetBus("bus:/").getVolume(out var volume);
            Assert.Equal(0.8f, volume, 3);
            // With control hints off after the restart, the hint label is empty.
            Assert.Equal("", HintText());
            Assert.Empty(GameRun.Errors);
        }

        [Fact]
        public void LanguageOptionSelectsTheNextLocaleAndKeepsIt()
        {
            GameRun.Start();
            // Next on the language selector steps from the starting locale to the following one,
            // which is "de".
            OpenSettings("click UI/Settings/General/Language/Next", "wait 1");
            Assert.Equal("de", LocalizationSettings.SelectedLocale.Identifier.Code);
            // The control hint is localized too, so a German word in it shows that the new locale
            // reached the UI.
            Assert.Contains("Kiste", HintText());

            GameRun.Run("quit");
            GameRun.Start(GameRun.DataFolder);
            // The option stores the locale code and applies it again at start.
            Assert.Equal("de", Option.Language.Value);
            Assert.Equal("de", LocalizationSettings.SelectedLocale.Identifier.Code);
            // Moving left steps back to "en", so the selector runs both ways.
            OpenSettings("move UI/Settings/General/Language left", "wait 1");
            Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        }

        [Fact]
        public void ChoiceOptionsStepThroughTheirValues()
        {
            GameRun.Start();
            // NextTab switches photo mode to the camera tab. Clicking the motion option advances
            // it one value, and Next on the aspect ratio moves its index from 0 to 1.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1", "tap UI/NextTab", "wait 1",
                "click UI/PhotoModeSettings/Camera/RecordingCameraMotion", "click UI/PhotoModeSettings/Camera/RecordingAspectRatio/Next", "wait 1");
            Assert.Equal(RecordingCameraOption.TurnToIsland, Option.RecordingCameraMotion.Value);
            Assert.Equal(1, Option.RecordingAspectRatio.Value);
            Assert.Contains("\"RecordingAspectRatio\":\"1\"", Prefs());

            // A left move takes the aspect ratio index back from 1 to 0.
            GameRun.Run("move UI/PhotoModeSettings/Camera/RecordingAspectRatio left", "wait 1");
            Assert.Equal(0, Option.RecordingAspectRatio.Value);
        }

        [Fact]
        public void LightingPresetSelectorStepsThroughThePresets()
        {
            GameRun.Start();
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1");
            // Photo mode opens with the label showing the lighting in use rather than a numbered
            // preset.
            Assert.Equal("Current", Text("UI/PhotoModeSettings/Lighting/Preset/_label"));

            // Next moves the label to "Preset 2" and the click on the selector follows it; the
            // lighting then in use is the built-in preset named "Dusk".
            GameRun.Run("click UI/PhotoModeSettings/Lighting/Preset/Next", "click UI/PhotoModeSettings/Lighting/Preset", "wait 1");
            Assert.Equal("Preset 2", Text("UI/PhotoModeSettings/Lighting/Preset/_label"));
            Assert.Equal("Dusk", ((LightingPresetBuiltIn)Main.LightingSystem.Current).name);

            // Moving left goes one step back, to "Preset 1".
            GameRun.Run("move UI/PhotoModeSettings/Lighting/Preset left", "wait 1");
            Assert.Equal("Preset 1", Text("UI/PhotoModeSettings/Lighting/Preset/_label"));
        }

        /// <summary>
        /// Editing a colour of a built-in preset copies it into the first custom preset, which is
        /// saved when photo mode closes.
        /// </summary>
        [Fact]
        public void ColourPickerEditsTheSunColourOfACustomPreset()
        {
            GameRun.Start();
            // Clicking the sun colour row opens the colour picker window.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1", "click UI/PhotoModeSettings/Lighting/SunColor", "wait 1");
            Assert.True(Main.UI.ColorPicker.Window.Visible);

            // One step right on hue and one on saturation change the colour, which switches the
            // current lighting to a custom preset.
            GameRun.Run("move UI/ColorPicker/_hue right", "move UI/ColorPicker/_saturation right", "wait 1");
            var custom = Assert.IsType<LightingPresetCustom>(Main.LightingSystem.Current);
            // Day's sun (white at 1.2) keeps its brightness at the custom preset's 2.2.
            Assert.True(Color.HSVToRGB(0.1f, 0.1f, 1.2f / 2.2f) == custom.SunLightColorFilter);

            // Cancel closes only the picker: photo mode stays open and its selector now names the
            // custom preset.
            GameRun.Run("tap UI/Cancel", "wait 1");
            Assert.False(Main.UI.ColorPicker.Window.Visible);
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Equal("Custom 1", Text("UI/PhotoModeSettings/Lighting/Preset/_label"));

            // Closing photo mode writes the custom preset to the game_v2 file, with the sun colour
            // stored as r, g and b fields.
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1");
            Assert.Contains("\"lighting_presets\":[{\"sun\":{\"r\":139,\"g\":134,\"b\":125", File.ReadAllText(GameRun.DataFile("game_v2")));
        }

        [Fact]
        public void SubmitOnAColourPickerSliderClosesThePickerAndKeepsTheColour()
        {
            GameRun.Start();
            GameRun.Run("tap UI/TogglePhotoMode", "wait 1", "click UI/PhotoModeSettings/Lighting/SunColor", "wait 1",
                "move UI/ColorPicker/_saturation right", "wait 1");
            // The colour after the saturation move is kept so the test can show that submit leaves
            // it unchanged.
            var picked = Main.LightingSystem.Current.SunLightColorFilter;

            // Submit on a picker slider closes the picker and returns to photo mode.
            GameRun.Run("submit UI/ColorPicker/_saturation", "wait 1");
            Assert.False(Main.UI.ColorPicker.Window.Visible);
            Assert.True(Main.UI.PhotoModeWindow.Window.Visible);
            Assert.Equal(picked, Main.LightingSystem.Current.SunLightColorFilter);
        }

        [Fact]
        public void RebindingWaitsForTheNextInputAndKeepsTheBindingUntilCleared()
        {
            GameRun.Start();
            // NextTab moves settings to the controls tab. Clicking a binding starts a rebind and
            // shows the confirm window while it waits for input.
            OpenSettings("tap UI/NextTab", "click UI/Settings/Controls/GrabUse/Binding", "wait 1");
            Assert.True(Main.UI.ConfirmWindow.GetComponent<UI.Window>().Visible);
            Assert.Equal("Changed Grab / Use to LMB.", Text("UI/Confirm/_text"));
            // There is no OK button, so the window can only be closed by the next input and not by
            // a click.
            Assert.Null(GameObject.Find("UI/Confirm/OK"));

            // Pressing G becomes the new binding: the settings window returns, and the label, the
            // prefs and the control hint all show G.
            GameRun.Run("tap <Keyboard>/g", "wait 1");
            Assert.True(Main.UI.SettingsWindow.Visible);
            Assert.Equal("G", Text("UI/Settings/Controls/GrabUse/Binding/Label"));
            Assert.Contains("<Keyboard>/g", Prefs());
            Assert.Contains("name=\"G\"", HintText());

            // Escape during a rebind cancels it, so the release binding keeps its default RMB and
            // nothing for it is written to prefs.
            GameRun.Run("click UI/Settings/Controls/ReleaseItem/Binding", "wait 1", "tap <Keyboard>/escape", "wait 1");
            Assert.Equal("RMB", Text("UI/Settings/Controls/ReleaseItem/Binding/Label"));
            Assert.DoesNotContain("ReleaseItem", Prefs());

            GameRun.Run("quit");
            // The G binding survives a restart from the same folder.
            GameRun.Start(GameRun.DataFolder);
            OpenSettings("tap UI/NextTab", "wait 1");
            Assert.Equal("G", Text("UI/Settings/Controls/GrabUse/Binding/Label"));

            // Clear restores the default LMB and removes the override from prefs.
            GameRun.Run("click UI/Settings/Controls/GrabUse/Clear", "wait 1");
            Assert.Equal("LMB", Text("UI/Settings/Controls/GrabUse/Binding/Label"));
            Assert.DoesNotContain("<Keyboard>/g", Prefs());
            Assert.Empty(GameRun.Errors);
        }
    }
}
