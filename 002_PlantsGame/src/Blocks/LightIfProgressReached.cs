/*
 * Switches a light, its volumetric beam, dust particles and a material swap together, saving and
 * loading only the on/off state. Turning it off starts one polling coroutine that checks once a
 * second and turns it back on once the level is playable, the game is in play and progress reaches
 * RequiredProgress. _lightOn starts true, so the first SetLight(false), from Reset or Load, is
 * what actually switches everything off and starts the polling.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Levels;
using PlantsGame.Saving;
using UnityEngine;
using VLB;

namespace PlantsGame.Blocks
{
    public class LightIfProgressReached : MonoBehaviour, IStatefulLevelObject
    {
        /// <summary>
        /// Starts true because the component assumes its parts begin switched on; repeated calls
        /// with the same value do nothing in SetLight.
        /// </summary>
        private bool _lightOn = true;
        private LevelContainer _levelContainer;
        private Light _light;
        private VolumetricLightBeam _lightBeam;
        private VolumetricDustParticles _dustParticles;
        private CoroutineHandle _handle;
        
        [Percentage]
        public float RequiredProgress;

        public MeshRenderer MaterialReplaceTarget;
        public Material OriginalMaterial;
        public Material ReplaceWithMaterial;

        void Awake()
        {
            _levelContainer = GetComponentInParent<LevelContainer>();

            // A disabled Light would contradict the initial on state, so setup stops here; the
            // Light may sit on a child, while the beam and particles are looked up only on this
            // object.
            if (GameObjectUtils.TryGetComponentInChildren(this, out _light) && !_light.enabled)
            {
                throw new Exception("LightIfProgressReached is attached to a disabled Light component, this is not supported. Remove the Light component or Enable it.");
            }

            if (TryGetComponent(out _lightBeam) && _lightBeam.intensityModeAdvanced)
            {
                throw new Exception("LightIfProgressReached does not work with Volumetric Light Beam Advanced Intensity Mode");
            }

            TryGetComponent(out _dustParticles);
        }

        public void SetLight(bool on, bool instant = false)
        {
            if (_lightOn != on)
            {
                _lightOn = on;
                if (_lightOn)
                {
                    if (_light)
                    {
                        _light.enabled = true;
                        if (!instant)
                        {
                            // The target intensity is captured before zeroing, then tweened back
                            // to over half a second.
                            var lightIntensity = _light.intensity;
                            _light.intensity = 0;
                            _light.DOIntensity(lightIntensity, 0.5f).SetEase(Ease.InBounce);
                        }
                    }

                    if (_lightBeam)
                    {
                        _lightBeam.enabled = true;
                        if (!instant)
                        {
                            var intensity = _lightBeam.intensityGlobal;
                            _lightBeam.intensityGlobal = 0;
                            // Change tracking stays on only while the tween runs, so the beam
                            // follows the intensity as it changes, and is switched off again on
                            // completion.
                            _lightBeam.trackChangesDuringPlaytime = true;
                            DOTween.To(() => _lightBeam.intensityGlobal, i => _lightBeam.intensityGlobal = i, intensity, 1.5f)
                                   .SetEase(Ease.InBounce)
                                   .OnComplete(() => _lightBeam.trackChangesDuringPlaytime = false);
                        }
                    }

                    if (_dustParticles)
                    {
                        _dustParticles.enabled = true;
                    }

                    if (MaterialReplaceTarget)
                    {
                        ReplaceMaterial(MaterialReplaceTarget, OriginalMaterial, ReplaceWithMaterial);
                    }

                    // The one-shot sound is played only for an animated switch-on.
                    if (!instant)
                    {
                        RuntimeManager.PlayOneShotAttached(Configs.Sound.LightOn, gameObject); 
                    }
                }
                else
                {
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
                
                    if (MaterialReplaceTarget)
                    {
                        ReplaceMaterial(MaterialReplaceTarget, ReplaceWithMaterial, OriginalMaterial);
                    }

                    // Overwrite replaces any poll already stored in _handle, so at most one check
                    // runs per instance; SlowUpdate runs it outside the normal update loop.
                    _handle = Timing.RunCoroutineSingleton(CheckIfShouldLight(), _handle, Segment.SlowUpdate, SingletonBehavior.Overwrite);
                }
            }
        }

        /// <summary>
        /// Turns the light off and thereby restarts the progress polling.
        /// </summary>
        public void Reset()
        {
            SetLight(false);
        }

        /// <summary>
        /// The id is fixed at 0 and assignments are ignored.
        /// </summary>
        public uint ObjectId { get => 0; set { } }
        public void Load(IStatefulLevelObjectData data)
        {
            // instant is left false here, so a loaded on state fades in and plays its sound.
            SetLight(data.LightOn);
        }

        public IStatefulLevelObjectData Save()
        {
            // Only the light state varies; the id and the seed-container state are fixed values.
            return new StatefulLevelObjectData(0, _lightOn, SeedContainerState.Closed);
        }

        private static void ReplaceMaterial(Renderer meshRenderer, Material original, Material replaceWith)
        {
            // sharedMaterials returns an array, so the edited array must be assigned back for the
            // swap to take effect.
            var materials = meshRenderer.sharedMaterials;
            for (var index = 0; index < materials.Length; index++)
            {
                if (materials[index] == original)
                {
                    materials[index] = replaceWith;
                }
            }

            meshRenderer.sharedMaterials = materials;
        }

        private IEnumerator<float> CheckIfShouldLight()
        {
            // The loop ends once the object is destroyed or disabled, or once the light has been
            // turned on elsewhere; a new poll starts only with the next SetLight(false).
            while (this != null && gameObject != null && enabled && !_lightOn)
            {
                // Waits before the first check, so the light turns on at the earliest one second
                // after switching off.
                yield return Timing.WaitForSeconds(1f);
                if (_levelContainer != null && _levelContainer.InPlayableArea && Main.Game.InPlayingState && Main.Game.LevelProgress >= RequiredProgress)
                {
                    SetLight(true);
                    break;
                }
            }
        }

        /// <summary>
        /// Forwards the interface's name member to the Unity object name.
        /// </summary>
        string IStatefulLevelObject.name => name;
    }
}
