/*
 * Serializable item descriptions. An ItemSet holds batch settings and a list of ItemOptions, where
 * each option is an amount plus a pool of prefabs. ItemWithCount pairs one prefab with a fixed
 * count. GetBuffer turns options into a flat sequence by random picks, and Copy builds new lists.
 * Both collection classes expose GetEnumerator and Add, so they can be filled with collection
 * initializers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace PlantsGame.Levels {
    [Serializable]
    public class ItemSet : IEnumerable {
        public int BatchCount;
        public int BatchSize;
        public bool RepeatInfinite;

        [FormerlySerializedAs("BlockOptions")]
        public List<ItemOption> ItemOptions = new();

        public ItemSet() {
            BatchCount = 1;
            BatchSize = 1;
            RepeatInfinite = true;
        }

        /// <summary>
        /// Also true when there are no options, because TrueForAll on an empty list returns true.
        /// </summary>
        public bool IsEmpty => ItemOptions.TrueForAll(option => option.IsEmpty);

        public IEnumerator GetEnumerator() {
            return ItemOptions.GetEnumerator();
        }

        /// <summary>
        /// Built lazily and drawn again on each enumeration. An option with Amount 3 and prefabs
        /// [A, B] yields three picks, each A or B, because the upper bound of the integer
        /// Random.Range is exclusive. An option with no prefabs yields nothing, whatever its
        /// Amount.
        /// </summary>
        public IEnumerable<GameObject> GetBuffer() {
            foreach (ItemOption option in ItemOptions) {
                for (int i = 0; i < option.Amount; i++) {
                    if (option.Prefabs.Count > 0) {
                        var randomPrefabIndex = Random.Range(0, option.Prefabs.Count);
                        yield return option.Prefabs[randomPrefabIndex];
                    }
                }
            }
        }

        public void Add(ItemOption option) {
            ItemOptions.Add(option);
        }

        /// <summary>
        /// Each option gets its own prefab list, but the prefab references inside are shared with
        /// the source.
        /// </summary>
        public ItemSet Copy() {
            return new() {
                BatchCount = BatchCount,
                BatchSize = BatchSize,
                RepeatInfinite = RepeatInfinite,
                ItemOptions = ItemOptions.Select(opt => opt.Copy()).ToList()
            };
        }

        public override string ToString() {
            // Distinct names a prefab only once, even if several options list it.
            var prefabNames = ItemOptions.SelectMany(i => i.Prefabs).Distinct().Select(go => go.name);
            string prefabNamesString = string.Join(", ", prefabNames);
            return $"ItemSet with {BatchCount} batches of size {BatchSize}. Includes: {prefabNamesString}";
        }
    }

    [Serializable]
    public class ItemOption : IEnumerable {
        public int Amount;
        public List<GameObject> Prefabs = new();

        public ItemOption(int amount = 1) {
            Amount = amount;
        }

        public bool IsEmpty => Amount == 0 || Prefabs.Count == 0;

        public IEnumerator GetEnumerator() {
            return Prefabs.GetEnumerator();
        }

        public void Add(GameObject prefab) {
            Prefabs.Add(prefab);
        }

        public ItemOption Copy() {
            // The 1 passed to the constructor is overwritten at once by the initializer's Amount.
            return new(1) {
                Amount = Amount,
                Prefabs = new(Prefabs)
            };
        }
    }

    [Serializable]
    public class ItemWithCount {
        public GameObject Prefab;
        public int Count;

        public ItemWithCount(GameObject prefab, int count = 1) {
            Prefab = prefab;
            Count = count;
        }

        public override string ToString() {
            // A missing prefab or a zero count both print as no items, so a negative count still
            // prints with its number.
            if (Count == 0 || Prefab == null) {
                return "No Items";
            }

            return $"{Count} {Prefab.name}";
        }
    }
}
