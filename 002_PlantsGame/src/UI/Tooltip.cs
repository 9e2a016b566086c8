/*
 * Shows a single text tooltip under a target on the same canvas. Show switches it on, sets the
 * text and places it at the target's position in canvas-local space, moved down by half the
 * target's height. Hide only closes it for the target it currently shows.
 */
using TMPro;
using UnityEngine;

namespace PlantsGame.UI
{
    public class Tooltip : MonoBehaviour
    {
        private TMP_Text _label;
        private Canvas _canvas;
        private RectTransform _currentTarget;

        private void Awake()
        {
            _label = GetComponentInChildren<TMP_Text>();
            _canvas = GetComponentInParent<Canvas>();

            gameObject.SetActive(false);
        }

        public void Show(RectTransform target, string text)
        {
            gameObject.SetActive(true);
            _currentTarget = target;

            _label.text = text;

            // Casting to Vector2 drops z. A target at canvas-local (0, 100) with a sizeDelta
            // height of 40 places the tooltip at (0, 80).
            var pos = (Vector2)_canvas.transform.InverseTransformPoint(target.position);
            pos.y -= target.sizeDelta.y / 2;

            ((RectTransform)transform).localPosition = pos;

        }

        public void Hide(Transform target)
        {
            // A hide request from an earlier target does not close a tooltip now shown for a
            // different target.
            if (target == _currentTarget)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
