/*
 * A fruit that, when poked, hands itself to the nearest parent Plant and, while highlighted,
 * borrows a pooled circle outline sized from its capsule collider.
 */
using PlantsGame.Input;
using UnityEngine;

namespace PlantsGame.Plants
{
    public class EnergyFruit : InteractableItem
    {
        private CircleOutline _outline;
        private Renderer _renderer;

        /// <summary>
        /// Hidden fruit, or fruit scaled below 0.95 on x (for example 0.5), can't be hovered.
        /// </summary>
        public override bool CanHover => _renderer.enabled && transform.localScale.x >= 0.95f;

        private void Awake()
        {
            _renderer = GetComponent<Renderer>();
        }

        private void OnEnable()
        {
            RefreshAimAssistStatus();
        }

        private void OnDisable()
        {
            RefreshAimAssistStatus();
        }

        public void Collect()
        {
            Plant parentPlant = GetComponentInParent<Plant>();

            // If no parent has a Plant, collecting does nothing.
            if (parentPlant)
                parentPlant.CollectFruit(this);
        }

        #region InteractableItem
        public override void OnPoke()
        {
            Collect();
        }

        public override void SetHighlighted(bool value)
        {
            if (value)
            {
                // Repeated highlight calls keep the one outline already held.
                if (_outline == null)
                {
                    _outline = Pools.CircleOutline.Get(transform);
                    var capsule = GetComponent<CapsuleCollider>();
                    _outline.transform.localPosition = capsule.center;
                    // For example, a capsule height of 0.4 gives a radius of 0.2.
                    _outline.Radius = capsule.height * 0.5f;
                }
            }
            else if (_outline != null)
            {
                Pools.CircleOutline.Release(_outline);
                // The next highlight then takes a fresh outline from the pool.
                _outline = null;
            }
        }
        #endregion
    }
}
