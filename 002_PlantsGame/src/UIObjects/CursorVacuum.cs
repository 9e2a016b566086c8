/*
 * A cursor tool that collects energy fruit under the cursor while in use. Grabbing starts dust
 * particles and releasing stops them; starting use fades in the suction effect and enables the
 * particle attractor, and stopping use reverses both.
 */
using DG.Tweening;
using PlantsGame.Input;
using PlantsGame.Plants;
using UnityEngine;

namespace PlantsGame.UIObjects
{
    public class CursorVacuum : CursorTool
    {
        [SerializeField] private Renderer SuckFXRenderer;
        [SerializeField] private ParticleSystem DustParticles;
        [SerializeField] private ParticleSystemForceField _dustParticleAttractor = null!;

        protected override void Awake()
        {
            base.Awake();
            // A zero-duration fade makes the suction effect invisible at once.
            SuckFXRenderer.material.DOFade(0f, 0f);
            DustParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            _dustParticleAttractor.gameObject.SetActive(false);
        }
        
        public override CursorHoldMode OnGrab()
        {
            DustParticles.Play();
            return base.OnGrab();
        }
        
        public override void OnRelease()
        {
            DustParticles.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            base.OnRelease();
        }

        public override void OnStartUse()
        {
            base.OnStartUse();
            SuckFXRenderer.material.DOFade(1f, 0.5f);
            _dustParticleAttractor.gameObject.SetActive(true);
        }

        public override void OnStopUse()
        {
            base.OnStopUse();
            SuckFXRenderer.material.DOFade(0f, 0.5f);
            _dustParticleAttractor.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Shared by every vacuum; with four slots, at most four hits per cast are collected.
        /// </summary>
        static readonly RaycastHit[] RaycastHitCache = new RaycastHit[4];

        public override void OnUse(Vector2 screenPos)
        {
            var ray = WorldCamera.ScreenPointToRay(screenPos);
            // Sweeps a sphere of radius 1.5 along the camera ray for up to 100 units, on the fruit
            // layer only.
            var count = Physics.SphereCastNonAlloc(ray, 1.5f, RaycastHitCache, 100f, LayerMasks.Fruit);
            for (var i = 0; i < count; i++)
            {
                // Hits without an EnergyFruit component are skipped.
                if (RaycastHitCache[i].collider.TryGetComponent<EnergyFruit>(out var fruit))
                {
                    fruit.Collect();
                }
            }
            // jiggly intensifies when holding
            var scale = Mathf.Sin(Time.time * 9f) * 0.02f + 1f;
            // The scale swings between 0.98 and 1.02.
            _body.transform.localScale = new Vector3(scale, scale, scale);
        }
    }
}
