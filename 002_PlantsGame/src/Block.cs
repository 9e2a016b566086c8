/*
 * Runs one physics block through four states: a small item in the UI pile (Mini), a see-through
 * ghost over a focused level while dragged (Preview), a gravity-driven block (Placed), and a
 * static block with no rigidbody (PlacedAndFrozen). The Mode setter makes each change, setting
 * layer, scale, mass, materials, child colliders and joints, and caches components first if
 * needed. Dragging takes a pooled previewer in OnBeginDrag. OnDrag raycasts each frame to switch
 * between previewing on a level and following the pointer in UI space. OnEndDrag either hands the
 * block to the game for placement or schedules a timed return to the pile. Planter blocks also
 * keep a linked plant that they top up with energy, and they save the mesh variant and whether
 * that plant has used up its energy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using MEC;
using Ixbelor.AssetPipeline;
using PlantsGame.Input;
using PlantsGame.Plants;
using PlantsGame.SavingSystem;
using Ixbelor.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

namespace PlantsGame
{
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Block : PileItem, IHasSoundRefs, IDatabaseRuntimePreprocessor, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Property id is looked up once so SetPreviewValid can tint every preview material without
        /// a string lookup on each call.
        /// </summary>
        private static readonly int Color = Shader.PropertyToID("_Color");
        
        [FormerlySerializedAs("TemplateNew"), DataLink]
        public BlockTemplate Template;

        [SerializeField, HideInInspector]
        private int _variant;
        
        public int Variant
        {
            get => _variant;
            // Setting the variant swaps the shared mesh only when the template has mesh variants
            // enabled; otherwise the index is just stored for saving.
            set
            {
                _variant = value;
                if (Template != null && Template.MeshVariants.Enabled)
                {
                    // The implicit bool check means a missing cached filter triggers a fresh
                    // lookup, so the setter also works before Initialize or Preprocess has cached
                    // it; with no filter the mesh is left unchanged.
                    if (_meshFilter || TryGetComponent(out _meshFilter))
                    {
                        _meshFilter.sharedMesh = Template.MeshVariants.Get(_variant);
                    }
                }
            }
        }
        
        private Game _game;
        private GameConfig _gameConfig;
        
        private Joint _joint;
        private MeshRenderer _renderer;
        private MeshFilter _meshFilter;
        
        /// <summary>
        /// Captured from sharedMaterials on the first switch to preview and restored by
        /// SetNormalShader; it stays null until then.
        /// </summary>
        private Material[] _originalMaterials;
        private Material[] _previewMaterials;

        private BlockMode _mode;
        private bool _tiny;

        /// <summary>
        /// Non-null from drag start until placement or return to the pile; OnBeginDrag treats an
        /// existing previewer as a re-grab during the delayed return.
        /// </summary>
        private BlockPlacementPreviewer _previewer;
        /// <summary>
        /// True when the hierarchy holds more colliders than the root BoxCollider, in which case
        /// the children act as the physical shape and the bounding box is disabled once placed.
        /// </summary>
        private bool _hasChildColliders;
        private Plant _energyReceivingPlant;
        /// <summary>
        /// Set once the linked plant is fully grown so UpdateInteractive stops feeding it; saved
        /// with the block and cleared only by ResetInteractive.
        /// </summary>
        private bool _hasExpendedAllEnergy;
        /// <summary>
        /// Lets the first impact after each placement sound at any speed, while later impacts need
        /// a normalized speed above 0.1.
        /// </summary>
        private bool _didPlayPlacedCollisionSound;

        public BoxCollider BoundingBox { get; private set; }
        public Renderer Renderer => _renderer;
        public MeshFilter MeshFilter => _meshFilter;
        public LevelContainer LevelContainer => GetComponentInParent<LevelContainer>();
        public bool IsPlaced => Mode == BlockMode.Placed || Mode == BlockMode.PlacedAndFrozen;
        public bool CanReceiveConnector => Template.CanReceiveConnector;
        /// <summary>
        /// A squared-speed threshold of 0.005 means about 0.07 units per second.
        /// </summary>
        public bool IsMoving => Rigidbody && Rigidbody.velocity.sqrMagnitude > 0.005f;
        public bool PlanterIsFree => _energyReceivingPlant == null;
        public bool DidExpendEnergy { get; set; }
        public bool IsInteractive => Template.IsPlanter;

        /// <summary>
        /// Focus is stored in the layer alone, so any layer other than BlocksUnfocused, the pile
        /// layer included, counts as focused.
        /// </summary>
        public bool ContainingLevelHasFocus
        {
            get => gameObject.layer != Layers.BlocksUnfocused;
            set => gameObject.layer = value ? ActiveBlockLayer : Layers.BlocksUnfocused;
        }

        /// <summary>
        /// _tiny is read from the layer in Initialize before that layer is overwritten, so tiny
        /// blocks get their own layer back when focused.
        /// </summary>
        private int ActiveBlockLayer => _tiny ? Layers.BlocksTiny : Layers.Blocks;
        
        public BlockMode Mode
        {
            get => _mode;
            private set
            {
                // Transitions run only on a real change, but _mode is assigned either way.
                // Initialize runs first because every branch uses BoundingBox, Rigidbody or the
                // config.
                if (value != _mode)
                {
                    if (!Initialized)
                    {
                        Initialize();
                    }

                    switch (value)
                    {
                        case BlockMode.Mini:
                            // Mini drops any joint, shrinks along the config curve, restores the
                            // normal materials and turns off child colliders; callers decide
                            // whether the bounding box is on.
                            gameObject.layer = Layers.PileItem;
                            if (_joint)
                            {
                                Destroy(_joint);
                            }
                            SetMiniScale();
                            SetNormalShader();
                            SetChildCollidersEnabled(false);
                            break;
                        case BlockMode.Preview:
                            // Preview keeps full scale but uses the tinted preview materials with
                            // child colliders off; the drag code also disables the bounding box.
                            gameObject.layer = ActiveBlockLayer;
                            SetNormalScale();
                            SetPreviewShader();
                            SetChildCollidersEnabled(false);
                            break;
                        case BlockMode.Placed:
                            // Only the pile layer is replaced, so a block that is already
                            // unfocused or focused keeps its layer.
                            if (gameObject.layer == Layers.PileItem)
                            {
                                gameObject.layer = ActiveBlockLayer;
                            }
                            _didPlayPlacedCollisionSound = false;
                            // The box is the collider only for blocks without child colliders.
                            BoundingBox.enabled = !_hasChildColliders;
                            BoundingBox.isTrigger = false;
                            SetNormalScale();
                            SetNormalShader();
                            SetChildCollidersEnabled(true);
                            Rigidbody.useGravity = true;
                            Rigidbody.isKinematic = false;
                            break;
                        case BlockMode.PlacedAndFrozen:
                            // Frozen blocks lose their joint and rigidbody. isKinematic is set
                            // first because Destroy only takes effect at the end of the frame.
                            // Scale and materials are not touched.
                            if (gameObject.layer == Layers.PileItem)
                            {
                                gameObject.layer = ActiveBlockLayer;
                            }
                            BoundingBox.enabled = !_hasChildColliders;
                            BoundingBox.isTrigger = false;
                            if (_joint)
                            {
                                Destroy(_joint);
                            }
                            if (Rigidbody)
                            {
                                Rigidbody.isKinematic = true;
                                Destroy(Rigidbody);
                            }
                            break;
                        case BlockMode.Undefined:
                        // Undefined is only the starting state; switching to it throws.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(value), value, null);
                    }
                }

                _mode = value;
            }
        }

        /// <summary>
        /// BoundingBox doubles as the init flag because only Initialize assigns it; Preprocess
        /// fills the other references but leaves this false.
        /// </summary>
        private bool Initialized => BoundingBox != null;
        
        public override void Awake()
        {
            base.Awake();
            _game = Game.Main;
            if (!Initialized)
            {
                Initialize();
            }
        }

        public void Start()
        {
            // Blocks whose mode was not set before Start become placed physics blocks.
            if (Mode == BlockMode.Undefined)
            {
                Mode = BlockMode.Placed;
            }
        }
        
        public void OnCollisionEnter(Collision collision)
        {
            if (Mode == BlockMode.Placed)
            {
                if (IsMoving)
                {
                    // Impact speed is divided by a config factor and clamped to 0..1, then passed
                    // to FMOD as the CollisionVelocity parameter. With factor 10, a speed of 3
                    // gives 0.3 and plays, while 0.5 gives 0.05 and plays only as the first impact
                    // since placement. Preview and frozen blocks make no sound.
                    float velocityMagnitude = Mathf.Clamp01(collision.relativeVelocity.magnitude / Configs.Sound.CollisionVelocitySoundNormalizationFactor);
                    if (!_didPlayPlacedCollisionSound || velocityMagnitude > 0.1f)
                    {
                        FMODUtils.PlayOneShot(Template.CollideSound, transform.position, "CollisionVelocity", velocityMagnitude);
                        _didPlayPlacedCollisionSound = true;
                    }
                }
            } 
            else if (Mode == BlockMode.Mini)
            {
                // Pile blocks use their own normalization factor and rustle only above 0.1.
                float velocityMagnitude = Mathf.Clamp01(collision.relativeVelocity.magnitude / Configs.Sound.PileCollisionVelocitySoundNormalizationFactor);
                if (velocityMagnitude > 0.1f)
                {
                    FMODUtils.PlayOneShot(Template.RustleSound, transform.position, "CollisionVelocity", velocityMagnitude);
                }
            }
        }
        
        public void Preprocess()
        {
            // Caches the same component references as Initialize, apart from the config and the
            // bounding box.
            _renderer = GetComponent<MeshRenderer>();
            _meshFilter = GetComponent<MeshFilter>();
            Rigidbody = GetComponent<Rigidbody>();
        }
        
        public void OnBeginDrag(PointerEventData pointerData)
        {
            // Placed blocks can't be dragged; the same guard opens OnDrag and OnEndDrag.
            if (IsPlaced)
            {
                return;
            }
            
            if (_previewer == null)
            {
                // On a fresh grab the block goes kinematic with its box off and pile gravitation
                // stopped, so OnDrag's MovePosition can carry it without physics.
                Mode = BlockMode.Mini;
                BoundingBox.enabled = false;
                GravitateToPileCenter = false;
                Rigidbody.isKinematic = true;
                _previewer = GameObjectPools.BlockPlacementPreviewer.Get();
                _previewer.Initialize(this);
            }
            else // For when a quick release and drag is done after a block is released and isn't fully returned yet.
            {
                // Stopping the pending return keeps the current previewer and its state, so the
                // drag carries on instead of snapping back to the pile.
                Timing.KillCoroutines(_previewer.ReturnHandle);
            }

            RuntimeManager.PlayOneShot(Template.GrabSound, transform.position);
            InputHandler.DraggedObject = gameObject;
        }
        
        public void OnDrag(PointerEventData pointerData)
        {
            if (IsPlaced)
            {
                return;
            }
            
            var dragPos = pointerData.position;
            // Casts up to 100 units against the block layers. The parent Block is taken because
            // the hit collider may sit on a child object.
            var ray = _game.MainCamera.ScreenPointToRay(dragPos);
            Block referenceBlock = null;
            if (Physics.Raycast(ray, out RaycastHit blockHit, 100, LayerMasks.Blocks))
            {
                referenceBlock = blockHit.collider.GetComponentInParent<Block>();
            }
            
            // Preview mode logic.
            if (referenceBlock && referenceBlock.ContainingLevelHasFocus && referenceBlock.Mode != BlockMode.Mini)
            {
                // Entering preview happens only on the first frame the pointer is over a usable
                // block; later frames just update the previewer's target.
                if (!_previewer.Visible)
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.BlockPreviewEngaged, blockHit.point);
                    _previewer.Visible = true;
                    Mode = BlockMode.Preview;
                    BoundingBox.enabled = false;
                    BoundingBox.isTrigger = false;
                    
                    MoveToWorldSpace();
                    
                    // Exit previous preview after moving this block, such that the other one comes to scale instead of this block.
                    if (_game.CurrentPreviewingBlock != null)
                    {
                        // The old block returns after this one has left UI space, and the shared
                        // pointer now names this block, so at most one block previews at a time.
                        _game.CurrentPreviewingBlock.ReturnFromPreviewToPile();
                    }
                    _game.CurrentPreviewingBlock = this;
                }

                // Hit point, surface normal and reference block are fed every frame; IsHolding
                // tells the previewer the pointer still holds the block.
                _previewer.PointerPosition = blockHit.point;
                _previewer.PointerNormal = blockHit.normal;
                _previewer.ReferenceBlock = referenceBlock;
                _previewer.IsHolding = true;
                return;
            }

            // The pointer has left every usable block, so preview ends and the block goes back to
            // Mini in UI space.
            if (_previewer.Visible)
            {
                RuntimeManager.PlayOneShot(Configs.Sound.BlockPreviewDisengaged, transform.position);
                _previewer.Visible = false;
                Mode = BlockMode.Mini;
                BoundingBox.enabled = false;
                
                MoveToUISpace(true);

                _game.CurrentPreviewingBlock = null;
            }

            // Converts the pointer to a UI-camera world point, using the pile's local z as depth.
            Vector3 mousePos = dragPos;
            mousePos.z = Pile.transform.localPosition.z;
            Rigidbody.MovePosition(Pile.UISpace.UICamera.ScreenToWorldPoint(mousePos));
        }

        public void OnEndDrag(PointerEventData pointerData)
        {
            if (IsPlaced)
            {
                return;
            }

            // There are three outcomes: a valid preview places the block, an invalid preview waits
            // and then returns it, and no preview returns it at once.
            RuntimeManager.PlayOneShot(Template.ReleaseSound, transform.position);
            if (_previewer && _previewer.Visible)
            {
                if (_previewer.PlacementValid)
                {
                    // The block is moved to the previewed pose before the game places it. The
                    // previewer is released only after its reference block and connect flag have
                    // been read.
                    transform.position = _previewer.PlacePosition;
                    transform.rotation = _previewer.PlaceRotation;

                    _game.PlaceBlock(this, _previewer.ReferenceBlock, _previewer.ShouldConnectToReferenceBlock);

                    GravitateToPileCenter = false;
                    Rigidbody.useGravity = true;
                    _game.CurrentPreviewingBlock = null;
                    GameObjectPools.BlockPlacementPreviewer.Release(_previewer);
                    _previewer = null;
                }
                else
                {
                    // On an invalid drop the ghost stays visible with a trigger box until
                    // BlockPreviewTimeout passes. Abort means the new coroutine is not started if
                    // one already runs on that handle.
                    BoundingBox.enabled = true;
                    BoundingBox.isTrigger = true;
                    _previewer.IsHolding = false;

                    _previewer.ReturnHandle = Timing.RunCoroutineSingleton(ReturnFromPreviewToPileDelayed(), _previewer.ReturnHandle, Segment.SlowUpdate, SingletonBehavior.Abort);
                }
            }
            else
            {
                ReturnFromPreviewToPile(); // Still return even if it wasn't in preview mode.
            }
            InputHandler.DraggedObject = null;
        }

        public Vector3 GetPreferredPlantPosition()
        {
            // Returns a world point 0.52 of the box height above its centre, just above the top
            // face; a box of height 2 gives 1.04 above centre. RelinkEnergyReceivingPlant matches
            // plants against this point.
            return transform.TransformPoint(BoundingBox.center + new Vector3(0, BoundingBox.size.y * 0.52f, 0));
        }

        public void Freeze()
        {
            Mode = BlockMode.PlacedAndFrozen;
        }

        /// <summary>
        /// Strips the block down to static, unfocused geometry by removing its physics, its joint
        /// and this component. Destroy is deferred, so the lines after Destroy(this) still run.
        /// </summary>
        public void Strip()
        {
            if (!Initialized)
            {
                Initialize();
            }
            gameObject.layer = Layers.BlocksUnfocused;
            if (Rigidbody)
            {
                Rigidbody.isKinematic = true;
                Destroy(Rigidbody);
            }
            if (_joint)
            {
                Destroy(_joint);
            }
            Destroy(this);
            // With child colliders the box is removed and every remaining collider is made
            // unfocused; otherwise the box stays as the only collider.
            if (_hasChildColliders)
            {
                Destroy(BoundingBox);
                foreach (Collider childCollider in GetComponentsInChildren<Collider>())
                {
                    childCollider.gameObject.layer = Layers.BlocksUnfocused;
                }
            }
        }

        public void SetPreviewValid(bool isValid)
        {
            // Relies on SetPreviewShader having built the preview materials.
            foreach (Material mat in _previewMaterials)
            {
                mat.SetColor(Color, isValid ? _gameConfig.PreviewValidColor : _gameConfig.PreviewInvalidColor);
            }
        }

        public void Place(Block referenceBlock, Vector3 position, Quaternion rotation, bool connectToReferenceBlock = true)
        {
            // Mode is set to Placed before the joint is added so the block has an active rigidbody
            // for the joint to act on.
            RuntimeManager.PlayOneShot(connectToReferenceBlock ? Template.ConnectSound : Template.DropSound, transform.position);
            transform.position = position;
            transform.rotation = rotation;
            Mode = BlockMode.Placed;
            if (connectToReferenceBlock)
            {
                if (referenceBlock.Rigidbody != null)
                {
                    // Joins the block to the reference body with a break force and torque of 10000
                    // and a mass scale of 2.
                    _joint = gameObject.AddComponent<FixedJoint>();
                    _joint.connectedBody = referenceBlock.Rigidbody;
                    _joint.breakForce = 10000;
                    _joint.breakTorque = 10000;
                    _joint.massScale = 2;
                }
                else
                {
                    // A reference without a rigidbody, such as a frozen block, leaves nothing to
                    // join, so this block freezes too.
                    Mode = BlockMode.PlacedAndFrozen;
                }
            }
        }

        public void RotatePreview(float amount)
        {
            // Does nothing when no drag is active.
            _previewer?.Rotate(amount);
        }

        public void SetEnergyReceivingPlant(Plant plant, bool addInitialEnergy = true)
        {
            // Only the first assignment counts, and only that one seeds the fruit energy.
            if (_energyReceivingPlant == null)
            {
                if (addInitialEnergy && plant.FruitType != null)  // only do this the first time a plant gets assigned, so on game load / new game / when a level is filled up by the player
                {
                    // Seeds enough energy for every fruit plus 0.1; MaxCount 3 and cost 2 give
                    // 6.1.
                    plant.FruitEnergy = plant.FruitType.MaxCount * plant.FruitType.FruitEnergyCost + 0.1f;  // initial 0.1 energy for one fruit in the case where the plant is bumped by external forces
                }

                _energyReceivingPlant = plant;
            }
        }

        public void UpdateInteractive()
        {
            if (_energyReceivingPlant != null && !_hasExpendedAllEnergy)
            {
                // Each call fills the plant to MaxStoredEnergy, so Energy 7 of 10 adds 3; once the
                // plant is fully grown, feeding stops until ResetInteractive.
                float energyLeft = _energyReceivingPlant.MaxStoredEnergy - _energyReceivingPlant.Energy;
                if (energyLeft > 0)
                {
                    _energyReceivingPlant.AddEnergy(energyLeft, false);
                }

                if (_energyReceivingPlant.FullyGrown)
                {
                    _hasExpendedAllEnergy = true;
                }
            }
        }

        public void ResetInteractive()
        {
            _hasExpendedAllEnergy = false;
        }

        protected override void OnAddedToPile()
        {
            // Called from the pile base class when the block lands in the pile.
            Mode = BlockMode.Mini;
            BoundingBox.enabled = true;  // Was disabled at the start of the drag, before the block entered the pile
        }

        private IEnumerator<float> ReturnFromPreviewToPileDelayed()
        {
            // Runs in the SlowUpdate segment, as chosen by the caller, and is cancelled if the
            // block is grabbed again.
            yield return Timing.WaitForSeconds(_gameConfig.BlockPreviewTimeout);
            
            ReturnFromPreviewToPile();
        }
        
        private void ReturnFromPreviewToPile()
        {
            // Also called by another block taking over preview. The shared pointer is cleared only
            // if it still names this block.
            if (_previewer)
            {
                GameObjectPools.BlockPlacementPreviewer.Release(_previewer);
                _previewer = null;
                if (_game.CurrentPreviewingBlock == this)
                {
                    _game.CurrentPreviewingBlock = null;
                }
            }

            Mode = BlockMode.Mini;
            BoundingBox.enabled = true;
            BoundingBox.isTrigger = false;
            // Back in the pile the box is solid and the block drifts toward the pile centre.
            GravitateToPileCenter = true;
            
            MoveToUISpace(false);
        }

        private void Initialize()
        {
            _meshFilter = GetComponent<MeshFilter>();
            _renderer = GetComponent<MeshRenderer>();
            _gameConfig = GameConfig.Get();
            BoundingBox = GetComponent<BoxCollider>();
            Rigidbody = GetComponent<Rigidbody>();
            // The layer must be read before the next line overwrites it, and every block starts
            // unfocused. The child-collider count includes the root BoxCollider, hence "> 1".
            _tiny = gameObject.layer == Layers.BlocksTiny;
            gameObject.layer = Layers.BlocksUnfocused;
            _hasChildColliders = GetComponentsInChildren<Collider>().Length > 1;
            if (Template == null)
            {
                // A missing template is only logged; later Template accesses will throw.
                Debug.LogError($"Block {name} does not have a template. The Template or Prefab could have been deleted.", this);
            }
        }

        private void SetChildCollidersEnabled(bool value)
        {
            // When enabling, includeInactive also reaches colliders on inactive child objects. The
            // root collider is skipped because BoundingBox is handled separately.
            foreach (var childCollider in GetComponentsInChildren<Collider>(value))
            {
                if (childCollider.gameObject != gameObject)
                {
                    childCollider.enabled = value;
                }
            }
        }

        private void SetMiniScale()
        {
            AnimationCurve scaleCurve = _gameConfig.MiniBlockScaleCurve;
            
            // Evaluate scale curve based on bounding box, because that is the representation of the actual extents as well as those of the bounding box (which is what is used/sorted by in the block placement algorithms).
            // The scale factor is the desired scale divided by the bounding box magnitude (this is then applied saperately for all 3 axis).
            
            float size = BoundingBox.size.magnitude;
            // Size is the box diagonal in local units, so scale doesn't compound. A box of (1,2,2)
            // has diagonal 3; if the curve gives 0.6, the factor is 0.2 and the mini diagonal is
            // 0.6.
            float miniScaleFactor = scaleCurve.Evaluate(size) / size;
            transform.localScale = new Vector3(miniScaleFactor, miniScaleFactor, miniScaleFactor);
            Rigidbody.mass = _gameConfig.PileBlockMass;
        }

        private void SetNormalScale()
        {
            transform.localScale = Vector3.one;
            // Restores the template prefab's mass in place of the pile mass.
            Rigidbody.mass = Template.Prefab.Rigidbody.mass;
        }

        private void SetPreviewShader()
        {
            if (_renderer == null)
            {
                _previewMaterials = Array.Empty<Material>();
                return;
            }
            // Reading materials creates per-block copies, so tinting them leaves the shared assets
            // alone; the copies are built once and reused on later previews.
            if (_previewMaterials == null)
            {
                _originalMaterials = _renderer.sharedMaterials;
                _previewMaterials = _renderer.materials;
                foreach (Material mat in _previewMaterials)
                {
                    mat.shader = _gameConfig.BlockPreviewShader;
                    mat.color = _gameConfig.PreviewValidColor;
                }
            }
            // Disable shadow casting.
            _renderer.shadowCastingMode = ShadowCastingMode.Off;
            _renderer.sharedMaterials = _previewMaterials;
        }

        private void SetNormalShader()
        {
            // Does nothing until a preview has captured the original materials.
            if (_originalMaterials != null && _renderer != null)
            {
                _renderer.materials = _originalMaterials;
                // Enable shadow casting.
                _renderer.shadowCastingMode = ShadowCastingMode.On;
            }
        }

        public SerializedData Save()
        {
            return new SerializedData(this);
        }

        public void Load(SerializedData blockData, LevelContainer levelContainer)
        {
            // Only the variant and the used-up flag are applied here; the id, position and
            // rotation in the data are not used by this method.
            Variant = blockData.Variant;
            _hasExpendedAllEnergy = blockData.HasExpendedAllEnergy;
        }
        
        /// <summary>
        /// Short field names set the saved form. The flag is stored as 0 or 1 and read back as true
        /// only for 1. Position and rotation are local to the parent.
        /// </summary>
        [Serializable]
        public class SerializedData
        {
            [SerializeField] private uint id;
            [SerializeField] private Vector3 pos;
            [SerializeField] private SerializableRotation rot;
            [SerializeField] private int var;
            [SerializeField] private int exp;

            public SerializedData(Block block)
            {
                id = block.DatabaseId;
                pos = block.transform.localPosition;
                rot = block.transform.localRotation;
                var = block.Variant;
                exp = block._hasExpendedAllEnergy ? 1 : 0;
            }
            public uint DatabaseId => id;
            public Vector3 LocalPosition => pos;
            public Quaternion LocalRotation => rot;
            public int Variant => var;
            public bool HasExpendedAllEnergy => exp == 1;
        }

        public void RelinkEnergyReceivingPlant(List<Plant> candidatePlants)
        {
            // Links the first candidate within about 0.22 units (squared distance 0.05) of the
            // preferred plant point, or null if none, which marks the planter as free. This skips
            // the first-assignment guard and the energy seeding.
            if (Template.IsPlanter)
            {
                var prefPos = GetPreferredPlantPosition();
                _energyReceivingPlant = candidatePlants.FirstOrDefault(p => (p.transform.position - prefPos).sqrMagnitude < 0.05f); // find the plant that should be on this planter block
            }
        }
    }
}
