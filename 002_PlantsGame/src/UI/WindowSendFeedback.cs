/*
 * Declares the serialized scene references for a feedback window: its panels, feedback-type and
 * navigation buttons, a thumbnail image, description and email input fields, and a progress bar.
 * The class defines no methods, so it only holds these references as they are assigned in the
 * inspector.
 */
using System;
using static PlantsGame.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityEngine.Rendering;


namespace PlantsGame.UI
{
    public class WindowSendFeedback : MonoBehaviour
    {
        [SerializeField]
        private GameObject MainPanel = null;
        [SerializeField]
        private Button ButtonLike = null;
        [SerializeField]
        private Button ButtonDislike = null;
        [SerializeField]
        private Button ButtonBug = null;
        [SerializeField]
        private Button _buttonBack = null;
        [SerializeField]
        private GameObject SendFeedbackButtons = null;
        [SerializeField]
        private Button ButtonSend = null;
        [SerializeField]
        private Button ButtonCancel = null;
        /// <summary>
        /// RawImage displays a Texture directly rather than a Sprite.
        /// </summary>
        [SerializeField]
        private RawImage ThumbnailViewer = null;
        [SerializeField]
        private TMP_InputField DescriptionInput = null;
        [SerializeField]
        private TMP_InputField EmailInput = null;
        [SerializeField]
        private GameObject FeedbackPanel = null;
        [SerializeField]
        private Image ProgressBar = null;
    }
}
