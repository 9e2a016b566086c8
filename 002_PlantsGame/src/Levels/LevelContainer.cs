/*
 * Holds and drives everything in one level: static blocks found under the container at Awake,
 * blocks the player adds, plants and stateful level objects. A caller ticks DoUpdate each frame.
 * It folds newly added blocks into the local bounds one call later. It updates interactive blocks
 * and player blocks on intervals set in the game config, and removes blocks that fall below y -5.
 * It grows the plants, and for two frames after any block change it also clears their obstructed
 * branches. Load cleans out previous player content, rebuilds blocks and plants from saved data,
 * then restores stateful objects and relinks energy-receiving plants; Clean destroys player
 * content and resets everything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using JetBrains.Annotations;
using PlantsGame.Achievements;
using PlantsGame.Blocks;
using PlantsGame.Plants;
using PlantsGame.Saving;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace PlantsGame.Levels
{
    /// <summary>
    /// Parent for containing all things in a level. Could be used to move a whole level up and down, for example.
    /// </summary>
    public class LevelContainer : MonoBehaviour, ILevelContainerData
    {
        /// <summary>
        /// Exposed as ContainerId; ResetId replaces it with a fresh GUID string.
        /// </summary>
        [SerializeField] private string _id;
        /// <summary>
        /// Baseline that Clean and RecalculateBoundsCompletely reset _localBounds to; block bounds
        /// are only ever encapsulated on top of it.
        /// </summary>
        [SerializeField] private Bounds _staticLocalBounds; // local to the container
        
        /// <summary>
        /// Filled once in Awake from the hierarchy; Clean never destroys these.
        /// </summary>
        private readonly List<Block> _staticBlocks = new();
        /// <summary>
        /// Blocks added through AddBlock, including those created by Load; Clean destroys them.
        /// </summary>
        private readonly List<Block> _playerBlocks = new();
        /// <summary>
        /// Blocks whose bounding boxes still have to be folded into _localBounds; DoUpdate drains
        /// it.
        /// </summary>
        private readonly Stack<Block> _blocksToAddToBounds = new();
        /// <summary>
        /// Collected in Awake in traversal order, which the positional fallback in Load relies on
        /// to match saved entries.
        /// </summary>
        private readonly List<IStatefulLevelObject> _statefulObjects = new();
        
        private GameConfig _gameConfig;

        /// <summary>
        /// Only the center is offset by the container position; rotation and scale are not applied,
        /// see GetWorldBounds and LocalBoundsEncapsulate.
        /// </summary>
        private Bounds _localBounds;
        
        /// <summary>
        /// Created on first use; may hold both static and player blocks.
        /// </summary>
        private List<Block> _interactiveBlocks; // See Block.IsInteractive for how to set this 
        /// <summary>
        /// Stays null until the first AddPlant, so readers guard against null.
        /// </summary>
        private List<Plant> _plants;
        /// <summary>
        /// Block changes set this to 2; each DoUpdate consumes one, and while it is positive plants
        /// clear obstructed branches.
        /// </summary>
        private int _dirtyFrames;
        private bool _inPlayableArea;
        
        private float _movingBlocksUpdateTimeout;
        private float _interactiveBlocksUpdateTimeout;
        
        /// <summary>
        /// Set by GrowLevelBounds so the pending stack is drained one DoUpdate call after the block
        /// was added, not in the same frame.
        /// </summary>
        private bool _waitFrameBeforeUpdatingBounds;
        /// <summary>
        /// Seconds until a full bounds rebuild; OnBlockWasMoved resets it to 2, so a run of moves
        /// keeps postponing the rebuild.
        /// </summary>
        private float _recalculateBoundsDelay;
        
        /// <summary>
        /// Local y captured the first time OffsetY is set; until then OffsetY reads as 0.
        /// </summary>
        private float? _originalLocalY;
        
        public event Action AddedToPlayableArea;
        
        public event Action<Plant> PlantAdded;
        public event Action<Plant> PlantRemoved;
        
        public event Action<Block> BlockAdded;
        public event Action<Block> BlockRemoved;
        public event Action BoundsChanged;
        public event Action Loaded;

        public string ContainerId => _id;
        
        /// <summary>
        /// Setting pushes the flag to every static block, player block and plant, then raises
        /// AddedToPlayableArea or RemovedFromPlayableArea; setting the current value does nothing.
        /// </summary>
        public bool InPlayableArea
        {
            get => _inPlayableArea;
            set
            {
                if (_inPlayableArea == value)
                {
                    return;
                }

                foreach (var block in _staticBlocks)
                {
                    block.InPlayableArea = value;
                }
                
                foreach (var block in _playerBlocks)
                {
                    if (!value)
                    {
                        // Player blocks are frozen before their flag is cleared when the level
                        // leaves the playable area.
                        block.Freeze();
                    }

                    block.InPlayableArea = value;
                }

                if (_plants != null)
                {
                    foreach (var plant in _plants)
                    {
                        plant.InPlayableArea = value;
                    }
                }

                _inPlayableArea = value;

                if (_inPlayableArea)
                {
                    AddedToPlayableArea?.Invoke();
                }
                else
                {
                    RemovedFromPlayableArea?.Invoke();
                }
            }
        }
        
        /// <summary>
        /// Offset relative to the first captured local y: with original y 3, setting 2 moves to y 5
        /// and reads back 2; setting -1 then moves to y 2.
        /// </summary>
        public float OffsetY
        {
            get
            {
                if (!_originalLocalY.HasValue)
                {
                    return 0;
                }
                return transform.localPosition.y - _originalLocalY.Value;
            }
            set
            {
                if (!_originalLocalY.HasValue)
                {
                    _originalLocalY = transform.localPosition.y;
                }
                
                var nextLocalPos = transform.localPosition;
                nextLocalPos.y = _originalLocalY.Value + value;
                transform.localPosition  = nextLocalPos;
            }
        }

        public bool HasSeedsThatMustBeCollected
        {
            get
            {
                // True if any gathered stateful object is a SeedContainer whose MustBeCollected is
                // set.
                return _statefulObjects.Any(o => o is SeedContainer { MustBeCollected: true });
            }
        }
        
        [CanBeNull]
        public IReadOnlyList<Plant> Plants => _plants;
        public int NumPlants => _plants?.Count ?? 0;

        [CanBeNull]
        public IReadOnlyList<Block> PlayerBlocks => _playerBlocks;

        /// <summary>
        /// Gathering must run before the loop, which marks each static block static and registers
        /// the interactive ones.
        /// </summary>
        private void Awake()
        {
            _gameConfig = Configs.Game;
            GatherLevelBlocksAndRestorables();
            foreach (var block in _staticBlocks)
            {
                block.SetStatic();
                if (block.IsInteractive)
                {
                    _interactiveBlocks ??= new List<Block>();
                    _interactiveBlocks.Add(block);
                }
            }
        }

        public int GetTotalPlantBranches()
        {
            if (_plants == null)
            {
                return 0;
            }

            int totalBranches = 0;
            foreach (var plant in _plants)
            {
                totalBranches += plant.BranchCount;
            }

            return totalBranches;
        }
        
        /// <summary>
        /// Adds the container position to the local center; the size is unchanged, so a local
        /// center (1,0,0) at position (0,10,0) becomes (1,10,0).
        /// </summary>
        public Bounds GetWorldBounds()
        {
            var worldBounds = _localBounds;
            var center = worldBounds.center;
            center += transform.position;
            worldBounds.center = center;
            return worldBounds;
        }

        public void DoUpdate()
        {
            float deltaTime = Time.deltaTime;
            if (_recalculateBoundsDelay > 0)
            {
                _recalculateBoundsDelay -= deltaTime;
                // The full rebuild fires on the call that takes the delay below zero.
                if (_recalculateBoundsDelay < 0)
                {
                    RecalculateBoundsCompletely();
                }
            }
                
            // A block added during this frame leaves the whole pending stack for the next call.
            if (_waitFrameBeforeUpdatingBounds)
            {
                _waitFrameBeforeUpdatingBounds = false;
            }
            else if (_blocksToAddToBounds.Count > 0)
            {
                while (_blocksToAddToBounds.Count > 0)
                {
                    var block = _blocksToAddToBounds.Pop();
                    LocalBoundsEncapsulate(block.BoundingBox.bounds);
                }
                
                // Raised once per drain, however many blocks were popped.
                BoundsChanged?.Invoke();
            }
            
            // The interactive timer keeps counting down even when there are no interactive blocks.
            _interactiveBlocksUpdateTimeout -= deltaTime;
            if (_interactiveBlocksUpdateTimeout <= 0 && _interactiveBlocks != null)
            {
                _interactiveBlocksUpdateTimeout = _gameConfig.InteractiveBlockUpdateInterval;
                foreach (var block in _interactiveBlocks)
                {
                    block.UpdateInteractive();
                }
            }
            
            _movingBlocksUpdateTimeout -= deltaTime;
            if (_movingBlocksUpdateTimeout <= 0)
            {
                _movingBlocksUpdateTimeout = _gameConfig.BlockUpdateInterval;
                // Walks backwards so RemoveAt does not skip the following entry.
                for (int i = _playerBlocks.Count - 1; i >= 0; i--)
                {
                    var block = _playerBlocks[i];
                    // A destroyed block still sitting in the list is dropped, and BlockRemoved is
                    // raised with null.
                    if (block == null)
                    {
                        _playerBlocks.RemoveAt(i);
                        OnBlockRemoved(null);
                        Debug.LogWarning("Removing Null Block");
                    }
                    else if (block.IsMoving)
                    {
                        // Any moving block keeps the plants' obstruction clearing active for the
                        // next two frames.
                        _dirtyFrames = 2;
                        // A block that has fallen below world y -5 leaves the level: it is either
                        // handed back to its clump or destroyed.
                        if (block.transform.position.y < -5)
                        {
                            _playerBlocks.RemoveAt(i);
                            _interactiveBlocks?.Remove(block);
                            OnBlockRemoved(block);

                            if (block.Template.ReturnToClumpIfDropped)
                            {
                                Main.Game.ReturnDroppedBlockToClump(block);
                            }
                            else
                            {
                                Destroy(block.gameObject);
                            }
                        }
                    }
                }
            }

            bool dirty;
            // Consumes one dirty frame per call.
            if (_dirtyFrames > 0)
            {
                _dirtyFrames--;
                dirty = true;
            }
            else
            {
                dirty = false;
            }
            
            if (_plants != null)
            {
                // Walks backwards so destroyed plants can be removed in place.
                for (int i = _plants.Count - 1; i >= 0; i--)
                {
                    var plant = _plants[i];
                    if (plant == null)
                    {
                        _plants.RemoveAt(i);
                    }
                    else
                    {
                        // The per-frame grow budget is divided by the current list count to give
                        // each plant its share of attempts.
                        plant.GrowAndUpdateAnimation(Mathf.CeilToInt(_gameConfig.TotalGrowAttemptsPerFrame / _plants.Count));
                        if (dirty)
                        {
                            plant.ClearObstructedBranches();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adding a plant already in the list does nothing; otherwise it counts the plant,
        /// subscribes to its events and announces it.
        /// </summary>
        public void AddPlant(Plant plant)
        {
            _plants ??= new List<Plant>();

            if (_plants.Contains(plant))
            {
                return;
            }
            
            Stats.Increment(Stat.PlantsInCurrentLevel);
            
            plant.BranchGrown += HandlePlantBranchGrown;
            plant.Destroyed += HandlePlantDestroyed;
            _plants.Add(plant);
            
            PlantAdded?.Invoke(plant);
            // Moves the plant to the first position among the container's children.
            plant.transform.SetSiblingIndex(0);
        }
        
        /// <summary>
        /// Reparents while keeping the world position, registers the block as a player block, and
        /// queues its bounds for a later DoUpdate.
        /// </summary>
        public void AddBlock(Block block)
        {
            block.transform.SetParent(transform, true);
            block.LevelContainer = this;
            _playerBlocks.Add(block);
            if (block.IsInteractive)
            {
                _interactiveBlocks ??= new List<Block>();
                _interactiveBlocks.Add(block);
            }

            GrowLevelBounds(block);

            _dirtyFrames = 2;
            
            BlockAdded?.Invoke(block);
        }
        
        /// <summary>
        /// Unregisters the block and removes the joints of other player blocks attached to its
        /// rigidbody; the block object is not destroyed and the bounds are not shrunk.
        /// </summary>
        public void RemoveBlock(Block block)
        {
            _playerBlocks.Remove(block);
            _interactiveBlocks?.Remove(block);

            if (block.Rigidbody != null)
            {
                foreach (var otherBlock in _playerBlocks)
                {
                    if (otherBlock.Joint != null && otherBlock.Joint.connectedBody == block.Rigidbody)
                    {
                        otherBlock.RemoveJoint(true);
                    }
                }
            }
            
            _dirtyFrames = 2;
            
            OnBlockRemoved(block);
        }
        
        /// <summary>
        /// Freezes every player block jointed to this block's rigidbody.
        /// </summary>
        public void OnBlockWillFreeze(Block block)
        {
            if (block.Rigidbody != null)
            {
                foreach (var otherBlock in _playerBlocks)
                {
                    if (otherBlock.Joint != null && otherBlock.Joint.connectedBody == block.Rigidbody)
                    {
                        otherBlock.Freeze();
                    }
                }
            }
        }

        public void ResetId()
        {
            _id = Guid.NewGuid().ToString();
        }

        public int GetNumFruits()
        {
            return _plants?.Sum(p => p.NumFruits) ?? 0;
        }

        /// <summary>
        /// Marks plants dirty and schedules a full bounds rebuild two seconds later.
        /// </summary>
        public void OnBlockWasMoved()
        {
            _dirtyFrames = 2;
            _recalculateBoundsDelay = 2;
        }

        public event Action RemovedFromPlayableArea;
        
        private void OnBlockRemoved(Block block)
        {
            BlockRemoved?.Invoke(block);
        }

        /// <summary>
        /// Starts again from the static baseline and encapsulates every block, so the pending stack
        /// is already covered and is cleared.
        /// </summary>
        private void RecalculateBoundsCompletely()
        {
            _localBounds = _staticLocalBounds;
            foreach (var block in _playerBlocks)
            {
                LocalBoundsEncapsulate(block.BoundingBox.bounds);
            }
            foreach (var block in _staticBlocks)
            {
                LocalBoundsEncapsulate(block.BoundingBox.bounds);
            }
            _blocksToAddToBounds.Clear();
            BoundsChanged?.Invoke();
        }
        
        private void GrowLevelBounds(Block block)
        {
            _blocksToAddToBounds.Push(block);
            _waitFrameBeforeUpdatingBounds = true;
        }

        /// <summary>
        /// Shifts a world-space box into container-relative space by subtracting the container
        /// position before encapsulating.
        /// </summary>
        private void LocalBoundsEncapsulate(Bounds toEncapsulate)
        {
            var nextCenter = toEncapsulate.center;
            nextCenter -= transform.position;
            toEncapsulate.center = nextCenter;
            _localBounds.Encapsulate(toEncapsulate);
        }
        
        private void LocalBoundsEncapsulate(Vector3 worldPoint)
        {
            worldPoint -= transform.position;
            _localBounds.Encapsulate(worldPoint);
        }
        
        private void HandlePlantBranchGrown(Plant.Branch branch)
        {
            Main.Game.OnPlantBranchGrown();
        }

        /// <summary>
        /// Undoes AddPlant: removes the plant, decrements the stat, notifies listeners and the
        /// game, then unsubscribes.
        /// </summary>
        private void HandlePlantDestroyed(Plant plant)
        {
            _plants.Remove(plant);
            
            Stats.Decrement(Stat.PlantsInCurrentLevel);
            
            PlantRemoved?.Invoke(plant);
            
            Main.Game.OnPlantDestroyed(plant);

            plant.BranchGrown -= HandlePlantBranchGrown;
            plant.Destroyed -= HandlePlantDestroyed;
        }

        /// <summary>
        /// Depth-first walk over the hierarchy using an explicit stack; inactive objects and their
        /// subtrees are skipped.
        /// </summary>
        private void GatherLevelBlocksAndRestorables()
        {
            var stack = new Stack<Transform>();
            foreach (Transform child in transform)
            {
                // Top-level children are pushed in order and so popped last-first; deeper children
                // are pushed in reverse and visited first-to-last.
                stack.Push(child);
            }
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                var go = current.gameObject;
                if (go.activeSelf)
                {
                    // Checked before the block test, so a block that is also stateful is recorded
                    // in both lists.
                    if (current.TryGetComponent(out IStatefulLevelObject stateful))
                    {
                        _statefulObjects.Add(stateful);
                    }

                    if (current.TryGetComponent(out Block block))
                    {
                        _staticBlocks.Add(block);
                    
                        // Blocks are leaves in the node hierarchy of a level container.
                        // No need to continue searching
                        continue;
                    }
                    
                    // Nothing below a nested container or a DisabledBlocks object is gathered into
                    // this container.
                    if (current.TryGetComponent(out LevelContainer _) || 
                        current.TryGetComponent(out DisabledBlocks _))
                    {
                        // Nested level containers and disabled blocks are leaves 
                        // in the node hierarchy of a level container.
                        // No need to continue searching
                        continue;
                    }
                    
                    for (int i = current.childCount - 1; i >= 0; i--)
                    {
                        stack.Push(current.GetChild(i));
                    }
                }
            }
        }

        /// <summary>
        /// Only player blocks are saved; static blocks come from the hierarchy instead.
        /// </summary>
        IEnumerable<IBlockData> ILevelContainerData.Blocks => _playerBlocks;
        IEnumerable<IPlantData> ILevelContainerData.Plants => _plants ?? Enumerable.Empty<IPlantData>();
        /// <summary>
        /// Each enumeration calls Save on every stateful object again.
        /// </summary>
        IEnumerable<IStatefulLevelObjectData> ILevelContainerData.StatefulLevelObjects => _statefulObjects.Select(o => o.Save());

        /// <summary>
        /// Resets bounds, destroys all plants and player blocks, resets interactive blocks, and
        /// resets every stateful object; static blocks remain.
        /// </summary>
        public void Clean()
        {
            ResetBounds();
            if (_plants != null)
            {
                foreach (var plant in _plants)
                {
                    plant.BranchGrown -= HandlePlantBranchGrown;
                    plant.Destroyed -= HandlePlantDestroyed;
                    
                    Destroy(plant.gameObject);
                }
                
                _plants.Clear();
            }

            if (_interactiveBlocks != null)
            {
                foreach (var block in _interactiveBlocks)
                {
                    block.ResetInteractive();
                }
            }

            // Only player blocks are destroyed, and leave the interactive list. Static blocks stay,
            // and interactive ones are just reset.
            foreach (var block in _playerBlocks)
            {
                // Destroyed player blocks are also taken out of the interactive list, so it keeps
                // only static entries.
                _interactiveBlocks?.Remove(block);
                Destroy(block.gameObject);
            }
            
            _playerBlocks.Clear();
            
            foreach (var so in _statefulObjects)
            {
                so.Reset();
            }
        }

        private void ResetBounds()
        {
            _localBounds = _staticLocalBounds;
            BoundsChanged?.Invoke();
        }

        /// <summary>
        /// Order matters: blocks before plants, both before stateful objects, and relinking needs
        /// every plant to be loaded already.
        /// </summary>
        public void Load(ILevelContainerData data)
        {
            if (_plants?.Count > 0 || _playerBlocks?.Count > 0)
            {
                Clean();
            }

            // Loaded content starts outside the playable area.
            InPlayableArea = false;
            
            foreach (var blockData in data.Blocks)
            {
                LoadBlock(blockData);
            }

            foreach (var plantData in data.Plants)
            {
                LoadPlant(plantData);
            }
            
            var statefulObjectsData = data.StatefulLevelObjects.ToList();
            // If any saved entry carries a non-default ObjectId, entries are matched by id and
            // those without a match are ignored; otherwise they are applied by position and extra
            // entries are dropped.
            if (statefulObjectsData.Any(it => it.ObjectId != default))
            {
                foreach (var dataWithSceneId in statefulObjectsData)
                {
                    _statefulObjects.Find(o => o.ObjectId == dataWithSceneId.ObjectId)?.Load(dataWithSceneId);
                }
            }
            else
            {
                var index = 0;
                foreach (var objectData in statefulObjectsData)
                {
                    if (index >= _statefulObjects.Count)
                    {
                        break;
                    }
                    _statefulObjects[index].Load(objectData);
                
                    index++;
                }
            }

            if (_plants != null)
            {
                // Static and player blocks alike get relinked to the loaded plants.
                foreach (var block in _staticBlocks.Concat(_playerBlocks))
                {
                    block.RelinkEnergyReceivingPlant(_plants);
                }
            }
            
            Loaded?.Invoke();
        }

        private void LoadPlant(IPlantData plantData)
        {
            // Data whose DatabaseId is not in the plant database is skipped.
            if (GameDBs.Plants.TryGet(plantData.DatabaseId, out var plant))
            {
                var containerTransform = transform;
                // Saved position and rotation are relative to the container and converted to world
                // space here.
                var position = containerTransform.TransformPoint(plantData.LocalPosition);
                var rotation = containerTransform.rotation * plantData.LocalRotation;
                var plantInstance = Instantiate(plant, position, rotation, containerTransform);
                try
                {
                    plantInstance.InitWithData(plantData);
                    AddPlant(plantInstance);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Failed to load {plantInstance}");
                    Debug.LogException(e);
                    Destroy(plantInstance.gameObject);
                }
            }
        }

        private void LoadBlock(IBlockData blockData)
        {
            if (GameDBs.Blocks.TryGet(blockData.DatabaseId, out var blockTemplate))
            {
                var containerTransform = transform;
                var position = containerTransform.TransformPoint(blockData.LocalPosition);
                var rotation = containerTransform.rotation * blockData.LocalRotation;
                // Data whose DatabaseId is not in the block database is skipped; a loaded block is
                // frozen before it is registered.
                var block = blockTemplate.GetRuntimeInstance(position, rotation, containerTransform);
                block.Load(blockData, this);
                block.Freeze();
                AddBlock(block);
            }
        }
    }
}
