using System;
using System.Collections.Generic;
using System.Linq;
using PlantsGame.Levels;
using PlantsGame.Saving;
using PlantsGame.UIObjects;
using UnityEngine;
using UnityEngine.Localization;

namespace PlantsGame.Sandbox
{
    /// <summary>
    /// Everything the sandbox catalog offers, grouped into categories (Configs.SandboxCatalog).
    /// </summary>
    [CreateAssetMenu(menuName = "Ixbelor/Create SandboxPropsCatalog", fileName = "SandboxPropsCatalog")]
    public class SandboxPropsCatalog : ScriptableObject
    {
        [SerializeField] private List<SandboxPropCategory> _categories;
        [SerializeField] private List<SandboxProp> _items;

        public IReadOnlyList<SandboxPropCategory> Categories => _categories;
        public IReadOnlyList<SandboxProp> Items => _items;
    }

    /// <summary>
    /// A catalog tab. Id 0 is the category of props that get no tab.
    /// </summary>
    [Serializable]
    public class SandboxPropCategory
    {
        [SerializeField] private int _id;
        [SerializeField] private string _internalName;
        [SerializeField] private LocalizedString _localizedName;

        public int Id => _id;
        public string InternalName => _internalName;
        public LocalizedString LocalizedName => _localizedName;
    }

    /// <summary>
    /// One prop: a clump item prefab, its category id, and the level whose completion unlocks
    /// it. Props without an unlock level are always available.
    /// </summary>
    [Serializable]
    public class SandboxProp
    {
        [SerializeField] private GameObject _prefab;
        [SerializeField] private int _category;
        [SerializeField] private LevelPointer _unlockedIn;

        public GameObject GameObject => _prefab;
        public ClumpItem ClumpItem => _prefab != null ? _prefab.GetComponent<ClumpItem>() : null;
        public uint DatabaseId => ClumpItem.DatabaseId;
        public string Name => _prefab.name;
        public int CategoryId => _category;
        public LevelPointer UnlockedIn => _unlockedIn;

        public bool IsValid => ClumpItem != null;

        public bool IsUnlockedNow => !_unlockedIn.HasValue || GlobalProgress.UnlockedSandboxItems.Contains(DatabaseId);
    }
}
