/*
 * A clickable text or graphic driven only by pointer enter, exit and click events, outside UI
 * navigation selection. Hovering plays a sound and points the glove at it, while a click plays a
 * sound and raises Clicked. SetState recolors it from the Hovered and Active flags.
 */
using System;
using static PlantsGame.Configs;
using FMODUnity;
using PlantsGame.UIObjects;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class NonSelectableButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		public event Action Clicked;

		[SerializeField]
		private UnityEngine.UI.Graphic _graphic;

		[SerializeField]
		private TMPro.TMP_Text _label;

		[SerializeField]
		private Color _normalColor = new Color(1f, 1f, 1f, 0.3f);
		[SerializeField]
		private Color _highlightedColor = Color.white;
		[SerializeField]
		private Color _activeColor = Color.white;

		private bool _hovered;

		public bool Hovered
		{
			get => _hovered;
			set
			{
				_hovered = value;
				SetState();
			}
		}

		private bool _active;

		public bool Active
		{
			get => _active;
			set
			{
				_active = value;
				SetState();
			}
		}

		public virtual void Awake()
		{
			if (_graphic == null)
			{
				// Without a separate graphic, the label is the element that gets tinted.
				_graphic = _label;
			}

			SetState();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			RuntimeManager.PlayOneShot(Sound.ButtonHoverSound);
			Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
			Hovered = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			Main.Glove.UnPointAtObject(gameObject);
			Hovered = false;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			RuntimeManager.PlayOneShot(Sound.ButtonClickSound);
			Clicked?.Invoke();
		}

		/// <summary>
		/// Hover takes precedence over Active: a hovered element gets _highlightedColor, an active
		/// one that is not hovered gets _activeColor, and any other gets _normalColor.
		/// </summary>
		protected virtual void SetState()
		{
			// When a label exists, only the label is styled and the graphic's color is never set;
			// the label is underlined while hovered or active.
			if (_label != null)
			{
				_label.fontStyle = Hovered || Active ? FontStyles.Underline : FontStyles.Normal;
				_label.color = Hovered ? _highlightedColor : Active ? _activeColor : _normalColor;
				return;
			}

			_graphic.color = Hovered ? _highlightedColor : Active ? _activeColor : _normalColor;
		}
	}
}
