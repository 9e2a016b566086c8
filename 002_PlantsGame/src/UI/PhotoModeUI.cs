/*
 * Shows the photo mode overlay: its object starts hidden along with the recording indicator, and
 * each activation resets the white flash overlay to fully transparent. FadeFlash tweens the
 * overlay's alpha, killing any running fade first so a new flash replaces the old one.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class PhotoModeUI : MonoBehaviour
    {
        [SerializeField] private GameObject _recordingIndicator;
        [SerializeField] private RawImage _flashOverlay;

        public GameObject RecordingIndicator => _recordingIndicator;

        public bool Active
        {
            get => gameObject.activeSelf;
            set
            {
                gameObject.SetActive(value);
                if (value)
                {
                    _flashOverlay.color = new Color(1, 1, 1, 0);
                }
            }
        }

        private void Awake()
        {
            Active = false;
            _recordingIndicator.SetActive(false);
        }

        public void FadeFlash(float targetAlpha, float duration)
        {
            _flashOverlay.DOKill();
            _flashOverlay.DOFade(targetAlpha, duration);
        }
    }
}
