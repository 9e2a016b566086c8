/*
 * Wires the settings window's buttons in Awake to other UI windows, game actions and input
 * rebinding. On each opening, level skipping is enabled only while a level is being played outside
 * sandbox mode and has not been completed before.
 */
using System.Linq;
using PlantsGame.Saving;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class WindowSettings : MonoBehaviour
	{
		[SerializeField] private Button _changeResolutionButton;
		[SerializeField] private Button _resetProgressButton;
		[SerializeField] private Button _unlockEverythingButton;
		[SerializeField] private Button _skipLevelButton;
		[SerializeField] private Button _resetAllBindingsButton;
		[SerializeField] private Button _backButton;
		public TabManager Tabs => _tabs;
		[SerializeField] private TabManager _tabs;
		
		private Window _window;

		private void Awake()
		{
			_window = GetComponent<Window>();
			
			_changeResolutionButton.onClick.AddListener(() =>
			{
				Main.UI.ChangeResolutionWindow.Open();
			});
			
			_skipLevelButton.onClick.AddListener(() =>
			{
				_window.Close();
				Main.Game.SkipLevel();
			});
			
			_unlockEverythingButton.onClick.AddListener(()=>
			{
				Main.UI.ConfirmWindow.Show(Configs.Strings.ConfirmUnlockEverythingHeader, Configs.Strings.ConfirmUnlockEverything, () =>
				{
					GlobalProgress.UnlockEverything();
				}, true, true);
			});

			_resetProgressButton.onClick.AddListener(() =>
			{
				// Progress is reset, and the first level loaded, only after the player confirms.
				Main.UI.ConfirmWindow.Show(Configs.Strings.ConfirmResetProgressHeader, Configs.Strings.ConfirmResetProgress, Main.Game.ResetProgressAndGoToFirstLevel);
			});

			_resetAllBindingsButton.onClick.AddListener(() =>
			{
				Main.InputHandler.ResetAllBindingOverrides();

				// Each child rebinder is refreshed so the displayed bindings match the reset
				// overrides.
				foreach (InputRebinder r in GetComponentsInChildren<InputRebinder>()) 
					r.RefreshUI();
			});
			
			_backButton.onClick.AddListener(() =>
			{
				_window.Close();
			});
			// Moves the back button to the end of its parent's children, making it last in layout
			// and draw order.
			_backButton.transform.SetAsLastSibling();
			
			
			
			_window.Opened += w =>
			{
				_skipLevelButton.interactable = Main.Game.InPlayingState && !Main.Game.InSandboxMode && !GlobalProgress.CompletedLevels.Contains(Main.Game.CurrentLevel.LevelId);
			};
		}
	}
}
