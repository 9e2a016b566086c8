/*
 * Shows the in-game HUD with an undo button and a menu button, fading its CanvasGroup in or out as
 * visibility changes. Refresh decides visibility from the game state and whether any UI window is
 * open. It runs on state and input-device changes, and the undo button also follows selection
 * changes.
 */
using DG.Tweening;
using PlantsGame.Blocks;
using UnityEngine;

namespace PlantsGame.UI
{
	public class HUD : MonoBehaviour, IVisibilityToggle
	{
		[SerializeField]
		private NonSelectableButton _undoButton;

		[SerializeField]
		private NonSelectableButton _menuButton;

		public bool Visible { get; set; }

		private CanvasGroup _canvasGroup;

		private bool _undoButtonVisible;
		/// <summary>
		/// The setter also switches the button's game object, so the stored flag and what is shown
		/// stay in step.
		/// </summary>
		private bool UndoButtonVisible
		{
			get => _undoButtonVisible;
			set
			{
				_undoButtonVisible = value;
				_undoButton.gameObject.SetActive(_undoButtonVisible);
			}
		}

		private void Awake()
		{
			_canvasGroup = GetComponent<CanvasGroup>();

			_undoButton.Clicked += () =>
			{
				// Clicks are ignored while the button is hidden.
				if (UndoButtonVisible)
				{
					Main.Game.UndoPlace();
				}
			};

			_menuButton.Clicked += () => Main.UI.MainMenu.SetVisible(!Main.UI.MainMenu.Visible);

			Main.InputHandler.SelectedItemChanged += RefreshUndoButtonVisibility;

			Refresh();
			// Applies the state Refresh chose at once, without a fade.
			SetVisible(Visible, instant: true);
		}

		public void SetVisible(bool value, bool instant = false)
		{
			if (instant)
			{
				// An instant change only switches the object; the CanvasGroup alpha is left as it
				// is.
				gameObject.SetActive(value);
			}
			else
			{
				if (Visible != value)
				{
					// Kills any running fade so that a pending hide's OnComplete cannot deactivate
					// the object after it has been shown again.
					DOTween.Kill(_canvasGroup);

					if (value)
					{
						gameObject.SetActive(true);
						_canvasGroup.DOFade(1, 0.3f);
					}
					else
					{
						_canvasGroup.DOFade(0, 0.2f)
							.OnComplete(() => gameObject.SetActive(false));
					}
				}
			}

			Visible = value;
		}

		public void Refresh()
		{
			if (Main.Game.State == GameState.Sandbox || Main.Game.State == GameState.Overworld)
			{
				SetVisible(!Main.UI.AnyWindowOpen);
				// The menu button shows only when no gamepad is in use.
				_menuButton.gameObject.SetActive(!Main.InputHandler.UsingGamepad);
				RefreshUndoButtonVisibility();
			}
			else
			{
				SetVisible(false);
			}
		}

		public void RefreshUndoButtonVisibility()
		{
			var game = Main.Game;

			if (game.InPlayingState)
			{
				if (game.InSandboxMode)
				{
					Block selectedBlock = Main.InputHandler.ActiveItem as Block;
					// In sandbox mode, undo appears only for a held block that is selected and
					// already placed; in other playing modes it depends on the game having an
					// UndoableBlock.
					UndoButtonVisible = selectedBlock && selectedBlock.Selected && selectedBlock.IsPlaced;
				}
				else
				{
					UndoButtonVisible = game.UndoableBlock != null;
				}
			}
			else
			{
				UndoButtonVisible = false;
			}
		}
	}
}
