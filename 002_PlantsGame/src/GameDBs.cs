/*
 * Exposes typed views over one prefab database asset loaded from Resources. Before the first scene
 * loads, Unity calls RefreshViews, which builds a PrefabDatabaseView for each of five prefab types
 * from MainDatabaseAsset and logs their counts. Until that runs, the view properties return null,
 * as their CanBeNull marks indicate.
 */
using JetBrains.Annotations;
using Ixbelor.AssetPipeline;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using PlantsGame.Throwables;
using PlantsGame.UIObjects;
using UnityEngine;

namespace PlantsGame {
    public static class GameDBs {
        #region Private fields

        [CanBeNull] private static PrefabDatabase                          _mainDatabaseAsset;
        private const string                            MainDatabasePath = "Databases/PrefabDatabase";
        private static PrefabDatabaseView<Block>        _blocks;
        private static PrefabDatabaseView<Plant>        _plants;
        private static PrefabDatabaseView<Throwable>    _throwables;
        private static PrefabDatabaseView<BranchTemplate> _branches;
        private static PrefabDatabaseView<ClumpItem>    _clumpItems;
        
        #endregion

        /// <summary>
        /// Unity's overloaded bool test treats a missing or destroyed asset as false. While
        /// Resources.Load finds nothing at MainDatabasePath, every access tries the load again.
        /// Once the asset is found, the assignment inside the conditional caches it.
        /// </summary>
        public static PrefabDatabase MainDatabaseAsset =>
            _mainDatabaseAsset
                ? _mainDatabaseAsset
                : _mainDatabaseAsset = Resources.Load<PrefabDatabase>(MainDatabasePath);

        [CanBeNull]
        public static PrefabDatabaseView<Block> Blocks => _blocks;
        [CanBeNull]
        public static PrefabDatabaseView<Plant> Plants => _plants;
        [CanBeNull]
        public static PrefabDatabaseView<Throwable> Throwables => _throwables;
        [CanBeNull]
        public static PrefabDatabaseView<BranchTemplate> Branches => _branches;
        [CanBeNull]
        public static PrefabDatabaseView<ClumpItem> ClumpItems => _clumpItems;

        /// <summary>
        /// BeforeSceneLoad runs this before the first scene's Awake calls, so scene code finds the
        /// views already filled. All five views share the one lazily loaded asset.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RefreshViews() {
            _blocks = new PrefabDatabaseView<Block>(MainDatabaseAsset);
            _plants = new PrefabDatabaseView<Plant>(MainDatabaseAsset);
            _throwables = new PrefabDatabaseView<Throwable>(MainDatabaseAsset);
            _branches = new PrefabDatabaseView<BranchTemplate>(MainDatabaseAsset);
            _clumpItems = new PrefabDatabaseView<ClumpItem>(MainDatabaseAsset);
            // The log reads Count on every view, so it has to come after all five are assigned.
            Debug.Log($"Loaded Databases: {Blocks.Count} Blocks, {Plants.Count} Plants, " +
                      $"{Throwables.Count} Seeds, {Branches.Count} Branches, {ClumpItems.Count} Clump Items");
        }
    }
}
