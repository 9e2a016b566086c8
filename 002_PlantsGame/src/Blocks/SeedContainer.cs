/*
 * Models a container in a level that holds one throwable seed and moves through the Closed, Opened
 * and Collected states. Poking it while it is closed and in the playable area opens it. Opening
 * plays a sound and runs the OnOpened hook for subclasses, then either hands the seed straight to
 * the player's grab or leaves it for pickup. SetState sets visibility, collision and the seed
 * object for each state, and Save and Load carry that state. Init finds the seed child and the
 * nearest LevelContainer ancestor, whose playable-area events refresh aim assist.
 */
using System;
using FMODUnity;
using PlantsGame.Input;
using PlantsGame.Levels;
using PlantsGame.Saving;
using PlantsGame.Throwables;
using UnityEngine;
using Random = UnityEngine.Random;

namespace PlantsGame.Blocks
{
    public class SeedContainer : InteractableItem, IStatefulLevelObject
    {
        [SerializeField] private Throwable Prefab;
        [SerializeField] private SeedContainerCollectionRule MustBeCollectedBeforeGettingItems;
        [SerializeField] private Vector3 _contentLocation;
        [SerializeField] private bool CollectOnOpen = false;
        [SerializeField] [EventRef] private string OpenSound;

        public SeedContainerState State { get; private set; }
        /// <summary>
        /// True until the contents are collected, unless the rule is GiveItemsFirst.
        /// </summary>
        public bool MustBeCollected => State != SeedContainerState.Collected &&
                                       MustBeCollectedBeforeGettingItems !=
                                       SeedContainerCollectionRule.GiveItemsFirst;
        /// <summary>
        /// Always reports 0 and ignores assignment; Save also writes 0.
        /// </summary>
        public uint ObjectId { get => 0; set { } }
        /// <summary>
        /// A null LevelContainer gives false through the "is true" pattern.
        /// </summary>
        public override bool CanHover => State == SeedContainerState.Closed && LevelContainer?.InPlayableArea is true;

        private Throwable _content;
        protected LevelContainer LevelContainer;
        private bool Initialized => LevelContainer != null;
        protected Vector3 ContentLocation => _contentLocation;

        public virtual void Awake()
        {
            Init();
        }

        private void OnEnable()
        {
            // LevelContainer is found by Init in Awake, which Unity runs before OnEnable.
            LevelContainer.AddedToPlayableArea += RefreshAimAssistStatus;
            LevelContainer.RemovedFromPlayableArea += RefreshAimAssistStatus;
        }

        private void OnDisable()
        {
            LevelContainer.AddedToPlayableArea -= RefreshAimAssistStatus;
            LevelContainer.RemovedFromPlayableArea -= RefreshAimAssistStatus;
        }

        private void Init()
        {
            // A seed already parented here is reused; CreateAndInitSeed instantiates from Prefab
            // only when none is.
            _content = GetComponentInChildren<Throwable>();
            CreateAndInitSeed();
            // Walks up to the nearest ancestor that has a LevelContainer; if there is none, the
            // field ends null.
            for (var parent = transform.parent; parent != null; parent = parent.parent)
            {
                LevelContainer = parent.GetComponent<LevelContainer>();
                if (LevelContainer != null)
                {
                    break;
                }
            }
            // Without an assigned prefab, the child seed's definition supplies one so that Closed
            // or Opened can recreate the seed after it is taken.
            if (_content != null && Prefab == null)
            {
                Prefab = _content.Definition?.Prefab;
            }
        }

        public void Reset()
        {
            // Init runs here if no LevelContainer has been found yet.
            if (!Initialized)
            {
                Init();
            }
            SetState(SeedContainerState.Closed);
        }

        public IStatefulLevelObjectData Save()
        {
            // Only the state is persisted; the id is 0 and the flag is false.
            return new StatefulLevelObjectData(0, false, State);
        }

        public void Load(IStatefulLevelObjectData data)
        {
            SetState(data.SeedContainerState);
        }

        public override void OnPoke()
        {
            // The same conditions as CanHover.
            if (State == SeedContainerState.Closed && LevelContainer != null && LevelContainer.InPlayableArea)
            {
                Open();
            }
        }

        /// <summary>
        /// No highlight at this level; SeedCrate overrides this with an outline.
        /// </summary>
        public override void SetHighlighted(bool value)
        {
        }

        public void OnContentsCollected()
        {
            // Cleared before SetState, so RemoveSeed does not destroy the seed the player now
            // holds.
            _content = null;
            SetState(SeedContainerState.Collected);
        }

        //
        // Helpers
        //

        private void SetState(SeedContainerState value)
        {
            // Closed and Opened keep or recreate the seed at the content location and differ only
            // in whether the container is visible and solid; Collected destroys any seed still
            // referenced.
            switch (value)
            {
                case SeedContainerState.Closed:
                    GetComponent<Renderer>().enabled = true;
                    GetComponent<Collider>().enabled = true;
                    CreateAndInitSeed();
                    break;
                case SeedContainerState.Opened:
                    GetComponent<Renderer>().enabled = false;
                    GetComponent<Collider>().enabled = false;
                    CreateAndInitSeed();
                    break;
                case SeedContainerState.Collected:
                    GetComponent<Renderer>().enabled = false;
                    GetComponent<Collider>().enabled = false;
                    RemoveSeed();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
            // Assigned last, so a throwing default branch leaves State unchanged; aim assist is
            // refreshed after it, since CanHover reads the new state.
            State = value;
            RefreshAimAssistStatus();
        }

        private void Open()
        {
            SetState(SeedContainerState.Opened);
            RuntimeManager.PlayOneShot(OpenSound, transform.position);
            OnOpened();
            // The container can no longer be hovered now that it is open.
            Main.InputHandler.UnHover(this);

            // Unity's object check, which is also false for a destroyed seed.
            if (_content)
            {
                if (CollectOnOpen)
                {
                    Main.InputHandler.Grab(_content);
                    // Grab takes the seed first; OnContentsCollected then drops the reference so
                    // the Collected state leaves the seed alive.
                    OnContentsCollected();
                }
                else
                {
                    _content.RefreshAimAssistStatus();
                }
            }
            else
            {
                // An empty container goes straight to Collected.
                SetState(SeedContainerState.Collected);
            }
        }

        private void CreateAndInitSeed()
        {
            // Recreates the seed when there is none or it is no longer a child here, for example
            // after the player took it; the old seed is not touched.
            if (_content == null || _content.transform.parent != transform)
            {
                if (Prefab != null)
                {
                    _content = Instantiate(Prefab, transform.position, Random.rotation, transform);
                }
            }
            if (_content == null)
            {
                return;
            }
            _content.transform.localPosition = _contentLocation;
            // Fixed local scale of 2 on each axis, relative to the container.
            _content.transform.localScale = new Vector3(2, 2, 2);
        }

        private void RemoveSeed()
        {
            if (_content != null)
            {
                Destroy(_content.gameObject);
            }
        }

        protected virtual void OnOpened() { }

        /// <summary>
        /// Explicit interface implementation that maps the interface's name to the Unity object
        /// name.
        /// </summary>
        string IStatefulLevelObject.name => base.name;
    }
}
