using System;
using System.Collections.Generic;
using System.Linq;
using MEC;
using Ixbelor;
using Ixbelor.BackportAttributes;
using PlantsGame.Plants;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlantsGame
{
	/// <summary>
	/// Groups a level's static blocks, player blocks, plants and stateful objects, and keeps a
	/// local bounding box that grows as blocks are placed and branches grow.
	/// </summary>
	[SelectionBase]
	public class LevelContainer : MonoBehaviour
	{
		[SerializeField] private string _id;

		[SerializeField]
		private Bounds _staticLocalBounds;

		public event Action BoundsChanged;

		public Game Game { get; set; }

		public string Id => _id;

		public bool HasFocus
		{
			get => _hasFocus;
			set
			{
				// Focus is pushed to blocks and plants only on a real change, so setting the same
				// value twice does no work.
				if (_hasFocus != value)
				{
					SetFocusOnBlockAndPlants(value);
					_hasFocus = value;
				}
			}
		}

		/// <summary>
		/// Vertical offset of the level relative to its original local height.
		/// </summary>
		public float OffsetY
		{
			get
			{
				// Before the first set there is no reference height, so the offset reads as zero.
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
					// The first write records the current height as the reference; later offsets
					// are measured from it, e.g. reference 3 and OffsetY 0.5 gives local y 3.5.
					_originalLocalY = transform.localPosition.y;
				}

				Vector3 localPosition = transform.localPosition;
				localPosition.y = _originalLocalY.Value + value;
				transform.localPosition = localPosition;
			}
		}

		public bool HasCollectableSeeds =>
			_statefulObjects.Any(r => r is SeedContainer container &&
			                          container.State != SeedContainer.ContainerState.Collected);

		/// <summary>
		/// Zero when no plant has been added yet, since the list is created lazily.
		/// </summary>
		public int TotalPlantBranches => _plants?.Sum(p => p.BranchCount) ?? 0;

		public static readonly Color FocusColor = new Color(0.47f, 0.75f, 1);

		private Bounds _localBounds;

		private readonly Queue<Block>
			_addedBlocks = new Queue<Block>();

		private List<Block>
			_interactiveBlocks;

		private readonly List<Block> _staticBlocks = new List<Block>();

		private readonly List<ISimpleState> _statefulObjects = new List<ISimpleState>();

		private readonly List<Block> _playerBlocks = new List<Block>();

		private GameConfig _gameConfig;

		private List<Plant> _plants;
		private int _highestUsedPlantId;

		private bool _blocksChangedSinceLastUpdate;
		private bool _hasFocus;
		private float _movingBlocksUpdateTimeout;
		private float _interactiveBlocksUpdateTimeout;

		/// <summary>
		/// Whether to wait a frame to update the bounds.
		/// </summary>
		private bool _waitFrameBeforeUpdatingBounds;

		/// <summary>
		/// Store the original Y, since the level containers hop up and down
		/// </summary>
		private float? _originalLocalY;

		private void Awake()
		{
			_gameConfig = GameConfig.Get();
			// Must run before the loop below, which walks the static blocks gathered here.
			GatherLevelBlocksAndRestorables();

			// Get all interactive blocks
			foreach (Block block in _staticBlocks)
			{
				// Static blocks start frozen; interactive ones are also collected so they get
				// periodic updates.
				block.Freeze();
				if (block.IsInteractive)
				{
					_interactiveBlocks ??= new List<Block>();
					_interactiveBlocks.Add(block);
				}
			}
		}

		public Bounds GetWorldBounds()
		{
			Bounds bounds = _localBounds;
			// Only translation is applied, so rotation and scale of the level are not reflected in
			// the returned box.
			bounds.center += transform.position;
			return bounds;
		}

		public void DoUpdate()
		{
			var boundsChanged = false;

			// Check if the bounds need updating
			if (_waitFrameBeforeUpdatingBounds)
			{
				// Skips one frame after a block is added so its bounding box has settled before it
				// is encapsulated; the queue is drained on the next call.
				_waitFrameBeforeUpdatingBounds = false;
			}
			else
			{
				while (_addedBlocks.Count > 0)
				{
					Block addedBlock = _addedBlocks.Dequeue();
					LocalBoundsEncapsulate(addedBlock.BoundingBox.bounds);
					boundsChanged = true;
				}
			}

			_interactiveBlocksUpdateTimeout -= Time.deltaTime;
			// Interactive blocks are updated at most once per configured interval rather than
			// every frame.
			if (_interactiveBlocksUpdateTimeout <= 0 && _interactiveBlocks != null)
			{
				_interactiveBlocksUpdateTimeout = _gameConfig.InteractiveBlockUpdateInterval;

				foreach (Block interactive in _interactiveBlocks)
				{
					// Run block update
					interactive.UpdateInteractive();
				}
			}

			_movingBlocksUpdateTimeout -= Time.deltaTime;
			if (_movingBlocksUpdateTimeout <= 0)
			{
				_movingBlocksUpdateTimeout = _gameConfig.BlockUpdateInterval;

				// Remove blocks that have been destroyed
				// Check if moving blocks have fallen out of the level
				for (int i = _playerBlocks.Count - 1; i >= 0; i--)
				{
					Block block = _playerBlocks[i];
					// Unity's overloaded null check also catches blocks destroyed elsewhere.
					if (block == null)
					{
						_playerBlocks.RemoveAt(i);
						continue;
					}

					if (block.IsMoving)
					{
						// Any moving block marks bounds as changed, which makes plants recheck
						// obstructed branches below.
						boundsChanged = true;
						// Check if the block has fallen out of the level
						if (block.transform.localPosition.y < -20)
						{
							_playerBlocks.RemoveAt(i);
							_interactiveBlocks?.Remove(block);

							if (block.Template.ReturnToPileIfDropped)
							{
								Game.ReturnDroppedBlockToPile(block);
							}
							else
							{
								Destroy(block.gameObject);
							}
						}
					}
				}
			}

			// Update plants
			if (_plants != null)
			{
				// Backwards iteration because plants may be removed mid-loop.
				for (int i = _plants.Count - 1; i >= 0; i--)
				{
					Plant plant = _plants[i];

					// Check if plant was destroyed
					if (plant == null)
					{
						_plants.RemoveAt(i);
						continue;
					}

					if (_blocksChangedSinceLastUpdate || boundsChanged)
					{
						plant.ClearObstructedBranches();

						// Check if a chain of blocks was destroyed...
						if (plant.BranchCount == 0)
						{
							// ... and award some points
							Game.OnPlantDestroyed(plant);
							plant.BranchGrown -= HandlePlantBranchGrown;
							_plants.RemoveAt(i);
							Destroy(plant.gameObject);
							continue;
						}
					}

					// Grow plant and update animation
					plant.GrowAndUpdateAnimation(Mathf.CeilToInt(_gameConfig.TotalGrowAttemptsPerFrame / _plants.Count));
				}
			}

			// Cleared after plants have seen it, so a block change triggers exactly one
			// obstruction pass.
			_blocksChangedSinceLastUpdate = false;
		}

		public void AddPlant(Plant plant)
		{
			_plants ??= new List<Plant>();

			// Guards against double subscription to BranchGrown.
			if (!_plants.Contains(plant))
			{
				plant.BranchGrown += HandlePlantBranchGrown;
				_plants.Add(plant);

				// Need to make sure that the plants are drawn below the blocks
				plant.transform.SetSiblingIndex(0);
			}
		}

		public void AddBlock(Block block)
		{
			// Add block and set its parent
			block.transform.SetParent(transform, true);
			_playerBlocks.Add(block);


			// Register interactive block
			if (block.IsInteractive)
			{
				_interactiveBlocks ??= new List<Block>();
				_interactiveBlocks.Add(block);
			}

			// Update bounds
			GrowLevelBounds(block);
			// Forces plants to recheck obstructed branches on the next update.
			_blocksChangedSinceLastUpdate = true;
		}

		public void RemoveBlock(Block block)
		{
			_playerBlocks.Remove(block);
			_interactiveBlocks?.Remove(block);
			_blocksChangedSinceLastUpdate = true;
		}


		public void AssignId()
		{
			// Keeps an existing id; only empty ids get a new GUID.
			if (string.IsNullOrEmpty(_id))
			{
				_id = Guid.NewGuid().ToString();
			}
		}

		/// <summary>
		/// Checks if any of the plants managed by this level has fruits on it.
		/// </summary>
		public bool GetHasFruits()
		{
			return _plants != null && _plants.Any(p => p.NumFruits > 0);
		}

		private void GrowLevelBounds(Block block)
		{
			// Enqueue the specified block
			_addedBlocks.Enqueue(block);

			// Also wait for the next frame to update, since we need to give the block
			// one frame to update its bounding box.
			_waitFrameBeforeUpdatingBounds = true;
		}

		private void LocalBoundsEncapsulate(Bounds toEncapsulate)
		{
			// Converts to local space by subtracting the level position only, matching
			// GetWorldBounds.
			toEncapsulate.center -= transform.position;
			_localBounds.Encapsulate(toEncapsulate);
			BoundsChanged?.Invoke();
		}

		private void LocalBoundsEncapsulate(Vector3 worldPoint)
		{
			worldPoint -= transform.position;
			_localBounds.Encapsulate(worldPoint);
			BoundsChanged?.Invoke();
		}

		private void HandlePlantBranchGrown(Plant.Branch branch)
		{
			LocalBoundsEncapsulate(branch.GameObject.transform.position);
			Game.Main.OnPlantBranchGrown();
		}

		private void SetFocusOnBlockAndPlants(bool focus)
		{
			foreach (Block block in _staticBlocks)
			{
				block.ContainingLevelHasFocus = focus;
			}

			foreach (Block block in _playerBlocks)
			{
				if (!focus) block.Freeze();
				block.ContainingLevelHasFocus = focus;
			}

			if (_plants != null)
			{
				foreach (Plant plant in _plants)
				{
					plant.ContainingLevelHasFocus = focus;
				}
			}
		}

		private void GatherLevelBlocksAndRestorables()
		{
			// Depth-first walk over descendants; inactive objects and their children are skipped.
			Stack<Transform> stack = new Stack<Transform>();

			foreach (Transform child in transform)
			{
				stack.Push(child);
			}

			while (stack.Count > 0)
			{
				Transform t = stack.Pop();

				if (!t.gameObject.activeSelf)
				{
					continue;
				}

				if (t.TryGetComponent(out Block block))
				{
					_staticBlocks.Add(block);
				}
				else if (t.TryGetComponent(out ISimpleState resettable))
				{
					_statefulObjects?.Add(resettable);
				}
				else if (!t.TryGetComponent<LevelContainer>(out _) && !t.TryGetComponent<DisabledBlocks>(out _))
				{
					// Children pushed in reverse so they pop in hierarchy order, which keeps the
					// order of stateful objects stable for Save and Load.
					for (int i = t.childCount - 1; i >= 0; i--)
					{
						stack.Push(t.GetChild(i));
					}
				}
			}
		}

		private Color FocusGUIColor()
		{
			if (!HasFocus)
			{
				return Color.gray;
			}

			return FocusColor;
		}


		public void Clean()
		{
			// Bounds fall back to the serialized static bounds, dropping growth from plants and
			// player blocks.
			ResetBounds();

			// Reset plants, destroy their game objects
			if (_plants != null)
			{
				foreach (Plant plant in _plants)
				{
					plant.BranchGrown -= HandlePlantBranchGrown;
					Destroy(plant.gameObject);
				}

				_plants.Clear();
			}

			// Reset interactive blocks
			if (_interactiveBlocks != null)
			{
				foreach (Block block in _interactiveBlocks)
				{
					block.ResetInteractive();
				}
			}

			// Destroy all player(hand) blocks
			foreach (Block block in _playerBlocks)
			{
				_interactiveBlocks?.Remove(block);
				Destroy(block.gameObject);
			}

			_playerBlocks.Clear();

			foreach (ISimpleState resettable in _statefulObjects)
			{
				resettable.Reset();
			}
		}

		private void ResetBounds()
		{
			_localBounds = _staticLocalBounds;
			BoundsChanged?.Invoke();
		}


		/// <summary>
		/// Resettable states are saved by position in the list, so Load depends on the same
		/// hierarchy order.
		/// </summary>
		public LevelContainerState Save()
		{
			LevelContainerState result = new LevelContainerState();
			result.Id = _id;
			result.Plants = _plants?.Select(p => p.Save()).ToList();
			result.PlayerBlocks = _playerBlocks?.Select(b => b.Save()).ToList();
			result.Resettables = _statefulObjects?.Select(r => r.Save()).ToList();

			return result;
		}

		public void Load(LevelContainerState state)
		{
			// Clean only runs when there are plants or player blocks to clear; stateful objects
			// are then overwritten below only when saved states exist.
			if (_plants?.Count > 0 || _playerBlocks?.Count > 0)
			{
				Clean();
			}

			// Blocks load before plants, and energy relinking runs last so both lists are filled.
			if (state.PlayerBlocks != null)
			{
				foreach (Block.SerializedData blockData in state.PlayerBlocks)
				{
					LoadBlock(blockData);
				}
			}

			if (state.Plants != null)
			{
				foreach (Plant.PlantState plantData in state.Plants)
				{
					LoadPlant(plantData);
				}
			}

			if (state.Resettables != null)
			{
				// Zip pairs states by index and stops at the shorter list, so a count mismatch
				// silently leaves extra objects untouched.
				foreach ((int resettableState, ISimpleState resettable) in
				         state.Resettables.Zip(_statefulObjects, (i, ob) => (i, ob)))
				{
					resettable.Load(resettableState);
				}
			}

			// Link energy receivers to plants
			if (_plants != null)
			{
				foreach (Block block in _staticBlocks.Concat(_playerBlocks))
				{
					block.RelinkEnergyReceivingPlant(_plants);
				}
			}
		}

		private void LoadPlant(Plant.PlantState plantData)
		{
			// Entries whose database id is unknown are skipped.
			if (GameDBs.Plants.TryGet(plantData.DatabaseId, out Plant prefab))
			{
				Transform t = transform;
				Vector3 pos = t.TransformPoint(plantData.LocalPosition);
				Quaternion rot = t.rotation * plantData.LocalRotation;

				Plant plant = Instantiate(prefab, pos, rot, t);
				// Initialize the plant before calling AddPlant, since that method may cause the plant
				// to be visible if it's the first plant on the level, the positions would then be wrong.
				plant.InitWithData(plantData);
				AddPlant(plant);
			}
		}

		private void LoadBlock(Block.SerializedData blockData)
		{
			if (GameDBs.Blocks.TryGet(blockData.DatabaseId, out Block prefab))
			{
				Transform t = transform;
				Vector3 pos = t.TransformPoint(blockData.LocalPosition);
				Quaternion rot = t.rotation * blockData.LocalRotation;

				Block block = Instantiate(prefab, pos, rot, t);
				block.Load(blockData, this);
				// Frozen before AddBlock so a restored block does not start moving.
				block.Freeze();

				AddBlock(block);
			}
		}
	}
}
