/*
 * Drives one clickable node on an overworld map: it forwards pointer clicks, enters and exits to
 * the shared overworld, tracks hover and selection, and redraws its disc outline from completion
 * status, zoom level and the global UI alpha. Hover and selection changes run DoFX, which tweens a
 * radius multiplier whose setter calls Draw, so each tween step repaints the disc. Zoom changes
 * set CircleFilled, which also repaints, morphing the thin outline toward a thick filled ring. The
 * node's connections are walked for direction lookup, hop-limited neighbour gathering, connection
 * visibility and refresh propagation. The level preview is found through the chapter's Load
 * callback on the first ShowLevel and reused afterwards.
 */
using System;
using DG.Tweening;
using FMODUnity;
using Ixbelor.Utils;
using Ixbelor.Utils.Easing;
using PlantsGame.UIObjects;
using Shapes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using static PlantsGame.Configs;

namespace PlantsGame.Levels
{
	public class OverworldNode : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		private static readonly Color NormalColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
		private static readonly Color UnlockedColor = new Color(0.78f, 0.93f, 1.0f);
		
		/// <summary>
		/// Outline alphas for idle nodes whose status is not Unlocked, idle Unlocked nodes, and
		/// hovered or selected nodes; Draw multiplies each by the overworld's global UI alpha.
		/// </summary>
		private const float NormalAlpha   = 0.3f;
		private const float UnlockedNormalAlpha = 0.6f;
		private const float HighlightedAlpha     = 1.0f;

		[FormerlySerializedAs("_outline")][SerializeField]
		private Disc _selectionOutline;
		[SerializeField]
		private SphereCollider _collider;
		[SerializeField]
		private LevelInfo _levelInfo;
		[SerializeField]
		private System.Collections.Generic.List<OverworldConnection> _connections;
		[SerializeField] private float _radius;
		
		private Level _level;
		private bool _levelShouldBeVisible;

		private bool _hovered;
		private bool _selected;
		private float _circleFilled;
		private Tween _fxTween;
		private float _radiusMultiplier = 1.0f;

		/// <summary>
		/// Stays false until ShowLevel's load callback has found the level.
		/// </summary>
		public bool IsLevelReady => _level != null && !_level.InAnimation;
		
		public float Radius
		{
			get => _radius;
			// Keeps the outline and collider sized from OutlineRadius; with a radius of 10 the
			// outline is 15 and the collider 22.5.
			private set
			{
				_radius = value;
				_selectionOutline.Radius = OutlineRadius;
				_collider.radius = OutlineRadius * 1.5f;
			}
		}
		
		/// <summary>
		/// For example, a radius of 10 gives 10 * 1.1 + 4 = 15.
		/// </summary>
		public float OutlineRadius => _radius * 1.1f + 4;

		private bool Hovered
		{
			get => _hovered;
			// Both setters call DoFX only on a real change, so repeated enter events don't restart
			// the running tween.
			set
			{
				if (_hovered != value)
				{
					_hovered = value;
					DoFX();
				}
			}
		}
		public bool Selected
		{
			get => _selected;
			set
			{
				if (_selected != value)
				{
					_selected = value;
					DoFX();
				}
			}
		}

		private float CircleFilled
		{
			get => _circleFilled;
			set
			{
				_circleFilled = value;
				Draw();
			}
		}

		public LevelInfo LevelInfo => _levelInfo;
		
		public LevelCompletion Completion { get; private set; }

		/// <summary>
		/// Clears hover and selection so the outline tweens back to rest, except while the game is
		/// quitting.
		/// </summary>
		private void OnDisable()
		{
			if (!Main.Game.IsQuitting)
			{
				Hovered = false;
				Selected = false;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			Main.Overworld.OnNodeClicked(this);
		}
		public void OnPointerEnter(PointerEventData eventData)
		{
			// Enter is ignored during a transition, but exit below checks only Active, so an exit
			// during a transition still clears the hover.
			if (!Main.Overworld.Active || Main.Overworld.InTransition)
			{
				return;
			}
			
			global::FMODUnity.RuntimeManager.PlayOneShot(Sound.OverworldSelect);
			Main.Glove.PointAtObject(gameObject, Glove.Gesture.PointBasic);
			Main.Overworld.OnNodePointerEnter(this);
			Hovered = true;
		}
		public void OnPointerExit(PointerEventData eventData)
		{
			if (!Main.Overworld.Active)
			{
				return;
			}
			
			Main.Glove.UnPointAtObject(gameObject);
			Main.Overworld.OnNodePointerExit(this);
			Hovered = false;
		}
		
		public void RefreshUIAlpha()
		{
			Draw();
			foreach (OverworldConnection connection in _connections)
			{
				connection.RefreshUIAlpha();
			}
		}
		
		public void RefreshZoomLevel()
		{
			// Above zoom 1.5 the hit area is a fixed 80; otherwise it follows the outline at 1.5
			// times its radius.
			_collider.radius = Main.Overworld.ZoomLevelControl > 1.5f ? 80f : OutlineRadius * 1.5f;
			if (Completion == LevelCompletion.Completed)
			{
				CircleFilled = Mathf.Clamp01(Cubic.In(Main.Overworld.ZoomLevelControl));
			}
			else if (Completion == LevelCompletion.Unlocked)
			{
				// Unlocked nodes fill only while zoom runs from 1 to 2; zoom 1.5 gives 0.5. Locked
				// nodes leave CircleFilled unchanged.
				CircleFilled = Mathf.Clamp01(Main.Overworld.ZoomLevelControl - 1f);
			}
			foreach (var connection in _connections)
			{
				connection.RefreshZoomLevel();
			}
		}
		
		public void SetCompletion(LevelCompletion newStatus)
		{
			Completion = newStatus;
			_selectionOutline.gameObject.SetActive(Completion != LevelCompletion.Locked);
			// A Locked node has no visible outline and no enabled collider, so it gets no pointer
			// events, and Draw is skipped for it.
			_collider.enabled = Completion != LevelCompletion.Locked;
			
			if (Completion != LevelCompletion.Locked)
			{
				Draw();
			}
		}
		
		public OverworldNode FindNodeInDirection(Vector2 direction)
		{
			// search all neighbours to see if there is a node in this direction, if so - take it otherwise returns null
			foreach (OverworldConnection connection in _connections)
			{
				OverworldNode otherNode = connection.Other(this);
				Vector2 dirNormalised = (otherNode.transform.position - transform.position).XZ().normalized;
				// A dot product above 0.707 means within about 45 degrees of direction if
				// direction has unit length; otherwise the threshold scales with its length. The
				// first match in list order wins, not the closest.
				var closeToMatchingDirection = Vector2.Dot(direction, dirNormalised) > 0.707f;
				if (closeToMatchingDirection)
				{
					return otherNode;
				}
			}
			return null;
		}

		public void GetNodesWithinDistance(int distance, System.Collections.Generic.List<OverworldNode> output)
		{
			// The Contains check keeps duplicates out, but already-listed nodes are still
			// recursed, so cycles are bounded only by distance. Distance 0 adds just this node;
			// distance 1 adds it and its direct neighbours.
			if (!output.Contains(this))
				output.Add(this);
			distance--;
			if (distance < 0) return;
			foreach (OverworldConnection connection in _connections)
			{
				OverworldNode otherNode = connection.Other(this);
				otherNode.GetNodesWithinDistance(distance, output);
			}
		}

		public void ShowLevel()
		{
			// If HideLevel runs before the load callback fires, this flag clears and the callback
			// skips the preview.
			_levelShouldBeVisible = true;
			
			if (_level == null)
			{
				_levelInfo.Chapter.Load(chapter =>
				{
					// _level is stored even when the preview is skipped, so a later ShowLevel
					// shows it directly.
					if (chapter.TryFindLevel(_levelInfo, out _level) && _levelShouldBeVisible)
					{
						_level.ShowOverworldPreview();
					}
				});
			}
			else
			{
				_level.ShowOverworldPreview();
			}
		}
		public void HideLevel(bool instant = false)
		{
			_levelShouldBeVisible = false;
			
			if (_level != null)
			{
				_level.Hide(instant);
			}
		}

		public void SetConnectionVisibility()
		{
			foreach (OverworldConnection connection in _connections)
			{
				OverworldNode otherNode = connection.Other(this);
				// A connection shows only when neither end is Locked.
				connection.gameObject.SetActive(Completion != LevelCompletion.Locked && otherNode.Completion != LevelCompletion.Locked);
			}
		}
		
		public override string ToString() => name;

		private void DoFX()
		{
			// Killing the old tween runs its OnKill, which nulls the field before the new tween is
			// assigned.
			_fxTween?.Kill();
			
			if (_selected)
			{
				// Selection wins over hover: settle to 1.0 in 0.3s, then pulse between 1.0 and
				// 1.15 every 1.5s.
				_fxTween = DOTween.Sequence()
					.Append(DOTween.To(GetRadiusMultiplier, SetRadiusMultiplier, 1.0f, 0.3f).SetEase(Ease.OutSine))
					.Append(DOTween.To(GetRadiusMultiplier, SetRadiusMultiplier, 1.15f, 1.5f).SetEase(Ease.InOutSine).SetLoops(1000, LoopType.Yoyo))
					.OnKill(() =>
					{
						_fxTween = null;
					});
			}
			else if (_hovered)
			{
				// Grows to 1.15 with a slight overshoot.
				_fxTween = DOTween.Sequence()
					.Append(DOTween.To(GetRadiusMultiplier, SetRadiusMultiplier, 1.15f, 0.5f).SetEase(Ease.OutBack))
					.OnKill(() =>
					{
						_fxTween = null;
					});
			}
			else
			{
				// Only tweens back to 1.0 when alpha or radius is off its resting value.
				if (Math.Abs(GetOutlineAlpha() - NormalAlpha) > 0.0001f || Math.Abs(GetRadiusMultiplier() - 1.0f) > 0.0001f)
				{
					_fxTween = DOTween.Sequence()
						.Append(DOTween.To(GetRadiusMultiplier, SetRadiusMultiplier, 1.0f, 0.2f))
						.OnKill(() =>
						{
							_fxTween = null;
						});
				}
			}
		}

		private float GetRadiusMultiplier()
		{
			return _radiusMultiplier;
		}
		private void SetRadiusMultiplier(float value)
		{
			_radiusMultiplier = value;
			Draw();
		}
		private float GetOutlineAlpha()
		{
			if (_hovered || _selected)
				return HighlightedAlpha;
			if (Completion == LevelCompletion.Unlocked)
				return UnlockedNormalAlpha;
			return NormalAlpha;
		}
		private void Draw()
		{
			// Below 0.99 an arc shrinks in radius and thickens as CircleFilled rises. With
			// OutlineRadius 15, multiplier 1, a status other than Unlocked and CircleFilled 0.5,
			// the radius is 15 * 0.75 = 11.25 and the thickness Lerp(1, 15, 0.5) = 8.
			if (CircleFilled < 0.99f)
			{
				_selectionOutline.Type = DiscType.Arc;
				_selectionOutline.ColorMode = Disc.DiscColorMode.GradientRadial;
				_selectionOutline.Radius = OutlineRadius * _radiusMultiplier * Mathf.LerpUnclamped(1.0f, 0.5f, CircleFilled);
				
				float thickness;
				Color colorInner;
				Color colorOuter;
				if (Completion == LevelCompletion.Unlocked)
				{
					// Mathf.Lerp clamps its t, so thickness reaches 4 at zoom 1 and stays there.
					thickness = Mathf.Lerp(1.5f, 4.0f, Main.Overworld.ZoomLevelControl);
					Color color = UnlockedColor;
					color.a = GetOutlineAlpha() * Main.Overworld.GlobalUIAlpha;
					colorInner = color;
					colorOuter = color;
					
					// Dash spacing falls to 0 by CircleFilled 0.5, where dashing also turns off.
					_selectionOutline.DashSpacing = Mathf.Lerp(0.3f, 0.0f, CircleFilled * 2);
					_selectionOutline.Dashed = CircleFilled < 0.5f;
				}
				else
				{
					thickness = 1.0f;
					Color color = NormalColor;
					color.a = GetOutlineAlpha() * Main.Overworld.GlobalUIAlpha;
					colorInner = color;
					colorOuter = color;
					
					_selectionOutline.Dashed = false;
				}

				_selectionOutline.Thickness = Mathf.LerpUnclamped(thickness, OutlineRadius, CircleFilled);
				_selectionOutline.ColorInner = colorInner;
				_selectionOutline.ColorOuter = colorOuter;
			}
			else
			{
				_selectionOutline.Type = DiscType.Ring;
				_selectionOutline.ColorMode = Disc.DiscColorMode.Solid;
				_selectionOutline.Radius = OutlineRadius * _radiusMultiplier;
				
				Color color = Completion == LevelCompletion.Unlocked ? UnlockedColor : NormalColor;
				// Both colours have alpha 1, so this sets the alpha to the outline alpha times the
				// global UI alpha.
				color.a *= GetOutlineAlpha() * Main.Overworld.GlobalUIAlpha;
				_selectionOutline.Color = color;
				
				_selectionOutline.Dashed = false;
			}
		}
	}
}
