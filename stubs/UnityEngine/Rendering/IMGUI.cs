// Stand-in for Unity's immediate-mode GUI and Gizmos (UnityEngine): draws nothing; a button or toggle whose label the
// host queued with GUI.HostPress reports one press the next time it is drawn; a text field, as Unity's, takes no null text.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset() { }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
    }

    [Serializable]
    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();

        /// <summary>The current skin's style of that name.</summary>
        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);
    }

    public class GUISkin : ScriptableObject
    {
        private readonly Dictionary<string, GUIStyle> _styles = new Dictionary<string, GUIStyle>();

        public GUIStyle label { get => GetStyle("label"); set => _styles["label"] = value; }
        public GUIStyle button { get => GetStyle("button"); set => _styles["button"] = value; }
        public GUIStyle box { get => GetStyle("box"); set => _styles["box"] = value; }
        public GUIStyle textField { get => GetStyle("textfield"); set => _styles["textfield"] = value; }
        public GUIStyle toggle { get => GetStyle("toggle"); set => _styles["toggle"] = value; }

        /// <summary>The style of that name (made on first request).</summary>
        public GUIStyle GetStyle(string styleName)
        {
            // The key is lower-cased, so names match in any letter case. An unknown name creates a
            // new empty style and keeps it. Unity instead reports an error and returns its shared
            // empty style.
            string key = styleName.ToLowerInvariant();
            if (!_styles.TryGetValue(key, out GUIStyle style))
            {
                style = new GUIStyle { name = styleName };
                _styles[key] = style;
            }
            return style;
        }
    }

    public class Event
    {
        /// <summary>Always a repaint event (there is no event loop).</summary>
        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public class GUI
    {
        private static readonly List<string> PendingPresses = new List<string>();
        private static GUISkin _skin;

        static GUI()
        {
            Engine.Resetting += PendingPresses.Clear;
        }

        /// <summary>Queues one press of the button or toggle with this label.</summary>
        public static void HostPress(string label) => PendingPresses.Add(label);

        internal static bool TakePress(string label) => label != null && PendingPresses.Remove(label);

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            // Unity's default skin comes with built-in label, button and other styles, each with
            // its own font and padding. Here the first read creates an empty skin, so each style
            // starts at zero size and zero padding.
            get => _skin != null ? _skin : _skin = new GUISkin();
            set => _skin = value;
        }

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void DrawTexture(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) => TakePress(text);

        public abstract class Scope : IDisposable
        {
            protected abstract void CloseScope();
            public void Dispose() => CloseScope();
        }
    }

    public class GUILayout
    {
        public static bool Button(string text, params GUILayoutOption[] options) => GUI.TakePress(text);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.TakePress(text);
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => GUI.TakePress(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) => text ?? throw new ArgumentNullException(nameof(text));
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }

        public class HorizontalScope : GUI.Scope
        {
            public HorizontalScope(params GUILayoutOption[] options) { }
            public HorizontalScope(GUIStyle style, params GUILayoutOption[] options) { }
            protected override void CloseScope() { }
        }

        public class VerticalScope : GUI.Scope
        {
            public VerticalScope(params GUILayoutOption[] options) { }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { }
            protected override void CloseScope() { }
        }

        public class ScrollViewScope : GUI.Scope
        {
            public ScrollViewScope(Vector2 scrollPosition, params GUILayoutOption[] options) => this.scrollPosition = scrollPosition;

            public Vector2 scrollPosition { get; }
            protected override void CloseScope() { }
        }
    }

    public class GUILayoutUtility
    {
        /// <summary>
        /// The rect always sits at the origin. Unity returns the rect reserved in the current
        /// layout group, so there its x and y depend on the controls laid out before it.
        /// </summary>
        public static Rect GetRect(float width, float height) => new Rect(0f, 0f, width, height);
    }

    public class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
