/*
 * On Awake, strips each active child Block and removes its Rigidbody, leaving the blocks as static
 * pieces.
 */
using UnityEngine;

namespace PlantsGame
{
    public class DisabledBlocks : MonoBehaviour
    {
        void Awake()
        {
            foreach (var block in GetComponentsInChildren<Block>())
            {
                block.Strip();

                if (block.TryGetComponent<Rigidbody>(out var rigidbody))
                {
                    // Destroy is deferred to the end of the frame; setting isKinematic first takes
                    // the body out of simulation right away.
                    rigidbody.isKinematic = true;
                    Destroy(rigidbody);
                }
            }
        }
    }
}
