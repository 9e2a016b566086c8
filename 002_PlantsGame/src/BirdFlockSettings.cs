/*
 * Asset of tunable values shared by the birds of a flock. It holds the flap-speed curve and speed
 * limits read by Bird.UpdateFlying, the weights for boid, obstacle and attractor steering, and
 * intervals for boid, obstacle, sitting and population updates.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame {
	public class BirdFlockSettings : ScriptableObject {
		public AnimationCurve VerticalVelocityFlapSpeed;

		[Range(0.05f, 1)]
		public float ComputeBoidsInterval = 0.16f;
		/// <summary>
		/// Bird maps a climbing heading toward MaxSpeedUp and a diving heading toward MaxSpeedDown.
		/// </summary>
		public float MaxSpeedUp = 4.0f;
		public float MaxSpeedDown = 12.0f;
		public float MaxSpeedLanding = 4.0f;
		[Range(0, 1)]
		public float TurnSpeed = 0.03f;
		[Range(0, 1)]
		public float Acceleration = 0.01f;
		public float Momentum = 1.0f;
		public float InfluenceDistance = 10.0f;
		public float MinSeparation = 4.0f;
		public float SeparationStrength = 1.0f;
		public float AlignmentStrength = 1.0f;
		public float CohesionStrength = 1.0f;
		public float ObstacleSeparationDistance = 8.0f;
		public float ObstacleSeparationStrength = 5.0f;
		[FormerlySerializedAs("CheckForObstaclesTimeout")]
		public float ObstacleCheckInterval = 2.0f;

		public float MinAttractorDistance = 3.0f;
		public float AttractorStrengthSlope = 0.18f;
		public float AttractorStrength = 1.0f;

		public float BirdSitDownInterval = 8.0f;
		public float UpdateBirdAmountInterval = 30.0f;

		[Range(0.0f, 1.0f)]
		public float SitProbability = 1.0f;
	}
}
