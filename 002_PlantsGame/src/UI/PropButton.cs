/*
 * Catalog button that shows a prop as a spinning 3D mesh, as a question mark while the prop is
 * locked, or as a dice when it stands for a random pick. SetItem or SetRandomButton configures it,
 * and CheckHidden later syncs the locked state and the new tag from the prop's unlock status and
 * GlobalProgress. A click closes the catalog, creates a clump item, passes it to the input
 * handler's Grab and clears the new flag. Hovering over or selecting a locked button moves the
 * shared catalog tooltip under it to show the level that unlocks the prop.
 */
using System.Linq;
using Ixbelor.Utils;
using PlantsGame.Blocks;
using PlantsGame.Localization;
using PlantsGame.Saving;
using PlantsGame.Sandbox;
using PlantsGame.UIObjects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class PropButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
	{
		/// <summary>
		/// Shared by every button: the first Awake fills it, and both the question-mark mesh and
		/// the dice mesh use it.
		/// </summary>
		private static Material[] _questionMarkMaterials;

		[SerializeField] private GameObject NewTag;
		[SerializeField] private Transform Centerer;

		private Button _button;
		private MeshFilter _meshFilter;
		private MeshRenderer _meshRenderer;
		private bool _hidden;

		private MeshFilter MeshFilter
			=> _meshFilter ? _meshFilter : _meshFilter = GetComponentInChildren<MeshFilter>();
		private MeshRenderer MeshRenderer
			=> _meshRenderer ? _meshRenderer : _meshRenderer = GetComponentInChildren<MeshRenderer>();

		public SandboxProp Item { get; private set; }

		public bool IsNew
		{
			get => NewTag.activeSelf;
			// A hidden button never shows the new tag.
			set { if (!Hidden) NewTag.SetActive(value); }
		}
		public bool Interactable
		{
			get => _button.interactable;
			set => _button.interactable = value;
		}
		public bool Hidden
		{
			get => _hidden;
			set
			{
				if (_hidden == value) return;
				// _hidden is assigned only after the swap, so the IsNew = false inside
				// ShowQuestionMark still passes the !Hidden check and really turns the tag off.
				if (value) ShowQuestionMark();
				else ShowMesh();
				_hidden = value;
			}
		}

		/// <summary>
		/// Random buttons carry no Item, so a null Item is what marks them.
		/// </summary>
		private bool IsRandomButton => Item == null;

		protected void Awake()
		{
			_button = GetComponent<Button>();
			_button.onClick.AddListener(SpawnProp);

			// Only the first Awake that runs builds the array; later buttons reuse it.
			if (_questionMarkMaterials == null || _questionMarkMaterials.Length == 0)
				_questionMarkMaterials = new[] { MaterialCache.PropButtonMaterial };
		}

		public void OnPointerEnter(PointerEventData eventData)
			=> ShowLevelHint(true);
		public void OnPointerExit(PointerEventData eventData)
			=> ShowLevelHint(false);
		public void OnSelect(BaseEventData eventData)
			=> ShowLevelHint(true);
		public void OnDeselect(BaseEventData eventData)
			=> ShowLevelHint(false);

		/// <summary>
		/// Tilts the model -10 degrees about x and turns it by the given angle about y.
		/// </summary>
		public void Spin(float angle) => Centerer.localRotation = Quaternion.Euler(-10f, angle, 0f);

		public void SetRandomButton()
		{
			IsNew = false;
			MeshFilter.sharedMesh = Configs.Resources.PropButtonDiceMesh;
			GetComponentInChildren<MeshRenderer>().sharedMaterials = _questionMarkMaterials;

			RefreshMeshPositioning();
			Interactable = true;
			// Item is cleared here, and IsRandomButton, CheckHidden and ShowMesh all rely on that.
			Item = null;
		}

		public void SetItem(SandboxProp item, bool hidden = false)
		{
			Item = item;
			// item must be non-null, because its GameObject name is read.
			name = $"Spawn {Item.GameObject.name} Button";

			if (hidden) ShowQuestionMark();
			else ShowMesh();
			// This follows the same order as the Hidden setter, so the new tag is cleared before
			// the hidden state is recorded.
			_hidden = hidden;
		}

		public void RefreshMeshPositioning()
		{
			if (MeshFilter.sharedMesh != null)
			{
				var localBounds = MeshFilter.sharedMesh.bounds;
				var meshTransform = MeshFilter.transform;

				var rect = GetComponent<RectTransform>().rect;
				float maxRectDimension = Mathf.Max(rect.width, rect.height);

				// The bounds diagonal is compared with the larger side of the rect. For a 100x80
				// rect and a unit cube (diagonal about 1.732), scale = 100 / 1.732 * 0.9 ≈ 51.96.
				float maxMeshDimension = localBounds.size.magnitude;

				float scale = maxRectDimension / maxMeshDimension * 0.9f;
				meshTransform.localScale = new Vector3(scale, scale, scale);
				// Offsets the mesh by its scaled bounds center, so the model turns about the
				// middle of the button.
				meshTransform.localPosition = -localBounds.center * scale;
			}
		}

		public void CheckHidden()
		{
			// Random buttons are never hidden and never flagged as new.
			if (IsRandomButton) return;

			Hidden = !Item.IsUnlockedNow;
			IsNew = GlobalProgress.NewSandboxItems.Contains(Item.DatabaseId);
		}

		private void ShowLevelHint(bool value)
		{
			// The tooltip appears only for hidden props that have an unlock level.
			if (!Hidden || Item == null || !Item.UnlockedIn.HasValue) return;

			if (value)
			{
				var tooltip = Main.UI.Catalog.Tooltip;
				// Reparents the shared tooltip under this button without keeping its world
				// position.
				tooltip.transform.SetParent(transform, false);
				tooltip.text = Item.UnlockedIn.LevelInfo.DisplayCode;
				tooltip.gameObject.SetActive(true);
			}
			else
			{
				var tooltip = Main.UI.Catalog.Tooltip;
				// Hands the tooltip back to the catalog root and hides it.
				tooltip.transform.SetParent(Main.UI.Catalog.transform, false);
				tooltip.gameObject.SetActive(false);
			}
		}

		private void SpawnProp()
		{
			if (Hidden) return;

			Main.UI.Catalog.Close();

			ClumpItem clumpItem;
			if (IsRandomButton)
			{
				// Picks by DatabaseId among the catalog entries that are unlocked right now.
				var pickableItems = Configs.SandboxCatalog.Items
					.Where(prop => prop.IsUnlockedNow)
					.Select(p => p.DatabaseId);
				clumpItem = Main.Game.CreateClumpItem(pickableItems.PickRandom());
			}
			else
			{
				clumpItem = Main.Game.CreateClumpItem<ClumpItem>(Item.ClumpItem);
			}

			Main.InputHandler.Grab(clumpItem);

			// Runs for random spawns as well, so whichever item was spawned loses its new mark.
			GlobalProgress.RemoveNewSandboxItem(clumpItem.DatabaseId);
			IsNew = false;
		}

		private void ShowQuestionMark()
		{
			IsNew = false;
			MeshFilter.sharedMesh = Configs.Resources.PropButtonQuestionMarkMesh;
			GetComponentInChildren<MeshRenderer>().sharedMaterials = _questionMarkMaterials;

			RefreshMeshPositioning();
			Interactable = true;
		}

		private void ShowMesh()
		{
			if (Item == null) return;

			var prefab = Item.GameObject;

			// Block prefabs supply their mesh and materials through their template. Any other
			// prefab needs its own MeshFilter with a mesh and a MeshRenderer.
			if (prefab.TryGetComponent<Block>(out var block))
			{
				MeshFilter.sharedMesh = block.Template.GetRuntimeInstanceMesh();

				var materials = block.Template.GetRuntimeInstanceMaterials();
				// The array handed to ChangeToPropButtonMaterials is the same one assigned on the
				// next line.
				MaterialCache.ChangeToPropButtonMaterials(materials);
				MeshRenderer.sharedMaterials = materials;
			}
			else if (prefab.TryGetComponent<MeshFilter>(out var meshFilter)
			     && prefab.TryGetComponent<MeshRenderer>(out var meshRenderer)
			     && meshFilter.sharedMesh != null)
			{
				MeshFilter.sharedMesh = meshFilter.sharedMesh;

				var materials = meshRenderer.sharedMaterials;
				MaterialCache.ChangeToPropButtonMaterials(materials);
				MeshRenderer.sharedMaterials = materials;
			}
			else
			{
				// The previous mesh stays on the button.
				Debug.LogWarning($"Button cannot show {Item.Name} because it does not have a mesh");
			}

			Interactable = true;
			RefreshMeshPositioning();
		}

	}
}
