// Stand-in for Unity's Canvas and CanvasGroup (UnityEngine): stored values for the UI.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    /// <summary>
    /// This stub only stores the values. Nothing reads them to lay out or scale UI, unlike Unity,
    /// where renderMode and scaleFactor change how the canvas is drawn.
    /// </summary>
    public class Canvas : Behaviour
    {
        [SerializeField] private float _scaleFactor = 1f;
        [SerializeField] private RenderMode _renderMode;
        [SerializeField] private Camera _worldCamera;

        public float scaleFactor { get => _scaleFactor; set => _scaleFactor = value; }
        public RenderMode renderMode { get => _renderMode; set => _renderMode = value; }
        public Camera worldCamera { get => _worldCamera; set => _worldCamera = value; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;
        [SerializeField] private bool _blocksRaycasts = true;
        [SerializeField] private bool _ignoreParentGroups;

        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable { get => _interactable; set => _interactable = value; }
        public bool blocksRaycasts { get => _blocksRaycasts; set => _blocksRaycasts = value; }
        public bool ignoreParentGroups { get => _ignoreParentGroups; set => _ignoreParentGroups = value; }
    }

}
