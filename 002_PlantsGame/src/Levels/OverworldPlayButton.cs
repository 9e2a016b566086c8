/*
 * Text button for the overworld: it underlines on hover, asks the parent Overworld to zoom in or
 * start the level on click, and fades between nodes. MoveTo and SetVisible first kill tweens
 * targeted at the text, so only one fade on it runs at a time.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.Levels
{
	public class OverworldPlayButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
	{
		[SerializeField] private TMP_Text _text;
		
		public void OnPointerEnter(PointerEventData eventData)
		{
			_text.fontStyle = FontStyles.Underline;
		}
		public void OnPointerExit(PointerEventData eventData)
		{
			_text.fontStyle = FontStyles.Normal;
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			GetComponentInParent<Overworld>().ZoomInOrCloseAndStartLevel();
		}
		public void MoveTo(OverworldNode node)
		{
			// Stops any fade or move already running on the label so two sequences never fight over
			// its alpha and position.
			DOTween.Kill(_text);

			Sequence sequence = DOTween.Sequence().SetTarget(_text);
			// When already shown, the label fades out before the jump; when hidden, it is
			// activated and the fade-in starts from its current alpha.
			if (gameObject.activeSelf)
			{
				sequence.Append(_text.DOFade(0.0f, 0.5f));
			}
			else
			{
				gameObject.SetActive(true);
			}

			const float distance = 3.0f;
			float radius = node.Radius + distance;
			// The offset is in the node's local space. With a radius of 10 the label sits at (13,
			// 0, -3.9), scaled by the node's transform.
			Vector3 targetPos = node.transform.TransformPoint(radius, 0.0f, radius * -0.3f);
			sequence.AppendCallback(() =>
			{
				// The position is set in a callback so the jump happens after the fade-out, not
				// when MoveTo is called.
				transform.position = targetPos;
			});
			sequence.Append(_text.DOFade(1.0f, 0.5f));
		}
		
		public void SetVisible(bool visible, bool instant = false)
		{
			if (instant)
			{
				DOTween.Kill(_text);
				_text.alpha = visible ? 1.0f : 0.0f;
				gameObject.SetActive(visible);
			}
			else
			{
				gameObject.SetActive(true);
				DOTween.Kill(_text);
				
				if (visible)
				{
					_text.alpha = 0.0f;
					_text.DOFade(1.0f, 0.5f);
				}
				else
				{
					// The object is deactivated only after the fade-out completes.
					_text.DOFade(0.0f, 0.5f).OnComplete(() => gameObject.SetActive(false));
				}
			}
		}
	}
}
