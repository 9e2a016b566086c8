/*
 * Holds PileItems as children. Every physics step it pulls items with GravitateToPileCenter set
 * toward the pile by distance zone: teleport, steer or spring. A drag on the pile is forwarded to
 * the first item when that item handles drags. The pile shows either an infinite icon or a row of
 * batch icons, and its click collider is enabled only while it holds items. Visibility is
 * delegated to a FloatingOnScreen component. Add calls back into PileItem.OnAddedToPile. Remove
 * only drops the item from the list, while Clear also destroys items.
 */
using System.Collections.Generic;
using System.Linq;
using PlantsGame.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame
{
  public class Pile : MonoBehaviour, IVisibilityToggle, IBeginDragHandler, IDragHandler, IEndDragHandler
  {
    public UISpaceConverter UISpace { get; private set; }

    public GameObject InfiniteIcon;
    public GameObject BatchIcon;
    public float BatchIconSpacing = .2f;

    /// <summary>
    /// The list starts with the scene's BatchIcon as entry 0, and extra icons are cloned from it.
    /// </summary>
    private readonly List<GameObject> _batchIcons = new List<GameObject>();
    private readonly List<PileItem> _pileItems = new List<PileItem>();

    private PileItem _proxyDraggedPileItem;
    private GameConfig _gameConfig;
    private FloatingOnScreen _floater;
    private Collider _clickCatcher;

    public int Count => _pileItems.Count;

    public bool Visible
    {
      get => _floater.Visible;
      set => _floater.Visible = value;
    }

    public bool TemporarilyHidden
    {
      get => _floater.TemporarilyHidden;
      set => _floater.TemporarilyHidden = value;
    }

    private void Awake()
    {
      _floater = GetComponent<FloatingOnScreen>();
      _batchIcons.Add(BatchIcon);
      _gameConfig = Configs.Game;
      _clickCatcher = GetComponent<Collider>();
      UISpace = GetComponentInParent<UISpaceConverter>();

      InfiniteIcon.SetActive(false);
      BatchIcon.SetActive(false);
    }

    public void FixedUpdate()
    {
      foreach (var item in _pileItems)
      {
        if (item == null)
        {
          Debug.LogError($"F{Time.frameCount} Null item in pile");
          continue;
        }

        if (!item.GravitateToPileCenter) continue;

        var rb = item.Rigidbody;
        if (rb == null)
        {
          Debug.LogError($"F{Time.frameCount} PileItem {item.name} does not have Rigidbody");
          continue;
        }

        // Three zones by distance: beyond PileTeleportDistance, between PileFarDistance and that,
        // and within PileFarDistance.
        var toCenter = transform.position - rb.position;
        var distance = toCenter.magnitude;
        var direction = toCenter / distance;
        if (distance > _gameConfig.PileTeleportDistance)
        {
          // The item is placed on the teleport sphere on its own side of the centre and given full
          // inward speed.
          var pos = transform.position - direction * _gameConfig.PileTeleportDistance;
          Debug.Log($"Teleporting {item} from {rb.position} to {pos}");
          rb.MovePosition(pos);
          rb.velocity = direction * _gameConfig.PileMaxVelocity;
        }
        else if (distance > _gameConfig.PileFarDistance)
        {
          var velocity = rb.velocity;
          // if moving in the wrong direction, first reverse that
          if (Vector3.Dot(velocity, direction) < 0f)
          {
            // An outward velocity is blended 20% toward the unit direction each step. Example:
            // (-5,0,0) toward (1,0,0) becomes (-3.8,0,0).
            rb.velocity = Vector3.LerpUnclamped(rb.velocity, direction, .2f);
          }
          else
          {
            velocity = direction * _gameConfig.PileMaxVelocity;
            // Otherwise the velocity closes 10% of the gap to full inward speed each step.
            rb.velocity = Vector3.LerpUnclamped(rb.velocity, velocity, .1f);
          }
        }
        else
        {
          rb.velocity *= _gameConfig.PileDamping;
          rb.angularVelocity *= _gameConfig.PileDamping;
          // Inside the near zone a spring acts only beyond PileMinDistance, in proportion to the
          // excess. Example: distance 1.5 with minimum 1 gives 0.5 times PileSpringForce.
          distance -= _gameConfig.PileMinDistance;
          if (distance > 0)
          {
            var f = direction * (distance * _gameConfig.PileSpringForce);
            rb.AddForce(f, ForceMode.Force);
          }
        }
      }
    }

    public void SetVisibilityImmediate(bool visible)
    {
      _floater.SetVisibilityImmediate(visible);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
      // An empty pile ignores the drag.
      if (_pileItems.Count > 0)
      {
        // Just use the first pile item to figure out the rest.
        // Certain items don't have drag handlers, in these cases we want the pile's
        // drag handler to proxy to the proper item.
        if (_pileItems[0] is IBeginDragHandler beginDragHandler)
        {
          _proxyDraggedPileItem = _pileItems[0]; // So later drag commands get proxied correctly
          beginDragHandler.OnBeginDrag(eventData);
        }
      }
    }

    public void OnDrag(PointerEventData eventData)
    {
      (_proxyDraggedPileItem as IDragHandler)?.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
      (_proxyDraggedPileItem as IEndDragHandler)?.OnEndDrag(eventData);
      // Cleared so later drag events without a new begin are not forwarded.
      _proxyDraggedPileItem = null;
    }

    public string GetStatusString()
    {
      // Seeds are tagged green and blocks blue with rich text colour tags; other items show their
      // plain name.
      return string.Join(", ", _pileItems.Select(p => p switch
      {
        Seed _ => $"<color=#339944>{p.gameObject.name}</color>",
        Block _ => $"<color=#334499>{p.gameObject.name}</color>",
        _ => p.gameObject.name
      }));
    }

    public void SetInfinite()
    {
      foreach (var batchIcon in _batchIcons)
        batchIcon.SetActive(false);
      InfiniteIcon.SetActive(true);
    }

    public void SetBatches(int displayBatches)
    {
      InfiniteIcon.SetActive(false);
      // Loops over the larger of the icon count and the wanted count: missing icons are cloned,
      // the first displayBatches are shown and the rest hidden. Example: with 1 icon and 3
      // batches, clones are added at i=1 and 2, offset by i*BatchIconSpacing in x.
      for (var i = 0; i < Mathf.Max(_batchIcons.Count, displayBatches); i++)
      {
        if (i < displayBatches)
        {
          if (i >= _batchIcons.Count)
          {
            var icon = Instantiate(BatchIcon, transform);
            icon.transform.localPosition = new Vector3(
              BatchIcon.transform.localPosition.x + i * BatchIconSpacing, 0f, 0f);
            _batchIcons.Add(icon);
          }

          _batchIcons[i].SetActive(true);
        }
        else if (i < _batchIcons.Count)
        {
          _batchIcons[i].SetActive(false);
        }
      }
    }

    public void Add(PileItem item)
    {
      // An item already present is not added twice, but OnAddedToPile still runs on every call.
      if (_pileItems.Contains(item) == false)
      {
        item.transform.SetParent(transform);
        _pileItems.Add(item);
        _clickCatcher.enabled = true;
      }

      item.OnAddedToPile(this);
    }

    public void Remove(PileItem item)
    {
      // The item is neither destroyed nor unparented here.
      _pileItems.Remove(item);
      if (_pileItems.Count == 0)
        _clickCatcher.enabled = false;
    }

    public T GetItem<T>() where T : Component
    {
      foreach (var p in _pileItems)
      {
        if (p is T t)
          return t;
      }

      // Returns null when no item matches.
      return default;
    }

    public IEnumerable<T> GetItems<T>()
    {
      foreach (var p in _pileItems)
      {
        if (p is T t)
          yield return t;
      }
    }

    public void Clear()
    {
      foreach (var item in _pileItems)
      {
        // Items that are already null are skipped.
        if (item != null)
          Destroy(item.gameObject);
      }

      _pileItems.Clear();
      _clickCatcher.enabled = false;
    }

    private void Clear<T>()
    {
      // Runs backwards so RemoveAt does not shift unvisited items. Unlike Clear, it leaves the
      // click catcher as it was.
      for (var i = _pileItems.Count - 1; i >= 0; i--)
      {
        var item = _pileItems[i];
        if (item is T)
        {
          _pileItems.RemoveAt(i);
          Destroy(item.gameObject);
        }
      }
    }
  }
}
