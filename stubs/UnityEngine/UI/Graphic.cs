// Stand-in for Unity's UI graphics (UnityEngine.UI): Graphic, MaskableGraphic, Image and RawImage hold values
// (nothing is drawn); VertexHelper only collects what a mesh-building override gives it.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;

        public static UIVertex simpleVert = new UIVertex { color = Color.white };
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        private readonly List<UIVertex> _verts = new List<UIVertex>();
        private readonly List<int> _indices = new List<int>();

        public int currentVertCount => _verts.Count;

        public void Clear()
        {
            _verts.Clear();
            _indices.Clear();
        }

        public void AddVert(UIVertex v) => _verts.Add(v);

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private bool _raycastTarget = true;

        public virtual Color color
        {
            get => _color;
            set
            {
                _color = value;
                SetVerticesDirty();
            }
        }

        /// <summary>Whether the host's pointer picking can hit this graphic.</summary>
        public virtual bool raycastTarget
        {
            get => _raycastTarget;
            set => _raycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>
        /// Gives the rect unchanged; Unity also snaps it to whole pixels on a pixel-perfect canvas.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform != null ? rectTransform.rect : default;

        /// <summary>Nothing is drawn headless, so the dirty marks and the mesh hook are never acted on.</summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        /// <summary>
        /// Here the mesh is only cleared, whereas Unity's Graphic fills a quad from the
        /// pixel-adjusted rect in the graphic's color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture _texture;
        [SerializeField] private Rect _uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get => _texture;
            set => _texture = value;
        }

        public Rect uvRect
        {
            get => _uvRect;
            set => _uvRect = value;
        }
    }
}
