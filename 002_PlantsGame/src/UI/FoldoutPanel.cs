/*
 * Folds a vertical layout panel open or shut by resizing its RectTransform and fading its children
 * in turn. Awake first collects the alpha targets, then builds a VisibilityTweener whose getter
 * and setter drive the private Visibility value from 0 (closed) to 1 (open). The public visibility
 * members only forward to that tweener.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Ixbelor.Utils.Easing;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI {
	public class FoldoutPanel : MonoBehaviour, IVisibilityToggle {
		[Range( 2f, 10f )]
		public float FadeSpeed = 5f;

		public VerticalLayoutGroup Panel;
		public FoldoutDirection Direction;
		public float MaxPanelHeight;
		public float PanelY;

		/// <summary>
		/// The value starts at 1 and the setter acts only on change, so assigning 1 before any
		/// other value leaves the size and alphas untouched.
		/// </summary>
		private float _visibility = 1f;
		private List<IHasAlpha> _items;

		public VisibilityTweener VisibilityTweener;

		private float Visibility {
			get => _visibility;
			set {
				if (_visibility != value) {
					_visibility = value;

					var rectTransform = Panel.transform as RectTransform;

					// Up places the top edge MaxPanelHeight times visibility above the bottom
					// edge; Down sets the top offset to PanelY plus the hidden share of
					// MaxPanelHeight.
					if (Direction == FoldoutDirection.Up) {
						var h = MaxPanelHeight * value;
						rectTransform.offsetMax = new Vector2 (rectTransform.offsetMax.x, rectTransform.offsetMin.y + h);
					} else {
						var h = MaxPanelHeight * (1 - value);
						rectTransform.offsetMax = new Vector2 (rectTransform.offsetMax.x, h + PanelY);
					}

					var n = _items.Count;
					var step = 1f / n;
					for (var i = 0; i < n; i++) {
						var alphaComponent = Direction == FoldoutDirection.Up ? _items[i] : _items[n - i - 1];
						// Each item gets a threshold t spread over (0,1]. With 4 items and
						// FadeSpeed 5, the first item goes from alpha 0 at visibility 0.05 to 1 at
						// 0.25, and the last from 0.8 to 1. Down walks the list backwards.
						var t = (i + 1) * step;
						alphaComponent.Alpha = Mathf.Clamp01 ((value - t) * FadeSpeed + 1f);
					}

					Panel.gameObject.SetActive (value > 0f);
				}
			}
		}

		public bool Visible {
			set => VisibilityTweener.Visible = value;
			get => VisibilityTweener.Visible;
		}

		public bool TemporarilyHidden {
			set => VisibilityTweener.TemporarilyHidden = value;
			get => VisibilityTweener.TemporarilyHidden;
		}

		public void SetVisibilityImmediate (bool visible) => VisibilityTweener.SetVisibilityImmediate (visible);

		public void SetVisible (bool value, bool instant = false) => VisibilityTweener.SetVisible (value, instant);

		#region Unity Events

		private void Awake () {
			// This must run before the tweener is built, because the Visibility setter reads
			// _items.
			Initialize ();

			VisibilityTweener = new VisibilityTweener (this, () => Visibility, f => Visibility = f) {
				DurationIn = 0.3f,
				DurationOut = 0.3f,
				BlendIn = Cubic.Out,
				BlendOut = Cubic.Out,
			};
		}

		#endregion

		private void Initialize () {
			_items = new List<IHasAlpha> ();
			// Only children active at Awake are collected. A CanvasGroup is preferred over a
			// Graphic, and children with neither are skipped.
			foreach (Transform tr in Panel.transform) {
				if (tr.gameObject.activeSelf) {
					if (tr.TryGetComponent (out CanvasGroup cg)) {
						_items.Add (new FoldoutItemCanvasGroup (cg));
						if (!Application.isPlaying) Debug.Log ($"Added CanvasGroup: {cg}");
					} else {
						if (tr.TryGetComponent (out Graphic graphic)) {
							_items.Add (new FoldoutItemGraphic (graphic));
							if (!Application.isPlaying) Debug.Log ($"Added Graphic: {graphic}");
						}
					}
				}
			}
		}

		#region Nested Types

		public enum FoldoutDirection {
			Up,
			[UsedImplicitly]
			Down,
		}

		private class FoldoutItemCanvasGroup : IHasAlpha {
			readonly CanvasGroup _canvasGroup;

			public FoldoutItemCanvasGroup (CanvasGroup group) => _canvasGroup = group;
			public float Alpha { set => _canvasGroup.alpha = value; get => _canvasGroup.alpha; }
			public string Name => _canvasGroup.name;
		}

		private class FoldoutItemGraphic : IHasAlpha {
			readonly Graphic _graphic;

			public FoldoutItemGraphic (Graphic graphic) => _graphic = graphic;

			public float Alpha {
				get => _graphic.color.a;
				set {
					var c = _graphic.color;
					c.a = value;
					_graphic.color = c;
				}
			}

			public string Name => _graphic.name;
		}

		#endregion
	}
}
