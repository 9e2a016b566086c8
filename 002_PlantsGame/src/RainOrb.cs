/*
 * A pile item that stores a charge, shown by moving a fill plane in its shader. While it is
 * dragged in normal play, a sphere cast from just above the pointer places a pooled reticle and
 * rain cloud on blocks. Each energy event from the cloud subtracts from Charge, and at zero the
 * orb leaves the pile and is released to its pool after 5 seconds. An orb in an incubator starts
 * empty and can only be taken out once it is full.
 */
using DG.Tweening;
using FMODUnity;
using PlantsGame.Input;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame
{
	public class RainOrb : PileItem, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		private static readonly int SurfaceNormal = Shader.PropertyToID("_SurfaceNormal");
		private GameConfig _gameConfig;
		private SpinningReticle _reticle;
		private RainCloud _rainCloud;
		private float _charge;
		private Material _fillMaterial;
		private float _fillMeshSize;

		public Incubator InIncubator { get; private set; }

		private float Fill
		{
			set
			{
				var surfaceNormal = _fillMaterial.GetVector(SurfaceNormal);
				// The plane offset runs from -extent at fill 0 to +extent at fill 1. With an
				// extent of 0.5, a fill of 0.25 gives -0.25.
				surfaceNormal.w = Mathf.Lerp(-_fillMeshSize, _fillMeshSize, value);
				_fillMaterial.SetVector(SurfaceNormal, surfaceNormal);
			}
		}

		public float Charge
		{
			get => _charge;
			set
			{
				_charge = value;
				// For example, with a maximum of 10, a charge of 4 gives a fill of 0.4.
				Fill = _charge / _gameConfig.RainOrbMaxEnergy;
			}
		}

		public override void Awake()
		{
			base.Awake();
			_gameConfig = GameConfig.Get();
			// The fill renderer must be the first child. Its bounds half-height sets the range of
			// the fill plane.
			var renderer = transform.GetChild(0).GetComponent<Renderer>();
			_fillMaterial = renderer.material;
			_fillMeshSize = renderer.bounds.extents.y;
		}

		public void OnBeginDrag(PointerEventData pointerData)
		{
			if (InIncubator)
			{
				// The orb is in an incubator. Only take it from there if the orb is fully charged...
				if (Charge < _gameConfig.RainOrbMaxEnergy) return;
				// ...return it to the pile
				TakeFromIncubator();
			}

			GravitateToPileCenter = false;
			Rigidbody.isKinematic = true;
			RuntimeManager.PlayOneShot(Configs.Sound.RainOrbGrab);
			InputHandler.DraggedObject = gameObject;
		}

		public void OnDrag(PointerEventData pointerData)
		{
			// An empty orb or one still in an incubator does not follow the pointer.
			if (Charge <= 0 || InIncubator) return;
			var height = Screen.height;
			var pointerPosition = (Vector3) pointerData.position;
			// Compensate for some stupid behavior in the UI system; what's below doesn't
			// project correctly unless the z position is relative to the parent.
			pointerPosition.z = Pile.transform.localPosition.z;
			pointerPosition = Pile.UISpace.UICamera.ScreenToWorldPoint(pointerPosition);
			Rigidbody.MovePosition(pointerPosition);
			if (Game.Main.State == GameState.NormalPlay)
			{
				// Find the target point for the rain cloud
				var ray = Game.Main.MainCamera.ScreenPointToRay(
					(Vector3) (pointerData.position + new Vector2(0, height * 0.1f)));
				if (Physics.SphereCast(ray, 0.2f, out var hitInfo, 100f, LayerMasks.Blocks))
				{
					if (_reticle == null)
					{
						_reticle = GameObjectPools.RainReticle.Get();
					}

					_reticle.TargetPosition = hitInfo.point;
					_reticle.TargetNormal = hitInfo.normal;
					
					if (_rainCloud == null)
						CreateRainCloud();
					_rainCloud.TargetPosition = hitInfo.point;
				}
				else
				{
					// A miss drops both the reticle and the cloud, so the next hit creates fresh
					// ones from the pools.
					ReleaseRainCloud();
				}
			}
		}

		public void OnEndDrag(PointerEventData pointerData)
		{
			// An emptied orb already released its cloud in the charge handler and keeps its
			// non-kinematic body, so both steps are skipped here.
			if (!InIncubator && Charge > 0)
			{
				ReleaseRainCloud();
				GravitateToPileCenter = true;
			}

			InputHandler.DraggedObject = null;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (InIncubator && Charge >= _gameConfig.RainOrbMaxEnergy)
			{
				// The orb is in an incubator and has enough charge. Hooray! 
				// Return it to the pile.
				TakeFromIncubator();
			}
		}

		public void OnCreatedInIncubator(Incubator incubator)
		{
			InIncubator = incubator;
			IsInUISpace = true;
			GravitateToPileCenter = false;
			Rigidbody.isKinematic = true;
			Rigidbody.interpolation = RigidbodyInterpolation.None;
			Rigidbody.useGravity = false;
			Rigidbody.velocity = Vector3.zero;
			transform.localPosition = new Vector3(-0.4f, 0, 0);
			transform.DOLocalMove(Vector3.zero, 0.35f).SetEase(Ease.OutQuint);
			// From() makes the orb grow from scale 0.2 to its current scale, starting after a 0.1
			// s delay.
			transform.DOScale(0.2f, 0.35f).From().SetEase(Ease.OutSine).SetDelay(0.1f);
			Charge = 0f;
		}

		private void TakeFromIncubator()
		{
			transform.SetParent(null);
			Game.Main.Pile.Add(this);
			// InIncubator is cleared only after the incubator has been told, because that call
			// goes through this field.
			InIncubator.OnRainOrbTaken();
			InIncubator = null;
		}

		private void CreateRainCloud()
		{
			_rainCloud = GameObjectPools.RainCloud.Get();
			_rainCloud.GaveEnergyToPlants += HandleRainCloudGaveEnergyToPlants;
		}

		private void HandleRainCloudGaveEnergyToPlants(float amount)
		{
			// Charge can go below zero, for example 0.5 - 1 = -0.5, so the test uses <= 0.
			Charge -= amount;
			if (Charge <= 0f)
			{
				ReleaseRainCloud();
				// Turning off kinematic lets the emptied orb fall away before it returns to the
				// pool.
				Rigidbody.isKinematic = false;
				Game.Main.Pile.Remove(this);
				GameObjectPools.RainOrb.ReleaseAfter(this, 5);
			}
		}

		private void ReleaseRainCloud()
		{
			// Each part is checked and then nulled, so this can be called again after the cloud is
			// gone.
			if (_reticle != null)
			{
				GameObjectPools.RainReticle.Release(_reticle);
				_reticle = null;
			}
			if (_rainCloud != null)
			{
				GameObjectPools.RainCloud.Release(_rainCloud);
				_rainCloud.GaveEnergyToPlants -= HandleRainCloudGaveEnergyToPlants;
				_rainCloud = null;
			}
		}
	}
}
