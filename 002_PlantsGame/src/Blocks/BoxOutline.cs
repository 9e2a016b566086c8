using UnityEngine;
using Shapes;

namespace PlantsGame.Blocks
{
    public class BoxOutline : MonoBehaviour
    {
        private Line[] _lines;

        private void Awake()
        {
            _lines = GetComponentsInChildren<Line>();
        }

        public void SetColor(Color value)
        {
            foreach (var l in _lines)
            {
                l.Color = value;
            }
        }

        public void ResetColor()
        {
            SetColor(Color.white);
        }

        public void SetSize(Vector3 center, Vector3 size)
        {
            // With center 0 and size 1, the corners span from -0.5625 to 0.5625 on each axis.
            var offset = (Vector3.one / 16);
            var halfSize = size * 0.5f;
            var start = center - halfSize - offset;
            var end = center + halfSize + offset;
            
            // The outline's own scale is reset so the corner values act as plain local
            // coordinates.
            transform.localScale = Vector3.one;
            
            var p1 = new Vector3(start.x, start.y, start.z);
            var p2 = new Vector3(start.x, start.y, end.z);
            var p3 = new Vector3(start.x, end.y, start.z);
            var p4 = new Vector3(start.x, end.y, end.z);
            var p5 = new Vector3(end.x, start.y, start.z);
            var p6 = new Vector3(end.x, start.y, end.z);
            var p7 = new Vector3(end.x, end.y, start.z);
            var p8 = new Vector3(end.x, end.y, end.z);
            
            Set(_lines[0],  p1, p2);
            Set(_lines[1],  p3, p4);
            Set(_lines[2],  p5, p6);
            Set(_lines[3],  p7, p8);
            
            Set(_lines[4],  p1, p3);
            Set(_lines[5],  p2, p4);
            Set(_lines[6],  p5, p7);
            Set(_lines[7],  p6, p8);
            
            Set(_lines[8],  p1, p5);
            Set(_lines[9],  p2, p6);
            Set(_lines[10], p3, p7);
            Set(_lines[11], p4, p8);
        }

        private void Set(Line line, Vector3 start, Vector3 end)
        {
            line.Start = start;
            line.End = end;
            var scale = transform.lossyScale;
            // Dividing by the x-axis world scale keeps the drawn thickness close to the configured
            // value when a parent is scaled.
            line.Thickness = Configs.Game.BlockOutlineThickness / scale.x;
            var lineTransform = line.transform;
            // Each line's transform is zeroed so its endpoints are measured from the outline's
            // origin.
            lineTransform.localPosition = Vector3.zero;
            lineTransform.localRotation = Quaternion.identity;
        }
    }
}
