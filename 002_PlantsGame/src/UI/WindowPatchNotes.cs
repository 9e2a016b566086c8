/*
 * Lets the player dismiss the patch-notes window: the start-playing button closes the Window
 * component on the same GameObject.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PlantsGame.UI
{
    public class WindowPatchNotes : MonoBehaviour
    {
        [FormerlySerializedAs("Header")] [SerializeField]
        private TMP_Text _header;
        [SerializeField]
        private Button _buttonStartPlaying;

        private void Awake()
        {
            // Window is looked up once in Awake, so a Window component must already be on this
            // GameObject.
            _buttonStartPlaying.onClick.AddListener(GetComponent<Window>().Close);
        }
    }
}
