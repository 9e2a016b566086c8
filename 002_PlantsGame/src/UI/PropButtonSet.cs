/*
 * One catalog category section: a label plus a parent object for PropButtons, laid out by a
 * VerticalLayoutGroup. Buttons are added with AddButton, and FinalizeButtons then sorts them by
 * name and reorders their siblings to match. Refresh re-checks each button's lock state. Turning
 * OnScreen off disables the component, which swaps the section for a LayoutElement of its last
 * measured height and deactivates the buttons, so the section keeps its space in the list. While
 * enabled, Update turns every button to the same angle each frame.
 */
using System.Collections.Generic;
using Ixbelor.Utils;
using PlantsGame.Sandbox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	[RequireComponent(typeof(VerticalLayoutGroup))]
	[RequireComponent(typeof(LayoutElement))]
	public class PropButtonSet : MonoBehaviour
	{
		[SerializeField] private TMP_Text Label;
		[FormerlySerializedAs("ButtonParent")]
		[SerializeField] private RectTransform _buttonParent;

		private List<PropButton> _buttons;

		public SandboxPropCategory Category { get; private set; }

		public float Top => transform.localPosition.y;
		/// <summary>
		/// Bottom subtracts the sizeDelta height from the local y. For example, y = -200 with
		/// height 150 gives -350.
		/// </summary>
		public float Bottom => transform.localPosition.y - ((RectTransform)transform).sizeDelta.y;

		public bool OnScreen
		{
			get => enabled;
			set
			{
				enabled = value;

				if (!value)
				{
					var selectedObject = EventSystem.current.currentSelectedGameObject;
					// If the selected UI object sits inside this section, CatalogUI is told before
					// the section goes off screen.
					if (selectedObject != null && transform.IsAncestorOf(selectedObject))
						GetComponentInParent<CatalogUI>().OnDeactivateSelectedButton();
				}
			}
		}

		public IReadOnlyList<PropButton> Buttons => _buttons;

		private void Awake() => _buttons = new List<PropButton>();
		private void OnEnable() => SetContentsEnabled(true);
		private void OnDisable() => SetContentsEnabled(false);

		private void Update()
		{
			// Every button shares one time-based angle of 30 degrees per second, so all of them
			// turn in step.
			float spinAngle = Time.time * 30f;
			foreach (var button in _buttons)
				button.Spin(spinAngle);
		}

		public void SetCategory(SandboxPropCategory category) => Category = category;

		public void AddButton(PropButton button)
		{
			button.transform.SetParent(_buttonParent, false);
			_buttons.Add(button);
		}

		public void FinalizeButtons()
		{
			// Ordinal name order. Every button must have an Item, because its Name is read.
			_buttons.Sort((a, b) => string.CompareOrdinal(a.Item.Name, b.Item.Name));

			foreach (var button in _buttons)
			{
				button.RefreshMeshPositioning();
				// Calling SetAsLastSibling in sorted order makes the hierarchy order match the
				// list.
				button.transform.SetAsLastSibling();
			}
		}

		public void Refresh()
		{
			foreach (var propButton in _buttons)
			{
				propButton.CheckHidden();
				propButton.RefreshMeshPositioning();
			}
		}

		private void SetContentsEnabled(bool value)
		{
			if (Label)
				Label.enabled = value;


			var vertLayout = GetComponent<VerticalLayoutGroup>();
			var layoutElement = GetComponent<LayoutElement>();
			// The height is captured before the layout group is switched off, so the placeholder
			// LayoutElement keeps the space the section last used.
			layoutElement.preferredHeight = vertLayout.preferredHeight;

			layoutElement.enabled = !value;
			vertLayout.enabled = value;
			_buttonParent.gameObject.SetActive(value);
		}
	}
}
