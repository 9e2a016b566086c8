/*
 * Drives one building block through its life: shrunk inside the clump, dragged out as a placement
 * preview, placed with physics, frozen in place, or selected for gizmo editing. The private Mode
 * setter is the single point where layer, scale, materials, colliders, joint and rigidbody change
 * together, and most other methods just pick a mode. A drag runs OnGrab, which borrows a pooled
 * placer; then OnMove on each frame, which turns the preview on or off from a raycast; then either
 * OnPut, which places the block and hands it to the surface's LevelContainer, or OnRelease, which
 * sends it back to the clump. Planter blocks also link one plant and keep its energy topped up.
 * The pooled gizmo, placer and outline are returned in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Levels;
using PlantsGame.Plants;
using PlantsGame.Saving;
using PlantsGame.UIObjects;
using UnityEngine;
using FMODUnity;
using PlantsGame.Input;

namespace PlantsGame.Blocks
{
    [RequireComponent(typeof(BoxCollider))]
    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class Block : ClumpItem, IHasSoundRefs, IDatabaseRuntimePreprocessor, IHasDatabaseId, IBlockPlaceSurface, IBlockData,
        IGrowableSurface
    {
        /// <summary>
        /// Source of meshes, sounds, prefab rigidbody values and the planter flag; RuntimeInit logs
        /// an error when it is null.
        /// </summary>
        [DataLink] public BlockTemplate Template;

        /// <summary>
        /// Mesh variant index, serialized but hidden in the inspector; it reaches the mesh only
        /// through the Variant setter.
        /// </summary>
        [SerializeField, HideInInspector] private int _variant;
        private GameConfig _gameConfig;
        private MeshFilter _meshFilter;

        /// <summary>
        /// Shader property ID for _Color, looked up once and reused by SetPreviewValid.
        /// </summary>
        private static readonly int Color = Shader.PropertyToID("_Color");

        /// <summary>
        /// Set once the linked plant is fully grown in UpdateInteractive, after which top-ups stop;
        /// only ResetInteractive clears it.
        /// </summary>
        public bool PlanterExpended { get; private set; }

        public TransformGizmo Gizmo { get; private set; }

        public BlockPlacer Placer { get; private set; }
        /// <summary>
        /// True only while a pooled placer exists and is showing its placement preview.
        /// </summary>
        public bool IsPreviewingForPlacement => Placer != null && Placer.Visible;

        public override int Variant
        {
            get => _variant;
            set
            {
                _variant = value;

                // Only templates with mesh variants swap the mesh; otherwise the index is just
                // stored. The MeshFilter is fetched here if it is not cached yet, so the setter
                // also works before RuntimeInit has run.
                if (Template != null && Template.MeshVariants.HasVariants)
                {
                    if (_meshFilter != null || TryGetComponent(out _meshFilter))
                    {
                        _meshFilter.sharedMesh = Template.GetRuntimeInstanceMesh(_variant);
                    }
                }
            }
        }

        public Vector3 LocalPosition => transform.localPosition;
        public Quaternion LocalRotation => transform.localRotation;
        public BoxCollider BoundingBox { get; private set; }
        public MeshRenderer Renderer { get; private set; }
        public Joint Joint { get; private set; }
        public LevelContainer LevelContainer { get; set; }

        private bool _tiny;
        private bool _hasChildColliders;
        private Plant _energyReceivingPlant;

        private BlockMode _mode;

        /// <summary>
        /// Both are bit tests: true when _mode shares any bit with Placed (or with Placed or
        /// Static), so the result follows the bit layout of BlockMode.
        /// </summary>
        public bool IsPlaced => (_mode & BlockMode.Placed) > 0;
        public bool IsPlacedOrStatic => (_mode & (BlockMode.Placed | BlockMode.Static)) > 0;

        public bool CanReceiveConnector => Template.CanReceiveConnector;
        public bool ForceConnectorBehaviour => false;

        /// <summary>
        /// 0.005 is a squared speed, about 0.07 units per second; a block whose rigidbody was
        /// removed (frozen or static) never counts as moving.
        /// </summary>
        public bool IsMoving =>
            Rigidbody ? Rigidbody.velocity.sqrMagnitude > 0.005f : false;

        public bool PlanterIsFree => _energyReceivingPlant == null;
        /// <summary>
        /// Write-only switch: true puts the block on its active layer (tiny or normal), false on
        /// the unfocused layer.
        /// </summary>
        public bool InPlayableArea { set => gameObject.layer = value ? ActiveBlockLayer : Layers.BlocksUnfocused; }
        public override bool Expended { get; set; }
        public bool IsInteractive => Template.IsPlanter;

        /// <summary>
        /// _tiny comes from the layer the block had before RuntimeInit overwrote it.
        /// </summary>
        private int ActiveBlockLayer => _tiny ? Layers.BlocksTiny : Layers.Blocks;

        /// <summary>
        /// Assigning the current mode does nothing. The component is initialized on demand, because
        /// a mode can be set before Awake has run. _mode is stored only after the switch, so an
        /// undefined value throws and leaves the old mode in place.
        /// </summary>
        private BlockMode Mode
        {
            get => _mode;
            set
            {
                if (value == _mode)
                    return;

                if (!Initialized)
                    RuntimeInit();

                switch (value)
                {
                    // Clump mode restores a rigidbody (SetMiniScale then gives it the clump mass),
                    // drops any joint, shrinks the block and turns child colliders off.
                    case BlockMode.InClump:
                        RestoreRigidBody();
                        gameObject.layer = Layers.ClumpItem;
                        if (Joint)
                            Destroy(Joint);
                        SetMiniScale();
                        SetNormalShader();
                        SetChildCollidersEnabled(false);
                        break;
                    // Preview only changes look, layer and scale; the rigidbody is left as it is,
                    // and OnGrab has already made it kinematic.
                    case BlockMode.Preview:
                        gameObject.layer = ActiveBlockLayer;
                        SetNormalScale();
                        SetPreviewShader();
                        SetChildCollidersEnabled(false);
                        break;
                    // The layer changes only if the block still sits on the clump layer, so an
                    // unfocused layer is kept. The box collider is on only when there are no child
                    // colliders, which then take the collisions. Clearing the sound flag lets the
                    // first impact after placing always play.
                    case BlockMode.Placed:
                        RestoreRigidBody();
                        if (gameObject.layer == Layers.ClumpItem)
                            gameObject.layer = ActiveBlockLayer;
                        _didPlayPlacedCollisionSound = false;

                        BoundingBox.enabled = !_hasChildColliders;
                        BoundingBox.isTrigger = false;
                        SetNormalScale();
                        SetNormalShader();
                        SetChildCollidersEnabled(true);

                        Rigidbody.useGravity = true;
                        Rigidbody.isKinematic = false;
                        break;
                    // Rigidbody and joint are removed with DestroyImmediate, so null checks later
                    // in the same frame already see them gone. LevelContainer is told before the
                    // rigidbody disappears.
                    case BlockMode.Static:
                    case BlockMode.PlacedFrozen:
                        if (gameObject.layer == Layers.ClumpItem)
                        {
                            gameObject.layer = ActiveBlockLayer;
                        }

                        BoundingBox.enabled = !_hasChildColliders;
                        BoundingBox.isTrigger = false;

                        SetChildCollidersEnabled(true);

                        if (Joint)
                            DestroyImmediate(Joint);

                        if (Rigidbody)
                        {
                            LevelContainer?.OnBlockWillFreeze(this);
                            Rigidbody.isKinematic = true;
                            DestroyImmediate(Rigidbody);
                            Rigidbody = null;
                        }

                        break;
                    // Selection only makes the body kinematic; layer, look and colliders stay
                    // unchanged until the gizmo moves the block in TransformGizmoUsed.
                    case BlockMode.PlacedSelected:
                        if (Rigidbody)
                        {
                            Rigidbody.isKinematic = true;
                        }

                        break;
                    default:
                        throw new ArgumentOutOfRangeException("value", value, null);
                }

                _mode = value;
            }
        }

        /// <summary>
        /// Hovering is also allowed whenever selection is. Selection needs a placed block, the
        /// player option turned on and sandbox mode.
        /// </summary>
        public override bool CanHover => base.CanHover || CanSelect;
        public override bool CanSelect => IsPlaced && PlayerOptions.Option.EnableSelectingProps.Value && Main.Game.InSandboxMode;

        /// <summary>
        /// A put is possible only while previewing, with a placer that reports a valid spot.
        /// </summary>
        public override bool CanPut => Mode == BlockMode.Preview && Placer != null && Placer.PlacementValid;

        /// <summary>
        /// Unlike the base rule, a held block stays highlighted.
        /// </summary>
        protected override bool ShouldHighlight => Hovered || Selected || Held;

        public override Glove.Gesture HoldAnimation => Glove.Gesture.HoldBlock;
        /// <summary>
        /// Uses BoundingBox as the marker because RuntimeInit is what assigns it.
        /// </summary>
        private bool Initialized => BoundingBox != null;
        private bool ShouldShowMode => Application.isPlaying;

        public override void Awake()
        {
            base.Awake();
            if (!Initialized)
                RuntimeInit();
        }

        /// <summary>
        /// A block that nothing has given a mode by Start falls back to Placed with full physics.
        /// </summary>
        public void Start()
        {
            if (Mode == BlockMode.Undefined)
            {
                Mode = BlockMode.Placed;
            }
        }

        public void OnDisable()
        {
            if (Main.Game.IsQuitting)
                return;

            // Cleanup pooled resources.
            if (Gizmo != null)
            {
                Gizmo.Detach();
                Pools.TransformGizmo.Release(Gizmo);
                Gizmo = null;
                // Setting Selected also recomputes the highlight through the base setter.
                Selected = false;
            }

            if (Placer != null)
            {
                Pools.BlockPlacementPreviewer.Release(Placer);
                Placer = null;
            }

            SetHighlighted(false);
        }

        private bool _didPlayPlacedCollisionSound;

        /// <summary>
        /// Picks the sound by mode: impacts for placed blocks that are moving, rustles for blocks
        /// in the clump, and silence in every other mode.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            // Only play placed sounds for real blocks
            if (Mode == BlockMode.Placed)
            {
                if (IsMoving)
                {
                    // Relative speed scaled by a config factor and clamped to 0..1; for example
                    // speed 3 with factor 10 gives 0.3.
                    var force =
                        Mathf.Clamp01(collision.relativeVelocity.magnitude /
                                      Configs.Sound.CollisionVelocitySoundNormalizationFactor);

                    // The first impact after placing always plays; later ones play only above 0.1,
                    // so small jitters stay silent.
                    if (!_didPlayPlacedCollisionSound || force > 0.1f)
                    {
                        FMODUtils.PlayOneShot(Template.CollideSound, transform.position,
                            "CollisionVelocity",
                            force);
                        _didPlayPlacedCollisionSound = true;
                    }
                }
            }
            else if (Mode == BlockMode.InClump)
            {
                // Clump rustles use their own normalization factor and always need a force above
                // 0.1.
                var force = Mathf.Clamp01(collision.relativeVelocity.magnitude /
                                          Configs.Sound.ClumpCollisionVelocitySoundNormalizationFactor);

                if (force > 0.1f)
                {
                    FMODUtils.PlayOneShot(Template.RustleSound, transform.position, "CollisionVelocity",
                        force);
                }
            }
        }

        public void OnBlockAttached(Block block)
        {
        }

        /// <summary>
        /// Returns this block only when its template is a planter, otherwise null.
        /// </summary>
        public Block GetPlanter()
        {
            return !Template.IsPlanter ? null : this;
        }

        /// <summary>
        /// Freeze leaves a static block static.
        /// </summary>
        public void OnHitBySeed()
        {
            Freeze();
        }

        /// <summary>
        /// Caches components and preprocesses the template but does not assign BoundingBox, so
        /// Initialized stays false and RuntimeInit still runs at runtime.
        /// </summary>
        public void Preprocess()
        {
            Renderer = GetComponent<MeshRenderer>();
            _meshFilter = GetComponent<MeshFilter>();
            Rigidbody = GetComponent<Rigidbody>();
            Template.Preprocess();
        }

        private BoxOutline _outlines;

        /// <summary>
        /// The first true borrows a pooled outline, parents it without keeping world position and
        /// sizes it to the box in local space; repeated true calls reuse it.
        /// </summary>
        public override void SetHighlighted(bool value)
        {
            if (value)
            {
                // Show highlight.
                if (_outlines == null)
                {
                    _outlines = Pools.BoxOutline.Get();
                    _outlines.transform.SetParent(transform, false);
                    _outlines.SetSize(BoundingBox.center, BoundingBox.size);
                }
            }
            else
            {
                // Hide highlight.
                if (_outlines != null)
                {
                    Pools.BoxOutline.Release(_outlines);
                    // The color is reset so a preview tint from SetPreviewValid does not stay on
                    // the pooled outline.
                    _outlines.ResetColor();
                    _outlines = null;
                }
            }
        }

        public Vector3 GetPreferredPlantPosition()
        {
            // A point 0.52 box heights above the box centre, just over the top face, in world
            // space: for a height of 1 it lies 0.02 above the top.
            return transform.TransformPoint(BoundingBox.center + new Vector3(0, BoundingBox.size.y * 0.52f, 0));
        }

        public void RotatePreview(float amount)
        {
            Placer?.Rotate(amount);
        }

        public void UseNextConnector()
        {
            Placer?.UseNextConnector();
        }

        /// <summary>
        /// Only the first linked plant is kept; later calls return early. With initial energy on, a
        /// fruit type with MaxCount 3 and cost 10 sets FruitEnergy to 30.
        /// </summary>
        public void SetEnergyReceivingPlant(Plant plant, bool addInitialEnergy = true)
        {
            if (_energyReceivingPlant != null) return;

            if (addInitialEnergy)
            {
                if (plant.FruitType != null)
                {
                    plant.FruitEnergy = plant.FruitType.MaxCount * plant.FruitType.FruitEnergyCostInt;
                }
            }

            _energyReceivingPlant = plant;
        }

        /// <summary>
        /// On each call, tops the linked plant up to its storage limit: MaxStoredEnergy 100 and
        /// Energy 70 adds 30. Once the plant is fully grown the planter is expended and stops
        /// supplying.
        /// </summary>
        public void UpdateInteractive()
        {
            if (_energyReceivingPlant == null) return;
            if (PlanterExpended) return;


            int required = _energyReceivingPlant.MaxStoredEnergy - _energyReceivingPlant.Energy;
            if (required > 0)
            {
                _energyReceivingPlant.AddEnergy(required, false);
            }

            if (_energyReceivingPlant.FullyGrown)
            {
                PlanterExpended = true;
            }
        }

        public void ResetInteractive()
        {
            PlanterExpended = false;
        }

        /// <summary>
        /// Called while the gizmo drags a selected block: preview look, child colliders and box off
        /// while it moves, then the level container is told. OnDeselect restores look and colliders
        /// through a mode change.
        /// </summary>
        public void TransformGizmoUsed(Vector3 position, Quaternion rotation)
        {
            SetPreviewShader();
            SetChildCollidersEnabled(false);
            BoundingBox.enabled = false;
            transform.position = position;
            transform.rotation = rotation;

            LevelContainer.OnBlockWasMoved();
        }

        /// <summary>
        /// Drops any gizmo and the level link before switching to clump mode; the box is switched
        /// back on because preview or gizmo use may have turned it off.
        /// </summary>
        public override void OnAddedToClump()
        {
            if (Gizmo != null)
            {
                Gizmo.Detach();
                Pools.TransformGizmo.Release(Gizmo);
                Gizmo = null;
                Selected = false;
            }

            LevelContainer = null;
            Mode = BlockMode.InClump;

            BoundingBox.enabled = true;
        }

        /// <summary>
        /// Sound, mode switch, box disabling and the move to world space run only on the frame the
        /// preview turns on; pointer position and normal are updated on every call.
        /// </summary>
        private void EnablePlacer(RaycastHit hit)
        {
            if (!Placer.Visible)
            {
                RuntimeManager.PlayOneShot(Configs.Sound.BlockPreviewEngaged, hit.point);
                Placer.Visible = true;
                Mode = BlockMode.Preview;

                BoundingBox.enabled = false;
                BoundingBox.isTrigger = false;
                MoveToWorldSpace();
            }

            Placer.PointerPosition = hit.point;
            Placer.PointerNormal = hit.normal;
        }

        /// <summary>
        /// Reverses EnablePlacer: back to clump mode, box on, preview color reset to valid and back
        /// into UI space.
        /// </summary>
        private void DisablePlacer()
        {
            if (Placer && Placer.Visible)
            {
                RuntimeManager.PlayOneShot(Configs.Sound.BlockPreviewDisengaged, transform.position);
                Placer.Visible = false;
                Mode = BlockMode.InClump;

                BoundingBox.enabled = true;
                SetPreviewValid(true);
                MoveToUISpace(true);
            }
        }

        /// <summary>
        /// Order matters: _tiny reads the prefab's layer before it is overwritten with the
        /// unfocused layer.
        /// </summary>
        private void RuntimeInit()
        {
            _meshFilter = GetComponent<MeshFilter>();
            Renderer = GetComponent<MeshRenderer>();
            _gameConfig = Configs.Game;

            BoundingBox = GetComponent<BoxCollider>();
            Rigidbody = GetComponent<Rigidbody>();
            _tiny = gameObject.layer == Layers.BlocksTiny;
            gameObject.layer = Layers.BlocksUnfocused;
            // GetComponentsInChildren includes this object's own box, so more than one collider
            // means at least one extra collider on the object or its children.
            _hasChildColliders = GetComponentsInChildren<Collider>().Length > 1;

            if (Template == null)
            {
                Debug.LogError(
                    $"Block {name} does not have a template. The Template or Prefab could have been deleted.", this);
            }

            LevelContainer = GetComponentInParent<LevelContainer>();
        }

        /// <summary>
        /// Static is never downgraded to PlacedFrozen.
        /// </summary>
        public void Freeze()
        {
            if (Mode != BlockMode.Static)
                Mode = BlockMode.PlacedFrozen;
        }

        public void SetStatic()
        {
            Mode = BlockMode.Static;
        }


        /// <summary>
        /// Only acts when a joint exists. Keeping the body wakes it so it reacts at once; otherwise
        /// it is made kinematic and destroyed.
        /// </summary>
        public void RemoveJoint(bool keepRigidbody)
        {
            if (Joint)
            {
                Destroy(Joint);

                if (Rigidbody != null)
                {
                    if (keepRigidbody)
                    {
                        Rigidbody.WakeUp();
                    }
                    else
                    {
                        Rigidbody.isKinematic = true;
                        Destroy(Rigidbody);
                    }
                }
            }
        }

        /// <summary>
        /// Reduces the block to a plain object: physics, joint and this component are removed,
        /// while mesh and colliders stay. Unity's Destroy is deferred to the end of the frame, so
        /// the code after Destroy(this) still runs.
        /// </summary>
        public void Strip()
        {
            if (!Initialized)
                RuntimeInit();

            gameObject.layer = Layers.BlocksUnfocused;
            if (Rigidbody)
            {
                Rigidbody.isKinematic = true;
                Destroy(Rigidbody);
            }

            if (Joint)
                Destroy(Joint);

            Destroy(this);

            // With child colliders the box is removed, and every remaining collider is moved to
            // the unfocused layer.
            if (_hasChildColliders)
            {
                Destroy(BoundingBox);
                foreach (var collider in GetComponentsInChildren<Collider>())
                    collider.gameObject.layer = Layers.BlocksUnfocused;
            }
        }

        /// <summary>
        /// Changes _Color on the renderer's shared materials, so every renderer using those same
        /// material assets shows the tint too; the outline, if any, follows.
        /// </summary>
        public void SetPreviewValid(bool isValid)
        {
            var previewColor = isValid ? _gameConfig.PreviewValidColor : _gameConfig.PreviewInvalidColor;
            foreach (var material in Renderer.sharedMaterials)
            {
                material.SetColor(Color, previewColor);
            }

            _outlines?.SetColor(previewColor);
        }

        /// <summary>
        /// A missing body is rebuilt with mass and drag copied from the template prefab;
        /// interpolation is copied every time.
        /// </summary>
        private void RestoreRigidBody()
        {
            var templateRigidbody = Template.Prefab.Rigidbody;

            if (Rigidbody == null)
            {
                Rigidbody = gameObject.AddComponent<Rigidbody>();
                Rigidbody.mass = templateRigidbody.mass;
                Rigidbody.drag = templateRigidbody.drag;
                Rigidbody.angularDrag = templateRigidbody.angularDrag;
            }

            Rigidbody.interpolation = templateRigidbody.interpolation;
        }

        /// <summary>
        /// When enabling, inactive children are searched as well. The box is skipped because the
        /// mode code sets it on its own.
        /// </summary>
        private void SetChildCollidersEnabled(bool value)
        {
            if (_hasChildColliders)
                foreach (var collider in GetComponentsInChildren<Collider>(value))
                {
                    if (collider != BoundingBox)
                        collider.enabled = value;
                }
        }
        
        /// <summary>
        /// Scales so the box diagonal becomes the curve's output: size (1,2,2) has diagonal 3, and
        /// a curve value of 0.6 gives scale 0.2. Mass is set to the clump value.
        /// </summary>
        private void SetMiniScale()
        {
            var curve = _gameConfig.MiniBlockScaleCurve;
            var size = BoundingBox.size.magnitude;
            var scale = curve.Evaluate(size) / size;
            transform.localScale = new Vector3(scale, scale, scale);
            Rigidbody.mass = _gameConfig.ClumpBlockMass;
            _outlines?.SetSize(BoundingBox.center, BoundingBox.size);
        }

        /// <summary>
        /// Back to prefab scale and prefab mass.
        /// </summary>
        private void SetNormalScale()
        {
            transform.localScale = Vector3.one;
            Rigidbody.mass = Template.Prefab.Rigidbody.mass;
            _outlines?.SetSize(BoundingBox.center, BoundingBox.size);
        }

        private void SetPreviewShader()
        {
            if (Renderer != null)
                MaterialCache.SetPlacePreviewMaterials(Renderer, Template);
        }

        private void SetNormalShader()
        {
            if (Renderer != null)
                MaterialCache.SetOriginalMaterials(Renderer, Template);
        }

        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent)
        {
            return GetRuntimeInstance(position, rotation, parent);
        }

        /// <summary>
        /// Copies saved variant and expended state onto the new instance; setting Variant may swap
        /// its mesh.
        /// </summary>
        public override ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent, IClumpItemData data)
        {
            var block = GetRuntimeInstance(position, rotation, parent);
            block.Variant = data.Variant;
            block.Expended = data.Expended;
            return block;
        }

        /// <summary>
        /// The instance comes from the template, not from this object.
        /// </summary>
        public Block GetRuntimeInstance(Vector3 position, Quaternion rotation, Transform parent)
        {
            return Template.GetRuntimeInstance(position, rotation, parent);
        }

        /// <summary>
        /// A gizmo is attached only when a keyboard is connected; the mode switch to PlacedSelected
        /// happens in either case.
        /// </summary>
        public override void OnSelect()
        {
            if (!ReferenceEquals(Main.InputHandler.AnyConnectedKeyboard, null))
            {
                Gizmo = Pools.TransformGizmo.Get();
                Gizmo.Attach(this);
            }

            Mode = BlockMode.PlacedSelected;
            Main.Birds.StartleBirds(default(Vector3), float.PositiveInfinity);
        }

        /// <summary>
        /// Acts only for a selected block. A box 2% larger than the collider (half extents 0.51) is
        /// tested against blocks: any overlap freezes the block in place, otherwise it gets full
        /// physics again.
        /// </summary>
        public override void OnDeselect()
        {
            if (Mode == BlockMode.PlacedSelected)
            {
                SetNormalShader();

                if (Rigidbody)
                {
                    Rigidbody.isKinematic = false;
                }

                var center = transform.TransformPoint(BoundingBox.center);
                var halfExtents = BoundingBox.size * 0.51f;
                if (Physics.CheckBox(center, halfExtents, transform.rotation, LayerMasks.Blocks))
                {
                    Mode = BlockMode.PlacedFrozen;
                }
                else
                {
                    Mode = BlockMode.Placed;
                }

                if (Gizmo != null)
                {
                    Gizmo.Detach();
                    Pools.TransformGizmo.Release(Gizmo);
                    Gizmo = null;
                }
                Main.Birds.StartleBirds(default(Vector3), float.PositiveInfinity);
            }
        }

        /// <summary>
        /// Only the first grab of a drag borrows a placer and makes the body kinematic; the grab
        /// sound plays on every call.
        /// </summary>
        public override CursorHoldMode OnGrab()
        {
            base.OnGrab();
            
            if (Placer == null)
            {
                GravitateToCenter = false;
                Rigidbody.isKinematic = true;
                Placer = Pools.BlockPlacementPreviewer.Get();
                Placer.Initialize(this);
            }

            RuntimeManager.PlayOneShot(Template.GrabSound, transform.position);
            return CursorHoldMode.MoveItemTowardsCursor;
        }

        public override CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            var ray = Main.MainCamera.ScreenPointToRay(cursorPosition);

            // Preview only when locked to the cursor, away from the clump, and a ray within 100
            // units hits a placed or static surface whose level is in the playable area; otherwise
            // the preview is dropped and the base movement applies.
            if (holdMode == CursorHoldMode.ItemLockedToCursor && !Main.Clump.IsPointerNearClump(cursorPosition) &&
                Physics.Raycast(ray, out var hit, 100f, LayerMasks.BlockPlacement) &&
                hit.collider.TryGetComponentInParent(out IBlockPlaceSurface placeSurface) &&
                placeSurface.IsPlacedOrStatic && placeSurface.LevelContainer.InPlayableArea)
            {
                EnablePlacer(hit);
                Placer.PlacementSurface = placeSurface;
                Placer.UpdateBlockPosition();
            }
            else
            {
                DisablePlacer();
                holdMode = base.OnMove(holdMode, cursorPosition);
            }

            return holdMode;
        }

        /// <summary>
        /// A placed block keeps its state; otherwise the placer goes back to the pool and the block
        /// returns to the clump.
        /// </summary>
        public override void OnRelease()
        {
            if (!IsPlaced)
            {
                if (Placer)
                {
                    Pools.BlockPlacementPreviewer.Release(Placer);
                    Placer = null;
                }

                Mode = BlockMode.InClump;
                BoundingBox.enabled = true;
                BoundingBox.isTrigger = false;
                GravitateToCenter = true;

                MoveToUISpace(false);
            }
        }

        /// <summary>
        /// Moves the block to the placer's pose, plays connect or drop sound, and places it with
        /// physics.
        /// </summary>
        public override void OnPut()
        {
            RuntimeManager.PlayOneShot(Template.ReleaseSound, transform.position);

            transform.position = Placer.PlacePosition;
            transform.rotation = Placer.PlaceRotation;

            RuntimeManager.PlayOneShot(Placer.ShouldConnectToReferenceBlock
                    ? Template.ConnectSound
                    : Template.DropSound,
                transform.position);

            // Placed is set first, and the connection below may still override it with
            // PlacedFrozen.
            Mode = BlockMode.Placed;

            // Connect.
            if (Placer.ShouldConnectToReferenceBlock)
            {
                // A surface with a rigidbody gets a fixed joint that breaks at force or torque
                // 10000; a surface without one (for example a frozen block) freezes this block
                // instead.
                if (Placer.PlacementSurface?.Rigidbody != null)
                {
                    Joint = gameObject.AddComponent<FixedJoint>();
                    Joint.connectedBody = Placer.PlacementSurface.Rigidbody;
                    Joint.breakForce = 10000f;
                    Joint.breakTorque = 10000f;
                    Joint.massScale = 2f;
                }
                else
                {
                    Mode = BlockMode.PlacedFrozen;
                }
            }

            // Ownership moves from the clump to the surface's level container; the placer is
            // released only after its data has been read.
            Clump?.Remove(this);
            Placer.PlacementSurface.LevelContainer.AddBlock(this);
            Main.Game.OnBlockPlaced(this);
            GravitateToCenter = false;
            Pools.BlockPlacementPreviewer.Release(Placer);
            Placer = null;
            Main.Glove.DoPlace();
            Main.InputHandler.Release(this);
        }

        /// <summary>
        /// Use starts only on a placed block that has a gizmo.
        /// </summary>
        public override void OnStartUse()
        {
            if (IsPlaced && Gizmo != null)
            {
                Using = true;
            }
        }


        public override void OnStopUse()
        {
            Using = false;
        }

        /// <summary>
        /// Only variant and expended state are read; the variant may swap the mesh.
        /// </summary>
        public void Load(IBlockData blockData, LevelContainer levelContainer)
        {
            Variant = blockData.Variant;
            Expended = blockData.Expended;
        }

        /// <summary>
        /// Links the first candidate within about 0.22 units (squared 0.05) of the planting point,
        /// or null if none is that close, replacing any earlier link.
        /// </summary>
        public void RelinkEnergyReceivingPlant(List<Plant> candidatePlants)
        {
            if (Template.IsPlanter)
            {
                var prefPos = GetPreferredPlantPosition();
                _energyReceivingPlant = candidatePlants.FirstOrDefault(p => (p.transform.position - prefPos).sqrMagnitude < 0.05f);
            }
        }

        /// <summary>
        /// Exposes the component's transform for IGrowableSurface.
        /// </summary>
        Transform IGrowableSurface.transform => transform;
    }
}
