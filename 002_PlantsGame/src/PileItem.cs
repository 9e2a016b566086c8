/*
 * Base for objects that can sit in a Pile. It keeps the owning pile, a database id, its Rigidbody,
 * and whether it is positioned in UI space. Joining a pile moves the item into UI space in front
 * of the pile and turns on pile gravitation. It also sets non-kinematic, gravity-free,
 * interpolated physics, then calls a virtual hook for subclasses. Awake must run first so that
 * Rigidbody is set.
 */
using Ixbelor.AssetPipeline;
using UnityEngine;

namespace PlantsGame
{
  public class PileItem : MonoBehaviour, IHasDatabaseId
  {
    [SerializeField] protected uint _databaseId;

    private bool _gravitateToPileCenter;

    public Pile Pile { get; protected set; }
    public bool IsInUISpace { get; protected set; }

    public uint DatabaseId {
      get => _databaseId;
      set => _databaseId = value;
    }

    public Rigidbody Rigidbody { get; protected set; }

    public bool GravitateToPileCenter
    {
      get => _gravitateToPileCenter;
      set
      {
        _gravitateToPileCenter = value;
        // Setting false changes nothing else; the layer and physics keep their current values.
        if (_gravitateToPileCenter)
        {
          gameObject.layer = Layers.PileItem;
          Rigidbody.useGravity = false;
          Rigidbody.isKinematic = false;
        }
      }
    }

    public virtual void Awake()
    {
      Rigidbody = GetComponent<Rigidbody>();
    }

    public void OnAddedToPile(Pile pile)
    {
      Pile = pile;
      // Pile is assigned first because MoveToUISpace reads Pile.UISpace. Passing false places the
      // item at a depth of the pile's z plus 2.
      MoveToUISpace(false);
      GravitateToPileCenter = true;
      Rigidbody.isKinematic = false;
      Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
      Rigidbody.useGravity = false;
      OnAddedToPile();
    }

    public void MoveToUISpace(bool cameraDistanceStays = true)
    {
      // Nothing happens if the item is already in UI space, even when a different depth is
      // requested.
      if (!IsInUISpace)
      {
        if (cameraDistanceStays)
        {
          Pile.UISpace.MoveToUISpace(transform);
        }
        else
        {
          Pile.UISpace.MoveToUISpace(transform, Pile.transform.position.z + 2f);
        }
        IsInUISpace = true;
      }
    }

    protected void MoveToWorldSpace()
    {
      if (IsInUISpace)
      {
        Pile.UISpace.MoveToWorldSpace(transform);
        IsInUISpace = false;
      }
    }

    public void SetPositionRelativeToPile(Vector3 localPosition)
    {
      // These setters only record which space the position belongs to; they perform no conversion.
      IsInUISpace = true;
      transform.position = Pile.transform.TransformPoint(localPosition);
    }

    public void SetUISpacePosition(Vector3 position)
    {
      IsInUISpace = true;
      transform.position = position;
    }

    public void SetWorldSpacePosition(Vector3 position)
    {
      IsInUISpace = false;
      transform.position = position;
    }

    protected virtual void OnAddedToPile()
    {
    }
  }
}
