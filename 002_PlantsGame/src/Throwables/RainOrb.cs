/*
 * Pours a throwable's stored energy onto plants as rain. While the orb is used with a valid aim,
 * OnUse starts a single coroutine and eases the cloud toward the reticle each frame. The coroutine
 * fetches a pooled RainCloud at the reticle, shows it and waits 0.65 seconds. It then hands out
 * energy in chunks each configured interval until _raining is cleared or the energy runs out.
 * Stopping only clears _raining, and the coroutine winds the cloud down and returns it to its pool
 * ten seconds later; an emptied orb pops and returns itself to its pool.
 */
using System.Collections.Generic;
using FMODUnity;
using MEC;
using Ixbelor;
using Ixbelor.Utils;
using PlantsGame.Saving;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame.Throwables
{
    public class RainOrb : Throwable
    {
        public override bool CanHover => CanGrab;
        /// <summary>
        /// Replaces the base rule: an orb can be picked up while in the clump or once fully
        /// charged.
        /// </summary>
        public override bool CanGrab => InClump || IncubationProgress >= 1f;

        public override float IncubationProgress
        {
            // Progress is energy as a fraction of EnergyCost; with 600, Energy 300 reads 0.5, and
            // setting 0.501 stores CeilToInt(300.6) = 301.
            get => (float)Energy / Definition.EnergyCost;
            set => Energy = Mathf.CeilToInt(value * Definition.EnergyCost);
        }

        public override int Energy
        {
            get => _energy;
            set
            {
                _energy = value;
                // Keeps the water level in step with the charge, e.g. 150 of 600 fills to 0.25.
                _waterVolume.FillLevel = (float)value / Definition.EnergyCost;
            }
        }

        public override void Awake()
        {
            base.Awake();
            _gameConfig = Configs.Game;
            _waterVolume = GetComponent<WaterVolume>();
        }

        private void OnEnable()
        {
            // Pooled orbs are reused, so the previous life's cloud and coroutine handle are
            // dropped and the orb starts full and at unit scale.
            _cloudCoroutineHandle = default;
            _rainCloud = null;
            Energy = Definition.EnergyCost;
            transform.localScale = Vector3.one;
        }

        private void OnDisable()
        {
            if (Main.Game.IsQuitting)
            {
                return;
            }

            Using = false;
            StopRain();

            // When the orb goes away mid-rain, the coroutine is killed and the cloud is stopped
            // and passed to ReleaseAfter with the same ten-second delay the coroutine would have
            // used.
            if (_rainCloud != null)
            {
                Timing.KillCoroutines(_cloudCoroutineHandle);
                _rainCloud.Raining = false;
                _rainCloud.ShowCloud = false;
                Pools.RainCloud.ReleaseAfter(_rainCloud, 10f);
                _rainCloud = null;
            }
        }


        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent)
        {
            return GetInstance(position, rotation, parent, null);
        }

        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent,
            IClumpItemData data)
        {
            RainOrb rainOrb = Pools.RainOrb.Get();
            Transform t = rainOrb.transform;
            t.SetParent(parent);
            t.position = position;
            t.rotation = rotation;
            if (data != null)
            {
                rainOrb.Energy = data.Energy;
            }
            else
            {
                rainOrb.Energy = Definition.EnergyCost;
            }
            return rainOrb;
        }

        public override void ReleaseInstance()
        {
            IsInUISpace = false;
            Pools.RainOrb.Release(this);
        }

        public override void OnStartUse()
        {
            Using = true;
        }

        public override void OnStopUse()
        {
            Using = false;
            StopRain();
        }

        public override void OnUse(Vector2 mousePosition)
        {
            if (IsAimValid)
            {
                StartRain();
                Transform t = _rainCloud.transform;
                float dt = Time.deltaTime;
                // The factor 1 - 0.2^dt does not depend on frame rate: each second the remaining
                // gap shrinks to 20%, and at 60 fps each frame covers about 2.7% of it.
                t.position = Vector3.LerpUnclamped(t.position, Reticle.transform.position, (1f - Mathf.Pow(0.2f, dt)));
            }
            else
            {
                StopRain();
            }
        }

        private void StartRain()
        {
            if (!_raining)
            {
                _raining = true;
                // Overwrite replaces a coroutine still running on the handle, such as one waiting
                // out its ten-second wind-down; that run never cleared _rainCloud, so the new run
                // reuses the same cloud.
                _cloudCoroutineHandle = Timing.RunCoroutineSingleton(RainCoroutine(), _cloudCoroutineHandle, Segment.Update, SingletonBehavior.Overwrite);
            }
        }

        private void StopRain()
        {
            _raining = false;
        }

        private IEnumerator<float> RainCoroutine()
        {
            if (_rainCloud == null)
            {
                _rainCloud = Pools.RainCloud.Get();
                _rainCloud.transform.position = Reticle.transform.position;
            }

            _rainCloud.ShowCloud = true;
            yield return Timing.WaitForSeconds(0.65f);
            _rainCloud.Raining = true;

            while (_raining)
            {
                DoRainEnergy();

                // At zero the orb ends its own use here; the active check skips the pool return
                // when the orb is already inactive.
                if (Energy <= 0)
                {
                    StopRain();
                    HideReticle();
                    Pools.RainOrbPop.GetAndRelease(5f).transform.position = transform.position;
                    RuntimeManager.PlayOneShot(Definition.GrabSound);
                    Main.InputHandler.Release(this);
                    
                    if (gameObject != null && gameObject.activeSelf)
                    {
                        Clump?.Remove(this);
                        ReleaseInstance();
                    }
                }

                yield return Timing.WaitForSeconds(_gameConfig.RainOrbEnergyInterval);
            }

            _rainCloud.Raining = false;
            _rainCloud.ShowCloud = false;
            // The wait leaves the stopping particles and fading sound time to finish before the
            // cloud is released.
            yield return Timing.WaitForSeconds(10f);
            Pools.RainCloud.Release(_rainCloud);
            _rainCloud = null;
        }

        private void DoRainEnergy()
        {
            if (Energy > 0)
            {
                // Energy leaves in chunks of at most 50, so 120 drains as 50, 50 and then 20 over
                // three intervals, each given to plants around the reticle position.
                int energyToApply = Mathf.Min(50, Energy);
                Energy -= energyToApply;
                Main.Game.GiveEnergyToPlants(energyToApply,
                    Reticle.transform.position,
                    2f,
                    Main.Game.InSandboxMode,
                    AddEnergyToPlantsMode.AllInRange);
            }
        }

        private GameConfig _gameConfig;
        private RainCloud _rainCloud;
        private int _energy;
        private CoroutineHandle _cloudCoroutineHandle;
        private bool _raining;
        private WaterVolume _waterVolume;
    }
}
