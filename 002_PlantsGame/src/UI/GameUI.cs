/*
 * Coordinates the game's UI windows so that opening one closes the previous one, and drives a
 * full-screen overlay and the HUD around them. Awake hides every window and hooks its Opened and
 * Closed events. HandleWindowOpened closes the previous window, may push it onto a history stack,
 * fades the overlay in and hides the HUD. HandleWindowClosed either reopens the stacked window or
 * fades the overlay out and shows the HUD again. Menu and cancel input goes to photo mode, the
 * open window or the main menu, and at most one such action runs per frame.
 */
using Cinemachine;
using static PlantsGame.Configs;
using DG.Tweening;
using FMODUnity;
using JetBrains.Annotations;
using MEC;
using PlantsGame;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using PlantsGame.UIObjects;
using Shapes;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;
using UnityEngine.UI;
using static PlantsGame.UI.GameUI;
using Object = UnityEngine.Object;
using Time = UnityEngine.Time;

namespace PlantsGame.UI
{
	public class GameUI : MonoBehaviour, IHasVersionLabel
	{
		public event Action AllWindowsClosed;
		public event Action AnyWindowOpened;

		[FormerlySerializedAs("OverlayImage"), SerializeField]
		private RawImage _overlayImage;

		public TMP_Text[] VersionLabels;

		public WindowMainMenu MainMenu;
		public Window FeedbackWindow;
		public Window SaveLoadWindow;
		public WindowPhotoMode PhotoModeWindow;
		public PhotoModeUI PhotoModeUI;
		public Window PatchNotesWindow;
		public WindowUnlockedProps UnlockedPropsNotificationWindow;
		public Window SettingsWindow;
		public Window ChangeResolutionWindow;
		public WindowConfirm ConfirmWindow;

		public CardsUI Cards;
		public CatalogUI Catalog;

		public Window DiscordQRCodeWindow;
		public HUD HUD;
		public WindowColorPicker ColorPicker;

		public SelectionHighlighter SelectionHighlighter;

		public bool AnyWindowOpen => _openWindow != null;

		public bool IsPointerOverWindow => _openWindow != null && _openWindow.PointerOverWindow;

		/// <summary>
		/// A fade is running while the tween is non-null, and both fade completions reset it to
		/// null.
		/// </summary>
		public bool IsFadingOverlay => _overlayFadeTween != null;

		public bool RenderingEnabled { get => _canvas.enabled; set => _canvas.enabled = value; }

		/// <summary>
		/// Windows to reopen, with the most recent on top; it holds only windows whose
		/// ReopenWhenOtherWindowClosed was true when another window replaced them.
		/// </summary>
		private readonly Stack<IWindow> _windowHistoryStack = new();

		private Canvas _canvas;
		private IWindow _openWindow;
		private Tween _overlayFadeTween;
		/// <summary>
		/// Frame number stamped by OncePerFrame, with one stamp shared by every routed action.
		/// </summary>
		private int _lastExecutedOncePerFrameAction;
		private bool _insideWindowOpenedHandler;

		void Awake()
		{
			_canvas = GetComponent<Canvas>();

			// HUD visibility depends on game state and input device, so it refreshes on either
			// change.
			Main.Game.GameStateChanged += s => Main.UI.HUD.Refresh();
			Main.InputHandler.InputDeviceChanged += Main.UI.HUD.Refresh;

			InitWindow(MainMenu);
			InitWindow(FeedbackWindow, MainMenu.SendFeedbackButton);
			InitWindow(SaveLoadWindow, MainMenu.SaveLoadButton);
			InitWindow(PhotoModeWindow.GetComponent<Window>());
			InitWindow(UnlockedPropsNotificationWindow.Window);
			InitWindow(SettingsWindow, MainMenu.SettingsButton);
			// This listener is added after InitWindow's toggle listener, so the settings window
			// goes back to its first tab on every press, including a press that closes it.
			MainMenu.SettingsButton.onClick.AddListener(() =>
			{
				SettingsWindow.GetComponent<WindowSettings>().Tabs.ShowFirstTab();
			});
			InitWindow(ChangeResolutionWindow);
			InitWindow(ConfirmWindow.GetComponent<Window>());
			InitWindow(PatchNotesWindow);
			InitWindow(ColorPicker.GetComponent<Window>());
			InitWindow(DiscordQRCodeWindow);
			InitWindow(Cards);
			InitWindow(Catalog);

			// The overlay starts as opaque white over the screen and stays until FadeOutOverlay is
			// called.
			_overlayImage.color = Color.white;
			_overlayImage.enabled = true;
		}

		public void SetVersionLabel(string label)
		{
		}

		/// <summary>
		/// Passing false clears the history first, so when the close is handled there is nothing
		/// stacked to reopen.
		/// </summary>
		public void CloseWindow(bool allowOpenPreviousWindow = true)
		{
			if (!allowOpenPreviousWindow)
			{
				_windowHistoryStack.Clear();
			}

			_openWindow?.SetVisible(false);
		}

		public void FadeOutOverlay(float duration)
		{
			// Killing the running tween first keeps a fade-in and a fade-out from tweening the
			// same image at once.
			_overlayFadeTween?.Kill();

			_overlayFadeTween = _overlayImage
				.DOFade(0, duration)
				.OnComplete(() =>
				{
					_overlayImage.enabled = false;
					_overlayFadeTween = null;
				});
		}

		public void FadeInOverlay(float duration, Color color)
		{
			_overlayFadeTween?.Kill();

			// With a null texture the RawImage draws as a plain block of the given color; DOColor
			// also tweens alpha, so the OverlayColor's alpha sets how much shows through.
			_overlayImage.texture = null;
			_overlayImage.enabled = true;

			_overlayFadeTween = _overlayImage
				.DOColor(color, duration)
				.OnComplete(() =>
				{
					_overlayFadeTween = null;
				});
		}

		/// <summary>
		/// Order of priority: photo mode cancels first, then an open window; only with nothing open
		/// does the main menu open, and then only while playing or in the overworld outside a
		/// transition.
		/// </summary>
		public void OnMenuButtonPressed(bool usingGamepad)
		{
			if (Main.PhotoMode.Visible)
			{
				OncePerFrame(Main.PhotoMode.ProcessCancel);
				return;
			}

			if (_openWindow != null)
			{
				// With a gamepad, the menu input on Cards or Catalog opens the main menu instead
				// of cancelling them.
				if (usingGamepad && (_openWindow == Cards || _openWindow == Catalog))
				{
					OncePerFrame(MainMenu.Open);
				}
				else
				{
					OncePerFrame(() => _openWindow.ProcessCancel());
				}

				return;
			}

			if (Main.Game.InPlayingState || (Main.Overworld.Active && !Main.Overworld.InTransition))
			{
				OncePerFrame(MainMenu.Open);
			}
		}

		public void OnCancelPressed()
		{
			if (Main.PhotoMode.Visible)
			{
				OncePerFrame(Main.PhotoMode.ProcessCancel);
				return;
			}

			if (_openWindow != null)
			{
				OncePerFrame(() => _openWindow.ProcessCancel());
			}
		}

		/// <summary>
		/// Runs the action unless some action already ran this frame; e.g. if menu and cancel input
		/// both arrive in frame 120, only the first call runs.
		/// </summary>
		void OncePerFrame(Action action)
		{
			var currentFrame = Time.frameCount;
			if (_lastExecutedOncePerFrameAction != currentFrame)
			{
				_lastExecutedOncePerFrameAction = currentFrame;
				action();
			}
		}

        void InitWindow(IWindow window, Button toggleButton = null)
        {
            // need to set the game object active so the window can re-open itself
            window.gameObject.SetActive(true);
            window.SetVisible(false, instant: true);

            if (toggleButton != null)
            {
                // A visible window closes through CloseWindow, which keeps the history; a hidden
                // one opens itself.
                toggleButton.onClick.AddListener(() =>
                {
                    if (window.Visible)
                    {
                        CloseWindow();
                    }
                    else
                    {
                        window.Open();
                    }
                });
            }

            window.Opened += HandleWindowOpened;
            window.Closed += HandleWindowClosed;
        }

		void HandleWindowOpened(IWindow openedWindow)
        {
            _insideWindowOpenedHandler = true;

            if (_openWindow != null)
            {
                if (_openWindow.ReopenWhenOtherWindowClosed)
                {
                    // For example, if the main menu has ReopenWhenOtherWindowClosed set and
                    // Settings opens over it, closing Settings later pops the main menu and
                    // reopens it.
                    _windowHistoryStack.Push(_openWindow);
                }

                // If this Close lands in HandleWindowClosed, the flag set above stops it from
                // fading the overlay out or showing the HUD mid-switch, and the window just pushed
                // is on top, so it is not reopened.
                _openWindow.Close();
            }

            Main.InputHandler.ReleaseHeldItem();

            // Assigned after Close, so a null written by HandleWindowClosed during that call is
            // overwritten.
            _openWindow = openedWindow;

            AnyWindowOpened?.Invoke();

            Main.Game.HideFloatingWidgets(true);
            HUD.SetVisible(false);

            FadeInOverlay(0.3f, openedWindow.OverlayColor);

            _insideWindowOpenedHandler = false;
        }

        void HandleWindowClosed(IWindow window)
        {
            _openWindow = null;

            // The Peek check skips the window that is closing itself, which is the case when
            // HandleWindowOpened has just pushed and then closed it.
            if (_windowHistoryStack.Count > 0 && _windowHistoryStack.Peek() != window)
            {
                _windowHistoryStack.Pop().Open();
            }
            else
            {
                // Only a real close, not a switch between windows, restores the game view: the
                // overlay fades out over 0.3 s and the floating widgets and HUD come back.
                if (!_insideWindowOpenedHandler)
                {
                    AllWindowsClosed?.Invoke();

                    FadeOutOverlay(0.3f);

                    Main.Game.HideFloatingWidgets(false);
                    HUD.SetVisible(true);
                }
            }
        }
    }
}
