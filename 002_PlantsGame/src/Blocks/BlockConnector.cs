/*
 * Serializable position and direction pair; the shared pivot connector sits at the origin pointing
 * down.
 */
using UnityEngine;

namespace PlantsGame.Blocks
{
    [System.Serializable]
    public class BlockConnector
    {
        public Vector3 Position;
        public Vector3 Direction;

        public static readonly BlockConnector PivotConnector = new BlockConnector()
            {Position = Vector3.zero, Direction = Vector3.down};
    }
}
