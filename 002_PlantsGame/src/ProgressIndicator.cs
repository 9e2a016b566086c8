/*
 * Drives a ring-shaped progress meter. ActualProgress clamps each new value and animates the
 * visible fill through one MEC coroutine, which is replaced whenever a new animation starts.
 * DisplayedProgress maps that fill onto the outer and glow ring materials. Reaching 1 plays a
 * completion sequence that drains the ring and lights the airplane tube, and ShowFailed drains it
 * and lights the restart tube. A click then advances or restarts through Game.Main, depending on
 * its win state. Awake must run before any progress change, because it copies the materials that
 * DisplayedProgress writes to.
 */
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Input;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame
{
	public sealed class ProgressIndicator : MonoBehaviour, IVisibilityToggle, IPointerClickHandler
	{
		public NeonTube Airplane;
		public NeonTube Restart;
		public MeshRenderer RingOuter;
		public MeshRenderer RingGlow;
		public PulseRenderer Pulse;

		private float _actualProgress;
		private float _displayedProgress;
		private FloatingOnScreen _floater;
		private float _allowProgressDecreaseStartingAt;
		private float _lastLeafTurnedOn;
		private Material _neonRingMaterial;
		private Material _ringGlowMaterial;
		private CoroutineHandle _tweenProgressHandle;
		private GameConfig _gameConfig;
		private static readonly int _Fill = Shader.PropertyToID("_Fill");

		public float LastProgressIncrease { get; private set; }

		public float ActualProgress
		{
			get => _actualProgress;
			set
			{
				value = Mathf.Clamp01(value);
				// Setting the same clamped value again returns here, so writing 1 twice starts
				// only one completion sequence.
				if (value == _actualProgress) return;

				// Increases animate at once and stamp LastProgressIncrease. A decrease is only
				// shown within 10 seconds of AllowProgressDecrease.
				if (value > DisplayedProgress)
				{
					LastProgressIncrease = Time.time;
					_actualProgress = value;
					TweenProgress(value, 0.2f);
				}
				else if (value < DisplayedProgress && Time.time - _allowProgressDecreaseStartingAt < 10f)
				{
					TweenProgress(value, 0.2f);
				}

				if (value >= 1.0f)
				{
					Timing.RunCoroutine(ProgressComplete());
				}

				_actualProgress = value;
			}
		}

		private float DisplayedProgress
		{
			get => _displayedProgress;
			set
			{
				if (_displayedProgress != value)
				{
					// Values strictly between 0 and 1 are squeezed into 0.075..0.925, and the glow
					// runs 0.05 ahead. For example, 0.25 becomes 0.075 + 0.85 × 0.25 = 0.2875,
					// with the glow at 0.3375. Exactly 0 and 1 are written unchanged, so the ring
					// can show fully empty or fully full.
					if (value > 0f && value < 1f)
					{
						var fill = value;
						fill = Mathf.Lerp(0.075f, 0.925f, fill);
						_neonRingMaterial.SetFloat(_Fill, fill);
						_ringGlowMaterial.SetFloat(_Fill, Mathf.Min(1f, fill + 0.05f));
					}
					else
					{
						_neonRingMaterial.SetFloat(_Fill, value);
						_ringGlowMaterial.SetFloat(_Fill, value);
					}

					_displayedProgress = value;
				}
			}
		}

		private void TweenProgress(float targetProgress, float duration)
		{
			// Overwrite kills any running tween. The new tween starts from whatever
			// DisplayedProgress the old one reached, so there is no jump.
			_tweenProgressHandle = Timing.RunCoroutineSingleton(
				TweenProgressCoroutine(targetProgress, duration), _tweenProgressHandle, SingletonBehavior.Overwrite);
		}

		private IEnumerator<float> TweenProgressCoroutine(float targetProgress, float duration)
		{
			var begin = DisplayedProgress;
			for (var t = 0.0f; t < duration; t += Time.deltaTime)
			{
				var f = t / duration;
				DisplayedProgress = Mathf.Lerp(begin, targetProgress, f);
				yield return Timing.WaitForOneFrame;
			}

			// The loop can stop short of f = 1, so the target is assigned exactly at the end.
			DisplayedProgress = targetProgress;
		}

		public bool Visible
		{
			get => _floater.Visible;
			set => _floater.Visible = value;
		}

		public bool TemporarilyHidden
		{
			get => _floater.TemporarilyHidden;
			set => _floater.TemporarilyHidden = value;
		}

		private void Awake()
		{
			_gameConfig = Configs.Game;
			_floater = GetComponent<FloatingOnScreen>();
			// Reading Renderer.material gives this renderer its own material copy, so fill changes
			// do not affect other objects that share the asset.
			_neonRingMaterial = RingOuter.material;
			RingOuter.material = _neonRingMaterial;
			RingGlow.material = _ringGlowMaterial = RingGlow.material;
			// The setter skips unchanged values, so the field is seeded with 1 to force writing 0
			// into both materials.
			_displayedProgress = 1;
			DisplayedProgress = 0;
		}

		public void OnPointerDown(PointerData pointerData)
		{
		}

		public void OnPointerUp(PointerData pointerData)
		{
		}

		public void SetVisibilityImmediate(bool visible)
		{
			_floater.SetVisibilityImmediate(visible);
		}

		public void ShowFailed()
		{
			RuntimeManager.PlayOneShot(Configs.Sound.ProgressIndicatorFailTriggered);
			TweenProgress(0f, 0.85f);
			// The restart tube blinks at 0.75 s, slightly before the 0.85 s drain finishes.
			Timing.CallDelayed(0.75f, () =>
			{
				Restart.BlinkOn();
				RuntimeManager.PlayOneShot(Configs.Sound.ProgressIndicatorFailComplete);
			});
		}

		public void AllowProgressDecrease()
		{
			// ActualProgress compares Time.time against this stamp, so decreases are shown only
			// for 10 seconds after this call.
			_allowProgressDecreaseStartingAt = Time.time;
		}

		public void Reset()
		{
			Airplane.Lit = false;
			Restart.Lit = false;
			// Both values are written directly with no tween, so the ring empties at once.
			_actualProgress = DisplayedProgress = 0f;
		}

		/// <summary>
		/// Animation to run when the progress indicator is completed
		/// </summary>
		private IEnumerator<float> ProgressComplete()
		{
			// The 0.5 s wait lets the 0.2 s fill tween reach full before the drain starts. The
			// second wait matches the 0.65 s drain, so the airplane lights only once the ring is
			// empty.
			yield return Timing.WaitForSeconds(0.5f);
			RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressIndicatorFull, gameObject);
			Pulse.Pulse(0.4f);
			TweenProgress(0f, 0.65f);
			yield return Timing.WaitForSeconds(0.65f);
			RuntimeManager.PlayOneShotAttached(
				Configs.Sound.ProgressIndicatorAirplaneLightUp, gameObject);
			Pulse.Pulse(0.4f);
			Airplane.FadeOn();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Clicks in any other win state do nothing.
			if (Game.Main.WinState == LevelWinState.CanAdvance)
			{
				Airplane.BlinkOff();
				Pulse.Pulse(0.4f);
				RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressIndicatorClicked, gameObject);
				// Delay, so that the click sound can fully play, and the animation can finish.
				Timing.CallDelayed(_gameConfig.ProgressIndicatorClickDelay, () => { Game.Main.AdvanceToNextStage(); });
			}
			else if (Game.Main.WinState == LevelWinState.Failed)
			{
				Restart.BlinkOff();
				Pulse.Pulse(0.4f);
				RuntimeManager.PlayOneShotAttached(Configs.Sound.ProgressIndicatorClicked, gameObject);
				Game.Main.RestartLevel();
			}
		}
	}
}
