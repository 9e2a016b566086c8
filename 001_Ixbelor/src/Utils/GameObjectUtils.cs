using System.Collections.Generic;
using UnityEngine;

namespace Ixbelor.Utils
{
    /// <summary>
    /// Hierarchy and component helpers; most also work as extension methods.
    /// </summary>
    public static class GameObjectUtils
    {
        public static bool TryGetComponentInChildren<T>(Component self, out T result) where T : Component
        {
            result = self.GetComponentInChildren<T>();
            return result != null;
        }

        public static bool TryGetComponentInParent<T>(this Component self, out T result)
        {
            result = self.GetComponentInParent<T>();
            return result != null;
        }

        /// <summary>
        /// True when gameObject is this transform's object or lies anywhere below it.
        /// </summary>
        public static bool IsAncestorOf(this Transform self, GameObject gameObject)
        {
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                if (t == self) return true;
            }

            return false;
        }

        /// <summary>
        /// Components in hierarchy order: depth first, children in sibling order. Without
        /// includeInactive, inactive objects and everything below them are left out.
        /// </summary>
        public static IEnumerable<T> GetComponentsInChildrenSorted<T>(this Transform self, bool includeInactive)
        {
            if (!includeInactive && !self.gameObject.activeSelf) yield break;
            if (self.TryGetComponent(out T component)) yield return component;
            for (var i = 0; i < self.childCount; i++)
            {
                foreach (var child in self.GetChild(i).GetComponentsInChildrenSorted<T>(includeInactive))
                    yield return child;
            }
        }

        /// <summary>
        /// The hierarchy path, for example "Level/Container/Block", which tells apart objects
        /// that share a name.
        /// </summary>
        public static string NameUnique(this Component self)
        {
            var path = self.name;
            for (var t = self.transform.parent; t != null; t = t.parent)
                path = t.name + "/" + path;
            return path;
        }

        public static void DestroyAllChildren(this Transform self)
        {
            for (var i = self.childCount - 1; i >= 0; i--)
                Object.Destroy(self.GetChild(i).gameObject);
        }
    }
}
