/*
 * A pooled cloud that eases toward TargetPosition every frame. While it stays active, it gives one
 * unit of energy every 0.75 seconds to the closest growable plant within radius 3, and raises
 * GaveEnergyToPlants so the owning orb can drain its charge. Its looping rain sound is created
 * inside the coroutine and stopped and released in OnDisable.
 */
using System;
using System.Collections.Generic;
using FMOD.Studio;
using MEC;
using Ixbelor.Utils;
using UnityEngine;
using STOP_MODE = FMOD.Studio.STOP_MODE;

namespace PlantsGame
{
	public class RainCloud : MonoBehaviour
	{
		public ParticleSystem RainDropParticles;
		private EventInstance _rainSound;
		private CoroutineHandle _cloudBehaviour;
		public Vector3 TargetPosition { get; set; }
		public event Action<float> GaveEnergyToPlants;

		private void Update()
		{
			// The cloud moves 10% of the remaining distance each frame, so its speed depends on
			// frame rate. For example, 10 units away becomes 9 after one frame.
			transform.position = Vector3.LerpUnclamped(transform.position, TargetPosition, 0.1f);
		}

		private void OnEnable()
		{
			// A new cycle starts on each enable, which matters for pooled clouds that are reused;
			// the cycle of an earlier use ends in OnDisable.
			_cloudBehaviour = Timing.RunCoroutine(CloudBehaviour());
		}

		private void OnDisable()
		{
			Timing.KillCoroutines(_cloudBehaviour);
			if (_rainSound.isValid())
			{
				_rainSound.stop(STOP_MODE.ALLOWFADEOUT);
				_rainSound.release();
			}
		}

		private IEnumerator<float> CloudBehaviour()
		{
			FMODUnity.RuntimeManager.PlayOneShotAttached(Configs.Sound.RainOrbCloud, gameObject);
			RainDropParticles.gameObject.SetActive(false);
			yield return Timing.WaitForSeconds(0.75f);
			RainDropParticles.gameObject.SetActive(true);
			// The check stops before the rain sound is created if the object went inactive during
			// the wait.
			if (!gameObject.activeInHierarchy) yield break;
			if (FMODUtils.TryCreateInstance(Configs.Sound.RainOrbRain, out _rainSound))
			{
				FMODUnity.RuntimeManager.AttachInstanceToGameObject(_rainSound, transform);
				_rainSound.start();
			}

			while (gameObject != null && gameObject.activeInHierarchy)
			{
				float energyAmount = 1f;
				Game.Main.GiveEnergyToPlants(
					energyAmount, transform.position, 3f, AddEnergyToPlantsMode.ClosestGrowable);
				GaveEnergyToPlants?.Invoke(energyAmount);
				yield return Timing.WaitForSeconds(0.75f);
			}
		}
	}
}
