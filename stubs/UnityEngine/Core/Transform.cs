// Stand-in for Unity's Transform and RectTransform (UnityEngine): hierarchy, local/world conversion; RectTransform holds values.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Only the local position, rotation and scale are stored; position, rotation, eulerAngles, the
    /// direction vectors, lossyScale and both matrices are recomputed on each read by walking
    /// m_Parent up to the root, and each world setter converts its value back into the parent's
    /// space. Re-parenting goes through SetParentInternal, which takes the object out of the old
    /// parent's m_Children or its scene's root list and adds it to the new one. It then passes the
    /// new parent's scene to SceneData.SetSceneRecursive and, with worldPositionStays, restores the
    /// world pose saved beforehand; SetParent then calls Engine.Refresh. Sibling order is the order
    /// of m_Children, or of the scene root list for a parentless object.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = new Vector3(1f, 1f, 1f);
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform() { }

        #region Hierarchy

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];
        public IEnumerator GetEnumerator() => new ChildEnumerator(this);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            SetParentInternal(parent, worldPositionStays);
            Engine.Refresh(gameObject);
        }

        /// <summary>Re-parents without messages; the object joins the new parent's scene.</summary>
        internal void SetParentInternal(Transform newParent, bool worldPositionStays)
        {
            if (newParent == m_Parent) return;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            GameObject go = gameObject;
            if (m_Parent != null) m_Parent.m_Children.Remove(this);
            else go.m_Scene?.m_Roots.Remove(go);
            m_Parent = newParent;
            if (newParent != null)
            {
                newParent.m_Children.Add(this);
                SceneData.SetSceneRecursive(go, newParent.gameObject.m_Scene);
            }
            else
            {
                go.m_Scene?.m_Roots.Add(go);
            }
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = newParent != null ? newParent.lossyScale : new Vector3(1f, 1f, 1f);
                m_LocalScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        List<Transform> Siblings()
        {
            if (m_Parent != null) return m_Parent.m_Children;
            return null;
        }

        List<GameObject> Roots() => gameObject.m_Scene?.m_Roots;

        public int GetSiblingIndex() => Siblings()?.IndexOf(this) ?? Roots()?.IndexOf(gameObject) ?? 0;

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings();
            if (siblings != null) Move(siblings, this, index);
            else if (Roots() is List<GameObject> roots) Move(roots, gameObject, index);
        }

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(System.Math.Clamp(index, 0, list.Count), item);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent) return true;
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_Children.ToArray()) child.SetParent(null, true);
        }

        /// <summary>A direct child by name, or a path "a/b/c" of child names; inactive ones included.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in t.m_Children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        sealed class ChildEnumerator : IEnumerator
        {
            readonly Transform _outer;
            int _index = -1;
            public ChildEnumerator(Transform outer) { _outer = outer; }
            public object Current => _outer.GetChild(_index);
            public bool MoveNext() => ++_index < _outer.childCount;
            public void Reset() => _index = -1;
        }

        #endregion

        #region Local and world values

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set => m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set => m_LocalRotation = value;
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set => m_LocalScale = value;
        }

        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => m_LocalRotation = Quaternion.Euler(value);
        }

        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition;
            set => m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>Product of the local scales up the chain (ignores skew, like Unity's approximation).</summary>
        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = m_LocalScale;
                for (Transform t = m_Parent; t != null; t = t.m_Parent)
                {
                    s = new Vector3(s.x * t.m_LocalScale.x, s.y * t.m_LocalScale.y, s.z * t.m_LocalScale.z);
                }
                return s;
            }
        }

        public Vector3 forward
        {
            get => rotation * new Vector3(0f, 0f, 1f);
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        Matrix4x4 LocalMatrix => Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);

        public Matrix4x4 localToWorldMatrix => m_Parent != null ? m_Parent.localToWorldMatrix * LocalMatrix : LocalMatrix;
        public Matrix4x4 worldToLocalMatrix => Matrix4x4.Inverse(localToWorldMatrix);

        #endregion

        #region Conversions

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 v = m_LocalRotation * Scale(m_LocalScale, position) + m_LocalPosition;
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }

        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent != null ? m_Parent.InverseTransformPoint(position) : position;
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public Vector3 TransformVector(Vector3 vector)
        {
            Vector3 v = m_LocalRotation * Scale(m_LocalScale, vector);
            return m_Parent != null ? m_Parent.TransformVector(v) : v;
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 p = m_Parent != null ? m_Parent.InverseTransformVector(vector) : vector;
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * p;
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        #endregion

        #region Movement

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);

        public void Translate(Vector3 translation, Space relativeTo)
        {
            position = relativeTo == Space.World ? position + translation : position + TransformDirection(translation);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) m_LocalRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public void LookAt(Transform target) => LookAt(target.position, new Vector3(0f, 1f, 0f));
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, new Vector3(0f, 1f, 0f));

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 d = worldPosition - position;
            if (d.x != 0f || d.y != 0f || d.z != 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        #endregion
    }

    /// <summary>
    /// Value holder for UI layout: anchors, pivot, anchoredPosition and sizeDelta are stored; rect comes from
    /// sizeDelta (plus the anchor span of a RectTransform parent). No layout engine; anchoredPosition is
    /// independent of localPosition.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDelta;
                if (m_Parent is RectTransform p)
                {
                    Rect pr = p.rect;
                    size = new Vector2(size.x + (anchorMax.x - anchorMin.x) * pr.width, size.y + (anchorMax.y - anchorMin.y) * pr.height);
                }
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                Vector2 d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * (1f - pivot.x), anchoredPosition.y + d.y * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                Vector2 d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * pivot.x, anchoredPosition.y + d.y * pivot.y);
            }
        }
    }
}
