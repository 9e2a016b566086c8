/*
 * Runs a flock of pooled birds around a movable attraction point. OnEnable registers three
 * periodic MEC callbacks: one accumulates pairwise boid forces so each bird can compute a
 * direction, one lets a single flying bird try to land, and one raycasts from one bird to record
 * obstacle points. Update then steers the flying birds every frame with frame-rate-independent
 * weights. Setting TargetBirdAmount either adds birds one per interval, reusing departing ones
 * first, or sends surplus birds flying away. UpdateBoids returns departed birds to the pool once
 * their ReadyToRemove time has passed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlantsGame
{
    public class BirdFlock : MonoBehaviour
    {
        private static readonly int BaseColor = Shader.PropertyToID("_BaseColor");

        public Material BirdMaterial;
        public BirdFlockSettings BirdFlockSettings;

        public readonly List<Vector3> Obstacles = new();
        private readonly List<Bird> _birds = new();

        private int _targetBirdAmount;
        private CoroutineHandle _addBirdsCoroutine;
        private Vector3 _attractionPoint;
        private int _obstacleCheckBirdIdx;
        private Transform _camera;

        public Vector3 AttractionPoint
        {
            get => _attractionPoint;
            set
            {
                // A move of more than 10 units drops all recorded obstacles, because they were
                // sampled around the old spot. Smaller moves keep them.
                if (Vector3.Distance(value, _attractionPoint) > 10f)
                {
                    Obstacles.Clear();
                }

                _attractionPoint = value;
            }
        }

        public int TargetBirdAmount
        {
            get => _targetBirdAmount;
            set
            {
                _targetBirdAmount = value;
                SetTargetBirds();
            }
        }

        public float BirdFade
        {
            set => BirdMaterial.SetColor(BaseColor, new Color(1, 1, 1, value));
        }

        private void Awake()
        {
            _camera = UnityEngine.Camera.main.transform;
        }

        private void OnEnable()
        {
            // Each callback repeats without end at its configured interval in the SlowUpdate
            // segment, and passing gameObject links it to this object.
            Timing.CallPeriodically<BirdFlock>(this, float.PositiveInfinity, BirdFlockSettings.BirdSitDownInterval,
                flock => flock.UpdateSittingOrFlying(), Segment.SlowUpdate, gameObject);
            Timing.CallPeriodically<BirdFlock>(this, float.PositiveInfinity, BirdFlockSettings.ComputeBoidsInterval,
                flock => flock.UpdateBoids(), Segment.SlowUpdate, gameObject);
            Timing.CallPeriodically<BirdFlock>(this, float.PositiveInfinity, BirdFlockSettings.ObstacleCheckInterval,
                flock => flock.CheckForObstacles(), Segment.SlowUpdate, gameObject);
            SetTargetBirds();
        }

        private void Update()
        {
            // Turns a per-second blend fraction into one for this frame. With TurnSpeed 0.9 and
            // deltaTime 0.5, the weight is 1 - 0.1^0.5 ≈ 0.68, and two such frames compound to the
            // same 0.9 as one full second.
            var turnWeight = 1 - Mathf.Pow(1 - BirdFlockSettings.TurnSpeed, Time.deltaTime);
            var accelerationWeight = 1 - Mathf.Pow(1 - BirdFlockSettings.Acceleration, Time.deltaTime);
            foreach (var bird in _birds)
            {
                if (!bird.IsFlying)
                    continue;
                bird.UpdateFlying(turnWeight, accelerationWeight);
            }
        }

        private void OnDrawGizmosSelected()
        {
            foreach (var obstacle in Obstacles)
            {
                Gizmos.color = new Color(1, 0.13f, 0.29f);
                Gizmos.DrawSphere(obstacle, 0.05f);
                Gizmos.color = new Color(1, 0.13f, 0.29f, 0.45f);
                Gizmos.DrawWireSphere(obstacle, BirdFlockSettings.ObstacleSeparationDistance * 0.5f);
            }

            Gizmos.color = Color.blue;
            Gizmos.DrawSphere(AttractionPoint, 0.5f);
        }

        /// <summary>
        /// With the default infinite radius, sourcePosition is ignored and every sitting bird is
        /// startled.
        /// </summary>
        public void StartleBirds(Vector3 sourcePosition = default, float radius = float.PositiveInfinity)
        {
            foreach (var bird in _birds)
            {
                if (bird.IsFlying)
                    continue;
                if (!float.IsPositiveInfinity(radius) && Vector3.Distance(bird.Position, sourcePosition) > radius)
                    continue;
                // A random delay of up to 0.2 s staggers the take-offs instead of launching all
                // birds in the same frame.
                Timing.CallDelayed(Random.Range(0, 0.2f), () => bird.Startle(), bird.gameObject);
            }
        }

        public void SetVisible(bool value)
        {
            gameObject.SetActive(value);
        }

        private void SetTargetBirds()
        {
            // Birds already flying away don't count, so they are neither removed again nor treated
            // as part of the flock.
            var currentBirdAmount = _birds.Count(b => !b.IsFlyingAway);
            // Stops any earlier add run, so two coroutines never add birds at once.
            Timing.KillCoroutines(_addBirdsCoroutine);
            if (_targetBirdAmount > currentBirdAmount)
            {
                var diff = _targetBirdAmount - currentBirdAmount;
                _addBirdsCoroutine = Timing.RunCoroutine(AddBirdsOverTime(diff));
            }
            else if (currentBirdAmount > _targetBirdAmount)
            {
                // With 8 current birds and a target of 5, diff is 3, so the first three
                // non-departing birds in list order fly away.
                var diff = currentBirdAmount - _targetBirdAmount;
                foreach (var bird in _birds)
                {
                    if (bird.IsFlyingAway)
                        continue;
                    bird.FlyAwayFrom(AttractionPoint);
                    if (--diff == 0)
                        break;
                }
            }
        }

        private IEnumerator<float> AddBirdsOverTime(int numBirds)
        {
            // Ends early if the component is disabled; OnEnable then calls SetTargetBirds again,
            // which recounts and restarts.
            while (numBirds > 0 && isActiveAndEnabled)
            {
                numBirds--;
                AddBird();
                yield return Timing.WaitForSeconds(BirdFlockSettings.UpdateBirdAmountInterval);
            }
        }

        /// <summary>
        /// Rejects a point that lies closer than minDistanceBetweenObjects to any recorded
        /// obstacle, so obstacles stay spaced apart.
        /// </summary>
        private bool AddObstacle(Vector3 obstacle, float minDistanceBetweenObjects)
        {
            foreach (var obs in Obstacles)
            {
                var diff = obstacle - obs;
                if (diff.magnitude < minDistanceBetweenObjects)
                    return false;
            }

            Obstacles.Add(obstacle);
            return true;
        }

        private void UpdateBoids()
        {
            var currTime = Time.time;
            // Walks backwards so RemoveAt doesn't skip entries. Accumulators are reset before the
            // pair pass adds new forces.
            for (var i = _birds.Count - 1; i >= 0; i--)
            {
                var bird = _birds[i];
                if (bird.IsFlyingAway && currTime > bird.ReadyToRemove)
                {
                    _birds.RemoveAt(i);
                    Pools.Bird.Release(bird);
                    continue;
                }

                bird.ResetAccumulator();
            }

            for (var i = 0; i < _birds.Count; i++)
            {
                var bird1 = _birds[i];
                // Starting at i + 1 visits each pair once. Both birds get the force, with the unit
                // direction negated for the second one.
                for (var j = i + 1; j < _birds.Count; j++)
                {
                    var bird2 = _birds[j];
                    var diff = bird2.Position - bird1.Position;
                    var dist = diff.magnitude;
                    if (dist >= BirdFlockSettings.InfluenceDistance)
                        continue;
                    diff /= dist;
                    bird1.AddBoidForces(bird2, diff, dist);
                    bird2.AddBoidForces(bird1, -diff, dist);
                }

                foreach (var obstacle in Obstacles)
                {
                    bird1.AddObstacleForce(obstacle);
                }
                
                // The camera position is treated as an obstacle, so birds steer away from the
                // viewer.
                bird1.AddObstacleForce(_camera.position);

                // Departing birds keep their own target instead of being pulled back to the
                // attraction point.
                if (!bird1.IsFlyingAway)
                    bird1.FlyTo(AttractionPoint);
                bird1.AddAttractorForce();
                bird1.ComputeDirection();
            }
        }

        private void UpdateSittingOrFlying()
        {
            // Only the first such bird tries to land each interval, which spreads landings out
            // over time.
            var bird = _birds.FirstOrDefault(b => b.IsFlying && !b.IsFlyingAway);
            if (bird != null)
                bird.TryToLand();
        }

        private void CheckForObstacles()
        {
            if (_birds.Count <= 0)
                return;
            // Round-robin over the birds. Taking the modulo before indexing keeps the index valid
            // after removals shrink the list.
            _obstacleCheckBirdIdx = (_obstacleCheckBirdIdx + 1) % _birds.Count;
            var bird = _birds[_obstacleCheckBirdIdx];
            // Jitters the heading by up to 0.2 so repeated casts sample around the flight path,
            // reaching 10 units against AllBlocks.
            if (!Physics.Raycast(bird.Position, (bird.Velocity + Random.onUnitSphere * 0.2f).normalized,
                out var hit, 10f, LayerMasks.AllBlocks))
                return;
            AddObstacle(hit.point, BirdFlockSettings.ObstacleSeparationDistance * 0.5f);
        }

        private void AddBird()
        {
            // A departing bird is reused by redirecting it. Only a bird newly taken from the pool
            // needs Init and is added to the list.
            Bird bird = _birds.Find(b => b.IsFlyingAway);
            if (bird == null)
            {
                bird = Pools.Bird.Get();
                bird.Init(this, AttractionPoint);
                _birds.Add(bird);
            }

            bird.FlyTo(AttractionPoint);
        }
    }
}
