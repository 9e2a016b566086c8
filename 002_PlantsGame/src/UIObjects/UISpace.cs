/*
 * Moves objects and points between the world camera's view and the UI camera's view so that they
 * stay at the same spot on screen. Each conversion goes through viewport coordinates: one camera
 * projects the point and the other unprojects it. The depth is either scaled by the ratio of the
 * two fields of view or replaced by a given distance. Moving a Transform also applies the rotation
 * difference between the cameras, so the object keeps its orientation relative to the view.
 */
using UnityEngine;

namespace PlantsGame.UIObjects
{
    /// <summary>
    /// Space where all the UI objects are.
    /// </summary>
    public class UISpace : MonoBehaviour
    {
        [SerializeField] private Camera WorldCamera;
        [SerializeField] private Camera UICamera;

        public void MoveToUISpace(Transform item)
        {
            MoveToCamera(item, WorldCamera, UICamera);
        }

        public void MoveToUISpace(Transform item, float newCameraDistance)
        {
            MoveToCamera(item, WorldCamera, UICamera, newCameraDistance);
        }

        public void MoveToWorldSpace(Transform item)
        {
            MoveToCamera(item, UICamera, WorldCamera);
        }
        
        public Vector3 TransformToUISpace(Vector3 pos, float newCameraDistance)
        {
            return TransformToCamera(pos, WorldCamera, UICamera, newCameraDistance);
        }

        private static void MoveToCamera(Transform transform, Camera fromCamera, Camera toCamera, float newCameraDistance)
        {
            transform.position = TransformToCamera(transform.position, fromCamera, toCamera, newCameraDistance);
            var originalTransform = fromCamera.transform;
            // Maps the source camera's frame onto the target's; applied on the left, it turns the
            // object as if it were fixed to the camera.
            var deltaRotation = toCamera.transform.rotation * Quaternion.Inverse(originalTransform.rotation);
            transform.rotation = deltaRotation * transform.rotation;
        }
        
        private static void MoveToCamera(Transform transform, Camera fromCamera, Camera toCamera)
        {
            transform.position = TransformToCamera(transform.position, fromCamera, toCamera);
            var originalTransform = fromCamera.transform;
            var deltaRotation = toCamera.transform.rotation * Quaternion.Inverse(originalTransform.rotation);
            transform.rotation = deltaRotation * transform.rotation;
        }

        private static Vector3 TransformToCamera(Vector3 point, Camera fromCamera, Camera toCamera)
        {
            var position = fromCamera.WorldToViewportPoint(point);
            // The depth is scaled by fovFrom / fovTo: 10 units under a 60° camera becomes 20 units
            // under a 30° camera.
            position.z *= fromCamera.fieldOfView / toCamera.fieldOfView;
            return toCamera.ViewportToWorldPoint(position);
        }


        private static Vector3 TransformToCamera(Vector3 point, Camera fromCamera, Camera toCamera,
            float newCameraDistance)
        {
            var position = fromCamera.WorldToViewportPoint(point);
            // Viewport x and y are kept and the depth is set outright, so the point lands at that
            // distance in front of the target camera.
            position.z = newCameraDistance;
            return toCamera.ViewportToWorldPoint(position);
        }
    }
}
