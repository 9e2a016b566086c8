using System.Text;
using PlantsGame.Input;

namespace PlantsGame.Tutorial
{
    public partial class ControlHint
    {
        /// <summary>
        /// Icons sit a little lower than the text baseline, hold words a little smaller.
        /// </summary>
        private const float IconVOffset = -0.1f;
        private const float HoldTextSize = 0.7f;

        /// <summary>
        /// Rebuilds the label: the icon for the device in use (a gamepad one if always asked for),
        /// the hold word if the action must be held, and the localized hint text, with the icon on
        /// the side the layout names. FollowOption hints stay empty while control hints are off.
        /// </summary>
        public void Refresh()
        {
            var device = Main.InputHandler != null ? Main.InputHandler.CurrentDeviceType : ControlDeviceType.KeyboardAndMouse;
            if (_alwaysUseGamepadIcon && device == ControlDeviceType.KeyboardAndMouse)
                device = ControlDeviceType.GamepadXbox;

            string icon = null;
            if (_hintIconSource != null)
            {
                _hintIconSource.SetDevice(device);
                // SetDevice builds only on a device change, so a new selector is built here once.
                if (_hintIconSource.IconString == null) _hintIconSource.Refresh();
                icon = _hintIconSource.IconString;
            }

            bool hidden = _visiblityLevel != ControlHintVisiblityLevel.AlwaysShow && !PlayerOptions.Option.ControlHints.Value;
            bool hold = !hidden && icon != null && _hintIconSource.SelectedActionHasHoldInteration;
            string holdText = hold && (_HoldInteractionDisplay & HoldInteractionDisplay.Text) > 0
                ? Configs.Strings.HoldInteractionLocalized
                : null;

            _builder ??= new StringBuilder();
            _builder.Clear();
            if (!hidden)
            {
                if (_iconAlignment == ControlHintLayout.IconRightOfText)
                {
                    AppendWithSize(_localizedHint, 1f);
                    AppendWithSize(holdText, HoldTextSize);
                    AppendWithVOffset(icon, IconVOffset);
                }
                else
                {
                    AppendWithVOffset(icon, IconVOffset);
                    AppendWithSize(holdText, HoldTextSize);
                    AppendWithSize(_localizedHint, 1f);
                }
            }

            _label.text = _builder.ToString();

            if (_holdInteractionVisualizer != null)
            {
                _holdInteractionVisualizer.Action = hold ? _hintIconSource.SelectedAction : null;
                _holdInteractionVisualizer.gameObject.SetActive(hold);
            }

            // Judged by what is set rather than by the text loaded so far, so a hint whose text
            // is still being looked up stays active and receives it.
            if (_deactivateGameObjectIfEmpty)
                gameObject.SetActive(!hidden && (icon != null || (_hintText != null && !_hintText.IsEmpty)));
        }
    }
}
