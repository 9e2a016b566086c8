/*
 * Declares an empty ScriptableObject asset type that can be created from the Ixbelor menu.
 */
using UnityEngine;

namespace PlantsGame {
    [CreateAssetMenu(menuName = "Ixbelor/Overworld Data")]
    public class OverworldData : ScriptableObject {
    }
}
