/*
 * Walks an ItemSource queue and fills one batch of prefabs on each MoveNext. Each batch is handed
 * out BatchCount times before the next one. An infinite batch repeats without end. The position,
 * made of batch index and repeat count, is exposed through IItemDispenserData so it can be saved
 * and restored with SetState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PlantsGame.Levels {
    public class ItemSourceDispenser : IEnumerator<IReadOnlyCollection<GameObject>>, IItemDispenserData {
        private readonly ItemSource _itemSource;
        private int _currentBatchIndex;
        private int _currentBatchRepeat;
        private readonly List<GameObject> _batch = new();

        public ItemSourceDispenser(ItemSource itemSource) {
            _itemSource = itemSource;
            AllItemsDispensed = itemSource.IsEmpty;
        }

        public bool AllItemsDispensed { get; private set; }

        /// <summary>
        /// Always the same list instance, refilled by every MoveNext, so a caller that keeps it
        /// sees its contents change.
        /// </summary>
        public IReadOnlyCollection<GameObject> Current => _batch;

        object IEnumerator.Current => Current;

        public bool IsInfinite => _itemSource.IsInfinite;

        public int RemainingBatches => _itemSource.GetRemainingBatches(_currentBatchIndex, _currentBatchRepeat);

        public int BatchIndex => _currentBatchIndex;

        public int BatchRepeat => _currentBatchRepeat;

        public bool MoveNext() {
            // Once AllItemsDispensed is set it stays set until Reset; SetState does not clear it.
            if (_currentBatchIndex >= _itemSource.ItemQueue.Count || AllItemsDispensed) {
                AllItemsDispensed = true;

                return false;
            }

            var batch = _itemSource.ItemQueue[_currentBatchIndex];

            // Batches without a valid prefab and a positive count are skipped. Running off the end
            // of the queue marks everything as dispensed.
            while (!batch.HasItems) {
                _currentBatchIndex++;

                if (_currentBatchIndex >= _itemSource.ItemQueue.Count) {
                    AllItemsDispensed = true;

                    return false;
                }

                batch = _itemSource.ItemQueue[_currentBatchIndex];
            }

            _batch.Clear();

            // Expands counts into separate entries: a batch with A×2 and B×1 becomes [A, A, B].
            foreach (var itemAndCount in batch.Contents) {
                for (int i = 0; i < itemAndCount.Count; i++) {
                    _batch.Add(itemAndCount.Prefab);
                }
            }

            _currentBatchRepeat++;

            // With BatchCount 2, the first call leaves repeat at 1. The second call resets it to 0
            // and moves to the next batch. An infinite batch never advances, and its repeat count
            // keeps rising.
            if (!batch.Infinite && _currentBatchRepeat >= batch.BatchCount) {
                _currentBatchRepeat = 0;
                _currentBatchIndex++;
            }

            return true;
        }

        public void Reset() {
            _currentBatchIndex = 0;
            _currentBatchRepeat = 0;
            AllItemsDispensed = _itemSource.IsEmpty;
        }

        public void Dispose() {
        }

        /// <summary>
        /// Indices are copied without range checks. A batch index past the end makes the next
        /// MoveNext report that everything is dispensed.
        /// </summary>
        public void SetState(IItemDispenserData state) {
            _currentBatchIndex = state.BatchIndex;
            _currentBatchRepeat = state.BatchRepeat;
        }
    }
}
