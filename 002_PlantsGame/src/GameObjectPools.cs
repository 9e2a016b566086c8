/*
 * Provides scene-wide pools of reusable prefab instances through static fields that this component
 * fills in Awake from its inspector prefabs. Callers take an active instance with Get and hand it
 * back with Release or ReleaseAfter, which deactivate it and store it for the next Get. Because
 * the pools are static, they exist only after some GameObjectPools has run Awake, and a later
 * Awake replaces them with new, empty pools.
 */
using System.Collections;
using System.Collections.Generic;
using PlantsGame.UI;
using UnityEngine;
using UnityEngine.UI;
using Timing = MEC.Timing;

namespace PlantsGame
{
    public class GameObjectPools : MonoBehaviour
    {
        #region Static

        public static GameObjectPool<BlockPlacementPreviewer> BlockPlacementPreviewer;
        public static GameObjectPool<SpinningReticle> SeedReticle;
        public static GameObjectPool<SpinningReticle> RainReticle;
        public static GameObjectPool<RainOrb> RainOrb;
        public static GameObjectPool<RainCloud> RainCloud;
        public static GameObjectPool<Bird> Bird;
        public static GameObjectPool<EnergyOrb> EnergyOrb;
        public static GameObjectPool<ParticleSystem> SeedCocoonParticles;
        public static GameObjectPool<ParticleSystem> SeedCrateSteamParticles;
        public static GameObjectPool<PropButton> PropButton;
        public static GameObjectPool<Button> LoadSavedGameButton;

        #endregion

        #region Inspector (Prefabs)

        public BlockPlacementPreviewer BlockPlacementPreviewerPrefab;
        public SpinningReticle SeedReticlePrefab;
        public SpinningReticle RainReticlePrefab;

        public RainOrb RainOrbPrefab;

        public RainCloud RainCloudPrefab;
        public Bird BirdPrefab;
        public EnergyOrb EnergyOrbPrefab;
        public ParticleSystem SeedCocoonParticlesPrefab;
        public ParticleSystem SeedCrateSteamParticlesPrefab;
        public PropButton PropButtonPrefab;
        public Button LoadSavedGameButtonPrefab;

        #endregion

        /// <summary>
        /// Stack of inactive instances of one prefab. It keeps no record of instances handed out,
        /// so only released objects are reused.
        /// </summary>
        public class GameObjectPool<T> where T : Component
        {
            readonly T _prefab;

            readonly Stack<T> _cache = new Stack<T>();

            public GameObjectPool(T prefab)
            {
                _prefab = prefab;
            }

            public T Get()
            {
                // Instantiate places each new instance at the scene root, with no parent.
                var instance = _cache.Count == 0
                    
                    // Cache is empty, create new instance
                    ? Instantiate(_prefab)
                    
                    // Take one from the cache
                    : _cache.Pop();
                // Pooled instances are inactive, so every instance is activated before it is
                // returned.
                instance.gameObject.SetActive(true);
                return instance;
            }

            /// <summary>
            /// The caller must stop using the instance afterwards and release it only once, because
            /// the stack stores whatever it is given.
            /// </summary>
            public void Release(T instance)
            {
                instance.gameObject.SetActive(false);
                _cache.Push(instance);
            }

            /// <summary>
            /// Uses MEC Timing, so the delay is in seconds and the release runs later without the
            /// caller.
            /// </summary>
            public void ReleaseAfter(T instance, float delay)
            {
                Timing.CallDelayed(delay, () =>
                {
                    Release(instance);
                });
            }
        }

        void Awake()
        {
            InitPool(out BlockPlacementPreviewer, BlockPlacementPreviewerPrefab);
            InitPool(out SeedReticle, SeedReticlePrefab);
            InitPool(out RainReticle, RainReticlePrefab);
            InitPool(out RainOrb, RainOrbPrefab);
            InitPool(out RainCloud, RainCloudPrefab);
            InitPool(out Bird, BirdPrefab);
            InitPool(out EnergyOrb, EnergyOrbPrefab);
            InitPool(out SeedCocoonParticles, SeedCocoonParticlesPrefab);
            InitPool(out SeedCrateSteamParticles, SeedCrateSteamParticlesPrefab);
            InitPool(out PropButton, PropButtonPrefab);
            InitPool(out LoadSavedGameButton, LoadSavedGameButtonPrefab);
        }

        /// <summary>
        /// The out parameter lets one generic call assign each typed static field.
        /// </summary>
        void InitPool<T>(out GameObjectPool<T> pool, T prefab) where T : Component
        {
            pool = new GameObjectPool<T>(prefab);
        }
    }
}
