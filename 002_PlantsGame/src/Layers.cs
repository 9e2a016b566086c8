/*
 * Turns Unity layer names into layer indices and bitmasks once, in static field initializers, so
 * other code can use the numbers without string lookups. Layers holds single indices, and
 * LayerMasks ORs one bit per named layer. Both classes throw when a name is missing from the
 * project's layer settings. That exception surfaces as a TypeInitializationException the first
 * time the class is used.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace PlantsGame {
    public static class Layers {
        #region Custom layers

        public static readonly int Default = GetLayer("Default");
        public static readonly int Throwables = GetLayer("Throwables");
        public static readonly int ClumpItem = GetLayer("ClumpItem");

        public static readonly int Blocks = GetLayer("Blocks");
        public static readonly int BlocksUnfocused = GetLayer("BlocksUnfocused");
        public static readonly int BlocksTiny = GetLayer("BlocksTiny");

        public static readonly int Plants = GetLayer("Plants");
        public static readonly int PlantsUnfocused = GetLayer("PlantsUnfocused");

        public static readonly int Fruit = GetLayer("Fruit");

        public static readonly int Birds = GetLayer("Birds");
        [UsedImplicitly]
        public static readonly int Interactable = GetLayer("Interactable");
        #endregion

        #region Support methods

        [Pure]
        static int GetLayer(string layerName) {
            int layerNumber = LayerMask.NameToLayer(layerName);
            // NameToLayer returns -1 for an unknown name. Throwing here keeps -1 from being handed
            // out as a layer index.
            if (layerNumber == -1) {
                throw new Exception($"Layer '{layerName}' not found.");
            }

            return layerNumber;
        }

        #endregion
    }

    public static class LayerMasks {
        #region Custom masks

        public static readonly LayerMask Plants = GetLayerMask("Plants");
        public static readonly LayerMask Blocks = GetLayerMask("Blocks");
        /// <summary>
        /// Currently resolves to the same single-bit mask as Blocks.
        /// </summary>
        public static readonly LayerMask BlockPlacement = GetLayerMask("Blocks");
        public static readonly LayerMask BirdsCannotSitInside = GetLayerMask("Blocks", "BlocksTiny", "Birds");
        /// <summary>
        /// Combines the three block layers into one mask for queries that should hit any of them.
        /// </summary>
        public static readonly LayerMask AllBlocks = GetLayerMask("Blocks", "BlocksTiny", "BlocksUnfocused");

        public static readonly LayerMask Fruit = GetLayerMask("Fruit");

        #endregion

        #region Support methods

        [Pure]
        private static LayerMask GetLayerMask(params string[] layerNames) {
            if (layerNames == null)
                throw new ArgumentNullException(nameof(layerNames));

            // Each layer index n sets bit n. For example, if Blocks, BlocksTiny and Birds sat at
            // indices 8, 9 and 12, the mask would be 256 + 512 + 4096 = 4864. A repeated name sets
            // the same bit again and changes nothing.
            int mask = 0;
            foreach (string layerName in layerNames) {
                int layerNumber = LayerMask.NameToLayer(layerName);
                if (layerNumber != -1) {
                    mask |= (1 << layerNumber);
                }
                else {
                    throw new Exception($"Layer '{layerName}' not found.");
                }
            }

            // The int converts implicitly to LayerMask.
            return mask;
        }

        #endregion
    }
}
