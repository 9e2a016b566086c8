/*
 * Passes tab-switch input to listeners without keeping any tab state of its own. It is registered
 * with the input handler as an ITabbable only while enabled, and SwitchTab raises TabSwitched with
 * the direction it was given.
 */
using MEC;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PlantsGame.UI
{
    public class TabEvents : MonoBehaviour, ITabbable
    {
        public event TabSwitchEvent TabSwitched;
        public delegate void TabSwitchEvent(int direction);

        public void SwitchTab(int direction)
        {
            TabSwitched?.Invoke(direction);
        }

        /// <summary>
        /// Registering and deregistering in OnEnable and OnDisable keep the input handler's set
        /// matched to the enabled objects.
        /// </summary>
        private void OnEnable()
        {
            Main.InputHandler.RegisterTabbable(this);
        }

        private void OnDisable()
        {
            Main.InputHandler.DeregisterTabbable(this);
        }
    }
}
