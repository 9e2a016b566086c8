/*
 * Bit flags for six optional connector directions, so several can be combined in one value.
 */
using System;
using UnityEngine;

namespace PlantsGame.Blocks
{
    [Flags]
    public enum OptionalBlockConnectorDirection
    {
        None = 0,
        Up = 1 << 0,
        Down = 1 << 1,
        Forward = 1 << 2,
        Back = 1 << 3,
        Left = 1 << 4,
        Right = 1 << 5,
    }

    public static class OptionalBlockConnectorDirectionExtensions
    {
        /// <summary>
        /// True when value shares any bit with flag, so a combined flag matches on partial overlap
        /// and None never matches.
        /// </summary>
        public static bool HasFlagFast(this OptionalBlockConnectorDirection value, OptionalBlockConnectorDirection flag)
        {
            return (value & flag) != 0;
        }
    }
}
