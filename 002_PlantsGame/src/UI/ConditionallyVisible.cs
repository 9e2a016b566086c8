/*
 * Shows or hides its GameObject from two serialized conditions, a required connected input device
 * and a platform, checked once in Awake. When a specific device is required, it also rechecks on
 * every InputDeviceConnected event and stays subscribed while inactive, so a later connection can
 * show it again.
 */
using PlantsGame.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace PlantsGame.UI
{
    public class ConditionallyVisible : MonoBehaviour
    {
        /// <summary>
        /// FormerlySerializedAs keeps values saved under either older field name.
        /// </summary>
        [FormerlySerializedAs("_inputDevice"), FormerlySerializedAs("_mode"), SerializeField] private InputDeviceConditional _connectedInputDevice;
        [SerializeField] private PlatformConditional _platform;

        private void Awake()
        {
            if (_connectedInputDevice != InputDeviceConditional.Any)
            {
                Main.InputHandler.InputDeviceConnected += UpdateVisibility;
            }

            UpdateVisibility();
        }

        private void OnDestroy()
        {
            Main.InputHandler.InputDeviceConnected -= UpdateVisibility;
        }

        private void UpdateVisibility()
        {
            if (!Application.isPlaying)
            {
                // Don't update in editor
                return;
            }

            bool deviceAllowed =
                _connectedInputDevice is InputDeviceConditional.Any
                || (_connectedInputDevice is InputDeviceConditional.Gamepad &&
                    Main.InputHandler.AnyConnectedGamepad != null)
                || (_connectedInputDevice is InputDeviceConditional.Keyboard &&
                    Main.InputHandler.AnyConnectedKeyboard != null);

            // Only the Any or Standalone platform settings can pass; any other setting hides the
            // object whatever devices are connected.
            bool shouldEnable = deviceAllowed && (_platform is PlatformConditional.Any or PlatformConditional.Standalone);
            gameObject.SetActive(shouldEnable);
        }
    }
}
