/*
 * The ordered queue of ItemBatches a level hands to the player. It reports whether any batch has
 * items, whether any batch is infinite and how many batches remain. It also creates the dispensers
 * that walk the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Serialization;

#pragma warning disable 649

namespace PlantsGame.Levels {
    /// <summary>
    ///     General class for levels where the player gets items, it has multiple item sets.
    /// </summary>
    [Serializable]
    public class ItemSource {
        [FormerlySerializedAs("Batches")]
        public List<ItemBatch> ItemQueue;

        public ItemSource(){
            ItemQueue = new List<ItemBatch>();
        }

        public bool IsEmpty => !ItemQueue.Any(b => b.HasItems);
        public bool IsInfinite => ItemQueue.Any(b => b.Infinite);

        public ItemSourceDispenser GetDispenser() {
            return new(this);
        }

        public int GetTotalBatches() {
            return ItemQueue.Sum(b => b.BatchCount);
        }

        /// <summary>
        /// Counts what is left from a position. For BatchCounts [2, 3, 1] at batchIndex 1 after one
        /// repeat, it gives 3 - 1 + 1 = 3. An index past the end gives 0.
        /// </summary>
        public int GetRemainingBatches(int batchIndex, int currentBatchRepeat) {
            if (batchIndex >= ItemQueue.Count) {
                return 0;
            }

            int result = ItemQueue[batchIndex].BatchCount - currentBatchRepeat;

            for (int i = batchIndex + 1; i < ItemQueue.Count; i++) {
                result += ItemQueue[i].BatchCount;
            }

            return result;
        }
    }
}
