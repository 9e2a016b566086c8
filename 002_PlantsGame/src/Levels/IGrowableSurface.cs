using PlantsGame.Blocks;
using UnityEngine;

namespace PlantsGame.Levels
{
    /// <summary>
    /// Something a seed can land on and grow a plant from.
    /// </summary>
    public interface IGrowableSurface
    {
        Transform transform { get; }
        LevelContainer LevelContainer { get; }

        void OnHitBySeed();

        /// <summary>
        /// The planter block that feeds a plant grown here, or null.
        /// </summary>
        Block GetPlanter();
    }

    /// <summary>
    /// Something a held block can be placed on.
    /// </summary>
    public interface IBlockPlaceSurface
    {
        bool IsPlacedOrStatic { get; }
        LevelContainer LevelContainer { get; }

        /// <summary>
        /// Null for static ground.
        /// </summary>
        Rigidbody Rigidbody { get; }
        BoxCollider BoundingBox { get; }
        bool CanReceiveConnector { get; }
        bool ForceConnectorBehaviour { get; }
    }
}
