/*
 * Holds a set of ClumpItems floating around a point in UI space and pulls them toward it with
 * physics every FixedUpdate, while a Shapes disc around it shows batch progress as an arc of
 * dashes. Items enter through Add, which applies the optional duplicate-ID and capacity rules,
 * parents the item, moves it into UI space and turns on its center gravitation; Remove and Clear
 * take items out again. Grab and release events from the input handler, and every Add, Remove and
 * Clear, refresh the grab hint, which shows when there is more than one item or a single item that
 * isn't held. The arc's length follows DisplayedBlips, which SetBatches and SetTotalBatches
 * animate with a DOTween tween and SetInfinite replaces with a full thin ring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PlantsGame.Input;
using PlantsGame.Blocks;
using PlantsGame.Throwables;
using Shapes;
using UnityEngine;

namespace PlantsGame.UIObjects
{
    public class Clump : MonoBehaviour, IVisibilityToggle, IEnumerable<InteractableItem>
    {
        /// <summary>
        /// Ring drawn around the clump whose dashed arc represents batches; the DisplayedBlips
        /// setter disables it at zero or below.
        /// </summary>
        [SerializeField] private Disc _batchBlips = null!;
        /// <summary>
        /// Toggled only by RefreshGrabHintVisibility.
        /// </summary>
        [SerializeField] private GameObject _grabItemHint = null!;

        private readonly List<ClumpItem> _items = new();
        private GameConfig _gameConfig = null!;
        /// <summary>
        /// Degrees of arc per blip; the default of 12 degrees leaves room for 30 blips until
        /// SetTotalBatches divides the full circle by the batch count.
        /// </summary>
        private float _batchBlipArc = 360f / 30f;
        private FloatingOnScreen _floater = null!;
        /// <summary>
        /// Fractional while a tween runs, so the arc grows smoothly between whole batch counts.
        /// </summary>
        private float _displayedBlips = 0f;
        /// <summary>
        /// The running blip tween, kept so SetBatches or SetInfinite can kill it; its OnKill
        /// callback sets this back to null.
        /// </summary>
        private Tween? _blipCountTween = null;
        /// <summary>
        /// Thickness the disc had when Awake ran, so SetBatches can undo the halving done by
        /// SetInfinite.
        /// </summary>
        private float _originalDiscThickness = 0f;

        /// <summary>
        /// MaxItems and AllowDuplicates are checked only in Add, and only for items not already in
        /// the clump.
        /// </summary>
        public int MaxItems { get; set; } = int.MaxValue;
        public bool AllowDuplicates { get; set; } = true;
        public int Count => _items.Count;
        public IReadOnlyList<ClumpItem> Items => _items;
        public bool ContainsSeedsOrBlocks => _items.Any(i => i is Seed || i is Block);
        public bool Visible => _floater.Visible;
        public UISpace UISpace { get; private set; } = null!;
        /// <summary>
        /// Local z of the clump, which ClumpItem.OnMove uses as the depth when projecting the
        /// cursor.
        /// </summary>
        public float PlaneDistance => transform.localPosition.z;

        /// <summary>
        /// Temporarily hide the clump and its contents but don't change visibility status.
        /// </summary>
        public bool TemporarilyHidden
        {
            get => _floater.TemporarilyHidden;
            set => _floater.TemporarilyHidden = value;
        }

        public float DisplayedBlips
        {
            get => _displayedBlips;
            set
            {
                _displayedBlips = value;
                
                // Zero or less hides the ring instead of drawing an empty arc.
                if (_displayedBlips <= 0)
                {
                    _batchBlips.enabled = false;
                    return;
                }
                _batchBlips.enabled = true;
                _batchBlips.DashSize = Mathf.Max(0, _displayedBlips);
                _batchBlips.AngRadiansEnd = 3f * Mathf.PI / 2f;
                // The arc ends at 3π/2 radians and reaches back one arc step per blip: with the
                // default 12 degrees and 5 blips it spans 60 degrees, from 210 to 270 degrees.
                _batchBlips.AngRadiansStart = (3f * Mathf.PI / 2f) - (_batchBlipArc * Mathf.Deg2Rad * _displayedBlips);
            }
        }

        /// <summary>
        /// Raised by Remove, including the removals Add makes for duplicates and capacity, but not
        /// by Clear.
        /// </summary>
        public event Action ItemRemoved = null!;

        private void Awake()
        {
            _floater = GetComponent<FloatingOnScreen>();
            _gameConfig = Configs.Game;
            UISpace = GetComponentInParent<UISpace>();

            // The ring sits 15 percent outside the clump's outer radius, so it surrounds the zone
            // items are kept in.
            _batchBlips.Radius = 1.15f * _gameConfig.ClumpOuterRadius;
            _originalDiscThickness = _batchBlips.Thickness;
            // Going through the property disables the ring until the first SetBatches or
            // SetInfinite.
            DisplayedBlips = 0f;

            // The lambdas ignore which item was grabbed or released, because the hint depends only
            // on this clump's own list.
            Main.InputHandler.ItemGrabbed += _ => RefreshGrabHintVisibility();
            Main.InputHandler.ItemReleased += _ => RefreshGrabHintVisibility();
        }

        /// <summary>
        /// Applies one of three pulls to each gravitating item per physics step, chosen by its
        /// distance from the clump center: a teleport beyond ClumpTeleportDistance, a bounce or
        /// steer between ClumpOuterRadius and that distance, and damping plus a spring inside the
        /// outer radius.
        /// </summary>
        public void FixedUpdate()
        {
            foreach (var item in _items)
            {
                if (item == null)
                {
                    Debug.LogError($"F{Time.frameCount} Null item in clump");
                    continue;
                }
                if (!item.GravitateToCenter)
                    // Keine Kraft auf Item wirkend wegen Drag/Hand-hold
                    continue;
                var rb = item.Rigidbody;
                if (rb == null)
                {
                    Debug.LogError($"F{Time.frameCount} ClumpItem {item.name} does not have Rigidbody");
                    continue;
                }

                // Points from the item to the center, so dividing by its length gives the inward
                // unit direction.
                var distanceVector = transform.position - rb.position;
                var distance = distanceVector.magnitude;
                var directionToClumpCenter = distanceVector / distance; // Magnitude is 1

                if (distance > _gameConfig.ClumpTeleportDistance)
                {
                    // Teleport towards center
                    var newPos = transform.position - (directionToClumpCenter * _gameConfig.ClumpTeleportDistance);
                    // Puts the item on the teleport boundary on its own side of the center and
                    // gives it full inward speed, so a far-flung item comes back at once instead
                    // of being pulled across the whole distance.
                    rb.MovePosition(newPos);
                    rb.velocity = directionToClumpCenter * _gameConfig.ClumpMaxVelocity;
                    continue;
                }

                if (distance > _gameConfig.ClumpOuterRadius)
                {
                    // Actually make the item move toward the center
                    var bounceVelocity = rb.velocity;
                    var dot = Vector3.Dot(bounceVelocity, directionToClumpCenter);
                    // v − 2·dot·d mirrors the radial part of the velocity and keeps the sideways
                    // part, then 0.3 damps it; moving straight out at speed 2 gives dot = −2, the
                    // mirror gives 2 inward, and the item leaves at 0.6 inward.
                    if (dot < 0)
                    {
                        // Moving away from the center: bounce back, dampened
                        rb.velocity = 0.3f * (bounceVelocity - 2f * dot * directionToClumpCenter);
                    }
                    else
                    {
                        // Already moving towards the center: ease towards max velocity
                        bounceVelocity = directionToClumpCenter * _gameConfig.ClumpMaxVelocity;
                        // Covers 10 percent of the gap to full inward speed per step, so the
                        // change is gradual.
                        rb.velocity = Vector3.LerpUnclamped(rb.velocity, bounceVelocity, 0.1f);
                    }
                    continue;
                }
                
                // Damping
                rb.velocity *= _gameConfig.ClumpDamping;
                // The factor is applied every physics step, so its effect per second depends on
                // the fixed timestep.
                rb.angularVelocity *= _gameConfig.ClumpDamping;
                
                // Only the distance beyond ClumpSpringRadius is sprung, so items inside that
                // radius only feel damping; at distance 1.5 with a spring radius of 1 the force is
                // 0.5 × ClumpSpringForce toward the center.
                distance -= _gameConfig.ClumpSpringRadius;
                if (distance > 0)
                {
                    // Spring
                    var magnitude = distance * _gameConfig.ClumpSpringForce;
                    var force = directionToClumpCenter * magnitude;
                    rb.AddForce(force, ForceMode.Force);
                }
            }
        }

        public void SetVisible(bool visible, bool instant = false)
        {
            _floater.SetVisible(visible, instant);
        }

        public IEnumerator<InteractableItem> GetEnumerator()
        {
            // The List enumerator is cast to the covariant interface so ClumpItems are exposed as
            // InteractableItems.
            return (IEnumerator<InteractableItem>)_items.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Projects the screen pointer onto the floater's plane through the UI camera and counts it
        /// as near within 60 percent of the outer radius, a smaller zone than the one items are
        /// held in.
        /// </summary>
        public bool IsPointerNearClump(Vector2 pointerPosition)
        {
            var position = (Vector3)pointerPosition;
            position.z = _floater.PlaneDistance;
            position = Main.UICamera.ScreenToWorldPoint(position);
            
            return Vector3.Distance(position, transform.position) < _gameConfig.ClumpOuterRadius * 0.6f;
        }
        
        /// <summary>
        /// Joins item names with commas, wrapping seeds and blocks in rich-text color tags.
        /// </summary>
        public string GetStatusString()
        {
            return string.Join(", ", _items.Select(p => p switch
            {
                Seed => $"<color=#339944>{p.gameObject.name}</color>",
                Block => $"<color=#334499>{p.gameObject.name}</color>",
                _ => p.gameObject.name,
            }));
        }

        private void RefreshGrabHintVisibility()
        {
            // && binds tighter than ||, so the hint shows with two or more items even if they are
            // held, with one item only when it isn't held, and never when the clump is empty.
            _grabItemHint.SetActive(Count > 1 || Count == 1 && !Items[0].Held);
        }

        /// <summary>
        /// Animate the number of total batches shown in the blip arc around the clump
        /// </summary>
        public void SetTotalBatches(int numBatches)
        {
            // A count of zero or less keeps the previous arc step instead of dividing by it; with
            // 4 batches each blip spans 90 degrees and four fill the circle.
            if (numBatches > 0)
            {
                _batchBlipArc = 360f / numBatches;
            }
            SetBatches(numBatches);
        }

        /// <summary>
        /// Animate the number of progress blips shown in the blip arc around the clump
        /// </summary>
        public void SetBatches(int numBatches)
        {
            // Restores the dashed, full-thickness look that SetInfinite turns off.
            _batchBlips.DashOffset = _batchBlips.DashSpacing / 2f;
            _batchBlips.Thickness = _originalDiscThickness;
            _batchBlips.Dashed = true;
            // Killing the old tween first keeps two tweens from writing DisplayedBlips at once;
            // the new one starts from whatever value is currently shown and runs 0.65 seconds.
            _blipCountTween?.Kill();
            _blipCountTween = DOTween.To(() => DisplayedBlips, f => DisplayedBlips = f, numBatches, 0.65f)
                .SetEase(Ease.InOutQuart)
                .OnKill(() => _blipCountTween = null);
        }

        /// <summary>
        /// Draws a full, undashed ring at half thickness; DisplayedBlips keeps its last value, and
        /// the next SetBatches brings back the dashed arc.
        /// </summary>
        public void SetInfinite()
        {
            _blipCountTween?.Kill();
            _batchBlips.enabled = true;
            _batchBlips.Dashed = false;
            _batchBlips.Thickness = _originalDiscThickness * 0.5f;
            _batchBlips.AngRadiansStart = 0;
            _batchBlips.AngRadiansEnd = 2 * Mathf.PI;
        }

        public void Add(ClumpItem newItem, InitialPosition initialPosition = InitialPosition.AtScreenPosition)
        {
            // Made visible even when the item is already in the clump.
            SetVisible(true);

            // Only a new item goes through the duplicate, capacity and reparenting steps; the
            // setup after this block also runs for an item added again.
            if (!_items.Contains(newItem))
            {
                if (!AllowDuplicates)
                {
                    // Only the first item with the same ID is checked, and a held one is kept, so
                    // a held duplicate and the new item can both end up in the clump.
                    var toReplace = _items.Find(otherItem => otherItem.DatabaseId == newItem.DatabaseId);
                    if (toReplace != null && !toReplace.Held)
                    {
                        // Disallow duplicate items with same ID
                        Remove(toReplace);
                        // Remove runs first so ItemRemoved fires and the old item's Clump is
                        // cleared before it is released.
                        toReplace.ReleaseInstance();
                    }
                }
                // The first non-held item in list order, the earliest one added, is evicted; if
                // every item is held nothing is removed and the count goes past MaxItems.
                if (_items.Count >= MaxItems)
                {
                    // Clump at capacity, find the oldest item that's not inside me and remove it
                    foreach (var item in _items)
                    {
                        if (!item.Held)
                        {
                            Remove(item);
                            item.ReleaseInstance();
                            // Breaking right after Remove also stops the enumeration of the list
                            // that was just changed.
                            break;
                        }
                    }
                }

                newItem.transform.SetParent(transform);
                _items.Add(newItem);
            }

            newItem.Clump = this;
            // BelowClump puts the item one unit below the clump in its local space and marks it as
            // in UI space, so the MoveToUISpace call below returns without moving it.
            if (initialPosition == InitialPosition.BelowClump)
            {
                newItem.SetPositionRelativeToClump(new Vector3(0, -1, 0));
            }
            // AtWorldPosition keeps the item's distance to the camera; AtScreenPosition places it
            // at the clump's depth plus two.
            newItem.MoveToUISpace(initialPosition == InitialPosition.AtWorldPosition);
            newItem.OnAddedToClump();
            // Makes the rigidbody dynamic without gravity, which FixedUpdate needs before it pulls
            // the item.
            newItem.GravitateToCenter = true;
            RefreshGrabHintVisibility();
        }

        /// <summary>
        /// An item that isn't in the list still gets its Clump cleared and the event raised.
        /// </summary>
        public void Remove(ClumpItem item)
        {
            _items.Remove(item);
            item.Clump = null;
            ItemRemoved?.Invoke();
            RefreshGrabHintVisibility();
        }

        /// <summary>
        /// Returns the first item of type T in insertion order, or null if there is none.
        /// </summary>
        public T? GetItem<T>() where T : Component
        {
            foreach (var item in _items)
            {
                if (item is T casted)
                {
                    return casted;
                }
            }

            return null;
        }

        /// <summary>
        /// Filtered lazily: the list is read only while the result is enumerated, and changing the
        /// clump during that enumeration makes List throw.
        /// </summary>
        public IEnumerable<T> GetItems<T>()
        {
            foreach (var item in _items)
            {
                if (item is T casted)
                {
                    yield return casted;
                }
            }
        }

        /// <summary>
        /// Releases every non-null item and empties the list without calling Remove, so ItemRemoved
        /// isn't raised and each item's Clump property is left as it was.
        /// </summary>
        public void Clear()
        {
            foreach (var item in _items)
            {
                if (item != null)
                {
                    item.ReleaseInstance();
                }
            }
            _items.Clear();
            RefreshGrabHintVisibility();
        }

        /// <summary>
        /// Where Add places an item before it starts gravitating to the center.
        /// </summary>
        public enum InitialPosition
        {
            BelowClump,
            AtWorldPosition,
            AtScreenPosition
        }
    }
}
