/*
 * Mutable record of one pointer, touch or not: its id, its current purpose, press, current and
 * previous screen positions, the camera, the world point and collider it hit, and any interactable
 * or draggable target, with ToString formatting all this for logs.
 */
using UnityEngine;

namespace PlantsGame.Input
{
    public class PointerData
    {
        public enum PointerPurpose
        {
            None = 0,
            Drag,
            Pan,
            Hover,
            UI
        }

        /// <summary>
        /// Starts as None until something claims the pointer for a purpose.
        /// </summary>
        public PointerPurpose Purpose = PointerPurpose.None;

        private Vector2 _currentPosition;

        public int PointerId { get; set; }

        public bool IsTouch { get; set; }

        public Vector2 PressPosition { get; set; }

        public Vector2 CurrentPosition
        {
            get => _currentPosition;
            // Each assignment moves the old value into LastPosition, so CurrentPosition minus
            // LastPosition is the movement since the previous assignment; e.g. setting (10,0) then
            // (13,4) gives a step of (3,4).
            set
            {
                LastPosition = _currentPosition;
                _currentPosition = value;
            }
        }

        public Vector2 LastPosition { get; set; }

        public Camera Camera { get; set; }

        public IInteractable Interactable { get; set; }

        public IDraggable Draggable { get; set; }

        public Vector3 WorldPosition { get; set; }

        public Collider Collider { get; set; }

        public override string ToString()
        {
            return $"Pointer [{PointerId}] ({Purpose}) at {CurrentPosition} — Last {LastPosition} — Pressed {PressPosition}";
        }
    }
}
