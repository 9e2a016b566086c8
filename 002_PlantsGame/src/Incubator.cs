/*
 * Collects energy from harvested fruit and direct additions into a surplus pool, then drains that
 * pool each frame into the seed charge first and into a rain orb once the seed charge is full.
 * HarvestFruit emits energy particles toward the incubator. Their trigger hits, or a short delay,
 * start the one fill coroutine tracked by _fillCoroutineHandle. The SeedEnergy setter drives the
 * ring fill, the growing seed prototype and the full-charge sound. Clicking the capsule spends a
 * full charge on a new seed and refills the charge from rain energy.
 */
using System.Collections.Generic;
using Configs;
using FMODUnity;
using MEC;
using PlantsGame.Plants;
using UnityEngine;

namespace PlantsGame
{
    public class Incubator : MonoBehaviour, IVisibilityToggle
    {
        private static readonly int Fill = Shader.PropertyToID("_Fill");

        private static readonly int HighlightColor =
            Shader.PropertyToID("_HighlightColor");

        public ParticleSystem EnergyParticleSystem;
        public ParticleSystem SteamParticleSystem;
        public Collider SeedButtonTrigger, CloseButton;
        public MeshRenderer SeedPrototype;
        public PulseRenderer Pulse;
        public Renderer RingFillRenderer;
        public Transform CardLocation;

        public int NumberOfSeedsCreated { get; private set; }

        private UISpaceConverter _uiSpace;
        private GameConfig _gameConfig;
        private Transform _rainOrbLocation;
        private RainOrb _rainOrb;
        /// <summary>
        /// _surplusEnergy holds energy that has been received but not yet moved into the seed or
        /// rain charge.
        /// </summary>
        private float _surplusEnergy, _shownEnergy;
        private float _seedEnergy;

        private Material _seedPrototypeMaterial;

        private CoroutineHandle _fillCoroutineHandle,
            _timeoutCoroutineHandle;

        private FloatingOnScreen _floater;

        public float SeedEnergy
        {
            get => _seedEnergy;
            private set
            {
                // Plays the charged sound only when the value crosses the threshold upward, so
                // repeated sets above it stay silent.
                if (value >= _gameConfig.IncubatorEnergyNeededForSeed &&
                    _seedEnergy < _gameConfig.IncubatorEnergyNeededForSeed)
                    RuntimeManager.PlayOneShot(Sound.IncubatorFullyCharged);

                _seedEnergy = value;

                var t = value / _gameConfig.IncubatorEnergyNeededForSeed;
                // Below full, the ring runs from 0.25 to 15/16 and is snapped to sixteenths: t =
                // 0.4 gives 0.525, which rounds to 8/16 = 0.5; at t >= 1 it shows fully filled.
                var fill = t >= 1f ? 1f : Mathf.Lerp(0.25f, 15f / 16, t);
                RingFillRenderer.material.SetFloat(Fill,
                    Mathf.Round(fill * 16f) / 16f);
                // Mathf.Lerp clamps t, so the prototype grows from 0.3 to full scale and its
                // height offset stays at a tenth of that scale.
                var scale = Mathf.Lerp(0.3f, 1f, t);
                SeedPrototype.transform.localScale =
                    new Vector3(scale, scale, scale);
                SeedPrototype.transform.localPosition =
                    new Vector3(0f, scale * 0.1f, 0f);
                // The highlight fades as charge builds and vanishes at full charge; t = 0.25 gives
                // alpha 0.75. Without a selected seed the colour is left as it was.
                if (SelectedSeed)
                {
                    var color =
                        SelectedSeed.Definition.CreatesPlant.Definition.ColorA;
                    color.a = t >= 1f ? 0f : 1f - t;
                    _seedPrototypeMaterial.SetColor(HighlightColor, color);
                }
            }
        }

        private List<Seed> _unlockedSeeds;

        private Seed _selectedSeed;

        public Seed SelectedSeed
        {
            get => _selectedSeed;
            set
            {
                // Reassigning the same seed skips the pulse and the mesh swap.
                if (value == _selectedSeed)
                    return;

                _selectedSeed = value;
                Pulse.Pulse(0.4f);
                SeedPrototype.GetComponent<MeshFilter>().sharedMesh =
                    _selectedSeed.Mesh;
            }
        }


        private float _rainEnergy;

        private float RainEnergy
        {
            get => _rainEnergy;
            set
            {
                // Stored energy is capped at RainOrbMaxEnergy. An orb is fetched only once the
                // charge exceeds 0.05, and lowering the value does not remove an existing orb.
                _rainEnergy = Mathf.Min(value, _gameConfig.RainOrbMaxEnergy);
                if (_rainEnergy > 0.05f)
                {
                    if (_rainOrb == null)
                    {
                        CreateRainOrb();
                    }

                    _rainOrb.Charge = value;
                }
            }
        }

        /// <summary>
        /// The comparison is strict; the 0.00001 added on each FillSeedEnergy step pushes a filled
        /// charge past the requirement.
        /// </summary>
        public bool HasEnoughEnergyForSeed =>
            SeedEnergy > _gameConfig.IncubatorEnergyNeededForSeed;

        public float TotalEnergy => SeedEnergy + RainEnergy + _surplusEnergy;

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

        public Game Game { get; set; }

        private void Awake()
        {
            _floater = GetComponent<FloatingOnScreen>();
            // _gameConfig must be set before SeedEnergy is assigned, because its setter reads the
            // config; assigning zero draws the empty ring and the smallest prototype.
            _gameConfig = GameConfig.Get();
            _seedPrototypeMaterial = SeedPrototype.material;
            _uiSpace = GetComponentInParent<UISpaceConverter>();
            SteamParticleSystem.gameObject.SetActive(false);

            var emission = EnergyParticleSystem.emission;
            emission.enabled = false;
            SeedEnergy = 0f;

            // The orb placed in the scene is used only to find the parent for later orbs. It is
            // then returned to the pool, and CreateRainOrb supplies orbs from the pool after that.
            _rainOrb = GetComponentInChildren<RainOrb>();
            _rainOrbLocation = _rainOrb.transform.parent;
            GameObjectPools.RainOrb.Release(_rainOrb);
            _rainOrb = null;

            // Destroys the first child of CardLocation that is not the close button, and at most
            // that one.
            foreach (Transform child in CardLocation)
            {
                if (child != CloseButton.transform)
                {
                    Destroy(child.gameObject);
                    return;
                }
            }
        }

        private void Update()
        {
            // Spins the prototype at 20 degrees per second.
            SeedPrototype.transform.localRotation =
                Quaternion.Euler(0f, Time.time * 20f, 0f);
        }

        private readonly List<ParticleSystem.Particle> _energyParticles =
            new List<ParticleSystem.Particle>();

        private void OnParticleTrigger()
        {
            // Each particle that enters the trigger restarts the fill and gets zero lifetime, so
            // it disappears on arrival; writing the list back applies that change, and the list is
            // reused between calls.
            int enteredCount = EnergyParticleSystem.GetTriggerParticles(
                ParticleSystemTriggerEventType.Enter, _energyParticles);
            if (enteredCount > 0)
            {
                FillEnergy();

                for (int i = 0; i < enteredCount; i++)
                {
                    ParticleSystem.Particle particle = _energyParticles[i];
                    particle.velocity = Vector3.zero;
                    particle.remainingLifetime = 0f;
                    _energyParticles[i] = particle;
                }

                EnergyParticleSystem.SetTriggerParticles(
                    ParticleSystemTriggerEventType.Enter, _energyParticles);
            }
        }

        public void SetVisibilityImmediate(bool visible)
        {
            _floater.SetVisibilityImmediate(visible);
        }

        public void HandleCloseButtonClicked()
        {
            Game.InfoCardScreen.HideCards();
            RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
        }

        public void HandleSeedCapsuleClicked()
        {
            // Only a full charge makes a seed. CreateSeed zeroes SeedEnergy, so missing equals the
            // whole requirement and rain energy moves back into the seed: a requirement of 10 with
            // rain 4 leaves seed 4 and rain 0.
            if (SeedEnergy >= _gameConfig.IncubatorEnergyNeededForSeed)
            {
                CreateSeed();

                float missing = _gameConfig.IncubatorEnergyNeededForSeed -
                            SeedEnergy;
                if (missing > 0f)
                {
                    float transfer = Mathf.Min(missing, RainEnergy);
                    SeedEnergy += transfer;
                    RainEnergy -= transfer;
                }
            }
        }

        public void HarvestFruit(EnergyFruit fruit, float amount)
        {
            Vector3 position = fruit.transform.position;
            RuntimeManager.PlayOneShot(Sound.IncubatorHarvestFruit,
                position);
            Visible = true;
            _surplusEnergy += amount;
            // Shares its handle with the fill coroutine and uses Abort, so while a fill is running
            // no delayed start is queued; the running loop still drains the new surplus.
            _fillCoroutineHandle = Timing.RunCoroutineSingleton(
                FillEnergyDelayed(0.2f), _fillCoroutineHandle,
                SingletonBehavior.Abort);

            // Emits ceil(amount × WidgetParticlesPerEnergyPoint) particles around the fruit's
            // position, converted to UI space and then to this object's local space.
            int particleCount = Mathf.CeilToInt(amount *
                                      _gameConfig.WidgetParticlesPerEnergyPoint);
            Vector3 localEmitPosition = transform.InverseTransformPoint(
                _uiSpace.TransformToUISpace(position));

            while (particleCount-- > 0)
            {
                var emitParams = new ParticleSystem.EmitParams
                {
                    position = localEmitPosition + Random.onUnitSphere * 0.5f,
                    velocity = Random.onUnitSphere *
                               EnergyParticleSystem.main.startSpeed.constant
                };
                EnergyParticleSystem.Emit(emitParams, 1);
            }
        }

        public void AddEnergy(float amount)
        {
            // Unlike HarvestFruit, starts filling at once and emits no particles.
            _surplusEnergy += amount;
            FillEnergy();
        }

        public void ResetEnergy()
        {
            // Surplus is zeroed as well, so a running fill loop ends at its next check.
            RainEnergy = _surplusEnergy = 0f;
            SeedEnergy = 0f;
        }

        public void OnRainOrbTaken()
        {
            RuntimeManager.PlayOneShotAttached(Sound.IncubatorCreateRainOrb,
                gameObject);
            RainEnergy = 0f;
            // Dropping the reference makes the next rain charge above 0.05 fetch a new orb from
            // the pool.
            _rainOrb = null;
        }

        private void CreateSeed()
        {
            var seed = Game.CreateSeed(SelectedSeed);
            // The new seed starts at the prototype's position and is launched at 3 units per
            // second along the up axis of the prototype's parent.
            seed.SetUISpacePosition(SeedPrototype.transform.position);
            seed.Rigidbody.velocity = SeedPrototype.transform.parent.up * 3f;
            SteamParticleSystem.gameObject.SetActive(true);
            SteamParticleSystem.Clear();
            SteamParticleSystem.Play();
            // Zeroing the charge resets the ring, the prototype size and the highlight through the
            // SeedEnergy setter.
            SeedEnergy = 0f;

            RuntimeManager.PlayOneShotAttached(Sound.IncubatorCreateSeed,
                gameObject);

            NumberOfSeedsCreated++;
        }

        private void CreateRainOrb()
        {
            _rainOrb = GameObjectPools.RainOrb.Get();
            _rainOrb.transform.SetParent(_rainOrbLocation);
            _rainOrb.OnCreatedInIncubator(this);
        }

        private IEnumerator<float> FillEnergyDelayed(float time)
        {
            yield return Timing.WaitForSeconds(time);
            FillEnergy();
        }

        private void FillEnergy()
        {
            // Overwrite restarts the fill coroutine and replaces any pending delayed start that
            // uses the same handle.
            _fillCoroutineHandle = Timing.RunCoroutineSingleton(
                FillEnergyCoroutine(), _fillCoroutineHandle,
                SingletonBehavior.Overwrite);
        }

        private bool FillSeedEnergy(float speed)
        {
            // Returns true whenever the seed is not full, even if the surplus is empty and nothing
            // moved, so rain gets energy only after the seed is full.
            float missing = _gameConfig.IncubatorEnergyNeededForSeed - SeedEnergy;
            if (missing > 0f)
            {
                float transfer =
                    Mathf.Min(
                        new float[] { _surplusEnergy, missing, speed });
                SeedEnergy += transfer + 0.00001f;
                _surplusEnergy -= transfer;
                return true;
            }

            return false;
        }

        private void FillRainEnergy(float speed)
        {
            // Works like the seed step but fills toward RainOrbMaxEnergy, and the RainEnergy
            // setter caps the stored value at that maximum.
            float missing = _gameConfig.RainOrbMaxEnergy - RainEnergy;
            if (missing > 0f)
            {
                float transfer = Mathf.Min(
                    new float[] { _surplusEnergy, missing, speed });
                RainEnergy += transfer + 0.00001f;
                _surplusEnergy -= transfer;
            }
        }

        private IEnumerator<float> FillEnergyCoroutine()
        {
            while (_surplusEnergy > 0f)
            {
                // Moves 2 energy per second, about 0.033 per frame at 60 fps; yielding negative
                // infinity waits one frame in MEC.
                var speed = 2f * Time.deltaTime;
                if (!FillSeedEnergy(speed))
                    FillRainEnergy(speed);
                yield return float.NegativeInfinity;
            }
        }
    }
}
