/*
 * Supplies the shared behaviour of clump items that can be aimed and thrown, plus the asset that
 * describes each kind. State tracks where an item is: level, incubator, clump, thrown and so on.
 * Each change through State calls OnStateChanged, which picks the physics layer and which
 * subclasses extend. While an item is held, OnMove sphere casts from a point above the cursor and
 * shows, moves or hides a pooled reticle; IsAimValid and CanPut depend on that reticle. Grabbing
 * collects the item from the level or incubator into the clump.
 */
using FMODUnity;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Achievements;
using PlantsGame.Blocks;
using static PlantsGame.Configs;
using PlantsGame.Input;
using PlantsGame.Levels;
using PlantsGame.Plants;
using PlantsGame.UIObjects;
using static PlantsGame.UIObjects.Incubator;
using UnityEngine;

namespace PlantsGame.Throwables
{
    public abstract class Throwable : ClumpItem
    {
        [DataLink]
        public ThrowableDefinition Definition;

        private CircleOutline _outline;

        protected SpinningReticle Reticle;

        private ThrowableState _state;

        public abstract float IncubationProgress { get; set; }

        /// <summary>
        /// Aim is valid exactly while a reticle is shown, which OnMove maintains.
        /// </summary>
        protected bool IsAimValid => Reticle != null;
        public override bool CanHover => CanGrab;

        /// <summary>
        /// &amp;&amp; binds tighter than ||: the item is grabbable when the base allows it, when it
        /// lies in the level, or when it is in the incubator and fully incubated.
        /// </summary>
        public override bool CanGrab =>
            base.CanGrab || State == ThrowableState.InLevel ||
            State == ThrowableState.InIncubator && IncubationProgress >= 1f;

        public override Glove.Gesture HoldAnimation => Glove.Gesture.HoldSeed;
        public override bool CanPut => State == ThrowableState.InClump && IsAimValid;

        public ThrowableState State
        {
            get => _state;
            protected set
            {
                // Only real changes call OnStateChanged, so setting the same state twice does
                // nothing.
                if (_state != value)
                {
                    _state = value;
                    OnStateChanged();
                }
            }
        }

        public override void Awake()
        {
            base.Awake();
            State = ThrowableState.InLevel;
        }

        public void OnCollisionEnter(Collision collision)
        {
            if (State == ThrowableState.InClump)
            {
                // Collision speed is scaled by the sound config factor and clamped to 0..1, and
                // the rustle plays only above 0.1; with factor 10, a 0.5 bump (0.05) is silent and
                // a 3 bump plays at 0.3.
                float normalizedVelocity =
                    Mathf.Clamp01(collision.relativeVelocity.magnitude / Configs.Sound.ClumpCollisionVelocitySoundNormalizationFactor);
                if (normalizedVelocity > 0.1f)
                {
                    FMODUtils.PlayOneShot(Definition.RustleSound, transform.position, "CollisionVelocity", normalizedVelocity);
                }
            }
        }


        public override void SetHighlighted(bool value)
        {
            if (value && State == ThrowableState.InIncubator)
            {
                RuntimeManager.PlayOneShot(Configs.Sound.IncubatorHoverSeed);
            }
            
            if (value)
            {
                if (_outline == null)
                {
                    // An item in the level gets an outline under its parent, placed at the item's
                    // position and sized by its scale (scale 0.4 gives 0.072); elsewhere the
                    // outline is a child centred on the item with a fixed radius of 0.18.
                    if (State == ThrowableState.InLevel)
                    {
                        _outline = Pools.CircleOutline.Get(transform.parent);
                        _outline.transform.position = transform.position;
                        _outline.Radius = 0.18f * transform.localScale.x;
                    }
                    else
                    {
                        _outline = Pools.CircleOutline.Get(transform);
                        _outline.transform.localPosition = Vector3.zero;
                        _outline.Radius = 0.18f;
                    }
                }
            }
            else
            {
                if (_outline != null)
                {
                    Pools.CircleOutline.Release(_outline);
                    _outline = null;
                }
            }
        }

        /* METHODS *******************************************************************************/
        public sealed override CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            Vector3 aimScreenPosition = cursorPosition;
            // The aim point sits 7% of the screen height above the cursor, e.g. 75.6 pixels on a
            // 1080-pixel screen.
            aimScreenPosition.y += Screen.height * 0.07f;
            Ray ray = Main.MainCamera.ScreenPointToRay(aimScreenPosition);

            if (Physics.SphereCast(ray.origin, 0.2f, ray.direction, out RaycastHit hit,
                    100f, LayerMasks.Blocks) && hit.point.y >= Configs.Game.BlockPlaceMinY)
            {
                ShowReticle(hit);
            }
            else
            {
                HideReticle(playSound: true);
            }

            return base.OnMove(holdMode, cursorPosition);
        }

        public override CursorHoldMode OnGrab()
        {
            base.OnGrab();

            Vector3 worldPosition = transform.position;

            RuntimeManager.PlayOneShot(Definition.GrabSound, worldPosition);
            if (State == ThrowableState.InLevel || State == ThrowableState.InIncubator)
            {
                if (State == ThrowableState.InIncubator)
                {
                    Main.Incubator.OnItemTaken();
                }

                OnCollect(worldPosition);
            }

            Main.Clump.Add(this);

            if (Held)
            {
                // A held item follows the cursor rather than physics, so clump gravitation stops
                // and the body turns kinematic.
                GravitateToCenter = false;
                Rigidbody.isKinematic = true;
            }

            RefreshAimAssistStatus();
            return CursorHoldMode.MoveItemTowardsCursor;
        }

        public override void OnRelease()
        {
            // A thrown item ignores release; otherwise it rejoins the clump, either by being added
            // anew or, when it is still a member, by gravitating back.
            if (State != ThrowableState.Thrown)
            {
                RuntimeManager.PlayOneShot(Definition.ReleaseSound, transform.position);
                HideReticle();
                if (Clump == null)
                {
                    Main.Clump.Add(this);
                }
                else
                {
                    GravitateToCenter = true;
                    State = ThrowableState.InClump;
                }
            }
        }

        public override void OnAddedToClump()
        {
            State = ThrowableState.InClump;
        }

        public void OnCreatedInIncubator()
        {
            State = ThrowableState.InIncubator;
            IsInUISpace = true;

            // Items made in the incubator stay still in UI space with physics off until taken.
            GravitateToCenter = false;
            Rigidbody.isKinematic = true;
            Rigidbody.interpolation = RigidbodyInterpolation.None;
            Rigidbody.useGravity = false;
            Rigidbody.velocity = Vector3.zero;
        }

        protected virtual void OnStateChanged()
        {
            gameObject.layer = _state == ThrowableState.InClump || _state == ThrowableState.InIncubator
                ? Layers.ClumpItem
                : Layers.Throwables;
        }

        private void ShowReticle(RaycastHit hit)
        {
            if (Reticle == null)
            {
                // Only a newly fetched reticle is tinted, announced and popped in; later calls
                // only update its target.
                Reticle = Pools.AimReticle.Get();
                Reticle.Color = Definition.ReticleColor;
                RuntimeManager.PlayOneShot(Configs.Sound.SeedAimEngaged, transform.position);
                Reticle.Show(hit.point, hit.normal);
            }

            Reticle.TargetPosition = hit.point;
            Reticle.TargetNormal = hit.normal;
        }

        protected void HideReticle(bool playSound = false)
        {
            if (Reticle != null)
            {
                if (playSound)
                {
                    RuntimeManager.PlayOneShot(Configs.Sound.SeedAimDisengaged, transform.position);
                }
                // The reference is cleared at once, while the pooled reticle finishes its shrink
                // and returns itself.
                Reticle.Hide(Pools.AimReticle);
                Reticle = null;
            }
        }

        protected virtual void OnCollect(Vector3 worldPosition)
        {
            if (State == ThrowableState.InLevel)
            {
                GetComponentInParent<SeedContainer>()?.OnContentsCollected();

                // Update level
                Main.Game.OnCollectFromLevel(this);

                // A collected item regains full scale, undoing any scaling it had in the level.
                transform.localScale = Vector3.one;
            }
        }
    }

    [DataLinkNameHint("definition")]
    public class ThrowableDefinition : ScriptableObject, IHasSoundRefs, IHasPrefabLink
    {
        [SerializeField]
        private Throwable _prefab;
        public Throwable Prefab => _prefab;

        private bool IsSeed => Prefab != null && Prefab is Seed;

        /// <summary>
        /// Full charge: RainOrb divides its energy by this for its progress and water fill.
        /// </summary>
        public int EnergyCost = 600;

        public Plant CreatesPlant;

        public Card Card;

        [FMODUnity.EventRef]
        public string AimEngageSound;

        [FMODUnity.EventRef]
        public string AimDisengageSound;

        [FMODUnity.EventRef]
        public string GrabSound;

        [FMODUnity.EventRef]
        public string RustleSound;

        [FMODUnity.EventRef]
        public string ReleaseSound;

        [FMODUnity.EventRef]
        public string ThrowSound;

        [FMODUnity.EventRef]
        public string BounceSound;

        [ColorUsage(false)]
        public Color ReticleColor = new Color(0.67f, 1f, 0.47f);

        public GameObject PrefabGameObject
        {
            get => _prefab != null ? _prefab.gameObject : null;
            // Assigning a GameObject stores its Throwable component as the prefab.
            set => _prefab = value.GetComponent<Throwable>();
        }
    }
}
