/*
 * Switches on an optional Light, volumetric beam and dust particles on the same object once the
 * enclosing level has focus, the game is idle and level progress reaches RequiredProgress. As an
 * ISimpleState, a LevelContainer above it can collect it and call Reset, Save and Load. Setting
 * the state to Off disables the effects and starts a coroutine that checks once a second; when the
 * conditions hold it switches to On, fading the light and beam in over 1.5 seconds with a bouncing
 * ease. The saved integer is the LightState value.
 */
using System.Collections.Generic;
using DG.Tweening;
using MEC;
using UnityEngine;
using VLB;

namespace PlantsGame
{
	public class LightIfProgressReached : MonoBehaviour, ISimpleState
	{
		[Range(0, 1)]
		public float RequiredProgress;

		private LevelContainer _levelContainer;
		private Light _light;
		private VolumetricLightBeam _lightBeam;
		private VolumetricDustParticles _dustParticles;

		private LightState _state;
		private CoroutineHandle _handle;

		private LightState State
		{
			get => _state;
			set
			{
				_state = value;

				switch (value)
				{
					case LightState.Off:
						if (_light)
						{
							_light.enabled = false;
						}

						if (_lightBeam)
						{
							_lightBeam.enabled = false;
						}

						if (_dustParticles)
						{
							_dustParticles.enabled = false;
						}

						// Overwrite replaces any check coroutine still held in _handle, so
						// repeated resets keep one checker running.
						_handle = Timing.RunCoroutineSingleton(CheckIfShouldLight(), _handle, Segment.SlowUpdate,
							SingletonBehavior.Overwrite);
						break;
					case LightState.On:
						if (_light)
						{
							// The authored intensity is read before zeroing so the tween climbs
							// back to it.
							var originalIntensity = _light.intensity;
							_light.enabled = true;
							_light.intensity = 0;
							_light.DOIntensity(originalIntensity, 1.5f).SetEase(Ease.InBounce);
						}

						if (_lightBeam)
						{
							var originalIntensity = _lightBeam.intensityGlobal;
							_lightBeam.intensityGlobal = 0;
							// Lets the beam follow the tweened intensity while fading; switched
							// off again once the fade completes.
							_lightBeam.trackChangesDuringPlaytime = true;
							_lightBeam.enabled = true;
							DOTween.To(
									() => _lightBeam.intensityGlobal,
									i => _lightBeam.intensityGlobal = i,
									originalIntensity,
									1.5f)
								.SetEase(Ease.InBounce)
								.OnComplete(() => _lightBeam.trackChangesDuringPlaytime = false);
						}

						if (_dustParticles)
						{
							_dustParticles.enabled = true;
						}

						break;
					default:
						// Loading an integer outside the enum lands here and throws.
						throw new System.ArgumentOutOfRangeException(nameof(value), value, null);
				}
			}
		}

		private void Awake()
		{
			_levelContainer = GetComponentInParent<LevelContainer>();
			if (TryGetComponent(out _light))
			{
				if (!_light.enabled)
				{
					throw new System.Exception("LightIfProgressReached is attached to a disabled Light component, " +
					                           "this is not supported. Remove the Light component or Enable it.");
				}
			}

			if (TryGetComponent(out _lightBeam))
			{
				// The fade only drives intensityGlobal, so advanced intensity mode is refused.
				if (_lightBeam.intensityModeAdvanced)
				{
					throw new System.Exception("LightIfProgressReached does not work with Volumetric Light Beam " +
					                           "Advanced Intensity Mode");
				}
			}

			TryGetComponent(out _dustParticles);
		}

		public void Reset()
		{
			State = LightState.Off;
		}

		public int Save()
		{
			return (int)State;
		}

		public void Load(int state)
		{
			State = (LightState)state;
		}

		private IEnumerator<float> CheckIfShouldLight()
		{
			// Stops once the component is destroyed or disabled, or the state leaves Off; the
			// one-second wait comes before each check.
			while (this != null && gameObject != null && enabled && State == LightState.Off)
			{
				yield return Timing.WaitForSeconds(1);
				if (_levelContainer != null && _levelContainer.HasFocus &&
				    _levelContainer.Game.State == GameState.Idle &&
				    _levelContainer.Game.LevelProgress >= RequiredProgress)
				{
					State = LightState.On;
					break;
				}
			}
		}

		private enum LightState
		{
			Off,
			On,
		}
	}
}
