using System;
using System.Collections.Generic;
using Ixbelor.AssetPipeline;
using UnityEngine;

namespace PlantsGame.Plants
{
    /// <summary>
    /// Prefab of one plant branch segment. The branch grows along its local up axis from its
    /// origin, and its BranchSockets (children, in hierarchy order) are where further branches
    /// attach. A plant instantiates the template once per grown branch.
    /// </summary>
    public class BranchTemplate : MonoBehaviour, IHasDatabaseId
    {
        [SerializeField] private uint _databaseId;

        /// <summary>
        /// Energy the plant spends to grow this branch; cutting it off can give it back.
        /// </summary>
        public int EnergyCost = 10;

        /// <summary>
        /// The space the branch takes for obstruction tests: a capsule of this radius along local
        /// up from the origin to Length.
        /// </summary>
        public float Length = 1f;
        public float Radius = 0.1f;

        /// <summary>
        /// Random turn in degrees around the socket's up axis when the branch grows; 0 keeps the
        /// socket's orientation.
        /// </summary>
        public float RandomTwist;

        /// <summary>
        /// Points on this branch where the plant can hang a fruit.
        /// </summary>
        public List<Transform> FruitSpots;

        [NonSerialized] private BranchSocket[] _sockets;
        [NonSerialized] private Vector3[] _socketPositions;
        [NonSerialized] private Quaternion[] _socketRotations;

        public uint DatabaseId
        {
            get => _databaseId;
            set => _databaseId = value;
        }

        /// <summary>
        /// Found once, in hierarchy order, so socket indices match between the prefab and every
        /// instance of it, and between a save and its load.
        /// </summary>
        public BranchSocket[] Sockets => _sockets ??= GetComponentsInChildren<BranchSocket>(true);

        /// <summary>
        /// The socket's pose relative to this template's origin.
        /// </summary>
        public void GetSocketPose(int index, out Vector3 position, out Quaternion rotation)
        {
            if (_socketPositions == null)
            {
                var sockets = Sockets;
                _socketPositions = new Vector3[sockets.Length];
                _socketRotations = new Quaternion[sockets.Length];
                var inverseRotation = Quaternion.Inverse(transform.rotation);
                for (var i = 0; i < sockets.Length; i++)
                {
                    _socketPositions[i] = inverseRotation * (sockets[i].transform.position - transform.position);
                    _socketRotations[i] = inverseRotation * sockets[i].transform.rotation;
                }
            }

            position = _socketPositions[index];
            rotation = _socketRotations[index];
        }
    }
}
