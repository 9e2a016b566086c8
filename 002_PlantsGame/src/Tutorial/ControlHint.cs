/*
 * Builds TextMeshPro sprite tags that show which input binding triggers a hint's action, and keeps
 * a tutorial hint label in step with localized text, device changes and rebinding. IconReference
 * holds a serialized action reference. IconSelector picks the keyboard or the gamepad reference
 * for the current device, walks that action's bindings filtered by the device's binding group, and
 * turns each binding display string into a sprite tag. ControlHint owns an IconSelector. In Awake
 * it subscribes to binding and device events on the input handler and to the control-hints option,
 * and it tracks localized-text changes while enabled, with the handlers calling Refresh. Two
 * helpers append sized or vertically offset rich-text segments to a shared builder, separated by
 * two spaces.
 */
using System;
using System.Linq;
using System.Text;
using static PlantsGame.Configs;
using FMODUnity;
using JetBrains.Annotations;
using PlantsGame.Input;
using PlantsGame.PlayerOptions;
using PlantsGame.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Serialization;

namespace PlantsGame.Tutorial 
{
	[Serializable]
	public class IconReference
	{
		[SerializeField] private InputActionReference _action;
		[SerializeField] private TMPro.TMP_SpriteAsset _spriteSheet;
		[SerializeField] private string _spriteName;
		/// <summary>
		/// Hidden from the inspector; when it is set, Build throws instead of producing a tag.
		/// </summary>
		[SerializeField][HideInInspector] private bool _custom;
		
		
		
		private bool ShowSpriteName => _custom && SpriteSheet != null;
		
		
		
		public bool Custom => _custom;
		public string SpriteName => _spriteName;
		public TMPro.TMP_SpriteAsset SpriteSheet => _spriteSheet;
		public InputActionReference Action => _action;

		/// <summary>
		/// For a custom icon this gives sheet name and sprite name joined by a slash, e.g.
		/// "Keyboard/K". Otherwise it gives the action's name, or "None" when the reference or its
		/// action is null.
		/// </summary>
		public string InfoString => _custom ? SpriteSheet?.name + "/" + _spriteName : Action?.action?.name ?? "None";

		
		
		private System.Collections.Generic.IEnumerable<string> SpriteNames()
		{
			if (SpriteSheet != null) 
				foreach (TMPro.TMP_SpriteCharacter character in SpriteSheet.spriteCharacterTable)
					yield return character.name;
		}
	}
	
	
	[Serializable]
	public class IconSelector
	{
		/// <summary>
		/// {0} receives the sprite sheet name and {1} the sprite name within that sheet.
		/// </summary>
		private const string SpriteTag = "<sprite=\"{0}\" name=\"{1}\" tint=1>";
		
		/// Used for keyboard icons and, unless a separate gamepad icon is set, for gamepad icons as well
		[FormerlySerializedAs("_icon")][SerializeField] private IconReference _action;

		[SerializeField] private bool _useSeparateGamepadIcon;
		
		[FormerlySerializedAs("_iconGamepad")][SerializeField] private IconReference _actionGamepad;

		public IconReference Icon => _action;
		
		/// <summary>
		/// Starts at the enum's default value, so calling SetDevice with that same value does not
		/// rebuild; Refresh does.
		/// </summary>
		private ControlDeviceType _deviceType;
		
		/// <summary>
		/// Prefers the keyboard action and falls back to the gamepad action only when a separate
		/// gamepad icon is enabled; otherwise null.
		/// </summary>
		[CanBeNull]
		public InputActionReference AnyIconAction => _action.Action ?? (_useSeparateGamepadIcon ? _actionGamepad.Action : null);
		
		public bool SelectedActionHasHoldInteration { get; private set; }
		public InputAction SelectedAction { get; private set; }
		
		/// <summary>
		/// Null when there is no icon, no action, or no binding that matches the current device's
		/// group.
		/// </summary>
		public string IconString { get; private set; }
		
		
		/// Tag text such as: 
		/// `<sprite="Gamepad" name="DPad-Right" tint=1>`
		/// `<sprite="Keyboard" name="K" tint=1>`
		public static string GetSpriteTagFromBindingString(ControlDeviceType device, string bindingString)
		{
			string sheet;
			string name;
			
			// The mouse-related display strings go to the Mouse sheet and every other string goes
			// to the Keyboard sheet. Unmapped keys are upper-cased, e.g. "k" becomes
			// <sprite="Keyboard" name="K" tint=1>.
			if (device == ControlDeviceType.KeyboardAndMouse)
			{
				sheet = bindingString switch
				{
					"LMB" => "Mouse",
					"RMB" => "Mouse",
					"Scroll Wheel" => "Mouse",
					"Position" => "Mouse",
					_ => "Keyboard"
				};
				
				name = bindingString switch
				{
					" " => "Space",
					"\t" => "Tab",
					"Tab" => "Tab",
					"TAB" => "Tab",
					"/" => "Slash",
					@"\" => "Backslash",
					"*" => "Asterisk",
					"-" => "Minus",
					"+" => "Plus",
					"=" => "Equals",
					"[" => "Bracket-Left",
					"]" => "Bracket-Right",
					"LMB" => "LeftClick",
					"RMB" => "RightClick",
					"Scroll Wheel" => "WheelMove",
					"Position" => "Move",
						
					_ => AlphaNumeric(bindingString)
				};
			}
			else
			{
				// Any device type other than the two gamepads throws. Slash and space spellings
				// and Xbox and DualShock labels collapse to the same position-based names, e.g.
				// "A" and "Cross" both become Button-South. Unmapped strings pass through
				// unchanged.
				sheet = device switch
				{
					ControlDeviceType.GamepadXbox => "Xbox",
					ControlDeviceType.GamepadDualshock => "DualShock4",
					ControlDeviceType.KeyboardAndMouse => throw new ArgumentOutOfRangeException(nameof(device),
						device, null),
					_ => throw new ArgumentOutOfRangeException(nameof(device), device, null)
				};

				/// Only XInput and DualShock4 levels available
				name = bindingString switch
				{
					"D-Pad/Right" => "DPad-Right",
					"D-Pad/Left" => "DPad-Left",
					"D-Pad Right" => "DPad-Right",
					"D-Pad Left" => "DPad-Left",
					"D-Pad/Up" => "DPad-Up",
					"D-Pad/Down" => "DPad-Down",
					"D-Pad Up" => "DPad-Up",
					"D-Pad Down" => "DPad-Down",
					"A" => "Button-South",
					"B" => "Button-East",
					"X" => "Button-West",
					"Y" => "Button-North",
					"Cross" => "Button-South",
					"Circle" => "Button-East",
					"Square" => "Button-West",
					"Triangle" => "Button-North",
					"L1" => "Shoulder-Left",
					"R1" => "Shoulder-Right",
					"LB" => "Shoulder-Left",
					"RB" => "Shoulder-Right",
					"L2" => "Trigger-Left",
					"R2" => "Trigger-Right",
					"LT" => "Trigger-Left",
					"RT" => "Trigger-Right",
					"LS" => "Stick-L",
					"RS" => "Stick-R",
					"L3" => "Stick-L-Press",
					"R3" => "Stick-R-Press",
					"Left Stick Press" => "Stick-L-Press",
					"Right Stick Press" => "Stick-R-Press",
					"RS X" => "Stick-R-LR",
					"RS Y" => "Stick-R-UD",
					"LS X" => "Stick-L-LR",
					"LS Y" => "Stick-L-UD",
					"RS/X" => "Stick-R-LR",
					"RS/Y" => "Stick-R-UD",
					"LS/X" => "Stick-L-LR",
					"LS/Y" => "Stick-L-UD",
						
					_ => NotFound(bindingString)
				};
			}
			
			
			// E.g. GamepadXbox with "LB" yields <sprite="Xbox" name="Shoulder-Left" tint=1>.
			return string.Format(SpriteTag, sheet, name);
		}


		/// <summary>
		/// Rebuilds only on an actual device change, so repeated calls with the same device keep
		/// the cached IconString.
		/// </summary>
		public void SetDevice(ControlDeviceType deviceType)
		{
			if (_deviceType != deviceType)
			{
				_deviceType = deviceType;
				IconString = Build();
			}
		}

		public void Refresh()
		{
			IconString = Build();
		}
		
		private string Build()
		{
			// Reset first so that an early return leaves no stale action behind for
			// HandleBindingChanged to match against.
			SelectedAction = null;
			// The gamepad reference is used only when the device is not keyboard and mouse and the
			// separate-gamepad flag is set; otherwise the shared reference is used.
			IconReference icon = _deviceType != ControlDeviceType.KeyboardAndMouse && _useSeparateGamepadIcon ? _actionGamepad : _action;

			if (icon == null)
				return null;
			
			if (icon.Custom)
				throw new NotImplementedException("Custom Icons for Control Hints have been deprecated");

			SelectedAction = icon.Action?.action;


			SelectedActionHasHoldInteration = false;

			if (SelectedAction == null)
				return null;

			// Only bindings in the current device's binding group contribute tags.
			var bindingMask =
				InputBinding.MaskByGroup(_deviceType == ControlDeviceType.KeyboardAndMouse ? InputHandler.KeyboardAndMouse : InputHandler.Gamepad);
			
			string sprites = null;
			for (int i = 0; i < SelectedAction.bindings.Count; i++)
			{
				InputBinding binding = SelectedAction.bindings[i];
				
				if (!bindingMask.Matches(binding))
					continue;

				// Interactions are left out of the display string so that the lookup tables see
				// only the control name.
				string bindingString = SelectedAction.GetBindingDisplayString(i, InputBinding.DisplayStringOptions.DontIncludeInteractions);
				
				string tag = GetSpriteTagFromBindingString(_deviceType, bindingString);

				sprites = sprites == null ? tag : sprites + " " + tag;
				
				// Substring test on the binding's interactions text; a single matching binding is
				// enough to set the flag.
				if (binding.interactions.Contains("Hold"))
					SelectedActionHasHoldInteration = true;
				
				// A plain binding ends the loop after its single tag, while composite parts keep
				// appending, e.g. four composite parts yield four tags separated by spaces.
				if (!binding.isPartOfComposite)
					break;
			}
			
			return sprites;
		}

		
		private static string AlphaNumeric(string bindingString)
		{
			return bindingString.ToUpper();
		}

		/// <summary>
		/// Unrecognised gamepad strings are used as the sprite name as they are.
		/// </summary>
		private static string NotFound(string other)
		{
			return other;
		}
	}

	public partial class ControlHint : MonoBehaviour
	{
		[SerializeField] private TMPro.TMP_Text _label;

		/// <summary>
		/// Changed through HintLayout, which refreshes only when the value differs.
		/// </summary>
		[HideInInspector][SerializeField] private ControlHintLayout _iconAlignment;
		[SerializeField] private LocalizedString _hintText;

		[FormerlySerializedAs("_hintIcon")]
		[SerializeField] private IconSelector _hintIconSource;

		[Tooltip("Regardless of the device being used currently, show the hint for a connected gamepad.")]
		[FormerlySerializedAs("_alwaysShowGamepadIcon")]
		[SerializeField] private bool _alwaysUseGamepadIcon = false;

		
		
		/// <summary>
		/// Treated as flags: Awake tests the HoldInteractionVisualizer bit.
		/// </summary>
		[SerializeField] private HoldInteractionDisplay _HoldInteractionDisplay = HoldInteractionDisplay.Text;
		
		[SerializeField] private ControlHintVisiblityLevel _visiblityLevel;
		[FormerlySerializedAs("_hideIfTextAndIconEmpty")]
		[SerializeField] private bool _deactivateGameObjectIfEmpty;
		

		private HoldInteractionVisualizer _holdInteractionVisualizer;
		
		public LocalizedString HintText
		{
			get => _hintText;
			// A new value first unsubscribes from the old string. It then clears the shown text
			// when the new value is null or empty, or subscribes when the component is active;
			// inactive hints subscribe later in OnEnable. Assigning the same value only refreshes.
			set
			{
				if (_hintText != value)
				{
					ClearTextChangedHandler();
					_hintText = value;
					
					if (_hintText == null || _hintText.IsEmpty)
						UpdateString(null);
					else if (isActiveAndEnabled)
						RegisterTextChangedHandler();
				}
				else
					Refresh();
			}
		}
		
		public IconSelector HintIcon
		{
			get => _hintIconSource;
			set
			{
				_hintIconSource = value;
				Refresh();
			}
		}
		
		public ControlHintLayout HintLayout
		{
			get => _iconAlignment;
			set
			{
				if (_iconAlignment != value)
				{
					_iconAlignment = value;
					Refresh();
				}
			}
		}

		public TMPro.TMP_Text Label => _label;

		private void Awake()
		{
			// The visualizer is looked up only when that bit is set and otherwise stays null.
			if ((_HoldInteractionDisplay & HoldInteractionDisplay.HoldInteractionVisualizer) > 0)
			{
				_holdInteractionVisualizer = GetComponentInChildren<HoldInteractionVisualizer>();
			}
				
			// Without an input handler the hint never reacts to rebinding or device changes;
			// OnDestroy mirrors this check.
			if (Main.InputHandler != null)
			{
				Main.InputHandler.BindingChanged += HandleBindingChanged;
				Main.InputHandler.InputDeviceChanged += HandleInputDeviceChanged;
			}


			Refresh();
			
			// Hints that are always shown ignore the player's control-hints option.
			if (_visiblityLevel != ControlHintVisiblityLevel.AlwaysShow)
				PlayerOptions.Option.ControlHints.ValueChanged += HandleControlHintsChanged;
		}

		private void OnDestroy()
		{
			if (Main.InputHandler != null)
			{
				Main.InputHandler.BindingChanged -= HandleBindingChanged;
				Main.InputHandler.InputDeviceChanged -= HandleInputDeviceChanged;
			}
			PlayerOptions.Option.ControlHints.ValueChanged -= HandleControlHintsChanged;
		}

		private void HandleBindingChanged(InputAction action)
		{
			// Reacts only when the rebound action is the one currently displayed, rebuilding the
			// icon before the label.
			if (HintIcon?.SelectedAction == action)
			{
				HintIcon.Refresh();
				Refresh();
			}
		}

		private void HandleControlHintsChanged(bool value)
		{
			Refresh();
		}

		/// <summary>
		/// The localized text is listened to only while the component is enabled, which pairs each
		/// subscription with the removal in OnDisable.
		/// </summary>
		protected void OnEnable()
		{
			RegisterTextChangedHandler();
		}

		protected void OnDisable()
		{
			ClearTextChangedHandler();
		}

		private void RegisterTextChangedHandler()
		{
			if (HintText != null)
				HintText.StringChanged += UpdateString;
		}
		private void ClearTextChangedHandler()
		{
			if (HintText != null)
				HintText.StringChanged -= UpdateString;
		}

		

		private void HandleInputDeviceChanged()
		{
			// Re-resolves the localized text on a device change; empty text is skipped.
			if (_hintText != null && !_hintText.IsEmpty)
				_hintText.RefreshString();

			Refresh();
		}

		private void UpdateString(string value)
		{
			// Holds the latest localized hint text; null clears it.
			_localizedHint = value;
			Refresh();
		}

		private string _localizedHint;

		private StringBuilder _builder;

		/// <summary>
		/// The size is a fraction turned into a whole percentage, e.g. 0.8 gives
		/// &lt;size=80%&gt;text&lt;/size&gt;. Null or empty text appends nothing.
		/// </summary>
		private void AppendWithSize(string text, float size)
		{
			if (string.IsNullOrEmpty(text))
				return;
			
			if (_builder.Length > 0)
				_builder.Append("  ");
			
			
			_builder.AppendFormat("<size={0:0.}%>{1}</size>", size * 100f, text);
		}
		
		/// <summary>
		/// The offset is in em with up to two decimals, formatted with the invariant culture so the
		/// decimal separator is a point, e.g. 0.25 gives &lt;voffset=0.25em&gt;.
		/// </summary>
		private void AppendWithVOffset(string text, float offset)
		{
			if (string.IsNullOrEmpty(text))
				return;
			
			if (_builder.Length > 0)
				_builder.Append("  ");
			
			_builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "<voffset={0:0.##}em>{1}</voffset>", offset, text);
		}
	}
}
