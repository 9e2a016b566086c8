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

	public static class KeepThingsExtensions
	{
		/// <summary>
		/// Returns whether a specific bitwise flag is enabled in a value.
		/// </summary>
		public static bool HasFlagFast(this KeepThings value, KeepThings flag)
		{
			// True when any bit of flag is set.
			return (value & flag) != 0;
		}
	}
}
