/*
 * Describes an ordered list of item sets and hands them out as random batches. GetDispenser
 * returns an enumerator whose Current is a reused list that each MoveNext refills. The enumerator
 * draws without replacement from a buffer filled from the current set's GetBuffer, and moves to
 * the next set after BatchCount batches unless that set repeats forever. Its position can be saved
 * and restored as an ItemDispenserState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace PlantsGame
{
    [Serializable]
    public class ItemSource
    {
        [FormerlySerializedAs("BlockSets")]
        public List<ItemSet> ItemSets;

        public bool IsEmpty => ItemSets.TrueForAll(set => set.IsEmpty);
        public bool IsInfinite => ItemSets.Any(set => set.RepeatInfinite);
        public bool BatchSizeOneOnly => ItemSets.TrueForAll(i => i.BatchSize == 1);

        /// <summary>
        /// The default is one set with a single Amount-1 option and no prefabs, so the source
        /// counts as empty until prefabs are added.
        /// </summary>
        public ItemSource()
        {
            ItemSets = new List<ItemSet>
            {
                new()
                {
                    new ItemOption(1)
                }
            };
        }

        public ItemSourceDispenser GetDispenser() => new ItemSourceDispenser(this);

        /// <summary>
        /// Example: with BatchCounts 3 and 2, setIndex 0 and repeat 1 give (3−1)+2 = 4.
        /// RepeatInfinite is not considered, and an index past the end gives 0.
        /// </summary>
        public int GetRemainingBatches(int setIndex, int currentBatchRepeat)
        {
            if (setIndex >= ItemSets.Count) return 0;

            var remainingBatches = ItemSets[setIndex].BatchCount - currentBatchRepeat;

            for (var i = setIndex + 1; i < ItemSets.Count; i++)
            {
                remainingBatches += ItemSets[i].BatchCount;
            }

            return remainingBatches;
        }
    }

    public class ItemSourceDispenser : IEnumerator<IReadOnlyCollection<GameObject>>
    {
        private readonly ItemSource _itemSource;
        /// <summary>
        /// Current returns this same list, so its contents change on the next MoveNext; callers
        /// that keep a batch must copy it.
        /// </summary>
        private readonly List<GameObject> _batch = new();
        /// <summary>
        /// Leftover items carry across batches of the same set, so one buffer fill is used up
        /// before the next. For example, with Amount 3 and BatchSize 2, the second batch takes the
        /// last item and then refills.
        /// </summary>
        private readonly List<GameObject> _buffer = new();

        private int _currentSetIndex;
        private int _currentBatchRepeat;

        public ItemSourceDispenser(ItemSource itemSource)
        {
            _itemSource = itemSource;
            AllItemsDispensed = itemSource.IsEmpty;
        }

        public bool AllItemsDispensed { get; private set; }
        public IReadOnlyCollection<GameObject> Current => _batch;
        object IEnumerator.Current => Current;
        public bool IsInfinite => _itemSource.IsInfinite;
        public int RemainingBatches => _itemSource.GetRemainingBatches(_currentSetIndex, _currentBatchRepeat);

        public bool MoveNext()
        {
            if (_currentSetIndex >= _itemSource.ItemSets.Count || AllItemsDispensed)
            {
                AllItemsDispensed = true;
                return false;
            }

            ItemSet currentSet = _itemSource.ItemSets[_currentSetIndex];

            // Skips sets with nothing to give; running off the end marks the dispenser finished.
            while (currentSet.IsEmpty)
            {
                _currentSetIndex++;

                if (_currentSetIndex >= _itemSource.ItemSets.Count)
                {
                    AllItemsDispensed = true;
                    return false;
                }

                currentSet = _itemSource.ItemSets[_currentSetIndex];
            }

            _batch.Clear();
            for (var i = 0; i < currentSet.BatchSize; i++)
            {
                if (_buffer.Count == 0)
                {
                    _buffer.AddRange(currentSet.GetBuffer());
                }

                int index = Random.Range(0, _buffer.Count);
                _batch.Add(_buffer[index]);
                _buffer.RemoveAt(index);
            }

            _currentBatchRepeat++;
            // A RepeatInfinite set never advances, so sets after it are not reached.
            if (!currentSet.RepeatInfinite && _currentBatchRepeat >= currentSet.BatchCount)
            {
                _buffer.Clear();
                _currentBatchRepeat = 0;
                _currentSetIndex++;
            }

            return true;
        }

        /// <summary>
        /// Starts again from the first set; only an empty source stays finished.
        /// </summary>
        public void Reset()
        {
            _currentSetIndex = 0;
            _currentBatchRepeat = 0;
            AllItemsDispensed = _itemSource.IsEmpty;
            _buffer.Clear();
        }

        public void Dispose()
        {
        }

        public ItemDispenserState GetState() => new()
        {
            SetIndex = _currentSetIndex,
            CurrentRepeat = _currentBatchRepeat
        };

        /// <summary>
        /// Restores only the indices; the buffer and AllItemsDispensed keep their current values.
        /// </summary>
        public void SetState(ItemDispenserState state)
        {
            _currentSetIndex = state.SetIndex;
            _currentBatchRepeat = state.CurrentRepeat;
        }
    }

    [Serializable]
    public class ItemDispenserState
    {
        public int SetIndex;
        public int CurrentRepeat;
    }
}
