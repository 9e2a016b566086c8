using PlantsGame.Blocks;
using UnityEngine;

namespace PlantsGame.Levels {
    /// <summary>
    ///     Component that strips all Block components in its children on Awake and removes their rigidbodies.
    /// </summary>
    public class DisabledBlocks : MonoBehaviour {
        /// <summary>
        /// Each block is stripped and its rigidbody is made kinematic before removal, so nothing is
        /// simulated during the frame until Destroy takes effect.
        /// </summary>
        private void Awake() {
            var blocks = GetComponentsInChildren<Block>();
            foreach (Block block in blocks) {
                block.Strip();

                if (block.TryGetComponent(out Rigidbody rb)) {
                    rb.isKinematic = true;
                    Destroy(rb);
                }
            }
        }
    }
}
