/*
 * A fixed surface inside a level that plants can grow on and blocks can be placed on. It answers
 * the surface interfaces with constants: it has no rigidbody and no planter, it counts as static,
 * and it can receive connectors. Awake caches the box collider and the nearest parent
 * LevelContainer.
 */
using PlantsGame.Blocks;
using UnityEngine;

namespace PlantsGame.Levels {
    [RequireComponent(typeof(BoxCollider))]
    public class GrowableSurface : MonoBehaviour, IGrowableSurface, IBlockPlaceSurface {
        private bool NotOnBlocksLayer => gameObject.layer != Layers.Blocks;
        public LevelContainer LevelContainer { get; private set; }
        public Rigidbody Rigidbody => null;
        public BoxCollider BoundingBox { get; private set; }

        Transform IGrowableSurface.transform => transform;
        public bool CanReceiveConnector => true;
        public bool ForceConnectorBehaviour => false;
        public bool IsPlacedOrStatic => true;

        private void Awake() {
            BoundingBox = GetComponent<BoxCollider>();
            LevelContainer = GetComponentInParent<LevelContainer>();
        }

        public Block GetPlanter() {
            return null;
        }

        public void OnHitBySeed() { }
    }
}
