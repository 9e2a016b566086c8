/*
 * Keeps one lazily filled pool per prefab as a static field. Each pool's name comes from its field
 * through nameof and is also the Resources path under Pools/. Get reuses the most recently
 * released instance that still exists, or else instantiates the prefab, which is loaded once and
 * cached. It then activates the instance and calls OnSpawn on each IPoolable in its hierarchy.
 * Release deactivates an instance and stacks it; ReleaseAfter and GetAndRelease schedule that
 * release through MEC Timing.
 */
using System.Collections.Generic;
using PlantsGame.Blocks;
using PlantsGame.Throwables;
using PlantsGame.UI;
using UnityEngine;
using Timing = MEC.Timing;

namespace PlantsGame
{
    /// <summary>
    /// One shared pool per frequently spawned prefab. Each pool loads its prefab from
    /// Resources/Pools/&lt;pool name&gt; on first use.
    /// </summary>
    public static class Pools
    {
        /// <summary>
        /// Renaming a field changes its Resources path. For example, AimReticle loads
        /// Resources/Pools/AimReticle.
        /// </summary>
        public static readonly GameObjectPool<SpinningReticle> AimReticle = new(nameof(AimReticle));
        public static readonly GameObjectPool<Bird> Bird = new(nameof(Bird));
        public static readonly GameObjectPool<BlockPlacer> BlockPlacementPreviewer = new(nameof(BlockPlacementPreviewer));
        public static readonly GameObjectPool<BoxOutline> BoxOutline = new(nameof(BoxOutline));
        public static readonly GameObjectPool<CardButton> CardButton = new(nameof(CardButton));
        public static readonly GameObjectPool<CircleOutline> CircleOutline = new(nameof(CircleOutline));
        public static readonly GameObjectPool<PropButton> PropButton = new(nameof(PropButton));
        public static readonly GameObjectPool<RainCloud> RainCloud = new(nameof(RainCloud));
        public static readonly GameObjectPool<RainOrb> RainOrb = new(nameof(RainOrb));
        public static readonly GameObjectPool<ParticleSystem> RainOrbPop = new(nameof(RainOrbPop));
        public static readonly GameObjectPool<ParticleSystem> SeedCocoonParticles = new(nameof(SeedCocoonParticles));
        public static readonly GameObjectPool<ParticleSystem> SeedCrateSteamParticles = new(nameof(SeedCrateSteamParticles));
        public static readonly GameObjectPool<TransformGizmo> TransformGizmo = new(nameof(TransformGizmo));

        public class GameObjectPool<T> where T : Component
        {
            private readonly string _prefabName;
            /// <summary>
            /// Holds released instances, last in first out; it can hold objects that Unity has
            /// since destroyed.
            /// </summary>
            private readonly Stack<T> _cache = new Stack<T>();
            private T _prefab;

            public GameObjectPool(string prefabName)
            {
                _prefabName = prefabName;
            }

            /// <summary>
            /// An instance, active, under parent (the scene root for null). Instances destroyed
            /// with their scene or parent while released are skipped.
            /// </summary>
            public T Get(Transform parent = null)
            {
                T instance = null;
                while (instance == null && _cache.Count > 0) instance = _cache.Pop();

                if (instance == null)
                {
                    // Resources.Load returns null when no prefab of type T exists at that path.
                    if (_prefab == null) _prefab = Resources.Load<T>("Pools/" + _prefabName);
                    instance = Object.Instantiate(_prefab, parent);
                }
                else
                {
                    // With worldPositionStays false, the instance keeps its local position,
                    // rotation and scale relative to the new parent, and a null parent puts it at
                    // the scene root.
                    instance.transform.SetParent(parent, false);
                }

                instance.gameObject.SetActive(true);
                // Passing true includes inactive children, and this runs after activation, so
                // their OnEnable has already run before OnSpawn.
                foreach (var poolable in instance.GetComponentsInChildren<IPoolable>(true)) poolable.OnSpawn();
                return instance;
            }

            public void Release(T instance)
            {
                // Release does not change the parent. Nothing prevents pushing the same instance
                // twice, and in that case two later Get calls return the same object.
                instance.gameObject.SetActive(false);
                _cache.Push(instance);
            }

            public void ReleaseAfter(T instance, float delay)
            {
                Timing.CallDelayed(delay, () => Release(instance));
            }

            /// <summary>
            /// For fire-and-forget effects: the instance goes back to the pool after seconds.
            /// </summary>
            public T GetAndRelease(float seconds)
            {
                // No parent is passed, so the effect spawns at the scene root.
                var instance = Get();
                ReleaseAfter(instance, seconds);
                return instance;
            }
        }
    }
}
