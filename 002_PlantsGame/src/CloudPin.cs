/*
 * Scene marker; CloudSurface.Generate reads the world position of each active CloudPin as a fixed
 * height point.
 */
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame
{
    public class CloudPin : MonoBehaviour
    {
        float _generateCloudsTime;
        [SerializeField, HideInInspector] Vector3 _lastPosition = Vector3.negativeInfinity;
    }
}
