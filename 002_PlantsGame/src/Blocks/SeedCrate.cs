/*
 * A seed container shown as a crate. It draws a pooled box outline while highlighted and, on
 * opening, spawns steam particles and scatters debris blocks into the level. Each debris block
 * comes from a template block under _debris. It is instantiated into the level container at the
 * template's pose and pushed away from the crate's collider center.
 */
using PlantsGame.Levels;
using UnityEngine;

namespace PlantsGame.Blocks
{
    public class SeedCrate : SeedContainer
    {
        [SerializeField] private Transform _debris;
        [SerializeField] private float _debrisForce;
        private BoxOutline _outline;

        public override void Awake()
        {
            base.Awake();
        }

        public override void SetHighlighted(bool value)
        {
            if (value)
            {
                // The outline is taken from the pool once and given back on unhighlight, so
                // repeated true calls take no more outlines.
                if (_outline == null)
                {
                    _outline = Pools.BoxOutline.Get(transform);
                    _outline.SetSize(new Vector3(0, 0.5f, 0), Vector3.one);
                }
            }
            else if (_outline != null)
            {
                Pools.BoxOutline.Release(_outline);
                _outline = null;
            }
        }

        protected override void OnOpened()
        {
            var steamParticles = Pools.SeedCrateSteamParticles.Get();
            steamParticles.transform.position = transform.position;
            // The particles return to the pool after 10 seconds.
            Pools.SeedCrateSteamParticles.ReleaseAfter(steamParticles, 10f);

            if (_debris != null)
            {
                CreateDebris();
            }
        }

        private void CreateDebris()
        {
            if (_debris != null)
            {
                var collider = GetComponent<BoxCollider>();
                var center = transform.TransformPoint(collider.center);

                foreach (var blockInDebris in _debris.GetComponentsInChildren<Block>())
                {
                    var blockInLevel = blockInDebris.Template.GetRuntimeInstance(
                        blockInDebris.transform.position,
                        blockInDebris.transform.rotation,
                        LevelContainer.transform);

                    // A unit direction from the crate center toward the block's bounding-box
                    // center, plus a random offset of length 0.5; the sum is not renormalized, so
                    // its length ranges from 0.5 to 1.5 before _debrisForce scales it.
                    var impulse = (blockInLevel.transform.TransformPoint(blockInLevel.BoundingBox.center) - center).normalized;
                    impulse += 0.5f * Random.onUnitSphere;

                    if (blockInLevel.TryGetComponent(out Rigidbody rb))
                    {
                        rb.AddForce(impulse * _debrisForce, ForceMode.Impulse);
                        rb.AddTorque(Random.onUnitSphere, ForceMode.Impulse);
                    }

                    // Blocks without a Rigidbody are still added to the level, just not pushed.
                    LevelContainer.AddBlock(blockInLevel);
                }
        }
        }
    }
}
