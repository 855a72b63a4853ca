// Stand-in for the Unity engine: GUIStyle, GUIStyleState, GUIContent, GUISkin and the text enums; sizes are estimated from the text and font size.
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4 }

    public enum TextClipping { Overflow = 0 }

    public enum FontStyle { Bold = 1 }

    public class GUIStyleState
    {
        /// <summary>
        /// The constructor is internal here, while Unity lets scripts create a GUIStyleState with
        /// new.
        /// </summary>
        internal GUIStyleState() { }

        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    /// <summary>
    /// text and tooltip are internal fields here; in Unity they are public properties that scripts
    /// can read and set.
    /// </summary>
    public class GUIContent
    {
        internal string text = "";
        internal string tooltip = "";

        public GUIContent(string text) { this.text = text; }

        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }

        public static GUIContent none { get; } = new GUIContent("");
    }

    public class GUIStyle
    {
        // Estimates of the default font: a character is this many times the font size wide, and a
        // line this many times the font size high.
        const float CharWidth = 0.55f;
        const float LineSpacing = 1.2f;
        const int DefaultFontSize = 13;

        /// <summary>
        /// This constructor is internal here; in Unity scripts can call new GUIStyle() to get an
        /// empty style.
        /// </summary>
        internal GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            active = other.active.Copy();
            focused = other.focused.Copy();
            padding = other.padding.Copy();
            alignment = other.alignment;
            clipping = other.clipping;
            contentOffset = other.contentOffset;
            fixedHeight = other.fixedHeight;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; } = (TextClipping)1;
        public Vector2 contentOffset { get; set; }
        public float fixedHeight { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public bool wordWrap { get; set; }

        int EffectiveFontSize { get { return fontSize > 0 ? fontSize : DefaultFontSize; } }

        public float lineHeight { get { return Mathf.Round(EffectiveFontSize * LineSpacing); } }

        internal float CharacterWidth { get { return EffectiveFontSize * CharWidth; } }

        /// <summary>
        /// Sizes here come from character counts times an estimated glyph width and line height,
        /// not from the font's real glyph metrics as in Unity.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            string[] lines = (content.text ?? "").Split('\n');
            int longest = 0;
            foreach (var line in lines) longest = Math.Max(longest, line.TrimEnd('\r').Length);
            float height = fixedHeight > 0f ? fixedHeight : lines.Length * lineHeight + padding.vertical;
            return new Vector2(longest * CharacterWidth + padding.horizontal, height);
        }

        // With wordWrap, words are laid into lines of the given width; without it only line breaks
        // start new lines.
        public float CalcHeight(GUIContent content, float width)
        {
            string text = content.text ?? "";
            if (!wordWrap) return text.Split('\n').Length * lineHeight + padding.vertical;
            return WrappedLines(text, width - padding.horizontal) * lineHeight + padding.vertical;
        }

        int WrappedLines(string text, float width)
        {
            int perLine = Math.Max(1, (int)(width / CharacterWidth + 0.01f));
            int lines = 0;
            foreach (var paragraph in text.Split('\n'))
            {
                lines++;
                int used = 0;
                foreach (var word in paragraph.TrimEnd('\r').Split(' '))
                {
                    int length = word.Length;
                    if (used > 0 && used + 1 + length > perLine) { lines++; used = 0; }
                    else if (used > 0) used++;
                    while (length > perLine) { lines++; length -= perLine; }
                    used += length;
                }
            }
            return lines;
        }
    }

    public class GUISkin
    {
        internal GUISkin() { }

        public GUIStyle label { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle box { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }

        // The built-in skin: light text on dark controls, with Unity's usual paddings.
        internal static GUISkin Builtin()
        {
            var light = new Color(0.9f, 0.9f, 0.9f);
            return new GUISkin
            {
                label = Style(new RectOffset(2, 2, 1, 2), TextAnchor.UpperLeft, true, light),
                button = Style(new RectOffset(6, 6, 3, 3), TextAnchor.MiddleCenter, false, light),
                box = Style(new RectOffset(4, 4, 4, 4), (TextAnchor)1, true, light),
                textField = Style(new RectOffset(3, 3, 3, 3), TextAnchor.UpperLeft, false, light),
                textArea = Style(new RectOffset(3, 3, 3, 3), TextAnchor.UpperLeft, true, light),
            };
        }

        static GUIStyle Style(RectOffset padding, TextAnchor alignment, bool wordWrap, Color text)
        {
            var style = new GUIStyle { padding = padding, alignment = alignment, wordWrap = wordWrap };
            style.normal.textColor = text;
            return style;
        }
    }
}
