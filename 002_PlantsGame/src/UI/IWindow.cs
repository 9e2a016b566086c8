using System;
using UnityEngine;

namespace PlantsGame.UI
{
    /// <summary>
    /// A window GameUI manages: it raises Opened when it becomes visible and Closed when it is
    /// hidden, so GameUI can track the one open window and restore the stacked ones.
    /// </summary>
    public interface IWindow : IVisibilityToggle
    {
        event Action<IWindow> Opened;
        event Action<IWindow> Closed;

        bool PointerOverWindow { get; }

        /// <summary>
        /// When another window opens over this one, this one is opened again once that window
        /// closes.
        /// </summary>
        bool ReopenWhenOtherWindowClosed { get; }

        /// <summary>
        /// The color the screen overlay fades to while this window is open.
        /// </summary>
        Color OverlayColor { get; }

        GameObject gameObject { get; }

        void Open();
        void Close();
        void ProcessCancel();
    }
}
