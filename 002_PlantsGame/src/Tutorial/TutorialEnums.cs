using System;

namespace PlantsGame.Tutorial
{
    /// <summary>
    /// Where the tutorial draws its hint.
    /// </summary>
    public enum TutorialIconLocation
    {
        AtSource = 0,
        AtTarget,
        ScreenCenter,
        ScreenLeft
    }

    public enum ControlHintLayout
    {
        IconLeftOfText,
        IconRightOfText
    }

    /// <summary>
    /// FollowOption hints are hidden while the control-hints option is off.
    /// </summary>
    public enum ControlHintVisiblityLevel
    {
        FollowOption,
        AlwaysShow
    }

    /// <summary>
    /// How a hint shows that its action must be held: a "hold" word next to the icon, a filling
    /// ring, or both.
    /// </summary>
    [Flags]
    public enum HoldInteractionDisplay
    {
        None = 0,
        Text = 1,
        HoldInteractionVisualizer = 2
    }
}
