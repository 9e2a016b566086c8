// Stand-in for TextMeshPro (TMPro): text components as value holders on the UI Graphic; rich-text tags are kept as written.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4,
        LowerCase = 8,
        UpperCase = 16,
        SmallCaps = 32,
        Strikethrough = 64
    }

    public enum TextAlignmentOptions
    {
        Left,
        Center,
        Right,
        Justified
    }

    /// <summary>Concrete here (abstract in TMP) so a RequireComponent or an unset scene reference can add one.</summary>
    public class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private FontStyles m_fontStyle;
        [SerializeField] private TextAlignmentOptions m_textAlignment;

        public virtual string text
        {
            get => m_text;
            // Only stores the string. TextMeshPro also marks the mesh and layout for rebuilding,
            // but nothing is parsed or drawn here.
            set => m_text = value;
        }

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                c.a = value;
                color = c;
            }
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public class TMP_InputField : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            // Only stores the string. TMP's input field also updates its text component and raises
            // onValueChanged.
            set => m_Text = value;
        }
    }

    [Serializable]
    public class TMP_SpriteCharacter
    {
        public string name;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteCharacter> spriteCharacterTable = new List<TMP_SpriteCharacter>();
    }
}
