/*
 * A serializable group of item options with batching rules that the dispenser reads: BatchSize
 * items per batch and BatchCount batches before moving on, unless RepeatInfinite is set. Add plus
 * IEnumerable make collection-initializer syntax work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace PlantsGame
{
    [Serializable]
    public class ItemSet : IEnumerable
    {
        public int BatchCount;
        public int BatchSize;
        public bool RepeatInfinite;

        [FormerlySerializedAs("BlockOptions")]
        public List<ItemOption> ItemOptions = new();

        public bool IsEmpty => ItemOptions.TrueForAll(option => option.IsEmpty);

        /// <summary>
        /// By default a set has one batch of one item and repeats forever.
        /// </summary>
        public ItemSet()
        {
            BatchCount = 1;
            BatchSize = 1;
            RepeatInfinite = true;
        }

        public IEnumerator GetEnumerator() => ItemOptions.GetEnumerator();

        /// <summary>
        /// Yields one randomly chosen prefab per unit of Amount for each option, in order. For
        /// example, Amounts 2 and 1 yield three prefabs, two of them from the first option's list.
        /// Options without prefabs add nothing.
        /// </summary>
        public IEnumerable<GameObject> GetBuffer()
        {
            foreach (ItemOption option in ItemOptions)
            {
                for (var i = 0; i < option.Amount; i++)
                {
                    if (option.Prefabs.Count > 0)
                    {
                        int prefabIndex = Random.Range(0, option.Prefabs.Count);
                        yield return option.Prefabs[prefabIndex];
                    }
                }
            }
        }

        public void Add(ItemOption option)
        {
            ItemOptions.Add(option);
        }

        public ItemSet Copy() => new()
        {
            BatchCount = BatchCount,
            BatchSize = BatchSize,
            RepeatInfinite = RepeatInfinite,
            ItemOptions = ItemOptions.Select(opt => opt.Copy()).ToList()
        };
    }
}
