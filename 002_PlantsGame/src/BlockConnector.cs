/*
 * A serializable connection point with a position and direction, plus a shared pivot at the origin
 * pointing down.
 */
using System;
using UnityEngine;

namespace PlantsGame
{
    [Serializable]
    public class BlockConnector
    {
        public Vector3 Position;
        public Vector3 Direction;
        
        public static readonly BlockConnector PivotConnector = new BlockConnector{ Position = Vector3.zero, Direction = Vector3.down};
    }
}
