/*
 * Serializable asset that keeps a mesh's original state: the mesh, its materials, and each child
 * renderer's mesh, transform and materials. It also declares a status enum for packing stages. It
 * holds data only and defines no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace PlantsGame
{
  [System.Serializable]
  public class MeshPackerData : ScriptableObject
  {
    [System.Serializable]
    public class ChildRendererData
    {
      public Mesh Mesh;
      public Matrix4x4 Transform;
      public Material[] Materials;
    }

    public enum PackerStatus
    {
      Unknown,
      DoesNotNeedPacking,
      ReadyToPack,
      Error,
      Packed,
      PackedError,
    }

    public Mesh OriginalMesh;
    public List<ChildRendererData> OriginalChildren;
    public Material[] OriginalMaterials;
  }
}
