/*
 * Throws a seed from the clump toward the aim target and tries to sprout a plant where it lands.
 * OnPut fixes the start point and launches ThrowCoroutine. The coroutine flies the seed along a
 * computed parabola, sweeps ahead with sphere casts against Blocks and calls TryGrowPlant at each
 * hit. A failed hit reflects the path. After three failed hits or the timeout, the seed is
 * destroyed in sandbox mode or returned below the clump unless the game state changed mid-flight.
 * Energy and state pick the glow material, and incubation progress sets the scale.
 */
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using MEC;
using Ixbelor;
using Ixbelor.Utils;
using PlantsGame.Achievements;
using PlantsGame.Blocks;
using static PlantsGame.Configs;
using PlantsGame.Levels;
using PlantsGame.Plants;
using PlantsGame.Saving;
using PlantsGame.UIObjects;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PlantsGame.Throwables
{
    public class Seed : Throwable
    {
        private PlantDefinition PlantDefinition => Definition.CreatesPlant.Definition;

        public override int Energy
        {
            get => _energy;
            set
            {
                _energy = value;
                CheckActivateGlow();
            }
        }

        public override float IncubationProgress
        {
            get => _incubationProgress;
            set
            {
                _incubationProgress = value;
                // Scale grows from 0.4 to full size; progress 0.5 gives 0.7.
                float scale = Mathf.Lerp(0.4f, 1f, _incubationProgress);
                transform.localScale = new Vector3(scale, scale, scale);
            }
        }

        public override void Awake()
        {
            base.Awake();
            // The sweep uses 30% of the collider radius, so a 0.1 collider casts a 0.03 sphere.
            _sphereCastRadius = GetComponent<SphereCollider>().radius * 0.3f;
            _gameConfig = Configs.Game;
        }

        /* METHODS *******************************************************************************/
        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent)
        {
            return GetInstance(position, rotation, parent, null);
        }

        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent,
            IClumpItemData data)
        {
            Seed seed = Instantiate(this, position, rotation, parent);
            // Instantiate appends "(Clone)" to the copy's name; assigning the source name removes
            // it.
            seed.name = name;
            if (data != null)
            {
                seed.Energy = data.Energy;
            }
            return seed;
        }

        public override void OnPut()
        {
            MoveToWorldSpace();

            Camera camera = Main.MainCamera;
            Vector3 targetPositionInCameraSpace = camera.WorldToViewportPoint(Reticle.TargetPosition);
            Vector3 throwPositionInCameraSpace = camera.WorldToViewportPoint(transform.position);
            // Viewport z is depth from the camera, so this catches a target less than 2 units
            // deeper than the seed; a seed at depth 5 with a target at 6 is moved 3 units in front
            // of the target along the camera's view.
            if (targetPositionInCameraSpace.z < throwPositionInCameraSpace.z + 2f)
            {
                transform.position = Reticle.TargetPosition - 3f * camera.transform.forward;
            }

            Main.Game.OnSeedThrown();

            // CancelWith ties the flight to the seed's GameObject, so the coroutine ends when that
            // object goes away.
            Timing.RunCoroutine(ThrowCoroutine(Reticle.TargetPosition).CancelWith(gameObject));
            HideReticle();
            Main.InputHandler.Release(this);
            Main.Glove.DoThrow();
        }

        protected override void OnCollect(Vector3 worldPosition)
        {
            base.OnCollect(worldPosition);

            if (State == ThrowableState.InLevel)
            {
                RuntimeManager.PlayOneShot(Configs.Sound.SeedObtain, worldPosition);
                Main.Game.EmitLeafParticles(20f, worldPosition,
                    PlantDefinition.ColorA,
                    PlantDefinition.ColorB);
            }
        }
        
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            CheckActivateGlow();
        }

        private void CheckActivateGlow()
        {
            // Seeds lying in the level always glow; in the clump only those holding more than 100
            // energy do, so exactly 100 stays dull.
            GetComponent<Renderer>().material = State == ThrowableState.InLevel || 
                                                (State == ThrowableState.InClump && Energy > 100)
                ? MaterialCache.SeedGlowMaterial
                : MaterialCache.SeedNoGlowMaterial;
        }

        /* COROUTINES AND SUPPORT ****************************************************************/
        private IEnumerator<float> ThrowCoroutine(Vector3 target)
        {
            _gameStateWasChangedDuringThrow = false;
            // The handler flags any game state change during the flight, which stops the seed from
            // being handed back to the clump afterwards.
            Main.Game.GameStateChanged += CheckGameStateChanged;

            Clump.Remove(this);
            State = ThrowableState.Thrown;

            _numBounces = 0;

            PlantDefinition plantDefinition = Definition.CreatesPlant.Definition;

            MoveToWorldSpace();
            GravitateToCenter = false;
            Rigidbody.useGravity = true;
            _trajectory.Gravity = _gameConfig.SeedThrowGravity;

            Vector3 angularVelocity = UnityEngine.Random.onUnitSphere * 10f;
            Vector3 position = transform.position;

            // Compute fits a path from the seed to the target at the configured speed; GetPosition
            // and GetVelocity then take time measured since the last bounce.
            _trajectory.Compute(position, target, _gameConfig.SeedThrowSpeed);
            Main.Game.EmitLeafParticles(20f, position, plantDefinition.ColorA, plantDefinition.ColorB);
            RuntimeManager.PlayOneShot(Definition.ThrowSound, position);

            // Each cast covers the path 0.11 seconds ahead and casts are spaced at least 0.1
            // seconds apart, so the sweeps overlap when frames are short.
            const float raycastInterval = 0.1f;
            float raycastTime = 0f;
            float t = 0f;
            float lastBounce = t;

            while (t < _gameConfig.SeedTimeout)
            {
                Main.Game.EmitLeafParticles(0.1f, transform.position,
                    plantDefinition.ColorA, plantDefinition.ColorB);

                // The seed is flown by hand from _trajectory only while the body is kinematic;
                // otherwise the loop just counts time toward the timeout.
                if (Rigidbody.isKinematic)
                {
                    position = _trajectory.GetPosition(t - lastBounce);
                    transform.position = position;
                    transform.rotation = Quaternion.Euler(t * angularVelocity);

                    if (raycastTime <= 0f)
                    {
                        Vector3 direction =
                            _trajectory.GetPosition(t - lastBounce + raycastInterval + 0.01f) - position;
                        float dist = direction.magnitude;
                        direction /= dist;

                        bool collides = Physics.SphereCast(transform.position, _sphereCastRadius, direction,
                            out RaycastHit hit, dist, LayerMasks.Blocks);

                        if (collides)
                        {
                            Vector3 hitPoint = hit.point;
                            Vector3 hitNormal = hit.normal;
                            Main.Game.EmitLeafParticles(30f, transform.position,
                                plantDefinition.ColorA, plantDefinition.ColorB);

                            Vector3 velocity = _trajectory.GetVelocity(t - lastBounce);
                            // Time to contact is distance over speed, e.g. 0.5 units at 10 units/s
                            // gives 0.05 s; the seed keeps following the path frame by frame until
                            // then, so it reaches the surface before growth is tried.
                            float remainingTimeUntilCollision = hit.distance / velocity.magnitude;
                            while (remainingTimeUntilCollision > 0f)
                            {
                                // In MEC, float.NegativeInfinity waits for one frame.
                                yield return float.NegativeInfinity;
                                float dt = Time.deltaTime;
                                t += dt;
                                remainingTimeUntilCollision -= dt;
                                transform.position = _trajectory.GetPosition(t - lastBounce);
                            }

                            bool plantAttached = TryGrowPlant(hitPoint, hitNormal, hit.collider);

                            if (plantAttached)
                            {
                                Main.Game.GameStateChanged -= CheckGameStateChanged;
                                yield break;
                            }

                            _numBounces++;
                            // The third failed contact ends the flight early and leads to the same
                            // end-of-flight handling as the timeout.
                            if (_numBounces >= 3)
                            {
                                break;
                            }

                            float factor = 0.6f;
                            // Mirrors the velocity about the surface normal and keeps 60% of it: a
                            // seed falling straight onto a flat top at (0,-10,0) leaves at
                            // (0,6,0).
                            Vector3 reflection = (velocity - 2 * Vector3.Dot(velocity, hitNormal) * hitNormal) * factor;
                            _trajectory.StartFrom(hitPoint, reflection);
                            // The new parabola starts at time zero, so lastBounce shifts the
                            // clock, and raycastTime 0 casts again on the next frame.
                            lastBounce = t;
                            raycastTime = 0f;
                            RuntimeManager.PlayOneShot(Definition.BounceSound, transform.position);
                        }
                        else
                        {
                            raycastTime = raycastInterval;
                        }
                    }
                }

                yield return float.NegativeInfinity;
                float deltaTime = Time.deltaTime;
                t += deltaTime;
                raycastTime -= deltaTime;
            }

            if (Main.Game.InSandboxMode)
            {
                Destroy(gameObject);
            }
            else if (!_gameStateWasChangedDuringThrow)
            {
                // Let's not punish the player with losing a seed.
                Main.Clump.Add(this, UIObjects.Clump.InitialPosition.BelowClump);
            }

            // A flight that ends without sprouting unsubscribes here; a sprouted seed did so
            // before its yield break.
            Main.Game.GameStateChanged -= CheckGameStateChanged;
        }

        private void CheckGameStateChanged(GameState state)
        {
            // Only set here; it is read once when the flight ends.
            _gameStateWasChangedDuringThrow = true;
        }

        private bool TryGrowPlant(Vector3 point, Vector3 normal, Collider collidedWith)
        {
            // Birds are startled, and OnHitBySeed runs on every growable hit, before any later
            // check can refuse the plant.
            Main.Birds.StartleBirds(transform.position);
            
            IGrowableSurface growableSurface = collidedWith.GetComponentInParent<IGrowableSurface>();
            
            if (growableSurface == null)
            {
                Debug.LogWarning(name + " collided with " + collidedWith.name +
                                 " on <Blocks> layer, but that object is not Growable.");
                return false;
            }

            growableSurface.OnHitBySeed();

            LevelContainer container = growableSurface.LevelContainer;
            if (container == null || !container.InPlayableArea)
            {
                LogGrowthDebug("Collider " + collidedWith.NameUnique() + " is not in playable area.");
                return false;
            }

            if (container.NumPlants >= _gameConfig.MaxPlantsLimit)
            {
                LogGrowthDebug("Limit in level reached.");
                return false;
            }

            // The height test uses the seed's position, not the hit point.
            if (transform.position.y < _gameConfig.BlockPlaceMinY)
            {
                LogGrowthDebug("Too low to the ground.");
                return false;
            }

            float minPlantTilt = PlantDefinition.MinPlantTilt;
            float maxPlantTilt = PlantDefinition.MaxPlantTilt;
            // Angle between the normal and world up: normal.y 1 gives 0° and 0.5 gives 60°; Min
            // caps rounding above 1, where Acos would return NaN.
            float normalAngle = Mathf.Acos(Mathf.Min(1f, normal.y)) * Mathf.Rad2Deg;
            if (normalAngle < minPlantTilt || normalAngle > maxPlantTilt)
            {
                LogGrowthDebug("Seed hit too steep or too shallow a block. Normal angle = " + normalAngle);
                return false;
            }

            Block potentialPlanter = growableSurface.GetPlanter();
            Vector3 growPosition;
            // A free planter supplies its own spot; otherwise the plant is set 0.05 units out
            // along the normal, just off the surface.
            if (potentialPlanter != null && potentialPlanter.PlanterIsFree)
            {
                growPosition = potentialPlanter.GetPreferredPlantPosition();
            }
            else
            {
                growPosition = point + normal * 0.05f;
            }

            // LookRotation needs an up vector not parallel to the normal, so steep surfaces use
            // world up. Flatter ones (y of 0.7 or more, about 45° or less) get a random up, which
            // also spins the plant randomly.
            Vector3 normalUp = normal.y < .7f ? Vector3.up : UnityEngine.Random.onUnitSphere;
            Quaternion growRotation = Quaternion.LookRotation(normal, normalUp) * MathUtils.UpToForward;
            DebugUtils.DrawAxes(growPosition, growRotation, 20f);

            Plant plantPrefab = Definition.CreatesPlant;
            if (plantPrefab.CheckNewPlantPlacement(growPosition, growRotation, collidedWith.gameObject.layer))
            {
                Stats.Increment(Stat.PlantsGrownTotal);

                Plant newPlant = Instantiate(plantPrefab, growPosition, growRotation, container.transform);
                newPlant.InitWithRootNodeOnly();

                RuntimeManager.PlayOneShot(Configs.Sound.SeedSprout, transform.position);
                RuntimeManager.PlayOneShot(plantPrefab.Definition.SproutSound, transform.position);

                // A planter-fed plant gets its energy through the planter; any other plant starts
                // with the larger of the stage default and the seed's energy, e.g. 50 and 200
                // gives 200.
                if (potentialPlanter != null && potentialPlanter.PlanterIsFree)
                {
                    potentialPlanter.SetEnergyReceivingPlant(newPlant);
                }
                else
                {
                    int initialEnergy = Mathf.Max(Main.Game.CurrentLevel.Stage.PlantInitialEnergyInt, Energy);
                    newPlant.SetEnergy(initialEnergy);
                }

                State = ThrowableState.Consumed;
                // Tweens on the transform are killed before the object is destroyed.
                transform.DOKill();
                Destroy(gameObject);
                return true;
            }

            return false;
        }

        [Conditional("UNITY_EDITOR")]
        private void LogGrowthDebug(string status)
        {
            if (Plant.DebugPlantGrowth)
            {
                Debug.Log($"F{Time.frameCount} {name}: {status}");
            }
        }

        /* FIELDS ********************************************************************************/
        private GameConfig _gameConfig;
        /// <summary>
        /// One trajectory object is reused across bounces and throws.
        /// </summary>
        private readonly ProjectileTrajectory _trajectory = new ProjectileTrajectory();
        private float _sphereCastRadius; // Used to check if seed hits any ground
        private int _numBounces;
        private float _incubationProgress;
        private int _energy; // 0 to Throwable.Definition.EnergyCost
        private bool _gameStateWasChangedDuringThrow;
    }
}
