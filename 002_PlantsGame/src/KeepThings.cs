using System;

namespace PlantsGame
{
	/// <summary>
	/// Flags value: All combines Blocks and Plants.
	/// </summary>
	[Flags]
	public enum KeepThings
	{
		None = 0,
		Blocks = 1,
		Plants = 2,
		All = Blocks | Plants,
	}

	public static class KeepThingsExtensions
	{
		/// <summary>
		/// Returns whether a specific bitwise flag is enabled in a value.
		/// </summary>
		public static bool HasFlagFast(this KeepThings value, KeepThings flag)
		{
			// True when any bit of flag is set, so All matches a value with only Blocks.
			return (value & flag) != 0;
		}
	}
}
