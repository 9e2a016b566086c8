/*
 * A serializable batch of prefabs with counts. It is handed out BatchCount times, or without end
 * when BatchCount is -1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#pragma warning disable 649

namespace PlantsGame.Levels {
    [Serializable]
    public class ItemBatch {
        public List<ItemWithCount> Contents = new();
        public int BatchCount = 1;
        public const int BatchCountInfinite = -1;

        public bool Infinite {
            get => BatchCount == BatchCountInfinite;
            // Setting it to false always puts BatchCount back to 1, so any earlier finite count is
            // lost.
            set => BatchCount = value ? BatchCountInfinite : 1;
        }

        public bool HasItems => Contents.Any(item => item.Count > 0 && item.Prefab != null);

        public override string ToString() {
            return "Batch of: " + string.Join(", ", Contents.Select(c => c.ToString()));
        }
    }
}
