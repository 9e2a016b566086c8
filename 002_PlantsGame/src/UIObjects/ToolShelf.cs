/*
 * Holds the vacuum and chainsaw cursor tools and exposes visibility through IVisibilityToggle. All
 * visibility members forward to a FloatingOnScreen component on the same object.
 */
using UnityEngine;

namespace PlantsGame.UIObjects
{
    public class ToolShelf : MonoBehaviour, IVisibilityToggle
    {
        [SerializeField] private CursorVacuum _vacuum;
        [SerializeField] private CursorChainsaw _chainsaw;
        
        private FloatingOnScreen _floater;
        
        public bool TemporarilyHidden
        {
            get => _floater.TemporarilyHidden;
            set => _floater.TemporarilyHidden = value;
        }
        public bool Visible => _floater.Visible;
        public CursorVacuum Vacuum => _vacuum;
        public CursorChainsaw Chainsaw => _chainsaw;

        private void Awake()
        {
            // The visibility members dereference _floater, so they work only after Awake has run.
            _floater = GetComponent<FloatingOnScreen>();
        }

        public void SetVisible(bool value, bool instant = false)
        {
            _floater.SetVisible(value, instant);
        }
    }
}
