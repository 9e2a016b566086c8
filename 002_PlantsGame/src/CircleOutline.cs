/*
 * Exposes the radius of a serialized Shapes Disc so other code can read and set it.
 */
using Shapes;
using UnityEngine;

namespace PlantsGame
{
    public class CircleOutline : MonoBehaviour
    {
        [SerializeField] Disc _disc;

        public float Radius
        {
            get => _disc.Radius;
            set => _disc.Radius = value;
        }
    }
}
