/*
 * Drives an in-game move and rotate handle for a selected block. While idle it follows the block
 * and each frame ray-casts the pointer against a sphere around the gizmo to pick a hovered
 * operation and axis. A thin band around a ring selects rotation, a direction along a projected
 * axis selects translation, and the hovered axis is brightened in the materials. A pointer press
 * captures the starting pose and tells the input handler that the block is in use. While it is in
 * use, Update moves or rotates the gizmo and passes the new pose to the block; releasing the
 * pointer stops use and clears the hover.
 */
using System;
using FMODUnity;
using Ixbelor.Utils;
using PlantsGame.Input;
using PlantsGame.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Serialization;

namespace PlantsGame.Blocks
{
    public class TransformGizmo : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [FormerlySerializedAs("ColorX")] public Color AxisColorX = Color.red;
        [FormerlySerializedAs("ColorY")] public Color AxisColorY = Color.green;
        [FormerlySerializedAs("ColorZ")] public Color AxisColorZ = Color.blue;
        public Renderer TranslateGizmo;
        public Transform TranslateGizmoDepthClear;
        public Renderer RotateGizmo;

        private enum Operations
        {
            None,
            Translate,
            Rotate,
        }

        /// <summary>
        /// Set only by HoverOperation; a press applies whatever operation was hovered last.
        /// </summary>
        private Operations _operation = Operations.None;
        private Camera _camera;
        /// <summary>
        /// World-space axis of the hovered operation; zero when none.
        /// </summary>
        private Vector3 _transformAxis;
        private Vector3 _rotationInitialVector;
        private Quaternion _initialRotation;
        private Vector3 _initialPosition;
        /// <summary>
        /// Distance along the axis where the press landed, so dragging keeps that grab point under
        /// the pointer instead of snapping the center to it.
        /// </summary>
        private float _translateOffset;
        private Block _block;

        public bool HoveringOperation => _operation != Operations.None;

        private void Awake()
        {
            _camera = Camera.main;
        }

        private void OnEnable()
        {
            RuntimeManager.PlayOneShot(Configs.Sound.GizmoEngaged, Vector3.zero);
        }

        private void OnDisable()
        {
            RuntimeManager.PlayOneShot(Configs.Sound.GizmoDisengaged, Vector3.zero);
        }


        private static readonly int ColorR = Shader.PropertyToID("_ColorR");
        private static readonly int ColorG = Shader.PropertyToID("_ColorG");
        private static readonly int ColorB = Shader.PropertyToID("_ColorB");

        private void Update()
        {
            var transform = this.transform;
            var camToGizmo = _camera.transform.position - transform.position;
            var right = transform.right;
            var up = transform.up;
            var forward = transform.forward;
            // Each sign is +1 or -1, depending on which side of that axis the camera is on, and
            // mirrors the translate handles toward the camera; example: a camera behind the gizmo
            // along forward gives scaleZ of -1.
            var scaleX = Mathf.Sign(Vector3.Dot(right, camToGizmo));
            var scaleY = Mathf.Sign(Vector3.Dot(up, camToGizmo));
            var scaleZ = Mathf.Sign(Vector3.Dot(forward, camToGizmo));
            var axisScale = new Vector3(scaleX, scaleY, scaleZ);
            TranslateGizmo.transform.localScale = axisScale;
            TranslateGizmoDepthClear.localScale = axisScale;

            var mousePos = Mouse.current.position.ReadValue();
            var ray = _camera.ScreenPointToRay(mousePos);

            // While the block is in use, the hover state is frozen and only the chosen operation
            // is applied.
            if (_block && _block.Using)
            {
                var moved = false;
                switch (_operation)
                {
                    case Operations.Translate:
                        var translateRay = new Ray(_initialPosition, _transformAxis);
                        var dist = MathUtils.ClosestPointOnRay(translateRay, ray);
                        // Closest point to the pointer ray along the axis, minus the grab offset;
                        // example: pressing at 0.3 along the axis and dragging to 1.3 places the
                        // gizmo 1.0 from its start.
                        var newPosition = translateRay.GetPoint(dist - _translateOffset);
                        // Moves shorter than about 0.03 units (0.001 squared) are ignored and are
                        // not sent to the block.
                        if ((newPosition - transform.position).sqrMagnitude > 0.001f)
                        {
                            moved = true;
                            this.transform.position = newPosition;
                        }
                        break;
                    case Operations.Rotate:
                        var gizmoPosition = transform.position;
                        // When the ray is nearly parallel to the ring plane (absolute dot 0.2 or
                        // less), a camera-facing plane pulled toward the camera by the radius is
                        // used instead; StartTransform picks its plane the same way.
                        var rotationGizmoPlane = Mathf.Abs(Vector3.Dot(ray.direction, _transformAxis)) > 0.2f
                            ? new Plane(_transformAxis, transform.position)
                            : new Plane(ray.direction, this.transform.position - ray.direction * transform.localScale.x);
                        if (rotationGizmoPlane.Raycast(ray, out var ringPlaneDist))
                        {
                            var point = ray.GetPoint(ringPlaneDist);
                            Debug.DrawLine(_rotationInitialVector, gizmoPosition);
                            Debug.DrawRay(gizmoPosition, _transformAxis * 2);
                            Debug.DrawLine(point, gizmoPosition);
                            // The signed angle from the press point to the current point about the
                            // axis is applied to the rotation captured at the press, so it does
                            // not build up frame after frame.
                            var angle = Vector3.SignedAngle(_rotationInitialVector - gizmoPosition, point - gizmoPosition, _transformAxis);
                            if (Mathf.Abs(angle) > 0.5f)
                            {
                                moved = true;
                                this.transform.rotation = Quaternion.AngleAxis(angle, _transformAxis) * _initialRotation;
                            }
                        }
                        break;
                }

                if (moved)
                {
                    // The gizmo sits at the bounding-box center, so the block's own position is
                    // recovered by subtracting the rotated center offset.
                    _block.TransformGizmoUsed(
                        this.transform.position - (this.transform.rotation * _block.BoundingBox.center),
                        this.transform.rotation);
                }
            }
            else
            {
                if (_block)
                {
                    MoveGizmoToBlock();
                }
                //Hover sphere
                if (MathUtils.RaySphereIntersection(transform.position, transform.localScale.x, ray, out var sphereDist))
                {
                    var rotateMat = RotateGizmo.material;
                    var translateMat = TranslateGizmo.material;

                    //Reset colors
                    rotateMat.SetColor(ColorR, AxisColorX);
                    rotateMat.SetColor(ColorG, AxisColorY);
                    rotateMat.SetColor(ColorB, AxisColorZ);
                    translateMat.SetColor(ColorR, AxisColorX);
                    translateMat.SetColor(ColorG, AxisColorY);
                    translateMat.SetColor(ColorB, AxisColorZ);

                    // With a uniform scale equal to the radius, the local hit lies on a unit
                    // sphere, so each 0.2 band is a fifth of the radius; the up ring is tested
                    // first, so it wins where the rings cross.
                    var localHit = transform.InverseTransformPoint(ray.GetPoint(sphereDist));

                    //Hover
                    if (Mathf.Abs(localHit.y) < 0.2f)
                    {
                        //Top
                        HoverOperation(Operations.Rotate, up, AxisY);
                    }
                    else if (Mathf.Abs(localHit.x) < 0.2f)
                    {
                        //Latitude
                        HoverOperation(Operations.Rotate, right, AxisX);
                    }
                    else if (Mathf.Abs(localHit.z) < 0.2f)
                    {
                        //Longitude
                        HoverOperation(Operations.Rotate, forward, AxisZ);
                    }
                    else
                    {
                        // Away from the rings, the hit direction on a camera-facing plane is
                        // compared with each axis's projected direction, in x, y, z order; a dot
                        // above 0.8, within about 37 degrees, selects translation along that axis.
                        var gizmoPosition = transform.position;
                        var camFacingPlane = new Plane(camToGizmo, gizmoPosition);
                        camFacingPlane.Raycast(ray, out var camFacingPlaneDist);
                        var camFacingPlaneHitDir = (ray.GetPoint(camFacingPlaneDist) - gizmoPosition).normalized;
                        // axisScale flips each axis to the camera-facing side the handles were
                        // mirrored to.
                        var rightPlaneHit = Vector3.ProjectOnPlane(right * axisScale.x, camFacingPlane.normal).normalized;
                        if (Vector3.Dot(camFacingPlaneHitDir, rightPlaneHit) > 0.8f)
                        {
                            HoverOperation(Operations.Translate, right, AxisX);
                        }
                        else
                        {
                            var upPlaneHit = Vector3.ProjectOnPlane(up * axisScale.y, camFacingPlane.normal).normalized;
                            if (Vector3.Dot(camFacingPlaneHitDir, upPlaneHit) > 0.8f)
                            {
                                HoverOperation(Operations.Translate, up, AxisY);
                            }
                            else
                            {
                                var forwardPlaneHit = Vector3.ProjectOnPlane(forward * axisScale.z, camFacingPlane.normal).normalized;
                                if (Vector3.Dot(camFacingPlaneHitDir, forwardPlaneHit) > 0.8f)
                                {
                                    HoverOperation(Operations.Translate, forward, AxisZ);
                                }
                                else
                                {
                                    HoverOperation(Operations.None, Vector3.zero);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Not hovering the sphere
                    HoverOperation(Operations.None, Vector3.zero);
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // With no hovered operation, nothing starts.
            StartTransform(eventData.position);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Main.InputHandler.StopUse(_block);
            // The next press does nothing until Update finds a hover again.
            HoverOperation(Operations.None, Vector3.zero);
        }

        public void Attach(Block block)
        {
            _block = block;
            MoveGizmoToBlock();
            // Example: a bounding-box size of (2, 2, 1) gives half-extents (1, 1, 0.5) and a scale
            // of 1.5, so the sphere encloses the box.
            transform.localScale = Vector3.one * (_block.BoundingBox.size * 0.5f).magnitude;
        }

        public void Detach()
        {
            // After this, Update no longer follows a block but still tracks the hover.
            _block = null;
        }

        public void StartTransform(Vector2 mousePos)
        {
            switch (_operation)
            {
                case Operations.Translate:
                    _initialPosition = transform.position;
                    var rayT = _camera.ScreenPointToRay(mousePos);
                    var transformGizmoRay = new Ray(_initialPosition, _transformAxis);
                    // Records where along the axis the press landed, for use as the grab offset in
                    // Update.
                    _translateOffset = MathUtils.ClosestPointOnRay(transformGizmoRay, rayT);

                    if (_block != null)
                    {
                        Main.InputHandler.StartUse(_block);
                    }
                    break;
                case Operations.Rotate:
                    var rayR = _camera.ScreenPointToRay(mousePos);
                    var t = transform;
                    _initialRotation = t.rotation;
                    var rotationGizmoPlane = Mathf.Abs(Vector3.Dot(rayR.direction, _transformAxis)) > 0.2f
                        ? new Plane(_transformAxis, t.position)
                        : new Plane(rayR.direction, this.transform.position - rayR.direction * t.localScale.x);
                    // If the ray misses the plane, the previous initial vector is kept.
                    if (rotationGizmoPlane.Raycast(rayR, out var dist))
                    {
                        _rotationInitialVector = rayR.GetPoint(dist);
                    }

                    if (_block != null)
                    {
                        Main.InputHandler.StartUse(_block);
                    }
                    break;
            }
        }

        private void MoveGizmoToBlock()
        {
            // The bounding-box center in world space, the same offset that Update subtracts again.
            transform.position = _block.transform.TransformPoint(_block.BoundingBox.center);
            transform.rotation = _block.transform.rotation;
        }

        private void HoverOperation(Operations operation, Vector3 worldTransformAxis, int axis = AxisNone)
        {
            switch (operation)
            {
                case Operations.None:
                    SetColors(RotateGizmo.material);
                    SetColors(TranslateGizmo.material);
                    break;
                case Operations.Translate:
                    SetColors(TranslateGizmo.material, axis);
                    SetColors(RotateGizmo.material);
                    break;
                case Operations.Rotate:
                    SetColors(RotateGizmo.material, axis);
                    SetColors(TranslateGizmo.material);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
            }
            // Stored after the colors, so a throwing default branch leaves the axis and operation
            // unchanged.
            _transformAxis = worldTransformAxis;
            _operation = operation;
        }

        private void SetColors(Material gizmoMaterial, int axis = AxisNone)
        {
            // Only the hovered axis is brightened; AxisNone resets all three colors.
            gizmoMaterial.SetColor(ColorR, axis == AxisX ? Highlight(AxisColorX) : AxisColorX);
            gizmoMaterial.SetColor(ColorG, axis == AxisY ? Highlight(AxisColorY) : AxisColorY);
            gizmoMaterial.SetColor(ColorB, axis == AxisZ ? Highlight(AxisColorZ) : AxisColorZ);
        }

        private static Color Highlight(Color color)
            => new(color.r + 0.2f, color.g + 0.2f, color.b + 0.2f, color.a);

        /// <summary>
        /// The X, Y and Z indices pair with the R, G and B shader color slots.
        /// </summary>
        private const int AxisNone = -1;
        private const int AxisX = 0;
        private const int AxisY = 1;
        private const int AxisZ = 2;
    }
}
