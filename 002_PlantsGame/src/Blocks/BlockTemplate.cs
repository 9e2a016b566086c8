/*
 * Describes one kind of block as an asset: its prefab, mesh variants, energy values, sounds, and a
 * connector position for each of six directions. Connector lookups start from a per-surface
 * default direction and cycle by index through the enabled directions, with Down counted as
 * enabled whatever the flags say. Runtime instances are cloned from a prototype built on first
 * request. A prefab with duplicate materials, several mesh renderers or nested children is copied
 * once, merged into one mesh per variant, stripped, flattened and parked inactive under a shared
 * parent. Prototype and packed meshes are kept only for the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Levels;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.Blocks
{
    [CreateAssetMenu]
    public class BlockTemplate : ScriptableObject, IHasPrefabLink
    {
        /// <summary>
        /// Static, so one scene object holds the prototypes of every template; it is created lazily
        /// and created again if Unity's null check reports it destroyed.
        /// </summary>
        private static Transform _prototypeParent;

        [NonSerialized]
        private Block _runtimeInstancePrototype;

        [NonSerialized]
        private List<Mesh> _packedMeshVariants;

        public Block Prefab;
        public MeshVariants MeshVariants;
        public bool IsPlanter;

        [HideInInspector]
        [Tooltip("This is automatically set from the menu: Ixbelor/Mark Placeable Blocks")]
        public bool CanBePlacedByPlayer;

        [Tooltip("Only applied when placing the block on a horizontal surface (with or without connector)")]
        public RotationType InitialRotation;
        
        [HideInInspector] public float EnergyAmount = 1f;
        public int EnergyAmountInt = 100;
        public float EnergyRadius = 3;
        /// <summary>
        /// Values serialized under either listed name are read into this field when an asset is
        /// loaded.
        /// </summary>
        [FormerlySerializedAs("ReturnToPileIfDropped"), FormerlySerializedAs("ReturnToPileWhenDropped")]
        public bool ReturnToClumpIfDropped = true;
        public CardinalDirection DefaultHorizontalSurfaceConnector = CardinalDirection.Down;
        public CardinalDirection DefaultVerticalSurfaceConnector = CardinalDirection.Down;

        public bool CanReceiveConnector;
        public OptionalBlockConnectorDirection AdditionalConnectors;
        
        public bool ConnectToHorizontalSurface;
        public bool ConnectToVerticalSurface;
        
        [HideInInspector]
        public BlockConnector VerticalConnector;
        [HideInInspector]
        public BlockConnector HorizontalConnector;
        /// <summary>
        /// Local connector positions, read and written by direction through GetConnector and
        /// SetConnector, which pair each with a fixed unit axis.
        /// </summary>
        public Vector3 ConnectorDown;
        public Vector3 ConnectorUp;
        public Vector3 ConnectorBack;
        public Vector3 ConnectorForward;
        public Vector3 ConnectorRight;
        public Vector3 ConnectorLeft;

        public BlockAudioMaterial AudioMaterial;
        [EventRef] public string GrabSound;
        [EventRef] public string ReleaseSound;
        [EventRef] public string ConnectSound;
        [EventRef] public string DropSound;
        [EventRef] public string CollideSound;
        [EventRef] public string RustleSound;

        
        [NonSerialized] public List<LevelPointer> UsedInItemQueue;
        [NonSerialized] public List<LevelPointer> UsedInScene;
        
        public GameObject PrefabGameObject
        {
            // Unity's bool conversion treats a missing or destroyed prefab as false, so the getter
            // gives null in both cases.
            get => Prefab ? Prefab.gameObject : null;
            // The GameObject must carry a Block component; GetComponent returns null otherwise,
            // which leaves Prefab unset.
            set => Prefab = value.GetComponent<Block>();
        }

        /// <summary>
        /// Any value outside the six named directions throws instead of returning a position.
        /// </summary>
        public (Vector3 position, Vector3 direction) GetConnector(CardinalDirection direction)
        {
            return direction switch
            {
                CardinalDirection.Right => (ConnectorRight, Vector3.right),
                CardinalDirection.Left => (ConnectorLeft, Vector3.left),
                CardinalDirection.Up => (ConnectorUp, Vector3.up),
                CardinalDirection.Down => (ConnectorDown, Vector3.down),
                CardinalDirection.Forward => (ConnectorForward, Vector3.forward),
                CardinalDirection.Back => (ConnectorBack, Vector3.back),
                _ => throw new ArgumentOutOfRangeException(nameof(direction), direction, null)
            };
        }

        /// <summary>
        /// Unknown directions throw before any field is written.
        /// </summary>
        public void SetConnector(CardinalDirection direction, Vector3 value)
        {
            switch (direction)
            {
                case CardinalDirection.Right:
                    ConnectorRight = value;
                    break;
                case CardinalDirection.Left:
                    ConnectorLeft = value;
                    break;
                case CardinalDirection.Up:
                    ConnectorUp = value;
                    break;
                case CardinalDirection.Down:
                    ConnectorDown = value;
                    break;
                case CardinalDirection.Forward:
                    ConnectorForward = value;
                    break;
                case CardinalDirection.Back:
                    ConnectorBack = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// The default comes first even if its flag is off, then the rest in the fixed order Right,
        /// Left, Up, Down, Forward, Back without repeating it; with default Right and flags Up and
        /// Back this yields Right, Up, Down, Back.
        /// </summary>
        public IEnumerable<CardinalDirection> EnabledConnectorsWithDefaultConnectorFirst(CardinalDirection defaultDirection)
        {
            yield return defaultDirection;
            
            if (defaultDirection != CardinalDirection.Right && AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Right))
            {
                yield return CardinalDirection.Right;
            }

            if (defaultDirection != CardinalDirection.Left && AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Left))
            {
                yield return CardinalDirection.Left;
            }

            if (defaultDirection != CardinalDirection.Up && AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Up))
            {
                yield return CardinalDirection.Up;
            }

            // Down needs no flag, so it appears in every sequence exactly once.
            if (defaultDirection != CardinalDirection.Down)
            {
                yield return CardinalDirection.Down;
            }

            if (defaultDirection != CardinalDirection.Forward && AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Forward))
            {
                yield return CardinalDirection.Forward;
            }

            if (defaultDirection != CardinalDirection.Back && AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Back))
            {
                yield return CardinalDirection.Back;
            }
        }
        
        /// <summary>
        /// Same fixed order as above, but Down always leads and no default is moved to the front.
        /// </summary>
        public IEnumerable<CardinalDirection> EnabledConnectors()
        {
            yield return CardinalDirection.Down;

            if (AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Right))
            {
                yield return CardinalDirection.Right;
            }

            if (AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Left))
            {
                yield return CardinalDirection.Left;
            }

            if (AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Up))
            {
                yield return CardinalDirection.Up;
            }

            if (AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Forward))
            {
                yield return CardinalDirection.Forward;
            }

            if (AdditionalConnectors.HasFlagFast(OptionalBlockConnectorDirection.Back))
            {
                yield return CardinalDirection.Back;
            }
        }

        /// <summary>
        /// When the block does not connect to horizontal surfaces the index is ignored and Down is
        /// returned; otherwise raising the index 0, 1, 2 steps through the enabled connectors
        /// starting at DefaultHorizontalSurfaceConnector and wraps.
        /// </summary>
        public (Vector3 position, Vector3 direction) GetHorizontalConnector(
            int currentConnectorIndex)
        {
            if (!ConnectToHorizontalSurface)
            {
                return (ConnectorDown, Vector3.down);
            }

            return GetEnabledConnectorAtIndex(
                DefaultHorizontalSurfaceConnector,
                currentConnectorIndex
            );
        }

        /// <summary>
        /// Vertical-surface counterpart of GetHorizontalConnector, using ConnectToVerticalSurface
        /// and DefaultVerticalSurfaceConnector.
        /// </summary>
        public (Vector3 position, Vector3 direction) GetVerticalConnector(int currentConnectorIndex)
        {
            if (!ConnectToVerticalSurface)
            {
                return (ConnectorDown, Vector3.down);
            }

            return GetEnabledConnectorAtIndex(
                DefaultVerticalSurfaceConnector,
                currentConnectorIndex
            );
        }
        
        private (Vector3 Position, Vector3 Direction) GetEnabledConnectorAtIndex(CardinalDirection defaultConnector, int index)
        {
            // Wraps the index by the enabled-connector count: with three connectors, index 4
            // becomes 1 and picks the second entry. A negative index stays negative under %.
            index %= NumberOfEnabledConnectors();
            
            // If the index falls outside the sequence, ElementAtOrDefault gives
            // default(CardinalDirection) rather than throwing.
            var connector = EnabledConnectorsWithDefaultConnectorFirst(defaultConnector)
                .ElementAtOrDefault(index);
            
            return GetConnector(connector);
        }
        
        /// <summary>
        /// Counts the set bits of the additional-connector flags plus Down's bit.
        /// </summary>
        private int NumberOfEnabledConnectors()
        {
            var flags = (int) AdditionalConnectors;
            flags |= (int)CardinalDirection.Down; // always enabled
            var numberOfConnectors = 0;
            while (flags != 0)
            {
                numberOfConnectors += 1;
                // Clearing the lowest set bit each pass means one pass per bit: 1010 becomes 1000,
                // then 0000, giving 2.
                flags = flags & (flags - 1);
            }
            return numberOfConnectors;
        }

        /// <summary>
        /// Unity stores enum fields by number, so these explicit values are what saved assets hold.
        /// </summary>
        public enum RotationType
        {
            RandomAnyAngle = 0,
            Random45DegreeAngle = 1,
            Random90DegreeAngle = 2,
            Zero = 3
        }

        /// <summary>
        /// Afterwards GetRuntimeInstanceMesh(int) falls back to MeshVariants.Get until
        /// CreateRuntimeInstance fills the list again; the cached prototype is left in place.
        /// </summary>
        public void Preprocess()
        {
            _packedMeshVariants = null;
        }

        /// <summary>
        /// Builds the prototype on first use, then clones it into the scene root with its name
        /// reset to the prefab's, so clones lack the prototype's " RI" suffix.
        /// </summary>
        public Block GetRuntimeInstance()
        {
            SetRuntimeInstancePrototype();

            var instance = Instantiate(_runtimeInstancePrototype);
            
            instance.name = Prefab.name;
            // A packed prototype is kept inactive and the clone copies that state, so it has to be
            // switched on here.
            instance.gameObject.SetActive(true);

            if (MeshVariants.HasVariants)
            {
                // The int overload of Random.Range excludes the upper bound, so the variant lies
                // in 0 to Count - 1.
                instance.Variant = UnityEngine.Random.Range(0, MeshVariants.Meshes.Count);
            }

            return instance;
        }

        /// <summary>
        /// Same as the overload above, but the clone is placed at the given pose under the given
        /// parent.
        /// </summary>
        public Block GetRuntimeInstance(Vector3 position, Quaternion rotation, Transform parent)
        {
            SetRuntimeInstancePrototype();

            var instance = Instantiate(_runtimeInstancePrototype, position, rotation, parent);
            
            instance.name = Prefab.name;
            instance.gameObject.SetActive(true);

            if (MeshVariants.HasVariants)
            {
                instance.Variant = UnityEngine.Random.Range(0, MeshVariants.Meshes.Count);
            }

            return instance;
        }

        /// <summary>
        /// Runs its work once per session; later calls return at the null check.
        /// </summary>
        private void SetRuntimeInstancePrototype()
        {
            if (_runtimeInstancePrototype != null)
                return;

            // Any one of these triggers a packed copy: a material used twice on the main renderer,
            // more than one mesh renderer anywhere below the prefab, or a direct child that has
            // children of its own.
            var shouldInstantiatePrototype = Prefab.Renderer.sharedMaterials.HasDuplicates()
                                             || Prefab.GetComponentsInChildren<MeshRenderer>().Length > 1
                                             || Prefab.transform.Cast<Transform>().Any(t => t.childCount > 0);

            if (!shouldInstantiatePrototype)
            {
                // A plain prefab is cloned directly, so no copy is made and _packedMeshVariants
                // stays as it was.
                _runtimeInstancePrototype = Prefab;
                return;
            }

            if (_prototypeParent == null)
            {
                _prototypeParent = new GameObject("Block Runtime Instance Prototypes").transform;
            }

            _runtimeInstancePrototype = CreateRuntimeInstance();
            // Inactive so the prototype neither renders nor plays in the scene while it waits to
            // be cloned.
            _runtimeInstancePrototype.gameObject.SetActive(false);
            _runtimeInstancePrototype.transform.SetParent(_prototypeParent);
        }

        private Block CreateRuntimeInstance()
        {
            // Works on a clone so the prefab asset itself is never altered.
            var prefabInstance = Instantiate(Prefab);

            var blockTransform = prefabInstance.transform;
            var meshFilter = prefabInstance.GetComponent<MeshFilter>();
            var meshRenderer = prefabInstance.GetComponent<Renderer>();
            var meshRenderers = prefabInstance.GetComponentsInChildren<MeshRenderer>();
            // The block's world-to-local matrix is passed to the combiner so merged child geometry
            // can be placed relative to the block's own transform.
            var blockTransformInverse = blockTransform.worldToLocalMatrix;

            if (!MeshVariants.HasVariants)
            {
                List<Material> materials;
                var combinedMesh = MeshCombiner.CombineMeshes(meshRenderers, blockTransformInverse, out materials);
                // After combining, submeshes are merged again through CombineSubmeshes, which can
                // rewrite the material list passed by ref.
                MeshCombiner.CombineSubmeshes(combinedMesh, ref materials);
                
                combinedMesh.name = Prefab.name + ".PKD";
                meshFilter.sharedMesh = combinedMesh;
                meshRenderer.sharedMaterials = materials.ToArray();
                // Without variants there is nothing to store per variant, so any earlier list is
                // dropped.
                _packedMeshVariants = null;
            }
            else
            {
                _packedMeshVariants = new List<Mesh>();
                List<Material> materials = null;
                
                // Note: we create a plant that is a copy of `this` including all sample meshes.
                // Then, we walk through the sample meshes one by one and in each iteration, replace
                // the mesh of the copy with the sample mesh, create a new combined mesh and store it.
                // This is not super optimal, but it saves us from combining the other parts of the
                // plant for every sample mesh we create (the stems, pot etc.)
                
                for (var index = 0; index < MeshVariants.Meshes.Count; index++)
                {
                    var sampleMesh = MeshVariants.Meshes[index];
                    // Swapping only the root filter's mesh lets the other renderers be reused
                    // unchanged in every pass.
                    meshFilter.sharedMesh = sampleMesh;
                
                    var combinedMesh = MeshCombiner.CombineMeshes(meshRenderers, blockTransformInverse, out materials);
                        
                    MeshCombiner.CombineSubmeshes(combinedMesh, ref materials);
                    combinedMesh.name = Prefab.name + $".PKD.{index}";
                    _packedMeshVariants.Add(combinedMesh);
                }
                
                // The prototype shows the packed mesh matching the prefab's own Variant, wrapped
                // by the list size: Variant 5 with 3 meshes gives index 2.
                meshFilter.sharedMesh = _packedMeshVariants[Prefab.Variant % _packedMeshVariants.Count];
                // The materials from the last pass are applied to every variant.
                meshRenderer.sharedMaterials = materials!.ToArray();
            }

            // Delete extra mesh renderers
            for (var index = meshRenderers.Length - 1; index >= 0; index--)
            {
                var renderer = meshRenderers[index];
                // The root renderer is skipped because it now draws the combined mesh; the loop
                // runs backwards over a fixed array of the renderers.
                if (renderer.gameObject == prefabInstance.gameObject)
                {
                    continue;
                }

                var filter = renderer.GetComponent<MeshFilter>();
                // In play mode the renderer is disabled first, then filter and renderer are both
                // removed at once.
                if (Application.isPlaying)
                {
                    renderer.enabled = false;
                    DestroyImmediate(filter);
                    DestroyImmediate(renderer);
                }
                else
                {
                    DestroyImmediate(filter);
                    DestroyImmediate(renderer);
                }
            }

            // Flatten transforms
            foreach (var childTransform in blockTransform.GetComponentsInChildren<Transform>())
            {
                // Only transforms deeper than the direct children are moved.
                if (childTransform == blockTransform) continue;
                if (childTransform.parent == blockTransform) continue;
                // Passing true keeps each child's world pose while re-parenting it to the root.
                childTransform.SetParent(blockTransform, true);
            }

            // Delete empty transforms
            for (var index = blockTransform.childCount - 1; index >= 0; index--)
            {
                // After flattening, no child has children of its own, so deleting a child with no
                // other components loses nothing.
                var child = blockTransform.GetChild(index);
                // A child with only its Transform is empty; every GameObject has at least that
                // component.
                var empty = child.GetComponents<Component>().All(c => c is Transform);
                if (!empty) continue;
                // Destroy is deferred to the end of the frame and is only allowed in play mode; in
                // edit mode DestroyImmediate is used instead.
                if (Application.isPlaying)
                {
                    Destroy(child.gameObject);
                }
                else
                {
                    DestroyImmediate(child.gameObject);
                }
            }

            prefabInstance.name = Prefab.name + " RI";

            return prefabInstance;
        }

        /// <summary>
        /// Builds the prototype if needed so the materials match what clones will render.
        /// </summary>
        public Material[] GetRuntimeInstanceMaterials()
        {
            SetRuntimeInstancePrototype();
            return _runtimeInstancePrototype.Renderer.sharedMaterials;
        }

        /// <summary>
        /// Returns the mesh on the prototype's root, which is the combined mesh whenever a packed
        /// copy was built.
        /// </summary>
        public Mesh GetRuntimeInstanceMesh()
        {
            SetRuntimeInstancePrototype();
            return _runtimeInstancePrototype.GetComponent<MeshFilter>().sharedMesh;
        }
        
        /// <summary>
        /// Uses the packed list when it has entries, wrapping the variant by its size; otherwise
        /// falls back to MeshVariants.Get, for example before any prototype is built or after
        /// Preprocess.
        /// </summary>
        public Mesh GetRuntimeInstanceMesh(int variant)
        {
            if (_packedMeshVariants != null && _packedMeshVariants.Count > 0)
            {
                return _packedMeshVariants[variant % _packedMeshVariants.Count];
            }

            return MeshVariants.Get(variant);
        }
    }
}
