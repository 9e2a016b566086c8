/*
 * Drives a rain effect's visuals and sound from two flags. ShowCloud plays or stops the cloud
 * particles. Raining plays or stops the drop particles, and it also creates, starts, fades out and
 * releases a rain sound that follows the object. Both setters act only when the value changes, so
 * repeated assignments never restart the effects.
 */
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Ixbelor.Utils;
using static PlantsGame.Configs;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame.Throwables
{
    public class RainCloud : MonoBehaviour
    {
        public ParticleSystem RainDropParticles;
        public ParticleSystem CloudParticles;

        /// <summary>
        /// Holds a sound instance only between Raining turning on and off; the isValid check skips
        /// the stop when creation did not succeed.
        /// </summary>
        private EventInstance _rainSound;

        /* METHODS *******************************************************************************/
        public bool Raining
        {
            get => _raining;

            set
            {
                if (_raining != value)
                {
                    _raining = value;
                    if (value)
                    {
                        RainDropParticles.Play();

                        if (FMODUtils.TryCreateInstance(Configs.Sound.RainOrbRain, out _rainSound))
                        {
                            // Attaching makes the 3D sound follow the cloud as it moves.
                            RuntimeManager.AttachInstanceToGameObject(_rainSound, transform);
                            _rainSound.start();
                        }
                    }
                    else // !value
                    {
                        RainDropParticles.Stop();

                        if (_rainSound.isValid())
                        {
                            // ALLOWFADEOUT lets the rain tail off before the instance is released.
                            _rainSound.stop(STOP_MODE.ALLOWFADEOUT);
                            _rainSound.release();
                        }
                    }
                }
            }
        }

        public bool ShowCloud
        {
            get => _showCloud;
            set
            {
                if (value != ShowCloud)
                {
                    if (value)
                    {
                        CloudParticles.Play();
                    }
                    else
                    {
                        CloudParticles.Stop();
                    }

                    _showCloud = value;
                }
            }
        }

        private void OnEnable()
        {
            RuntimeManager.PlayOneShotAttached(Configs.Sound.RainOrbCloud, gameObject);
            // A pooled cloud can come back with ShowCloud still set, since OnDisable clears only
            // Raining; this stops those particles, and when the flag is already false the setter
            // does nothing.
            ShowCloud = false;
            Raining = false;
        }

        private void OnDisable()
        {
            Raining = false;
        }

        private bool _showCloud;
        private bool _raining;
    }
}
