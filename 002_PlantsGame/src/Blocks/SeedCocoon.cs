/*
 * A seed container whose highlight is a pooled circle outline, taken when highlighted and returned
 * when not, placed at ContentLocation with a 0.75 radius. Opening it spawns pooled particles at
 * its position, which go back to the pool after 5.
 */
using Ixbelor.Utils;
using PlantsGame.Input;
using UnityEngine;

namespace PlantsGame.Blocks
{
    public class SeedCocoon : SeedContainer
    {
        private CircleOutline _outline;
        
        public override void SetHighlighted(bool value)
        {
            if (value)
            {
                // The null checks keep repeated highlight calls from taking a second outline or
                // returning one twice.
                if (_outline == null)
                {
                    _outline = Pools.CircleOutline.Get(transform);
                    _outline.Radius = 0.75f;
                    _outline.transform.localPosition = ContentLocation;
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

        protected override void OnOpened()
        {
            var particles = Pools.SeedCocoonParticles.Get();
            particles.transform.position = transform.position;
            Pools.SeedCocoonParticles.ReleaseAfter(particles, 5);
        }
    }
}
