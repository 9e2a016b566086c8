/*
 * A cursor tool that cuts plant branches where its ray hits while in use. Starting use plays smoke
 * and scrolls the chain shader; each OnUse pulses the body scale, raycasts from the world camera,
 * and either removes the hit plant branch or shows sparks on other hits; stopping use halts the
 * effects and the chain.
 */
using PlantsGame.Plants;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.UIObjects
{
    public class CursorChainsaw : CursorTool
    {
        /// <summary>
        /// Shader property ID looked up once and reused for every chain-speed change.
        /// </summary>
        private static readonly int Speed = Shader.PropertyToID("_Speed");
        [SerializeField] private ParticleSystem Sparks;
        [SerializeField] private ParticleSystem Smoke;
        [SerializeField] private Renderer Chain;

        protected override void Awake()
        {
            base.Awake();
            // Emitters are stopped at start so effects appear only while the tool is used.
            Sparks.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            Smoke.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            Chain.material.SetFloat(Speed, 0);
        }

        public override void OnStartUse()
        {
            base.OnStartUse();
            Smoke.Play();
            Chain.material.SetFloat(Speed, -5);
        }

        public override void OnStopUse()
        {
            base.OnStopUse();
            Sparks.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            Smoke.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            Chain.material.SetFloat(Speed, 0);
        }

        public override void OnUse(Vector2 screenPos)
        {
            var t = Time.time * 8f;
            // t % 1 runs from 0 to 1 eight times a second, so the scale goes from 1.05 at 0 down
            // to 1.0 at 0.5 and back up.
            var scale = 1 + 0.1f * Mathf.Abs(t % 1 - 0.5f);
            _body.transform.localScale = new Vector3(scale, scale, scale);

            // Casts up to 200 units against the plant and block layers only.
            if (Physics.Raycast(WorldCamera.ScreenPointToRay(screenPos),
                    out var hit,
                    200f,
                    LayerMasks.Plants | LayerMasks.Blocks))
            {
                var plant = hit.collider.GetComponentInParent<Plant>();

                // A hit with a Plant among its parents counts as a cut; sparks are stopped since
                // they only show on other surfaces.
                if (plant)
                {
                    if (Sparks.isPlaying)
                    {
                        Sparks.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                    if (Main.Game.InSandboxMode)
                    {
                        // Sandbox mode passes false to RemoveBranch and zeroes the plant's energy
                        // after the cut.
                        plant.RemoveBranch(hit.collider.gameObject, false);
                        plant.SetEnergy(0);  // Don't eat seeds in sandbox mode
                    }
                    else
                    {
                        plant.RemoveBranch(hit.collider.gameObject, true);
                    }
                }
                else
                {
                    // Sparks move to the hit point and face along the surface normal; Play is
                    // called only when not already playing, so emission isn't restarted every
                    // frame.
                    Sparks.transform.position = hit.point;
                    Sparks.transform.rotation = Quaternion.LookRotation(hit.normal);
                    if (!Sparks.isPlaying)
                    {
                        Sparks.Play();
                    }
                }
            }
            else
            {
                if (Sparks.isPlaying)
                {
                    Sparks.Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }
    }
}
