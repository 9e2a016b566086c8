/*
 * Bobs the object vertically about its parent's origin, with a period of about 4.8 s, and tilts it
 * in a circle about every 6.3 s.
 */
using UnityEngine;

namespace PlantsGame {
	public class Wobble : MonoBehaviour {
		public float Amplitude = 0.05f;
		public float MaxAngle = 2f;

		private void Update () {
			var t = Time.time;
			transform.localPosition = new Vector3 (0f, Mathf.Sin (t * 1.3f) * Amplitude, 0f);
			transform.localRotation = Quaternion.Euler (Mathf.Sin (t) * MaxAngle, 0, Mathf.Cos (t) * MaxAngle);
		}
	}
}
