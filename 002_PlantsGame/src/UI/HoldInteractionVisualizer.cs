/*
 * Draws a circular progress ring while a hold input is pressed. It listens to an input action's
 * started, performed and canceled callbacks. A start from a HoldInteraction sweeps the fill disc
 * through a full turn over the hold duration, and performing or cancelling unwinds the disc and
 * hides it. _handle keeps a single MEC coroutine running at a time.
 */
using MEC;
using Shapes;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.Serialization;

namespace PlantsGame.UI
{
	public class HoldInteractionVisualizer : MonoBehaviour
	{
		/// <summary>
		/// The sweep runs from -90° to -450°, which is exactly one full turn.
		/// </summary>
		const float StartAngle = -90f * Mathf.Deg2Rad;
		const float EndAngle = -450f * Mathf.Deg2Rad;

		[FormerlySerializedAs("_disc"), SerializeField]
		private Disc _discFill;
		[SerializeField]
		private Disc _discThin;

		[SerializeField]
		private InputActionReference _actionReference;

		private CoroutineHandle _handle;

		private InputAction _action;
		/// <summary>
		/// Changing the action moves the three subscriptions from the old action to the new one.
		/// </summary>
		public InputAction Action
		{
			get => _action;
			set
			{
				if (_action != value)
				{
					Unsubscribe();
					_action = value;
					Subscribe();
				}
			}
		}

		private void Subscribe()
		{
			// Nothing is subscribed while the component is disabled; OnEnable subscribes later.
			if (_action != null && isActiveAndEnabled)
			{
				_action.started += StartFill;
				_action.performed += StopFill;
				_action.canceled += StopFill;
			}
		}

		private void Unsubscribe()
		{
			if (_action != null)
			{
				_action.started -= StartFill;
				_action.performed -= StopFill;
				_action.canceled -= StopFill;
			}
		}

		void Awake()
		{
			if (_actionReference?.action != null)
			{
				// Assigned to the field directly, so subscribing waits for OnEnable.
				_action = _actionReference.action;
			}
			
			// The thin ring matches the fill's radius at a third of its thickness.
			_discThin.Radius = _discFill.Radius;
			_discThin.Thickness = _discFill.Thickness / 3;

			_discFill.enabled = false;
			_discFill.AngRadiansEnd = StartAngle;
		}

		private void OnEnable()
		{
			_discFill.AngRadiansEnd = StartAngle;
			_discFill.enabled = false;

			Subscribe();
		}

		private void OnDisable()
		{
			Unsubscribe();
		}

		void StartFill(InputAction.CallbackContext context)
		{
			Timing.KillCoroutines(_handle);

			// Only hold interactions draw; any other start just stops the current animation.
			if (context.interaction is HoldInteraction interaction)
			{
				float duration = interaction.duration;
				if (duration <= 0)
				{
					// A zero or negative hold duration falls back to the Input System's default
					// hold time.
					duration = InputSystem.settings.defaultHoldTime;
				}

				_handle = Timing.RunCoroutine(FillCoroutine(duration));
			}
		}

		System.Collections.Generic.IEnumerator<float> FillCoroutine(float duration)
		{
			_discFill.enabled = true;

			var startTime = Time.time;
			for (float passed = 0; passed <= duration;)
			{
				// For example, with a duration of 0.4 s and 0.2 s passed, t = 0.5 and the end
				// angle is -270°.
				float t = passed / duration;

				_discFill.AngRadiansEnd = Mathf.LerpUnclamped(StartAngle, EndAngle, t);

				// In MEC, yielding float.NegativeInfinity waits one frame.
				yield return float.NegativeInfinity;

				passed = Time.time - startTime;
			}
		}

		void StopFill(InputAction.CallbackContext context)
		{
			Timing.KillCoroutines(_handle);
			_handle = Timing.RunCoroutine(UnFillCoroutine());
		}

		System.Collections.Generic.IEnumerator<float> UnFillCoroutine()
		{
			// Unfilling rewinds at one full turn per second from the current fraction, so a
			// half-filled ring takes 0.5 s whatever the hold duration was.
			var current = Mathf.InverseLerp(StartAngle, EndAngle, _discFill.AngRadiansEnd);

			while (current > 0)
			{
				current -= Time.deltaTime;

				_discFill.AngRadiansEnd = Mathf.LerpUnclamped(StartAngle, EndAngle, current);

				yield return float.NegativeInfinity;
			}

			_discFill.enabled = false;
		}
	}
}
