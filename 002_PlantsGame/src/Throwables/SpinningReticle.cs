/*
 * Animates the aiming marker shown where a throw would land. Each frame, Update moves the marker
 * to TargetPosition facing TargetNormal. It snaps across large jumps and eases otherwise, and it
 * spins the pointer children around the marker with a wobble. Show places the marker and pops it
 * in with a scale tween. Hide shrinks it, then deactivates it and returns it to a given pool.
 * Color tints one material shared by all child renderers, plus its emission and any child light.
 */
using DG.Tweening;
using Ixbelor.Utils;
using static PlantsGame.Pools;
using UnityEngine;

namespace PlantsGame.Throwables
{
    public class SpinningReticle : MonoBehaviour
    {
        [SerializeField]
        private float PointerWobbleSpeed = .2f;

        [SerializeField]
        private float PointerWobbleAmplitude = .4f;

        [SerializeField]
        private float PointerRotateSpeed = 180f;

        [SerializeField]
        private Transform[] Pointers;

        [SerializeField, HideInInspector]
        private Color _color;

        private Material _material;

        public Vector3 TargetPosition { get; set; }
        public Vector3 TargetNormal { get; set; }
        public Color Color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    Renderer[] renderers = GetComponentsInChildren<Renderer>();

                    if (_material == null)
                    {
                        // In play mode Renderer.material gives an instance, so tinting leaves the
                        // asset untouched; outside play mode sharedMaterial is used, since asking
                        // for material there creates a copy.
                        _material = Application.isPlaying ? renderers[0].material : renderers[0].sharedMaterial;
                    }
                    _material.color = _color;
                    // Emission takes 30% of the tint and the light 130%; white gives 0.3 grey
                    // emission.
                    _material.SetColor(EmissionColor, _color * 0.3f);

                    foreach (Renderer r in renderers)
                    {
                        if (Application.isPlaying)
                        {
                            // Every renderer gets the same material, so one assignment tints them
                            // all.
                            r.material = _material;
                        }
                        else
                        {
                            r.sharedMaterial = _material;
                        }
                    }

                    if (GameObjectUtils.TryGetComponentInChildren(this, out Light light))
                    {
                        light.color = _color * 1.3f;
                    }
                }
            }
        }

        /* PRIVATE METHODS ***********************************************************************/
        private void Update()
        {
            // A zero normal has no direction to look along, so until a target is set the marker
            // keeps its pose while the pointers still spin.
            if (TargetNormal.sqrMagnitude > .001)
            {
                Transform t = transform;

                // Since targetPosition continuously updates, if we lerp, sprite will lag behind
                // Only lerp when target position changes relatively slowly and we're still close,
                // to prevent annoying effect of sprite lagging behind
                if (Vector3.Distance(TargetPosition, transform.position) > 2f)
                {
                    t.position = TargetPosition;
                    t.rotation = Quaternion.LookRotation(TargetNormal);
                }
                else
                {
                    // Each frame closes 30% of the remaining gap, so this easing depends on frame
                    // rate.
                    t.position = Vector3.LerpUnclamped(t.position, TargetPosition, 0.3f);
                    t.rotation = Quaternion.LerpUnclamped(t.rotation, Quaternion.LookRotation(TargetNormal), 0.3f);
                }
            }

            float time = Time.time;
            float wobble = Mathf.Sin(time * PointerWobbleSpeed) * PointerWobbleAmplitude;
            float pointerZ = Pointers[0].localPosition.z;
            for (int i = 0; i < Pointers.Length; i++)
            {
                Transform pointer = Pointers[i];
                // Pointer i is turned i × 90 degrees plus 180 degrees per second by default, so
                // four pointers sit at right angles and the group turns once every 2 seconds. Each
                // keeps the first pointer's depth and moves out along its own x by the wobble,
                // which with the defaults swings ±0.4 over about 31 seconds.
                float angleZ = i * 90 + time * PointerRotateSpeed;
                Quaternion rotation = Quaternion.Euler(0f, 0f, angleZ);
                Vector3 pos = rotation * new Vector3(wobble, 0f, pointerZ);
                pointer.localPosition = pos;
                pointer.localRotation = rotation;
            }
        }

        /* METHODS *******************************************************************************/
        public void Show(Vector3 position, Vector3 normal)
        {
            Transform t = transform;
            t.position = position;
            t.rotation = Quaternion.LookRotation(normal);
            Pop();
        }

        public void Pop()
        {
            // An earlier pop or hide tween is killed, so a pending hide cannot deactivate or
            // release the reticle shown again.
            transform.DOKill();
            // Starts at 20% size and grows to full over 0.25 seconds.
            transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            transform.DOScale(1f, 0.25f).SetEase(Ease.OutCubic);
        }

        public void Hide(GameObjectPool<SpinningReticle> releaseToPool = null)
        {
            // Deactivates and returns to the pool only after the shrink tween finishes; an earlier
            // tween is killed, so a repeated hide releases the reticle once.
            transform.DOKill();
            transform.DOScale(0.75f, 0.15f).OnComplete(() =>
            {
                gameObject.SetActive(false);
                releaseToPool?.Release(this);
            });
        }

        /// <summary>
        /// The shader property ID is looked up once and reused for SetColor.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    }
}
