/*
 * Runs an energy-charging widget that grows a seed item for a chosen definition and shows progress
 * on two dash rings. Energy sits in three pools: hidden energy from harvested fruit, surplus
 * energy, and seed energy counted toward the current item's cost. Hidden energy moves on when
 * emitted particles reach the trigger, or after a two-second delay in Update; surplus then drains
 * each frame into seed energy up to the cost. Setting SeedEnergy updates the item's progress, the
 * ring and the full-charge cue, and creates the item instance if none exists. Visibility and
 * on-screen motion are handed to the sibling FloatingOnScreen.
 */
using System.Collections.Generic;
using DG.Tweening;
using FMODUnity;
using JetBrains.Annotations;
using MEC;
using Ixbelor.Utils;
using PlantsGame.Plants;
using PlantsGame.Saving;
using PlantsGame.Throwables;
using Shapes;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace PlantsGame.UIObjects {
	public class Incubator : MonoBehaviour, IVisibilityToggle {
		[SerializeField]
		private ParticleSystem EnergyParticleSystem;
		
		[SerializeField]
		private ParticleSystem SteamParticleSystem;
		
		[SerializeField]
		private PulseRenderer Pulse;

		[FormerlySerializedAs("Card")]
		[SerializeField]
		private Card _card;

		[SerializeField]
		private Transform SeedLocation;

		[FormerlySerializedAs("SeedChargeRing")]
		[SerializeField]
		private Disc SeedEnergyRing;

		[SerializeField]
		private Disc SurplusEnergyRing;

		private UISpace _uiSpace;
		private GameConfig _gameConfig;
		private FloatingOnScreen _floater;
		private int _surplusEnergy;
		private int _seedEnergy;
		private int _hiddenEnergy;
		private bool _transferHiddenEnergy;
		private bool _infiniteEnergy;
		private Color _seedEnergyRingColor;
		private Color _surplusEnergyRingColor;

		/// <summary>
		/// Keeping track of the last time a particle caused a
		/// sound to play, it's important to prevent spamming
		/// the emitter, which will quickly cause audio distortion.
		/// </summary>
		private float _lastHarvestFruitSound;

		[UsedImplicitly]
		public Card Card => _card;

		public int NumberOfSeedsTaken { get; private set; }

		private int SeedEnergy {
			get => _seedEnergy;
			set {
				if (Incubating) {
					CreateSeed();
				
					// The amount of energy represented by one blip of the charge ring
					var maxEnergy = Mathf.Max(_gameConfig.IncubatorEnergyPerBlip, Incubating.EnergyCost);

					var progress = (float)value / maxEnergy; 
					Item.IncubationProgress = progress;  
					if (progress < 1) {
						SeedEnergyRing.DashOffset = 0;
					}
					SetRingBlips(SeedEnergyRing, value, maxEnergy, _seedEnergyRingColor);

					// _seedEnergy still holds the old value here, so the sound and pulse fire only
					// when this assignment crosses the full mark, not on every set at or above it.
					if (value >= maxEnergy && _seedEnergy < maxEnergy) {
						RuntimeManager.PlayOneShot(Configs.Sound.IncubatorFullyCharged);
						Pulse.Pulse(0.4f, false);
					}
				}

				_seedEnergy = value;
			}
		}

		public int SurplusEnergy {
			get => _surplusEnergy;
			set {
				if (value <= 0) {
					SurplusEnergyRing.gameObject.SetActive(false);
				}
				else {
					SurplusEnergyRing.gameObject.SetActive(true);
					// The surplus ring is scaled to IncubatorMaxDisplayedSurplus, and values above
					// it light all blips.
					SetRingBlips(SurplusEnergyRing, value, _gameConfig.IncubatorMaxDisplayedSurplus, _surplusEnergyRingColor);
				}
				_surplusEnergy = value;
			}
		}

		[UsedImplicitly]
		public int TotalEnergy => SeedEnergy + SurplusEnergy + _hiddenEnergy;

		[UsedImplicitly]
		public bool Visible => _floater.Visible;

		public bool TemporarilyHidden {
			get => _floater.TemporarilyHidden;
			set => _floater.TemporarilyHidden = value;
		}
		public bool IsReady => Incubating && Item.IncubationProgress >= 1;

		[UsedImplicitly]
		public Throwable Item { get; private set; }

		public bool InfiniteEnergy {
			get => _infiniteEnergy;
			set { 
				_infiniteEnergy = value;
				if (value) {
					// Fills the surplus display; OnItemTaken refills it the same way.
					SurplusEnergy = _gameConfig.IncubatorMaxDisplayedSurplus;
				}
			}
		}
		
		public ThrowableDefinition Incubating { get; private set; }

		private void Awake() {
			_floater = GetComponent<FloatingOnScreen>();
			_gameConfig = Configs.Game;
			_uiSpace = GetComponentInParent<UISpace>();
			SteamParticleSystem.gameObject.SetActive(false);
			{
				var emit = EnergyParticleSystem.emission;
				emit.enabled = false;
			}
			_seedEnergyRingColor = SeedEnergyRing.Color;
			_surplusEnergyRingColor = SurplusEnergyRing.Color;
			// Nothing is incubating yet, so only the field is set. The ring colours are cached
			// just above so later white flashes can tween back to them.
			SeedEnergy = 0;
			_card.ShowSeed = false;
		}

		private void Update() {
			if (Item != null) {
				Item.transform.localRotation = Quaternion.Euler(0, Time.time * 20, 0);
			}

			// Hidden energy drains here only once HarvestFruit's delay has passed, and it goes to
			// surplus without a cap.
			if (_transferHiddenEnergy && _hiddenEnergy > 0) {
				// About 400 energy per second and at least 1 per frame; at 60 fps this is
				// ceil(6.67) = 7.
				var flowMax = Mathf.CeilToInt(400f * Time.deltaTime);
				Transfer(_hiddenEnergy, e => _hiddenEnergy = e, flowMax, SurplusEnergy, e => SurplusEnergy = e, int.MaxValue);
			}
			
			// Transfer excess energy into incubator
			if (SurplusEnergy > 0 && Incubating) {
				// Surplus fills seed energy up to the item's cost, and anything beyond that stays
				// in surplus.
				var sinkMax = Incubating.EnergyCost; 
				var flowMax = Mathf.CeilToInt(400f * Time.deltaTime);
				Transfer(SurplusEnergy, e => SurplusEnergy = e, flowMax, SeedEnergy, e => SeedEnergy = e, sinkMax);
			}

			if (Incubating && SeedEnergy >=  Incubating.EnergyCost) {
				// Once full, scrolling the dash offset animates the ring; the SeedEnergy setter
				// resets it to 0 when progress falls below 1.
				SeedEnergyRing.DashOffset = Time.time * SeedEnergyRing.DashSize * 0.1f;
			}
		}

		private readonly List<ParticleSystem.Particle> _energyParticles = new List<ParticleSystem.Particle>();

		[UsedImplicitly]
		private void OnParticleTrigger() {
			// Each trigger event moves up to one blip of hidden energy, however many particles are
			// inside.
			var insideCount = EnergyParticleSystem.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, _energyParticles);
			if (insideCount > 0) {
				if (_hiddenEnergy > 0) {
					if (Incubating && SeedEnergy < Incubating.EnergyCost){
						Transfer(_hiddenEnergy, e => _hiddenEnergy = e, _gameConfig.IncubatorEnergyPerBlip, SeedEnergy, e => SeedEnergy = e, Incubating.EnergyCost);
					}
					else {
						// With no seed set, surplus takes the energy without a cap, as in Update.
						Transfer(_hiddenEnergy, e => _hiddenEnergy = e, _gameConfig.IncubatorEnergyPerBlip, SurplusEnergy, e => SurplusEnergy = e, Incubating ? Incubating.EnergyCost : int.MaxValue);
					}
				}

				for (var i = 0; i < insideCount; i++) {
					var particle = _energyParticles[i];
					// Zeroing lifetime and velocity removes the arrived particles. The edited
					// copies only take effect once written back with SetTriggerParticles.
					particle.velocity = Vector3.zero;
					particle.remainingLifetime = 0;
					_energyParticles[i] = particle;
				}
				EnergyParticleSystem.SetTriggerParticles(ParticleSystemTriggerEventType.Inside, _energyParticles);
			}
		}

		[UsedImplicitly]
		public void SetVisible(bool value, bool instant = false) {
			if (value) {
				// Only an opening with nothing incubating picks a seed. Later openings keep the
				// current one, and hiding clears it.
				if (Incubating == null) {
					// Get a random unlocked seed when opening the first time
					if (GlobalProgress.UnlockedSeeds.Count > 0) {
						var seedId = GlobalProgress.UnlockedSeeds.PickRandom();
						if (GameDBs.Throwables.TryGet(seedId, out var seed)) {
							SetIncubating(seed.Definition);
						}
					} else {
						_card.gameObject.SetActive(false);
					}
				}
			} else {
				// Clearing the item moves any seed energy back into surplus through SetIncubating.
				SetIncubating(null);
			}
			
			_floater.SetVisible(value, instant);
		}
		
		[UsedImplicitly]
		public void SetIncubating(ThrowableDefinition definition) {
			if (Incubating != definition) {
				Incubating = definition;
				// Seed energy is added to surplus before it is zeroed, so switching items loses
				// nothing. Because the new definition is already set, the SeedEnergy setter
				// redraws its ring at 0.
				SurplusEnergy += SeedEnergy;
				SeedEnergy = 0;
				if (Incubating != null) {
					// The previous instance is released so that CreateSeed builds one for the new
					// definition.
					if (Item != null) {
						Item.ReleaseInstance();
						Item = null;
					}
					CreateSeed();
					if (definition.Card) {
						_card.SwitchType(Incubating.Card);
						_card.Reveal();
					}
				}
			}
		}
		
		public void HarvestFruit(EnergyFruit fruit, int energyAmount) {
			var emitPos = fruit.transform.position;
			var time = Time.time;
			// Harvest sounds are limited to one per 0.07 s, however many fruits arrive together.
			if ((time - _lastHarvestFruitSound) > 0.07f) {
				RuntimeManager.PlayOneShot(Configs.Sound.IncubatorHarvestFruit, emitPos);
				_lastHarvestFruitSound = time;
			}
			
			SetVisible(true);
			_hiddenEnergy += energyAmount;
			_transferHiddenEnergy = false; // delay transfer of the hidden energy until rect transform is @ the top corner
			// Each harvest sets the flag false and schedules it back to true 2 s later through
			// MEC's Timing.
			Timing.CallDelayed(2, () => _transferHiddenEnergy = true);

			// The particle count is energy times WidgetParticlesPerEnergyPoint, rounded up; e.g.
			// 15 energy at 0.2 gives 3 particles.
			var count = Mathf.CeilToInt(energyAmount * _gameConfig.WidgetParticlesPerEnergyPoint);
			// The fruit's world position is mapped into UI space at this widget's depth, then into
			// this object's local space.
			var pos = _uiSpace.TransformToUISpace(emitPos, transform.localPosition.z);
			pos = transform.InverseTransformPoint(pos);
			while (count-- > 0) {
				// Each particle starts in a random direction at the system's constant start speed.
				var velocity = Random.onUnitSphere * EnergyParticleSystem.main.startSpeed.constant;
				var emitParams = new ParticleSystem.EmitParams {
					position = pos,
					velocity = velocity
				};
				EnergyParticleSystem.Emit(emitParams, 1);
			}
		}

		[UsedImplicitly]
		public void AddEnergy(int amount) {
			// Zero or negative amounts are ignored and do not show the widget.
			if (amount > 0) {
				SetVisible(true);
				SurplusEnergy += amount;
			}
		}

		[UsedImplicitly]
		public bool HasEnergyForAnyItem() {
			// Checks the current item first, then every unlocked seed, against total energy
			// including hidden energy.
			if (Incubating && TotalEnergy >= Incubating.EnergyCost) {
				return true;
			}
			
			foreach (var id in GlobalProgress.UnlockedSeeds) {
				if (GameDBs.Throwables.TryGet(id, out var item) && item.Definition.EnergyCost <= TotalEnergy) {
					return true;
				}
			}
			
			return false;
		}

		[UsedImplicitly]
		public void ResetEnergy() {
			// The chained assignment sets all three pools to 0, and SeedEnergy's setter also
			// empties the ring.
			SeedEnergy = SurplusEnergy = _hiddenEnergy = 0;
		}

		public void OnItemTaken() {
			Item = null;
			// Steam replays from a cleared state each time an item is taken.
			SteamParticleSystem.gameObject.SetActive(true);
			SteamParticleSystem.Clear();
			SteamParticleSystem.Play();
			if (InfiniteEnergy) {
				// Item is now null, so assigning SeedEnergy also creates the next item: at full
				// charge with InfiniteEnergy, otherwise at 0.
				SeedEnergy = Incubating.EnergyCost;
				SurplusEnergy = _gameConfig.IncubatorMaxDisplayedSurplus;
			} else {
				SeedEnergy = 0;
			}
			
			RuntimeManager.PlayOneShotAttached(Configs.Sound.IncubatorCreateSeed, gameObject);
			
			NumberOfSeedsTaken++;
		}

		[UsedImplicitly]
		public void OnCardButtonPointerEnter() {
			RuntimeManager.PlayOneShot(Configs.Sound.IncubatorHoverCard);
			_card.Highlighted = true;
		}
		
		[UsedImplicitly]
		public void OnCardButtonPointerExit() {
			_card.Highlighted = false;
		}
		
		private void SetRingBlips(Disc ring, int energy, float maxEnergy, Color originalRingColor) {
			// The ring is split into ceil(max / perBlip) blips. Max 25 with perBlip 10 gives 3
			// blips of about 8.33, and energy 20 lights floor(2.4) = 2. Any non-zero energy lights
			// at least one blip.
			var blips = Mathf.CeilToInt(maxEnergy / _gameConfig.IncubatorEnergyPerBlip);
			var blipValue = maxEnergy / blips;
			var activeBlips = energy == 0 ? 0 : Mathf.Clamp(Mathf.FloorToInt(energy / blipValue), 1, blips);
			// A gain in lit blips flashes the ring white, then tweens it back to its original
			// colour over 0.2 s.
			if (activeBlips > ring.DashSize ) {
				ring.Color = Color.white;
				DOTween.To(() => ring.Color, c => ring.Color = c, originalRingColor, 0.2f);
			}
			ring.DashSize = activeBlips;
			// The arc ends at the lit fraction of a full circle, so 2 of 3 blips end at 4π/3.
			ring.AngRadiansEnd = activeBlips * 2 * Mathf.PI / blips;
		}
		
		private static void Transfer(int sourceCurrent, [NotNull] System.Action<int> sourceSetter, int flowMax, int sinkCurrent, [NotNull] System.Action<int> sinkSetter, int sinkMax) {
			// Moves at most flowMax from source to sink without passing sinkMax. For example, sink
			// 20 of 25, source 10 and flowMax 7 leave 5 of space, so the sink becomes 25 and the
			// source 5. A full sink leaves both unchanged.
			var emptySpace = sinkMax - sinkCurrent;
			if (emptySpace > 0) {
				var flow = Mathf.Min(sourceCurrent, flowMax);
				if (flow >= emptySpace) {
					sinkSetter(sinkMax);
					sourceSetter(sourceCurrent - emptySpace);
				} else {
					sinkSetter(sinkCurrent + flow);
					sourceSetter(sourceCurrent - flow);
				}
			}
		}

		private void CreateSeed() {
			// Does nothing while an item exists, so repeated SeedEnergy sets create at most one
			// instance, parented to SeedLocation.
			if (Incubating && Item == null) {
				Item = (Throwable)Incubating.Prefab.GetInstance(SeedLocation.transform.position, Quaternion.identity, SeedLocation);
				Item.OnCreatedInIncubator();
			}
		}
	}
}
