/*
 * A serializable integer range described by its Min and Max fields.
 */
namespace Ixbelor.Utils
{
    using System;

    [Serializable]
    public struct IntRange
    {
        public int Min;
        public int Max;
    }
}
