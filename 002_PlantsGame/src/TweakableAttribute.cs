/*
 * Declares an attribute with no members that can mark fields and properties.
 */
using System;

namespace PlantsGame {
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TweakableAttribute : Attribute {
	}
}
