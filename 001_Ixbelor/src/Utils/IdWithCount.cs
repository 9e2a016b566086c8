/*
 * A serializable pair of a uint id value and an int amount.
 */
namespace Ixbelor.Utils
{
    using System;

    [Serializable]
    public struct IdWithCount
    {
        public int Amount;
        public uint Value;
    }
}
