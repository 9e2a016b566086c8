using System;
using System.Collections.Generic;
using System.Linq;
using Ixbelor.AssetPipeline;
using PlantsGame.Levels;
using PlantsGame.Saving;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlantsGame.Plants
{
    /// <summary>
    /// A growing plant: a tree of branches, each an instance of a BranchTemplate hanging from a
    /// socket of its parent. The plant spends its stored energy on new branches, skipping places
    /// taken by blocks or other branches, and turns energy it cannot store into fruit.
    /// </summary>
    public class Plant : MonoBehaviour, IPlantData, IHasDatabaseId
    {
        /// <summary>
        /// Logs growth attempts and seed landings.
        /// </summary>
        public static bool DebugPlantGrowth;

        [SerializeField] private uint _databaseId;
        public PlantDefinition Definition;

        /// <summary>
        /// The first branch, grown for free when the seed lands.
        /// </summary>
        [SerializeField] private BranchTemplate _rootTemplate;
        [SerializeField] private int _maxStoredEnergy = 100;
        [SerializeField] private FruitDefinition _fruit;

        /// <summary>
        /// Seconds one branch or fruit takes to grow to full size.
        /// </summary>
        [SerializeField] private float _growDuration = 0.5f;

        private readonly List<Branch> _branches = new();
        private readonly List<EnergyFruit> _fruits = new();
        private readonly List<(Branch branch, int socket)> _openSockets = new();
        private Branch _root;
        private GameConfig _gameConfig;
        private LevelContainer _levelContainer;
        private bool _inPlayableArea = true;
        private int _fruitEnergy;
        private float _highlightTime = -1f;

        public event Action<Branch> BranchGrown;
        public event Action<Plant> Destroyed;

        public uint DatabaseId
        {
            get => _databaseId;
            set => _databaseId = value;
        }

        public Vector3 LocalPosition => transform.localPosition;
        public Quaternion LocalRotation => transform.localRotation;
        public int Variant => 0;

        public int Energy { get; private set; }
        public int MaxStoredEnergy => _maxStoredEnergy;
        public int BranchCount => _branches.Count;
        public int NumFruits => _fruits.Count;

        /// <summary>
        /// Null for plants that bear no fruit.
        /// </summary>
        public FruitDefinition FruitType => _fruit != null && _fruit.Prefab != null ? _fruit : null;

        /// <summary>
        /// Energy set aside for fruit, at most enough for the fruit type's MaxCount fruits.
        /// </summary>
        public int FruitEnergy
        {
            get => _fruitEnergy;
            set => _fruitEnergy = value;
        }

        /// <summary>
        /// True once no socket is left where a branch could still grow.
        /// </summary>
        public bool FullyGrown
        {
            get
            {
                CollectOpenSockets();
                return _root != null && _openSockets.Count == 0;
            }
        }

        /// <summary>
        /// While false, branches and fruit keep their current size; growth itself goes on.
        /// </summary>
        public bool AllowGrowAnimation { get; set; } = true;

        /// <summary>
        /// Moves the branches to the unfocused layer outside the playable area, so tools and seeds
        /// ignore them.
        /// </summary>
        public bool InPlayableArea
        {
            set
            {
                _inPlayableArea = value;
                foreach (var branch in _branches)
                {
                    SetLayer(branch);
                }
            }
        }

        /// <summary>
        /// Called on the prefab: whether the root branch would have room at this pose, free of
        /// other plants and of objects on the layer of the surface the seed hit.
        /// </summary>
        public bool CheckNewPlantPlacement(Vector3 position, Quaternion rotation, int layer)
        {
            GetBlockTestBox(_rootTemplate, position, rotation, out var center, out var halfExtents);
            return !Physics.CheckBox(center, halfExtents, rotation, (1 << layer) | LayerMasks.Plants);
        }

        /// <summary>
        /// Starts a freshly sprouted plant with only its root branch and registers it with its level
        /// container.
        /// </summary>
        public void InitWithRootNodeOnly()
        {
            Init();
            AddBranch(_rootTemplate, null, 0, RandomTwist(_rootTemplate), 0f);
            if (_levelContainer != null)
            {
                _levelContainer.AddPlant(this);
            }
        }

        /// <summary>
        /// Rebuilds a saved plant: its energy and its branch tree, fully grown.
        /// </summary>
        public void InitWithData(IPlantData data)
        {
            Init();
            Energy = data.Energy;
            LoadBranch(data.BranchesAsTree(), null, 0);
            if (_root == null)
            {
                throw new InvalidOperationException($"{name} has no known root branch in its data.");
            }
        }

        public IBranchData BranchesAsTree()
        {
            return _root;
        }

        /// <summary>
        /// Energy above MaxStoredEnergy goes to fruit, if the plant bears any.
        /// </summary>
        public void AddEnergy(int amount, bool highlight = true)
        {
            Energy += amount;
            if (Energy > _maxStoredEnergy)
            {
                var fruitType = FruitType;
                if (fruitType != null)
                {
                    _fruitEnergy = Mathf.Min(_fruitEnergy + Energy - _maxStoredEnergy,
                        fruitType.MaxCount * fruitType.FruitEnergyCostInt);
                }

                Energy = _maxStoredEnergy;
            }

            if (highlight && amount > 0)
            {
                _highlightTime = 0f;
            }
        }

        public void SetEnergy(int energy)
        {
            Energy = energy;
        }

        /// <summary>
        /// Called by LevelContainer each frame with this plant's share of the grow attempts.
        /// </summary>
        public void GrowAndUpdateAnimation(int attempts)
        {
            Grow(Mathf.Min(attempts, _gameConfig.MaxGrowAttemptsPerPlant));
            GrowFruit();
            UpdateAnimation(Time.deltaTime);
        }

        /// <summary>
        /// Called while blocks move: cuts off every branch a block now sits in, with everything
        /// above it, and lets blocked sockets try again.
        /// </summary>
        public void ClearObstructedBranches()
        {
            foreach (var branch in _branches.ToArray())
            {
                Array.Clear(branch.FailedAttempts, 0, branch.FailedAttempts.Length);
                if (branch.Removed)
                {
                    continue;
                }

                GetBranchPose(branch, out var basePosition, out var rotation);
                GetBlockTestBox(branch.Template, basePosition, rotation, out var center, out var halfExtents);
                if (Physics.CheckBox(center, halfExtents, rotation, LayerMasks.AllBlocks))
                {
                    LogGrowth($"Branch {branch.Template.name} obstructed by a block.");
                    if (RemoveBranchAndAbove(branch) < 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The chainsaw: removes the branch the object belongs to and everything above it. With
        /// refundEnergy the energy spent on them goes back to the plant.
        /// </summary>
        public void RemoveBranch(GameObject branchObject, bool refundEnergy)
        {
            var instance = branchObject.GetComponentInParent<BranchTemplate>();
            var branch = instance != null ? _branches.Find(b => b.Instance == instance) : null;
            if (branch == null)
            {
                return;
            }

            int refund = RemoveBranchAndAbove(branch);
            if (refundEnergy && refund > 0)
            {
                AddEnergy(refund, false);
            }
        }

        /// <summary>
        /// Hands the fruit's energy to the incubator and removes the fruit.
        /// </summary>
        public void CollectFruit(EnergyFruit fruit)
        {
            // A fruit already collected this frame is still in the scene until its destruction.
            if (!_fruits.Remove(fruit))
            {
                return;
            }

            Main.Incubator.HarvestFruit(fruit, _fruit.FruitEnergyCostInt);
            Destroy(fruit.gameObject);
        }

        /// <summary>
        /// Shrinks every branch and fruit to nothing, so the plant grows again from its root.
        /// </summary>
        public void ResetGrowAnimationProgress()
        {
            foreach (var branch in _branches)
            {
                branch.GrowProgress = 0f;
                branch.Instance.transform.localScale = Vector3.zero;
            }

            foreach (var fruit in _fruits)
            {
                fruit.transform.localScale = Vector3.zero;
            }
        }

        private void Init()
        {
            _gameConfig = Configs.Game;
            _levelContainer = GetComponentInParent<LevelContainer>();
            _inPlayableArea = _levelContainer == null || _levelContainer.InPlayableArea;
        }

        private void LoadBranch(IBranchData data, Branch parent, int socket)
        {
            if (data == null || !GameDBs.Branches.TryGet(data.TemplateId, out var template))
            {
                return;
            }

            var branch = AddBranch(template, parent, socket, data.Rotation, 1f);
            if (data.ChildCount == 0)
            {
                return;
            }

            var index = 0;
            foreach (var child in data.Children)
            {
                if (index < branch.Children.Length)
                {
                    LoadBranch(child, branch, index);
                }

                index++;
            }
        }

        #region Growth

        /// <summary>
        /// Each attempt picks a random open socket and a random option for it. A branch the plant
        /// cannot afford is skipped; one that is obstructed counts as a failed attempt, and a socket
        /// that failed FailedGrowAttemptsBeforeBlocking times is given up.
        /// </summary>
        private void Grow(int attempts)
        {
            if (_root == null || Energy <= 0)
            {
                return;
            }

            CollectOpenSockets();
            for (var i = 0; i < attempts && _openSockets.Count > 0 && Energy > 0; i++)
            {
                int pick = Random.Range(0, _openSockets.Count);
                var (parent, socket) = _openSockets[pick];
                var options = parent.Template.Sockets[socket].BranchOptions;
                var template = options[Random.Range(0, options.Count)];

                if (template.EnergyCost > Energy)
                {
                    LogGrowth($"Not enough energy for {template.name} ({Energy}/{template.EnergyCost}).");
                    continue;
                }

                var twist = RandomTwist(template);
                GetChildPose(parent, socket, twist, out var localPosition, out var localRotation);
                if (IsObstructed(template, localPosition, localRotation, parent))
                {
                    LogGrowth($"{template.name} obstructed at socket {socket} of {parent.Template.name}.");
                    if (++parent.FailedAttempts[socket] >= _gameConfig.FailedGrowAttemptsBeforeBlocking)
                    {
                        _openSockets.RemoveAt(pick);
                    }

                    continue;
                }

                Energy -= template.EnergyCost;
                var branch = AddBranch(template, parent, socket, twist, 0f);
                _openSockets.RemoveAt(pick);
                AddOpenSockets(branch);
                BranchGrown?.Invoke(branch);
            }
        }

        private void CollectOpenSockets()
        {
            _openSockets.Clear();
            foreach (var branch in _branches)
            {
                AddOpenSockets(branch);
            }
        }

        private void AddOpenSockets(Branch branch)
        {
            var sockets = branch.Template.Sockets;
            for (var i = 0; i < sockets.Length; i++)
            {
                if (branch.Children[i] == null && sockets[i].BranchOptions is { Count: > 0 } &&
                    branch.FailedAttempts[i] < _gameConfig.FailedGrowAttemptsBeforeBlocking)
                {
                    _openSockets.Add((branch, i));
                }
            }
        }

        private Branch AddBranch(BranchTemplate template, Branch parent, int socket, Quaternion twist, float progress)
        {
            var branch = new Branch(template, parent, socket, twist) { GrowProgress = progress };
            if (parent == null)
            {
                branch.LocalPosition = Vector3.zero;
                branch.LocalRotation = twist;
                _root = branch;
            }
            else
            {
                GetChildPose(parent, socket, twist, out branch.LocalPosition, out branch.LocalRotation);
                parent.Children[socket] = branch;
            }

            // Hung from the parent's socket, so a parent still growing carries its children along.
            var parentTransform = parent == null ? transform : parent.Instance.Sockets[socket].transform;
            branch.Instance = Instantiate(template, parentTransform);
            branch.Instance.name = template.name;
            var instanceTransform = branch.Instance.transform;
            instanceTransform.localPosition = Vector3.zero;
            instanceTransform.localRotation = twist;
            instanceTransform.localScale = Vector3.one * progress;
            branch.Renderers = branch.Instance.GetComponentsInChildren<Renderer>();
            branch.Colliders = branch.Instance.GetComponentsInChildren<Collider>();
            SetLayer(branch);

            _branches.Add(branch);
            return branch;
        }

        /// <summary>
        /// Removes the branch and everything above it and returns the energy they cost. Removing
        /// the root destroys the plant and returns -1.
        /// </summary>
        private int RemoveBranchAndAbove(Branch branch)
        {
            int energy = RemoveSubtree(branch);
            if (branch.Parent != null)
            {
                branch.Parent.Children[branch.Socket] = null;
                branch.Parent.FailedAttempts[branch.Socket] = 0;
                return energy;
            }

            _root = null;
            Destroyed?.Invoke(this);
            Destroy(gameObject);
            return -1;
        }

        private int RemoveSubtree(Branch branch)
        {
            int energy = branch.Template.EnergyCost;
            foreach (var child in branch.Children)
            {
                if (child != null)
                {
                    energy += RemoveSubtree(child);
                }
            }

            branch.Removed = true;
            _branches.Remove(branch);
            foreach (var fruit in branch.Instance.GetComponentsInChildren<EnergyFruit>())
            {
                _fruits.Remove(fruit);
            }

            Destroy(branch.Instance.gameObject);
            return energy;
        }

        /// <summary>
        /// Hangs one fruit per call on a free fruit spot while the fruit energy pays for it.
        /// </summary>
        private void GrowFruit()
        {
            var fruitType = FruitType;
            if (fruitType == null || _fruitEnergy < fruitType.FruitEnergyCostInt || _fruits.Count >= fruitType.MaxCount)
            {
                return;
            }

            var freeSpots = _branches
                .Where(b => b.Instance.FruitSpots != null)
                .SelectMany(b => b.Instance.FruitSpots)
                .Where(spot => spot != null && spot.childCount == 0)
                .ToList();
            if (freeSpots.Count == 0)
            {
                return;
            }

            var fruit = Instantiate(fruitType.Prefab, freeSpots[Random.Range(0, freeSpots.Count)]);
            fruit.transform.localPosition = Vector3.zero;
            fruit.transform.localRotation = Quaternion.identity;
            fruit.transform.localScale = Vector3.zero;
            _fruits.Add(fruit);
            _fruitEnergy -= fruitType.FruitEnergyCostInt;
        }

        /// <summary>
        /// Branches grow one level at a time: a branch starts once its parent is full size. Fruit
        /// grows alongside. An energy highlight fades over the config's curve.
        /// </summary>
        private void UpdateAnimation(float deltaTime)
        {
            if (AllowGrowAnimation)
            {
                float step = _growDuration > 0f ? deltaTime / _growDuration : 1f;
                foreach (var branch in _branches)
                {
                    if (branch.GrowProgress < 1f && (branch.Parent == null || branch.Parent.GrowProgress >= 1f))
                    {
                        branch.GrowProgress = Mathf.Min(1f, branch.GrowProgress + step);
                        branch.Instance.transform.localScale = Vector3.one * branch.GrowProgress;
                    }
                }

                foreach (var fruit in _fruits)
                {
                    float scale = fruit.transform.localScale.x;
                    if (scale < 1f)
                    {
                        scale = Mathf.Min(1f, scale + step);
                        fruit.transform.localScale = new Vector3(scale, scale, scale);
                    }
                }
            }

            if (_highlightTime >= 0f)
            {
                _highlightTime += deltaTime * _gameConfig.PlantEnergyGainHighlightSpeed;
                float strength = _gameConfig.PlantEnergyGainHighlightOpacity.Evaluate(_highlightTime);
                if (_highlightTime >= 1f)
                {
                    strength = 0f;
                    _highlightTime = -1f;
                }

                foreach (var branch in _branches)
                {
                    foreach (var branchRenderer in branch.Renderers)
                    {
                        MaterialCache.SetPlantHighlightMaterials(strength, branchRenderer);
                    }
                }
            }
        }

        #endregion

        #region Geometry

        private static Quaternion RandomTwist(BranchTemplate template)
        {
            return Quaternion.Euler(0f, Random.Range(-template.RandomTwist, template.RandomTwist), 0f);
        }

        /// <summary>
        /// Pose relative to the plant of a branch with this twist at the parent's socket, from the
        /// templates, so it does not depend on how far the parent has grown.
        /// </summary>
        private static void GetChildPose(Branch parent, int socket, Quaternion twist,
            out Vector3 localPosition, out Quaternion localRotation)
        {
            parent.Template.GetSocketPose(socket, out var socketPosition, out var socketRotation);
            localPosition = parent.LocalPosition + parent.LocalRotation * socketPosition;
            localRotation = parent.LocalRotation * socketRotation * twist;
        }

        private void GetBranchPose(Branch branch, out Vector3 position, out Quaternion rotation)
        {
            position = transform.TransformPoint(branch.LocalPosition);
            rotation = transform.rotation * branch.LocalRotation;
        }

        /// <summary>
        /// The box tested against blocks: the branch's capsule without its first Radius, so the
        /// surface or block the branch starts from does not count.
        /// </summary>
        private static void GetBlockTestBox(BranchTemplate template, Vector3 position, Quaternion rotation,
            out Vector3 center, out Vector3 halfExtents)
        {
            center = position + rotation * (Vector3.up * ((template.Length + template.Radius) * 0.5f));
            halfExtents = new Vector3(template.Radius, (template.Length - template.Radius) * 0.5f, template.Radius);
        }

        private void GetSegment(Branch branch, out Vector3 start, out Vector3 end)
        {
            GetBranchPose(branch, out var position, out var rotation);
            var up = rotation * Vector3.up;
            start = position + up * branch.Template.Radius;
            end = position + up * branch.Template.Length;
        }

        /// <summary>
        /// Blocks are found with a physics box query. Branches of this and the other plants in the
        /// container are compared as capsules; the parent and the siblings, which start where the
        /// new branch does, are left out.
        /// </summary>
        private bool IsObstructed(BranchTemplate template, Vector3 localPosition, Quaternion localRotation, Branch parent)
        {
            var position = transform.TransformPoint(localPosition);
            var rotation = transform.rotation * localRotation;
            GetBlockTestBox(template, position, rotation, out var center, out var halfExtents);
            if (Physics.CheckBox(center, halfExtents, rotation, LayerMasks.AllBlocks))
            {
                return true;
            }

            var up = rotation * Vector3.up;
            var start = position + up * template.Radius;
            var end = position + up * template.Length;
            var plants = _levelContainer != null && _levelContainer.Plants != null
                ? _levelContainer.Plants
                : (IReadOnlyList<Plant>)new[] { this };
            foreach (var plant in plants)
            {
                if (plant == null)
                {
                    continue;
                }

                foreach (var other in plant._branches)
                {
                    if (other == parent || (parent != null && other.Parent == parent))
                    {
                        continue;
                    }

                    plant.GetSegment(other, out var otherStart, out var otherEnd);
                    if (SegmentsCloserThan(start, end, otherStart, otherEnd, template.Radius + other.Template.Radius))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Samples the first segment at steps no longer than the distance, so two segments that
        /// cross are always caught.
        /// </summary>
        private static bool SegmentsCloserThan(Vector3 start, Vector3 end, Vector3 otherStart, Vector3 otherEnd, float distance)
        {
            var midpointGap = (start + end - otherStart - otherEnd).magnitude * 0.5f;
            if (midpointGap > ((end - start).magnitude + (otherEnd - otherStart).magnitude) * 0.5f + distance)
            {
                return false;
            }

            int samples = Mathf.Max(1, Mathf.CeilToInt((end - start).magnitude / distance));
            var other = otherEnd - otherStart;
            for (var i = 0; i <= samples; i++)
            {
                var point = start + (end - start) * ((float)i / samples);
                float t = Mathf.Clamp01(Vector3.Dot(point - otherStart, other) / Mathf.Max(other.sqrMagnitude, 1e-6f));
                if ((otherStart + other * t - point).magnitude < distance)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        private void SetLayer(Branch branch)
        {
            int layer = _inPlayableArea ? Layers.Plants : Layers.PlantsUnfocused;
            branch.Instance.gameObject.layer = layer;
            foreach (var branchCollider in branch.Colliders)
            {
                branchCollider.gameObject.layer = layer;
            }
        }

        private void LogGrowth(string status)
        {
            if (DebugPlantGrowth)
            {
                Debug.Log($"F{Time.frameCount} {name}: {status}");
            }
        }

        /// <summary>
        /// The fruit a plant bears and what one fruit costs in fruit energy; harvesting it gives
        /// that energy to the incubator.
        /// </summary>
        [Serializable]
        public class FruitDefinition
        {
            public EnergyFruit Prefab;
            public int MaxCount = 3;
            public int FruitEnergyCostInt = 20;
        }

        /// <summary>
        /// One grown branch. Children holds one slot per socket of the template, null where
        /// nothing grows, and is what a save stores.
        /// </summary>
        public class Branch : IBranchData
        {
            public readonly BranchTemplate Template;
            public readonly Branch Parent;
            public readonly int Socket;
            public readonly Branch[] Children;
            public readonly int[] FailedAttempts;

            public BranchTemplate Instance;
            public Renderer[] Renderers;
            public Collider[] Colliders;
            public Vector3 LocalPosition;
            public Quaternion LocalRotation;
            public float GrowProgress;
            public bool Removed;

            public Branch(BranchTemplate template, Branch parent, int socket, Quaternion twist)
            {
                Template = template;
                Parent = parent;
                Socket = socket;
                Rotation = twist;
                Children = new Branch[template.Sockets.Length];
                FailedAttempts = new int[template.Sockets.Length];
            }

            public uint TemplateId => Template.DatabaseId;

            /// <summary>
            /// The twist around the socket's up axis.
            /// </summary>
            public Quaternion Rotation { get; }

            /// <summary>
            /// Slots after the last grown child are left out.
            /// </summary>
            public int ChildCount => Array.FindLastIndex(Children, c => c != null) + 1;

            IReadOnlyList<IBranchData> IBranchData.Children => Children.Take(ChildCount).ToList<IBranchData>();
        }
    }
}
