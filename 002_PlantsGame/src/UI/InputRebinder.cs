/*
 * Shows one input binding on a button and lets the player rebind it interactively or clear its
 * override. The binding is found from an action reference and a binding id string through
 * ResolveActionAndBinding, which each method calls first. A composite binding is rebound part by
 * part, each completed rebind starting the next part, while a confirm window without buttons acts
 * as the prompt. After a change, InputHandler.OnBindingOverrideChanged is told and RefreshUI
 * redraws the button text and the clear button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PlantsGame.Configs;
using PlantsGame.PlayerOptions;
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class InputRebinder : MonoBehaviour
	{
		/// <summary>
		/// The setters of Action, BindingId and Rebindable redraw the UI right away.
		/// </summary>
		InputActionReference Action
		{
			get => _action;
			set
			{
				_action = value;
				RefreshUI();
			}
		}

		[SerializeField]
		[HideInInspector]
		private InputActionReference _action;

		string BindingId
		{
			get => _bindingId;
			set
			{
				_bindingId = value;
				RefreshUI();
			}
		}

		[SerializeField]
		[HideInInspector]
		private string _bindingId;

		[FormerlySerializedAs("Label"), SerializeField]
		private TMPro.TMP_Text _label;
		[FormerlySerializedAs("ActionButton"), SerializeField]
		private Button _actionButton;
		[FormerlySerializedAs("ClearButton"), SerializeField]
		private Button _clearButton;

		public bool Rebindable
		{
			get => _rebindable;
			set
			{
				_rebindable = value;
				RefreshUI();
			}
		}

		[SerializeField]
		[HideInInspector]
		private bool _rebindable;

		private InputActionRebindingExtensions.RebindingOperation _rebindOperation;

		void Awake()
		{
			_clearButton?.onClick.AddListener(ResetToDefault);

			if (!ResolveActionAndBinding(out var action, out _))
			{
				// With no valid binding the row cannot rebind; the setter's RefreshUI also hides
				// the clear button.
				Rebindable = false;
				return;
			}

			// Clears existing listeners so that the rebind handler is the only one attached.
			_actionButton.onClick.RemoveAllListeners();
			_actionButton.onClick.AddListener(StartInteractiveRebind);

			RefreshUI();
		}

		public void RefreshUI()
		{
			if (!ResolveActionAndBinding(out var action, out int bindingIndex))
			{
				_clearButton.gameObject.SetActive(false);
				return;
			}

			string displayString = GetBindingDisplayString(action, bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions, allowSprite: true);
			_actionButton.GetComponentInChildren<TMPro.TMP_Text>().text = displayString;

			_actionButton.interactable = _rebindable;

			InputBinding binding = action.bindings[bindingIndex];
			// For a composite, an override counts if the composite entry or any of its parts has
			// one; e.g. a composite with only one part rebound still shows the clear button.
			var hasBindingSet = binding.overridePath != null || (binding.isComposite && CompositePartBindings(action, bindingIndex).Any(b => b.overridePath != null));
			_clearButton?.gameObject.SetActive(_rebindable && hasBindingSet);
		}

		/// <summary>
		/// Removes any overrides (restoring defaults)
		/// </summary>
		void ResetToDefault()
		{
			if (!ResolveActionAndBinding(out var action, out int bindingIndex))
			{
				return;
			}

			// For a composite, the parts after it are cleared, not the composite entry itself;
			// e.g. a composite at index 2 with parts at 3 to 6 loses the overrides at 3, 4, 5 and
			// 6, and the loop stops at the first entry that is not a part.
			if (action.bindings[bindingIndex].isComposite)
			{
				// remove overrided bindings for the whole composite
				for (var i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; ++i)
				{
					action.RemoveBindingOverride(i);
				}
			}
			else
			{
				action.RemoveBindingOverride(bindingIndex);
			}

			Main.InputHandler.OnBindingOverrideChanged(action);

			// Gives focus back to the action button, so gamepad navigation continues from this
			// row.
			EventSystem.current.SetSelectedGameObject(_actionButton.gameObject);

			RefreshUI();
		}

		static string GetBindingDisplayString(InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default,
			bool allowSprite = false)
		{
			var bindingString = action.GetBindingDisplayString(bindingIndex, options);

			// weird special case here for the space key
			if (bindingString == " ")
			{
				return "SPACE";
			}

			// Upper-casing comes before the replacements, so the words and sprite names put in
			// keep their case.
			bindingString = bindingString.ToUpper();
			bindingString = bindingString.Replace("\t", "Tab");
			// The control characters \x1c to \x1f become TextMesh Pro arrow sprites, or plain
			// words when sprites are not allowed.
			bindingString = bindingString.Replace("\x1c", allowSprite ? "<size=130%><sprite=\"KeyBoard\" tint=1 name=\"ArrowLeft\"></size>" : "Left Arrow");
			bindingString = bindingString.Replace("\x1d", allowSprite ? "<size=130%><sprite=\"KeyBoard\" tint=1 name=\"ArrowRight\"></size>" : "Right Arrow");
			bindingString = bindingString.Replace("\x1e", allowSprite ? "<size=130%><sprite=\"KeyBoard\" tint=1 name=\"ArrowDown\"></size>" : "Down Arrow");
			bindingString = bindingString.Replace("\x1f", allowSprite ? "<size=130%><sprite=\"KeyBoard\" tint=1 name=\"ArrowUp\"></size>" : "Up Arrow");

			return bindingString;
		}

		bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
		{
			bindingIndex = -1;

			action = Action?.action;

			if (action == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(_bindingId))
			{
				return false;
			}

			// look up binding index
			var bindingId = new Guid(_bindingId);
			// _bindingId must parse as a GUID, since new Guid throws on any other non-empty
			// string; an id missing from the action is logged and treated as unresolved.
			bindingIndex = action.bindings.IndexOf(x => x.id == bindingId);
			if (bindingIndex == -1)
			{
				Debug.LogError($"Cannot find binding with ID '{bindingId}' on '{action}'", this);
				return false;
			}

			return true;
		}

		void StartInteractiveRebind()
		{
			// Only one rebind runs at a time, and presses while one is pending are ignored.
			if (_rebindOperation != null)
			{
				return;
			}

			if (!ResolveActionAndBinding(out var action, out var bindingIndex))
			{
				return;
			}

			if (action.bindings[bindingIndex].isComposite)
			{
				var nextBindingIndex = bindingIndex + 1;
				if (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
				{
					// A composite starts at its first part and chains through the rest.
					PerformInteractiveRebind(action, nextBindingIndex, allCompositeParts: true);
				}
			}
			else
			{
				PerformInteractiveRebind(action, bindingIndex);
			}
		}

		/// <summary>
		/// Lazily yields the entries directly after the composite, stopping at the first one that
		/// is not part of a composite.
		/// </summary>
		IEnumerable<InputBinding> CompositePartBindings(InputAction action, int bindingIndex)
		{
			for (var i = bindingIndex + 1; i < action.bindings.Count && action.bindings[i].isPartOfComposite; i++)
				yield return action.bindings[i];
		}

		void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
		{
			_rebindOperation?.Cancel();

			// The action stays disabled while waiting for input, and CleanUp enables it again on
			// cancel or completion.
			action.Disable();

			void CleanUp()
			{
				_rebindOperation?.Dispose();
				// Nulling the field lets StartInteractiveRebind accept the next press.
				_rebindOperation = null;

				action.Enable();
				EventSystem.current.SetSelectedGameObject(_actionButton.gameObject);
			}

			string oldValue = _label.text;
			string newValue = GetBindingDisplayString(action, bindingIndex, InputBinding.DisplayStringOptions.DontIncludeInteractions, allowSprite: true);
			// The row's label text and the binding's current display string fill OldValue and
			// NewValue in the rebind prompt.
			Strings.Rebind.Arguments = new object[] { new {OldValue = oldValue, NewValue = newValue} };

			Main.UI.ConfirmWindow.ShowWithoutButtons(Strings.RebindHeader, Strings.Rebind);

			_rebindOperation = action.PerformInteractiveRebinding(bindingIndex)
				.WithCancelingThrough("*/{Cancel}")
				.OnCancel(operation =>
				{
					Main.UI.ConfirmWindow.Close();

					CleanUp();
					RefreshUI();
				})
				.OnComplete(operation =>
				{
					Main.UI.ConfirmWindow.Close();

					CleanUp();
					RefreshUI();

					Main.InputHandler.OnBindingOverrideChanged(action);

					// CleanUp has already nulled _rebindOperation, so the call for the next part
					// cancels nothing; e.g. parts at 3 to 6 are rebound in turn, and the chain
					// ends when index 7 is not a part.
					if (allCompositeParts)
					{
						var nextBindingIndex = bindingIndex + 1;
						if (nextBindingIndex < action.bindings.Count && action.bindings[nextBindingIndex].isPartOfComposite)
						{
							PerformInteractiveRebind(action, nextBindingIndex, true);
						}
					}
				});

			_rebindOperation.Start();
		}
	}
}
