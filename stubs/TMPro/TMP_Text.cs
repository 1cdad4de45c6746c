// Stands in for TextMesh Pro's text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and their enums: they hold text and style, and measure text with a plain fixed-advance model; nothing is drawn.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Capline,
        CaplineLeft
    }

    public class TMP_TextInfo
    {
        public int characterCount;
    }

    public abstract class TMP_Text : MaskableGraphic, IPreferredSize
    {
        // Each character advances half the font size; a line is 1.2 font sizes high plus the line spacing (in hundredths of the size).
        private const float AdvancePerSize = 0.5f;
        private const float LineHeightPerSize = 1.2f;

        [SerializeField] private string _text = string.Empty;
        [SerializeField] private TMP_FontAsset _font;
        [SerializeField] private float _fontSize = 36f;
        [SerializeField] private FontStyles _fontStyle;
        [SerializeField] private TextAlignmentOptions _alignment;
        [SerializeField] private float _lineSpacing;
        [SerializeField] private int _maxVisibleCharacters = 99999;
        private readonly TMP_TextInfo _textInfo = new TMP_TextInfo();

        public virtual string text
        {
            get => _text;
            set => _text = value ?? string.Empty;
        }

        public TMP_FontAsset font
        {
            get => _font;
            set => _font = value;
        }

        public float fontSize
        {
            get => _fontSize;
            set => _fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => _fontStyle;
            set => _fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => _alignment;
            set => _alignment = value;
        }

        public float lineSpacing
        {
            get => _lineSpacing;
            set => _lineSpacing = value;
        }

        public bool richText { get; set; } = true;

        public int maxVisibleCharacters
        {
            get => _maxVisibleCharacters;
            set => _maxVisibleCharacters = value;
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                // Unlike TextMesh Pro, whose textInfo holds the counts from the last mesh update,
                // this stub recounts the characters on every read.
                ForceMeshUpdate();
                return _textInfo;
            }
        }

        // Counts the characters left once rich-text tags (when read) are taken out.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            // Both arguments are ignored and no mesh is built, unlike TextMesh Pro, which
            // regenerates the text mesh here.
            _textInfo.characterCount = PlainText().Length;
        }

        public Vector2 GetPreferredValues()
        {
            return Measure(0f);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return Measure(width);
        }

        float IPreferredSize.GetPreferredSize(int axis)
        {
            Vector2 size = Measure(axis == 1 && rectTransform != null ? rectTransform.sizeDelta.x : 0f);
            return axis == 0 ? size.x : size.y;
        }

        // Lines wrap at the given width when it is above zero.
        private Vector2 Measure(float width)
        {
            float advance = _fontSize * AdvancePerSize;
            float widest = 0f;
            int lines = 0;
            foreach (string line in PlainText().Split('\n'))
            {
                float lineWidth = line.TrimEnd('\r').Length * advance;
                int wrapped = width > 0f && lineWidth > width ? (int)Math.Ceiling(lineWidth / width) : 1;
                widest = Math.Max(widest, width > 0f ? Math.Min(lineWidth, width) : lineWidth);
                lines += wrapped;
            }
            float lineHeight = _fontSize * LineHeightPerSize + _fontSize * _lineSpacing / 100f;
            return new Vector2(widest, lines * lineHeight);
        }

        private string PlainText()
        {
            StringBuilder plain = new StringBuilder(_text.Length);
            bool inTag = false;
            foreach (char c in _text)
            {
                // Any text between angle brackets is dropped, while TextMesh Pro shows tags it
                // does not recognize as plain text.
                if (c == '<' && richText)
                {
                    inTag = true;
                }
                else if (c == '>' && inTag)
                {
                    inTag = false;
                }
                else if (!inTag)
                {
                    plain.Append(c);
                }
            }
            return plain.ToString();
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }
}
