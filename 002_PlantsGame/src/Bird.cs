/*
 * Flies a single flocking bird, searches for a flat block to land on, lands and sits on it, and
 * returns to flight when startled. Steering is built in a fixed order: ResetAccumulator seeds the
 * direction accumulator with momentum, the Add…Force methods add to it, and ComputeDirection
 * normalizes it into FlightDirection, which UpdateFlying then bends Velocity toward. TryToLand
 * starts a slow-update coroutine that sphere-casts for a spot and switches to landing, and
 * UpdateFlying then tweens the bird onto that spot. The State setter starts or stops the sitting
 * idle coroutine.
 */
using System.Collections.Generic;
using System.Diagnostics;
using DG.Tweening;
using FMODUnity;
using MEC;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace PlantsGame {
	[SelectionBase]
	public class Bird : MonoBehaviour, IPointerDownHandler {
		/// <summary>
		/// Only one of the two animator objects is active at a time. The flying one is active in
		/// flight and during the sit-down tween, and the sitting one is active after that tween
		/// ends.
		/// </summary>
		public Animator FlyingAnimator;
		public Animator SittingAnimator;
		[FormerlySerializedAs("FlockSettings")]
		public BirdFlockSettings BirdFlockSettings;
		/// <summary>
		/// Marker that sits at the bird's position and is parented to it while flying. Once a spot
		/// is found, it moves to the landing point under the bird's parent. It is parented to the
		/// bird again on touchdown.
		/// </summary>
		public Transform ReservedLandingSpot;
		/// <summary>
		/// Unit heading written by ComputeDirection, or aimed straight at the landing spot while
		/// landing.
		/// </summary>
		public Vector3 FlightDirection;
		public Vector3 Velocity { get; private set; }
		public Vector3 Position => transform.position;

		private static readonly int Speed = Animator.StringToHash("Speed");
		private static readonly int Flap = Animator.StringToHash("Flap");
		private static readonly int IdleAnim = Animator.StringToHash("IdleAnim");
		private static readonly int Fly = Animator.StringToHash("Fly");
		private static readonly int Sitting = Animator.StringToHash("Sitting");
		private static readonly int Landing = Animator.StringToHash("Landing");
		private static readonly int TurnLeft = Animator.StringToHash("TurnLeft");
		private static readonly int TurnRight = Animator.StringToHash("TurnRight");

		private Vector3 _attractorPoint;
		private Vector3 _landingSpot;
		/// <summary>
		/// Limits the flap sound to one play per wing-beat animation loop.
		/// </summary>
		private bool _didPlaySoundThisLoop;
		private Camera _camera;

		private Vector3 _directionAccumulator;
		private Vector3 _alignmentAccumulator;

		private BirdState _state;
		private CoroutineHandle _sittingCoroutineHandle;
		private Sequence _sitDownTween;

		private enum BirdState {
			Flying,
			FlyingLanding,
			FlyingFindingLandingSpot,
			Sitting
		}

		/// <summary>
		/// Assigning Sitting starts the idle coroutine, and any other state kills it. The coroutine
		/// also checks State in its loop.
		/// </summary>
		private BirdState State {
			get => _state;
			set {
				_state = value;
				if (State == BirdState.Sitting) {
					_sittingCoroutineHandle = Timing.RunCoroutine(SittingIdleActions());
				} else {
					Timing.KillCoroutines(_sittingCoroutineHandle);
				}
			}
		}

		public bool IsFlying => State != BirdState.Sitting;
		public bool IsFlyingAway { get; private set; }

		private void Awake() {
			FlyingAnimator.gameObject.SetActive(true);
			SittingAnimator.gameObject.SetActive(false);
			_camera = Camera.main;
		}

		/// <summary>
		/// A pooled or re-enabled bird always restarts flying with a random unit velocity and its
		/// marker reattached.
		/// </summary>
		private void OnEnable() {
			State = BirdState.Flying;
			ReservedLandingSpot.position = transform.position;
			ReservedLandingSpot.parent = transform;
			Velocity = Random.onUnitSphere;
		}

		public void OnPointerDown(PointerEventData eventData) {
			if (State == BirdState.Sitting) {
				Startle();
			}
		}

		public void UpdateFlying(float turnWeight, float accelerationWeight) {
			var position = transform.position;
			var normalizedSpeed = BirdFlockSettings.VerticalVelocityFlapSpeed.Evaluate(Velocity.y);
			FlyingAnimator.SetFloat(Speed, normalizedSpeed);
			FlyingAnimator.SetFloat(Flap, 1);

			if (State == BirdState.FlyingLanding) {
				var toLandingSpot = _landingSpot - position;
				var landingSpotDistance = toLandingSpot.magnitude;
				// While landing, flock steering is ignored and the heading is recomputed toward
				// the spot each frame.
				FlightDirection = toLandingSpot / landingSpotDistance;
				float maxSpeed;

				if (landingSpotDistance < 6.0f) {
					FlyingAnimator.SetBool(Landing, true);
					maxSpeed = BirdFlockSettings.MaxSpeedLanding;
				} else {
					FlyingAnimator.SetBool(Landing, false);
					maxSpeed = BirdFlockSettings.MaxSpeedDown;
				}

				// Unclamped lerp by turnWeight. With a weight of 0.03, velocity moves 3% of the
				// way to the target each call.
				Velocity = Vector3.LerpUnclamped(Velocity, FlightDirection * maxSpeed, turnWeight);

				// Within 1 unit the bird sits, and a 0.7 s tween covers the remaining gap with a
				// random yaw. The return skips position integration so the tween alone moves the
				// transform.
				if (landingSpotDistance < 1.0f) {
					FlyingAnimator.SetBool(Sitting, true);
					State = BirdState.Sitting;

					_sitDownTween = DOTween.Sequence()
						.Append(transform.DORotate(new Vector3(0.0f, Random.Range(0, 360), 0.0f), 0.7f))
						.Join(transform.DOMove(_landingSpot, 0.7f))
						.OnKill(() => {
							// OnKill fires both when the tween completes and when Startle kills
							// it. That is why Startle calls SetFlyingModel after the kill.
							SetSittingModel();
							_sitDownTween = null;
						});

					ReservedLandingSpot.parent = transform;
					return;
				}
			} else {
				var velocityMagnitude = Velocity.magnitude;

				if (velocityMagnitude > 0.0f) {
					var velocityDirection = Vector3.SlerpUnclamped(Velocity / velocityMagnitude, FlightDirection, turnWeight);
					// Remap receives 1 → MaxSpeedUp and -1 → MaxSpeedDown, so a climbing heading
					// targets the slower up speed and a dive targets the faster down speed.
					var maxSpeed = velocityDirection.y.Remap(1.0f, -1.0f, BirdFlockSettings.MaxSpeedUp, BirdFlockSettings.MaxSpeedDown);
					// Speed eases toward that target by accelerationWeight, while direction is
					// slerped separately by turnWeight.
					var speed = Mathf.LerpUnclamped(velocityMagnitude, maxSpeed, accelerationWeight);
					Velocity = velocityDirection * speed;
				} else {
					// A bird with zero velocity takes FlightDirection as a unit-speed velocity so
					// the slerp has a direction next time.
					Velocity = FlightDirection;
				}
			}

			transform.position += Velocity * Time.deltaTime;

			if (Velocity.sqrMagnitude > 0.0f) {
				var upVector = transform.up;
				var lookRotation = Quaternion.LookRotation(Velocity, upVector);
				var rotation = lookRotation.eulerAngles;
				// The roll is eased 1% toward zero each frame, so banking fades gradually.
				rotation.z = Mathf.LerpAngle(rotation.z, 0.0f, 0.01f);
				var lerpedRotation = Quaternion.Euler(rotation);
				transform.rotation = lerpedRotation;
			}

			if (IsVisible()) {
				var animatorInfo = FlyingAnimator.GetCurrentAnimatorStateInfo(0);

				if (animatorInfo.shortNameHash == Fly || animatorInfo.shortNameHash == Landing) {
					// The fractional part gives the position within the current loop. For example,
					// 2.7 becomes 0.7, which plays the flap once; the flag rearms in the loop's
					// first half.
					var normalizedTime = animatorInfo.normalizedTime % 1.0f;
					if (normalizedTime > 0.5f) {
						if (_didPlaySoundThisLoop == false) {
							RuntimeManager.PlayOneShot(Configs.Sound.BirdFlap, transform.position);
							_didPlaySoundThisLoop = true;
						}
					} else {
						_didPlaySoundThisLoop = false;
					}
				}
			}
		}

		public void ResetAccumulator() {
			// The previous heading scaled by Momentum keeps the bird from turning instantly toward
			// the new forces.
			_directionAccumulator = FlightDirection * BirdFlockSettings.Momentum;
			_alignmentAccumulator = Vector3.zero;
		}

		/// <summary>
		/// Alignment sums neighbours' headings unscaled; ComputeDirection normalizes the sum, so
		/// the neighbour count does not change its weight. Separation is added only inside
		/// MinSeparation.
		/// </summary>
		public void AddBoidForces(Bird otherBird, Vector3 towardsOtherBird, float distance) {
			_alignmentAccumulator += otherBird.FlightDirection;

			var cohesion = towardsOtherBird * BirdFlockSettings.CohesionStrength;
			_directionAccumulator += cohesion;

			if (distance < BirdFlockSettings.MinSeparation) {
				var separation = BirdFlockSettings.SeparationStrength * (-towardsOtherBird);
				_directionAccumulator += separation;
			}
		}

		public void AddObstacleForce(Vector3 obstacle) {
			var towardsObstacle = obstacle - Position;
			// Only obstacles ahead of the velocity push. The push is away from the obstacle,
			// perpendicular to the heading, and fades linearly with distance. With defaults, at
			// distance 2 the push is (1 - 2/8) * 5 = 3.75.
			if (Vector3.Dot(towardsObstacle, Velocity) > 0.0f) {
				var distance = towardsObstacle.magnitude;
				if (distance < BirdFlockSettings.ObstacleSeparationDistance) {
					var separationDirection = Vector3
					                          .ProjectOnPlane(towardsObstacle, FlightDirection)
					                          .normalized;

					var separation = (1.0f - distance / BirdFlockSettings.ObstacleSeparationDistance)
					                 * BirdFlockSettings.ObstacleSeparationStrength
					                 * (-separationDirection);

					_directionAccumulator += separation;
				}
			}
		}

		public void AddAttractorForce() {
			var towardsAttractor = _attractorPoint - Position;
			// Y value is ignored since we want the birds to stay at their height
			if (Mathf.Abs(towardsAttractor.y) < 5.0f) {
				towardsAttractor.y = 0.0f;
			}

			// With defaults, a bird 13 units away gets strength 1 + (13 - 3) * 0.18 = 2.8 times
			// AttractorStrength.
			var distance = towardsAttractor.magnitude;
			towardsAttractor /= distance;

			if (distance > BirdFlockSettings.MinAttractorDistance) {
				var distanceAfterMin = distance - BirdFlockSettings.MinAttractorDistance;
				// While the direction always points straight towards the attractor,
				// the stength of the attraction slowly increases with distance
				var strengthIncrease = 1.0f + distanceAfterMin * BirdFlockSettings.AttractorStrengthSlope;
				var attractorForce = towardsAttractor * (BirdFlockSettings.AttractorStrength * strengthIncrease);
				_directionAccumulator += attractorForce;
			}
		}

		public void ComputeDirection() {
			// A bird with no neighbours has a zero alignment sum, which normalizes to zero and
			// adds nothing.
			var alignment = _alignmentAccumulator.normalized * BirdFlockSettings.AlignmentStrength;
			_directionAccumulator += alignment;
			FlightDirection = _directionAccumulator.normalized;
		}

		public void TryToLand() {
			// Calls made while already searching or sitting are ignored.
			if (State == BirdState.FlyingFindingLandingSpot || State == BirdState.Sitting) return;

			if (IsVisible()) {
				RuntimeManager.PlayOneShot(Configs.Sound.BirdCaw, transform.position);
			}

			State = BirdState.FlyingFindingLandingSpot;
			// Runs in the SlowUpdate segment, separately from UpdateFlying.
			Timing.RunCoroutine(AttemptLanding(), Segment.SlowUpdate);
		}

		public void FlyAwayFrom(Vector3 centerOfLevel) {
			Startle();
			IsFlyingAway = true;
			// The bird heads to a random ring point 50–75 units from the level centre, and becomes
			// removable 10 seconds later.
			_attractorPoint = GetPointUnderFogOnCircleAround(centerOfLevel);
			ReadyToRemove = Time.time + 10.0f;
		}

		public float ReadyToRemove { get; private set; }

		public void FlyTo(Vector3 centerOfLevel) {
			IsFlyingAway = false;
			_attractorPoint = centerOfLevel;
		}

		/// <summary>
		/// Only Sitting and FlyingLanding change state here. A flying bird only plays the sound,
		/// and only when on screen.
		/// </summary>
		public void Startle() {
			if (IsVisible()) {
				RuntimeManager.PlayOneShot(Configs.Sound.BirdStartle, transform.position);
			}

			if (State == BirdState.Sitting) {
				State = BirdState.Flying;
				_sitDownTween?.Kill();

				// Looking up:
				FlightDirection = transform.TransformDirection(0, 1, 1).normalized;
				// A takeoff burst of four times MaxSpeedUp (16 units/s with defaults) that
				// UpdateFlying eases back down.
				Velocity = FlightDirection * BirdFlockSettings.MaxSpeedUp * 4;

				ReservedLandingSpot.position = transform.position;
				ReservedLandingSpot.parent = transform;
				SetFlyingModel();
			} else if (State == BirdState.FlyingLanding) {
				State = BirdState.Flying;
				FlyingAnimator.SetBool(Landing, false);
				_sitDownTween?.Kill();
				SetFlyingModel();
			}

		}

		public void Init(BirdFlock birdFlock, Vector3 centerOfLevel) {
			var point = GetPointUnderFogOnCircleAround(centerOfLevel);
			transform.SetParent(birdFlock.transform);
			transform.position = point;
		}

		private IEnumerator<float> SittingIdleActions() {
			while (State == BirdState.Sitting) {
				// Picks idle index 0–6, since the integer Random.Range excludes its upper bound.
				SittingAnimator.SetInteger(IdleAnim, Random.Range(0, 7));
				yield return Timing.WaitForSeconds(Random.Range(1.2f, 1.5f));

				if (Random.value < 0.3f) {
					SittingAnimator.SetInteger(IdleAnim, -1);

					float angle;
					if (Random.value < 0.5f) {
						angle = -Random.Range(40, 80);
						SittingAnimator.SetTrigger(TurnLeft);
					} else {
						angle = Random.Range(40, 80);
						SittingAnimator.SetTrigger(TurnRight);
					}

					var t = 0.0f;
					const float turnDurationInSeconds = 0.75f;
					// Converts the total angle into degrees per second. For example, 60° over 0.75
					// s becomes 80°/s, applied each frame scaled by deltaTime.
					angle /= turnDurationInSeconds;
					while (t < turnDurationInSeconds) {
						yield return Timing.WaitForOneFrame;
						var delta = Time.deltaTime;
						transform.Rotate(0.0f, angle * delta, 0.0f);
						t += delta;
					}
				}
			}
		}

		private void SetSittingModel() {
			FlyingAnimator.gameObject.SetActive(false);
			SittingAnimator.gameObject.SetActive(true);
		}

		private void SetFlyingModel() {
			FlyingAnimator.SetBool(Sitting, false);
			FlyingAnimator.gameObject.SetActive(true);
			SittingAnimator.gameObject.SetActive(false);
		}

		[Conditional("UNITY_EDITOR")]
		private void ShowForceDebug(Vector3 force, Color color) {
		}

		private bool IsVisible() {
			var viewportPos = _camera.WorldToViewportPoint(transform.position);
			// Counts the bird as visible if it is in front of the camera and within a 10% margin
			// beyond each viewport edge.
			return viewportPos.z > 0
			       && viewportPos.x > -0.1f
			       && viewportPos.y > -0.1f
			       && viewportPos.x < 1.1f
			       && viewportPos.y < 1.1f;
		}

		private IEnumerator<float> AttemptLanding() {
			while (State == BirdState.FlyingFindingLandingSpot) {
				var position = transform.position;
				// Casts every 0.4 s from where the bird will be after one second. The direction is
				// horizontal toward the attractor with y forced to -1, so the cast angles
				// downward.
				var futureOrigin = position + Velocity;
				var directionToCenter = _attractorPoint - futureOrigin;
				directionToCenter.y = 0.0f;
				directionToCenter.Normalize();
				directionToCenter.y = -1.0f;

				Debug.DrawLine(futureOrigin, futureOrigin + directionToCenter * 10, color: Color.blue, duration: 1);
				var hit = Physics.SphereCast(futureOrigin, 0.4f, directionToCenter, out var hitInfo, 20f,
					layerMask: LayerMasks.BirdsCannotSitInside, queryTriggerInteraction: QueryTriggerInteraction.Collide);
				// A hit is accepted only on the Blocks layer with a surface normal's y above 0.8,
				// meaning the surface is tilted no more than about 37° from flat.
				if (hit && hitInfo.collider.gameObject.layer == Layers.Blocks && hitInfo.normal.y > 0.8f) {
					_landingSpot = hitInfo.point;
					State = BirdState.FlyingLanding;
					FlyingAnimator.SetBool(Landing, false);
					ReservedLandingSpot.position = hitInfo.point;
					ReservedLandingSpot.parent = transform.parent;
					yield break;
				}

				yield return Timing.WaitForSeconds(0.4f);
			}
		}

		/// <summary>
		/// Picks a random angle and a radius between 50 and 75 in the XZ plane around point, and
		/// fixes the height at -2.
		/// </summary>
		private static Vector3 GetPointUnderFogOnCircleAround(Vector3 point) {
			var circle = MathUtils.FromPolar(Random.Range(0.0f, 2.0f * Mathf.PI), Random.Range(50.0f, 75.0f));
			point.x += circle.x;
			point.z += circle.y;
			point.y = -2.0f;
			return point;
		}
	}
}
