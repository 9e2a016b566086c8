/*
 * Slot in the save/load window that shows a saved game's thumbnail, auto-save tag and label, or a
 * new-save icon. Clicks, hovers and selection are forwarded to the parent WindowSaveLoad found in
 * Awake. Pointer exit sends null, which clears the preview. Setting SavedGame fills the visuals,
 * and setting IsNewSavedGameButton to true clears them.
 */
using PlantsGame.Localization;
using PlantsGame.Saving;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
	public class SavedGameButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler
	{
		[SerializeField] private RawImage Thumbnail;
		[SerializeField] private GameObject AutoSaveTag;
		[SerializeField] private GameObject NewSaveIcon;
		[FormerlySerializedAs("Button")]
		[SerializeField] private Button _button;

		private WindowSaveLoad _saveLoad;
		private TMP_Text _label;
		private SavedGameFile _savedGame;
		private bool _isNewSavedGameButton;

		public Button Button => _button;
		public bool IsNewSavedGameButton
		{
			get => _isNewSavedGameButton;
			set
			{
				_isNewSavedGameButton = value;
				if (value)
				{
					Thumbnail.texture = null;
					AutoSaveTag.gameObject.SetActive(false);
					_savedGame = null;
					_label.enabled = false;
				}
				NewSaveIcon.gameObject.SetActive(value);
			}
		}
		public bool Focused
		{
			set
			{
				var colors = _button.colors;
				// The normal color is black when focused and clear otherwise. It is also written
				// straight into the target graphic's own color.
				colors.normalColor = value ? Color.black : Color.clear;
				_button.colors = colors;
				_button.targetGraphic.color = colors.normalColor;
			}
		}

		public SavedGameFile SavedGame
		{
			get => _savedGame;
			set
			{
				_savedGame = value;
				if (_savedGame != null)
				{
					Thumbnail.texture = _savedGame.Thumbnail;

					var size = Thumbnail.rectTransform.rect.size;
					float ratio = size.x / size.y;
					// Only images wider than they are tall are cropped. A ratio of 2 gives uvRect
					// (0, 0.5, 1, 0.5), which is the top half of the texture.
					if (ratio > 1) Thumbnail.uvRect = new Rect(0f, 1f - (1f / ratio), 1, 1f / ratio);

					AutoSaveTag.gameObject.SetActive(_savedGame.IsAutoSave);
					// Refresh reads _savedGame, so it has to run after the assignment above.
					Refresh();
					NewSaveIcon.gameObject.SetActive(false);
				}
				else
				{
					Thumbnail.texture = null;
					AutoSaveTag.gameObject.SetActive(false);
					_label.enabled = true;
					// A null save leaves the slot labelled "error".
					_label.text = "error";
				}
			}
		}

		public void Refresh()
		{
			_label.enabled = true;
			// Default-named saves and auto-saves are labelled with their relative timestamp, and
			// the rest with their display name. _savedGame must be non-null here.
			_label.text = _savedGame.HasDefaultName || _savedGame.IsAutoSave
				? _savedGame.Timestamp.PrintRelativeDateLocalized()
				: _savedGame.DisplayName;
		}

		private void Awake()
		{
			// The first TMP_Text child becomes the label. IsNewSavedGameButton and SavedGame both
			// use it, so Awake must run before either is set.
			_label = GetComponentInChildren<TMP_Text>();
			_saveLoad = GetComponentInParent<WindowSaveLoad>();
			_button.onClick.AddListener(() => _saveLoad.OnButtonClicked(this));
		}

		public void OnPointerEnter(PointerEventData eventData) => _saveLoad.PreviewSaveButton(this);
		public void OnPointerExit(PointerEventData eventData) => _saveLoad.PreviewSaveButton(null);
		public void OnSelect(BaseEventData eventData) => _saveLoad.PreviewSaveButton(this);

	}
}
