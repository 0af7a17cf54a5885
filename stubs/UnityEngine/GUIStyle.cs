// Stand-in for Unity's IMGUI styling: GUIStyle, GUIStyleState, GUIContent, GUISkin, RectOffset and Font; text is measured with a plain per-character metric.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Font : Object
    {
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size)
        {
            return new Font { name = fontnames != null && fontnames.Length > 0 ? fontnames[0] : "" };
        }
    }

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
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor };
    }

    public class GUIContent
    {
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }

        public static GUIContent none { get; } = new GUIContent("");
        public string text { get; set; } = "";
    }

    public class GUIStyle
    {
        private const int DefaultFontSize = 13;
        private static readonly Regex Tags = new Regex("<[^<>]*>");

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            contentOffset = other.contentOffset;
            normal = other.normal.Copy();
            padding = other.padding.Copy();
            margin = other.margin.Copy();
        }

        public static GUIStyle none { get; } = new GUIStyle();

        public Font font { get; set; }
        /// <summary>0 means the default size (13).</summary>
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public Vector2 contentOffset { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();

        private float Size => fontSize > 0 ? fontSize : DefaultFontSize;
        private float CharWidth => Size * 0.55f;
        private float LineHeight => Size * 1.25f;

        /// <summary>Height of the content at the given width: lines (wrapped when wordWrap) times fontSize * 1.25, plus vertical padding.</summary>
        public float CalcHeight(GUIContent content, float width)
        {
            string text = content?.text ?? "";
            if (richText) text = Tags.Replace(text, "");
            float avail = Math.Max(CharWidth, width - padding.horizontal);
            int lines = 0;
            foreach (string paragraph in text.Split('\n')) lines += wordWrap ? WrappedLines(paragraph, avail) : 1;
            return lines * LineHeight + padding.vertical;
        }

        private int WrappedLines(string paragraph, float avail)
        {
            int lines = 1;
            float line = 0f;
            foreach (string word in paragraph.Split(' '))
            {
                float w = word.Length * CharWidth;
                if (line > 0f && line + CharWidth + w <= avail)
                {
                    line += CharWidth + w;
                    continue;
                }
                if (line > 0f) lines++;
                int spans = Math.Max(1, (int)Math.Ceiling(w / avail));
                lines += spans - 1;
                line = w - (spans - 1) * avail;
            }
            return lines;
        }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
    }
}
