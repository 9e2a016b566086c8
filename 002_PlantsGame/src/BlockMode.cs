/*
 * Bit-flag block states; PlacedFrozen (12) and PlacedSelected (20) both carry the Placed bit 4.
 */
using System;

namespace PlantsGame
{
    [Flags]
    public enum BlockMode
    {
        Undefined = 0,
        InClump = 1,
        Preview = 2,
        Placed = 4,
        PlacedFrozen = Placed | 8,
        PlacedSelected = Placed | 16,
        Static = 32
    }
}
