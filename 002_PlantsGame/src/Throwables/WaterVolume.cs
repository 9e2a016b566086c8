/*
 * Drives a fill shader on this object's renderer so that the liquid inside tilts and sloshes as
 * the object moves. Update simulates a unit direction vector that is pushed against the object's
 * motion and pulled downward. SetMaterialProps then sends that direction and the fill height to
 * the renderer's material whose name contains "Fill". Setting FillLevel or EdgeThicknessRelative
 * pushes the values to the material immediately, and TweenFillLevel animates FillLevel with
 * DOTween.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace PlantsGame.Throwables
{
    public class WaterVolume : MonoBehaviour
    {
        [SerializeField]
        [HideInInspector]
        private float _fillLevel = 0;
        public float FillLevel
        {
            get { return _fillLevel; }
            set
            {
                _fillLevel = value;
                SetMaterialProps();
            }
        }

        [SerializeField]
        private float _fillExtents = 1;

        private Vector3 _lastPosition;

        private static readonly int SurfaceNormal = Shader.PropertyToID("_SurfaceNormal");
        private static readonly int EdgeThickness = Shader.PropertyToID("_EdgeThickness");

        private Vector3 _waterVolumeVelocity;
        [SerializeField]
        [HideInInspector]
        private float _edgeThicknessRelative = .12f;
        private Vector3 _waterVolumePosition = Vector3.down;
        private Material _fillMaterial;

        /// <summary>
        /// In play mode, renderer.materials returns per-object copies, so one object's water does
        /// not change others sharing the material; in edit mode the shared materials are used.
        /// First throws if no material name contains "Fill".
        /// </summary>
        private Material FillMaterial
        {
            get
            {
                if (_fillMaterial)
                {
                    return _fillMaterial;
                }
                
                var renderer = GetComponent<Renderer>();
                var materials = Application.isPlaying 
                    ? renderer.materials
                    : renderer.sharedMaterials;
                _fillMaterial = materials.First(m => m.name.Contains("Fill"));
                return _fillMaterial;
            }
        }
        
        public float EdgeThicknessRelative
        {
            get { return _edgeThicknessRelative; }
            set
            {
                _edgeThicknessRelative = value;
                SetMaterialProps();
            }
        }
        
        private void OnEnable()
        {
            _lastPosition = transform.position;
            // Restarting straight down means the surface is level again after the object is
            // re-enabled.
            _waterVolumePosition = Vector3.down;

            SetMaterialProps();
        }
        
        private void Update()
        {
            var position = transform.position;
            var localMovement = position - _lastPosition;
            _lastPosition = position;

            // Movement along x also feeds into z, e.g. a step of 1 along x adds 0.3 to z.
            localMovement.z += localMovement.x * .3f;
            
            // The velocity is pushed against the movement, pulled down at a per-second rate scaled
            // by frame time, and damped by 0.1% each frame.
            _waterVolumeVelocity -= localMovement * .1f;
            _waterVolumeVelocity.y -= .6f * Time.deltaTime;
            _waterVolumeVelocity *= .999f;

            var previousWaterVolumePosition = _waterVolumePosition;
            // Normalizing keeps the direction on the unit sphere. The velocity is then re-derived
            // as the step actually taken, which drops any outward push.
            _waterVolumePosition = (_waterVolumePosition + _waterVolumeVelocity).normalized;
            _waterVolumeVelocity = _waterVolumePosition - previousWaterVolumePosition;

            SetMaterialProps();
        }

        private void SetMaterialProps()
        {
            float scaleX = transform.lossyScale.x;

            Vector4 n = -_waterVolumePosition;
            // The plane normal points away from the water direction, and w holds the plane offset.
            // Fill level 0 gives -_fillExtents, 0.5 gives 0 and 1 gives +_fillExtents, scaled by
            // the x scale. The lerp is unclamped, so levels outside 0 to 1 go past the extents.
            n.w = Mathf.LerpUnclamped(-_fillExtents, _fillExtents, _fillLevel) * scaleX;
            
            FillMaterial.SetVector(SurfaceNormal, n);
            // The edge thickness scales with the extents and the x scale, e.g. 0.12 * 1 * 2 =
            // 0.24.
            FillMaterial.SetFloat(EdgeThickness, EdgeThicknessRelative * _fillExtents * scaleX);
        }

        public void TweenFillLevel(float fillLevel)
        {
            // Kills tweens targeting this component, so an earlier fill tween stops; the tween
            // below is given this as target for that.
            DOTween.Kill(this);
            // Runs from the current fill level to the target over 0.1 seconds through the
            // FillLevel setter, so each tween step updates the material.
            DOTween.To(
                () => this.FillLevel,
                (f) => this.FillLevel = f,
                fillLevel,
                0.1f
            ).SetTarget(this);
        }
    }
}
