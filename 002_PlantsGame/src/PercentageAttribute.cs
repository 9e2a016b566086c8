/*
 * Declares a memberless marker attribute that can be applied at most once to a field or property.
 */
using System;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PlantsGame {
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property,
                    AllowMultiple = false)]
    public class PercentageAttribute : Attribute {
    }
}
