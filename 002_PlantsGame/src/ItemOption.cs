/*
 * A serializable slot in an item set: Amount is how many picks it adds to the set's buffer, each
 * drawn at random from Prefabs, and the slot is empty when either is zero. Copy makes a new prefab
 * list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PlantsGame
{
    [Serializable]
    public class ItemOption : IEnumerable
    {
        public int Amount;
        public List<GameObject> Prefabs = new List<GameObject>();

        public bool IsEmpty => Amount == 0 || Prefabs.Count == 0;

        public ItemOption(int amount = 1)
        {
            Amount = amount;
        }

        public IEnumerator GetEnumerator() => Prefabs.GetEnumerator();

        public void Add(GameObject prefab)
        {
            Prefabs.Add(prefab);
        }

        public ItemOption Copy() => new(1)
        {
            Amount = Amount,
            Prefabs = Prefabs.ToList()
        };
    }
}
