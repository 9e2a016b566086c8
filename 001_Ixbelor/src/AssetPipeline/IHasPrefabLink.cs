/*
 * A contract for objects that hold a settable reference to a prefab GameObject.
 */
namespace Ixbelor.AssetPipeline
{
    using UnityEngine;

    public interface IHasPrefabLink
    {
        GameObject PrefabGameObject { get; set; }
    }
}
