using System;
using JetBrains.Annotations;

namespace PlantsGame
{
    /// <summary>
    /// Flags: the values combine, for example 3 keeps both seeds and blocks and incubator energy.
    /// </summary>
    [Flags]
    public enum KeepThings
    {
        [UsedImplicitly] Nothing = 0,
        SeedsAndBlocks = 1,
        IncubatorEnergy = 2
    }
}
