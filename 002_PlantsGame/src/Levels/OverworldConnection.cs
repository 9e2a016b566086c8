/*
 * Draws the line between two overworld nodes and restyles it as the overworld's UI alpha and zoom
 * change. SetBetween places the line ends, and the refresh methods read the overworld's shared
 * values through Main.Overworld.
 */
using Shapes;
using UnityEngine;

namespace PlantsGame.Levels {
    public class OverworldConnection : MonoBehaviour {
        [SerializeField]
        private Line _line;
        [SerializeField]
        private OverworldNode _from;
        [SerializeField]
        private OverworldNode _to;

        /// <summary>
        /// The base colour has 30% alpha; the overview colour is fully opaque.
        /// </summary>
        private static Color NormalColor = new(1, 1, 1, 0.3f);
        private static Color OverviewColor = new(1, 1, 1, 1);
        
        public void RefreshUIAlpha() {
            var color = NormalColor;
            color.a *= Main.Overworld.GlobalUIAlpha;
            _line.Color = color;
        }
        
        public void RefreshZoomLevel() {
            var t = Main.Overworld.ZoomLevelControl;
            // Because of t - 1, the line only changes between zoom control 1 and 2: thickness goes
            // from 0.75 to 0.3 and the colour becomes opaque. Both lerps clamp, so below 1 the
            // line stays normal.
            _line.Thickness = Mathf.Lerp(0.75f, 0.3f, t - 1);
            _line.Color = Color.Lerp(NormalColor, OverviewColor, t - 1);
        }
        
        public OverworldNode Other(OverworldNode node) {
            // Any node other than _from returns _from.
            return node == _from ? _to : _from;
        }

        public void SetBetween(OverworldNode from, OverworldNode to) {
            name = "conn " + from.LevelInfo.DisplayCode + " --> " + to.LevelInfo.DisplayCode;
            _from = from;
            _to = to;
            _line.transform.localPosition = Vector3.zero;
            var start = transform.position;
            var end = to.transform.position;
            var direction = (end - start).normalized;
            // Each end is pulled back from its node by 1.1 times the outline radius plus 4 (15
            // units for a radius of 10), so the line stops outside the outlines. The start is
            // measured from this object's own position.
            _line.Start = _line.transform.InverseTransformPoint(start + direction * (from.OutlineRadius * 1.1f + 4f));
            _line.End = _line.transform.InverseTransformPoint(end - direction * (to.OutlineRadius * 1.1f + 4f));
        }
    }
}
