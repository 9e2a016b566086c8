/*
 * Carries objects between a world camera and a UI camera so that they keep their place on screen.
 * Positions pass through one camera's viewport coordinates and back out of the other's. Rotations
 * are turned by the difference between the two camera rotations, which keeps the object's
 * orientation relative to the camera.
 */
using UnityEngine;

namespace PlantsGame {
	public class UISpaceConverter : MonoBehaviour {
		public Camera WorldCamera;
		public Camera UICamera;

		public void MoveToUISpace (Transform item) {
			MoveToCamera (item, WorldCamera, UICamera);
		}

		public void MoveToUISpace (Transform item, float newCameraDistance) {
			MoveToCamera (item, WorldCamera, UICamera, newCameraDistance);
		}

		public void MoveToWorldSpace (Transform item) {
			MoveToCamera (item, UICamera, WorldCamera);
		}

		public Vector3 TransformToUISpace (Vector3 pos) {
			return TransformToCamera (pos, WorldCamera, UICamera);
		}

		static void MoveToCamera (Transform transform, Camera fromCamera, Camera toCamera, float newCameraDistance) {
			transform.position = TransformToCamera (transform.position, fromCamera, toCamera, newCameraDistance);
			var rotation = toCamera.transform.rotation * Quaternion.Inverse (fromCamera.transform.rotation);
			transform.rotation = rotation * transform.rotation;
		}

		static void MoveToCamera (Transform transform, Camera fromCamera, Camera toCamera) {
			transform.position = TransformToCamera (transform.position, fromCamera, toCamera);
			var rotation = toCamera.transform.rotation * Quaternion.Inverse (fromCamera.transform.rotation);
			transform.rotation = rotation * transform.rotation;
		}

		static Vector3 TransformToCamera (Vector3 point, Camera fromCamera, Camera toCamera) {
			var viewport = fromCamera.WorldToViewportPoint (point);
			// Depth is scaled by the field-of-view ratio; from 60° to 30°, a point 10 units away
			// ends up 20 units in front of the target camera.
			viewport.z *= fromCamera.fieldOfView / toCamera.fieldOfView;
			var newPoint = toCamera.ViewportToWorldPoint (viewport);
			return newPoint;
		}

		static Vector3 TransformToCamera (Vector3 point, Camera fromCamera, Camera toCamera, float newCameraDistance) {
			var viewport = fromCamera.WorldToViewportPoint (point);
			// Here the depth is replaced outright, so the object sits exactly newCameraDistance in
			// front of the target camera.
			viewport.z = newCameraDistance;
			var newPoint = toCamera.ViewportToWorldPoint (viewport);
			return newPoint;
		}
	}
}
