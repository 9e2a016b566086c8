/*
 * Base for objects that live in a Clump: it carries a database ID, switches its Rigidbody between
 * physics-driven floating and cursor-driven movement, and tracks whether its transform is in UI
 * space or world space. Clump.Add sets the Clump property, moves the item into UI space and turns
 * on GravitateToCenter, after which Clump.FixedUpdate pushes the Rigidbody cached in Awake. While
 * grabbed, OnMove eases the item toward the cursor and then locks it there. Subclasses supply the
 * instancing methods and may override Variant, Expended, Energy, ReleaseInstance and
 * OnAddedToClump.
 */
using DG.Tweening;
using Ixbelor.AssetPipeline;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.Input;
using PlantsGame.Saving;
using PlantsGame.Throwables;
using UnityEngine;

namespace PlantsGame.UIObjects
{
    public abstract class ClumpItem : InteractableItem, IHasDatabaseId, IClumpItemData, System.IComparable<ClumpItem>
    {
        /// <summary>
        /// Read through DatabaseId; Clump.Add compares it when duplicates are disallowed, and
        /// CompareTo orders by it.
        /// </summary>
        [SerializeField] protected uint _databaseId;
        private bool _gravitateToCenter;

        public abstract ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent);

        public abstract ClumpItem GetInstance(Vector3 position, Quaternion rotation, Transform parent, IClumpItemData data);

        #region Properties
        public bool IsInUISpace { get; protected set; }

        /// <summary>
        /// MoveToUISpace, MoveToWorldSpace and SetPositionRelativeToClump read this without a null
        /// check.
        /// </summary>
        public Clump? Clump  { get; set; } // Set by the clump itself
        protected bool InClump => Clump != null;

        /// <summary>
        /// If InClump is false, this component is immobile. Only when inside a clump can it move.
        /// </summary>
        public override bool CanHover => InClump;
        /// <summary>
        /// Grabbing, like hovering, works only while the item is in a clump.
        /// </summary>
        public override bool CanGrab => InClump;

        public uint DatabaseId
        {
            get => _databaseId;
            set => _databaseId = value;
        }

        /// <summary>
        /// Variant, Expended and Energy read as 0 or false and throw NotSupportedException when
        /// set, unless a subclass overrides them.
        /// </summary>
        public virtual int Variant
        {
            get => 0;
            set => throw new System.NotSupportedException();
        }

        public virtual bool Expended
        {
            get => false;
            set => throw new System.NotSupportedException();
        }

        public virtual int Energy { 
            get => 0;
            set => throw new System.NotSupportedException();
        }

        public Rigidbody Rigidbody { get; protected set; } = null!;

        /// <summary>
        /// Setting true makes the Rigidbody dynamic without gravity so the clump's forces move it;
        /// setting false only clears the flag and leaves the Rigidbody as it was, so
        /// Clump.FixedUpdate just stops acting on it.
        /// </summary>
        public bool GravitateToCenter {
            get => _gravitateToCenter;
            set
            {
                _gravitateToCenter = value;
                if (_gravitateToCenter)
                {
                    Rigidbody.isKinematic = false;
                    Rigidbody.useGravity = false;
                    Rigidbody.interpolation = RigidbodyInterpolation.Interpolate; // necessary for smooth movement towards clump
                }
            }
        }
        #endregion

        public virtual void Awake()
        {
            // GravitateToCenter and the movement methods use this cache, so they rely on Awake
            // having run first.
            Rigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Orders by database ID, with the same instance equal and every item after null; two
        /// different items with the same ID compare equal.
        /// </summary>
        public int CompareTo(ClumpItem other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (other is null) return 1;
            return _databaseId.CompareTo(other._databaseId);
        }

        /// <summary>
        /// With interpolation off, the positions OnMove writes show at once instead of being
        /// blended; dragging starts in the easing mode.
        /// </summary>
        public override CursorHoldMode OnGrab()
        {
            // Item gets grabbed
            Rigidbody.interpolation = RigidbodyInterpolation.None;
            return CursorHoldMode.MoveItemTowardsCursor;
        }

        public override CursorHoldMode OnMove(CursorHoldMode holdMode, Vector2 cursorPosition)
        {
            var position = (Vector3)cursorPosition;
            // Uses the depth of the global Main.Clump, not of this item's own Clump.
            position.z = Main.Clump.PlaneDistance;
            position = Main.UICamera.ScreenToWorldPoint(position);

            // MathUtils.MoveTowards steps the position with the velocity stored on the input
            // handler; once it reports the cursor reached, the mode becomes ItemLockedToCursor and
            // later calls place the item on the cursor directly.
            if (holdMode == CursorHoldMode.MoveItemTowardsCursor)
            {
                var itemPosition = transform.position;
                var velocity = Main.InputHandler.HeldItemVelocity;

                var reached = MathUtils.MoveTowards(ref itemPosition, position, ref velocity);
                position = itemPosition;
                Main.InputHandler.HeldItemVelocity = velocity;
                
                if (reached)
                {
                    holdMode = CursorHoldMode.ItemLockedToCursor;
                }
            }
            
            Rigidbody.position = position;
            transform.position = position; // Needed because clump velocity/acceleration continues pulling on Rigidbody position after toss 

            return holdMode;
        }

        /// <summary>
        /// Does nothing when already in UI space; otherwise Clump must be set.
        /// </summary>
        public void MoveToUISpace(bool cameraDistanceStays = true)
        {
            if (IsInUISpace) return;
            
            if (cameraDistanceStays)
            {
                // Item keeps its current distance to the camera
                Clump!.UISpace.MoveToUISpace(transform);
                // Syncs the Rigidbody with the moved transform so physics continues from the new
                // place.
                Rigidbody.position = transform.position;
            }
            else
            {
                // Items travels with clump (the camera)
                Clump!.UISpace.MoveToUISpace(transform, Clump.transform.position.z + 2f);
            }
            
            IsInUISpace = true;
        }

        public void SetPositionRelativeToClump(Vector3 localPosition)
        {
            // These setters move the transform and set the flag without converting between spaces.
            IsInUISpace = true;
            transform.position = Clump!.transform.TransformPoint(localPosition);
        }

        public void SetUISpacePosition(Vector3 position)
        {
            IsInUISpace = true;
            transform.position = position;
        }
        
        public void SetWorldSpacePosition(Vector3 position)
        {
            IsInUISpace = false;
            transform.position = position;
        }

        /// <summary>
        /// Destroys the object by default; Clump calls this for replaced, evicted and cleared
        /// items.
        /// </summary>
        public virtual void ReleaseInstance()
        {
            Destroy(gameObject);
        }

        protected void MoveToWorldSpace()
        {
            // Seeds coming out of the clump
            if (!IsInUISpace) return;
            // Inverse of MoveToUISpace; does nothing when already in world space.
            Clump!.UISpace.MoveToWorldSpace(transform);
            Rigidbody.position = transform.position;
            IsInUISpace = false;
        }
        
        public virtual void OnAddedToClump() {}
    }
}
