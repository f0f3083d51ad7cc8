// Stand-in of Unity's IMGUI styling types (GUIStyle, GUIStyleState, GUISkin, GUIContent, Font and
// the enums) for the Bus it! scripts; not Unity. Nothing is drawn: styles only hold their values
// and give a plain size estimate (CalcHeight).
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
    }

    [Serializable]
    public class GUIContent
    {
        public string text = string.Empty;
        public Texture image;
        public string tooltip = string.Empty;

        public static GUIContent none => new GUIContent(string.Empty);

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text; this.image = image; this.tooltip = tooltip; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }

        public override string ToString() => text + (image != null ? " [" + image.name + "]" : "");
    }

    [Serializable]
    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;

        public GUIStyleState() { }
        internal GUIStyleState(GUIStyleState o) { background = o.background; textColor = o.textColor; }
    }

    [Serializable]
    public class GUIStyle
    {
        /// <summary>Font size used for estimates when fontSize is 0 (the font's own size).</summary>
        public const int DefaultFontSize = 12;

        public string name = string.Empty;
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
        public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState(), onFocused = new GUIStyleState();
        public RectOffset border = new RectOffset(), margin = new RectOffset(), padding = new RectOffset(), overflow = new RectOffset();
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public bool richText = true;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public Vector2 contentOffset;
        public float fixedWidth, fixedHeight;
        public bool stretchWidth = true, stretchHeight;

        static GUIStyle s_None;
        /// <summary>The empty style (draws nothing).</summary>
        public static GUIStyle none => s_None ??= new GUIStyle { name = "none" };

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            name = other.name;
            normal = new GUIStyleState(other.normal); hover = new GUIStyleState(other.hover);
            active = new GUIStyleState(other.active); focused = new GUIStyleState(other.focused);
            onNormal = new GUIStyleState(other.onNormal); onHover = new GUIStyleState(other.onHover);
            onActive = new GUIStyleState(other.onActive); onFocused = new GUIStyleState(other.onFocused);
            border = Copy(other.border); margin = Copy(other.margin); padding = Copy(other.padding); overflow = Copy(other.overflow);
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; clipping = other.clipping; imagePosition = other.imagePosition;
            contentOffset = other.contentOffset; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight;
        }
        static RectOffset Copy(RectOffset o) => o == null ? new RectOffset() : new RectOffset(o.left, o.right, o.top, o.bottom);

        /// <summary>Plain estimate of one text line's height for this style.</summary>
        public float lineHeight => Mathf.Ceil((fontSize > 0 ? fontSize : DefaultFontSize) * 1.15f);

        // Estimate: lines of text (word-wrapped at an average character width of half the font size
        // when wordWrap is on) times the line height, beside/above the image, plus padding.
        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight != 0f) return fixedHeight;
            float fs = fontSize > 0 ? fontSize : DefaultFontSize;
            Texture image = content?.image;
            float imgW = image != null && imagePosition != ImagePosition.TextOnly ? image.width : 0f;
            float imgH = image != null && imagePosition != ImagePosition.TextOnly ? image.height : 0f;
            float textWidth = width - padding.horizontal - (imagePosition == ImagePosition.ImageLeft ? imgW : 0f);
            string text = content?.text ?? string.Empty;
            if (richText) text = StripTags(text);
            int lines = CountLines(text, wordWrap ? textWidth : float.PositiveInfinity, fs * 0.5f);
            float textH = lines * lineHeight;
            float h = imagePosition switch
            {
                ImagePosition.ImageAbove => textH + imgH,
                ImagePosition.ImageOnly => imgH,
                ImagePosition.TextOnly => textH,
                _ => Math.Max(textH, imgH),
            };
            return h + padding.vertical;
        }

        static int CountLines(string text, float width, float charWidth)
        {
            // Unity measures the text with the font's glyphs. Here a line holds width/charWidth
            // whole characters, and always at least one. For example, with font size 10, width 50
            // and no padding, a line holds 10 characters. "hello world again" then takes 3 lines,
            // because no two words fit with their space, so CalcHeight gives 3 × 12 = 36. A
            // 25-character word takes 3 lines.
            int perLine = float.IsInfinity(width) ? int.MaxValue : Math.Max(1, (int)(width / charWidth));
            int lines = 0;
            foreach (string para in text.Split('\n'))
            {
                int n = 1, len = 0;
                foreach (string word in para.Split(' '))
                {
                    int wl = word.Length;
                    int need = len == 0 ? wl : len + 1 + wl;
                    if (need <= perLine) { len = need; continue; }
                    if (len > 0) n++;                     // the word starts a new line
                    while (wl > perLine) { n++; wl -= perLine; } // a word longer than a line is broken
                    len = wl;
                }
                lines += n;
            }
            return Math.Max(1, lines);
        }

        static readonly Regex s_Tags = new Regex(@"</?(b|i|color|size|material|quad)(=[^>]*)?>", RegexOptions.Compiled);
        /// <summary>The text without rich-text tags (&lt;color=#xxx&gt;, &lt;b&gt;, ...).</summary>
        public static string StripTags(string text) => text == null ? null : s_Tags.Replace(text, string.Empty);

        public override string ToString() => "GUIStyle '" + name + "'";
    }

    public class GUISkin : ScriptableObject
    {
        public Font font;
        public GUIStyle box = new GUIStyle { name = "box", wordWrap = true, padding = new RectOffset(4, 4, 4, 4), alignment = TextAnchor.UpperCenter };
        public GUIStyle button = new GUIStyle { name = "button", padding = new RectOffset(6, 6, 3, 3), alignment = TextAnchor.MiddleCenter };
        public GUIStyle toggle = new GUIStyle { name = "toggle", padding = new RectOffset(15, 0, 3, 0) };
        public GUIStyle label = new GUIStyle { name = "label", wordWrap = true, padding = new RectOffset(0, 0, 3, 3) };
        public GUIStyle textField = new GUIStyle { name = "textfield", padding = new RectOffset(3, 3, 3, 3) };
        public GUIStyle textArea = new GUIStyle { name = "textarea", wordWrap = true, padding = new RectOffset(3, 3, 3, 3) };
        public GUIStyle window = new GUIStyle { name = "window" };
        public GUIStyle horizontalSlider = new GUIStyle { name = "horizontalslider" };
        public GUIStyle horizontalSliderThumb = new GUIStyle { name = "horizontalsliderthumb" };
        public GUIStyle verticalSlider = new GUIStyle { name = "verticalslider" };
        public GUIStyle verticalSliderThumb = new GUIStyle { name = "verticalsliderthumb" };
        public GUIStyle horizontalScrollbar = new GUIStyle { name = "horizontalscrollbar" };
        public GUIStyle horizontalScrollbarThumb = new GUIStyle { name = "horizontalscrollbarthumb" };
        public GUIStyle horizontalScrollbarLeftButton = new GUIStyle { name = "horizontalscrollbarleftbutton" };
        public GUIStyle horizontalScrollbarRightButton = new GUIStyle { name = "horizontalscrollbarrightbutton" };
        public GUIStyle verticalScrollbar = new GUIStyle { name = "verticalscrollbar" };
        public GUIStyle verticalScrollbarThumb = new GUIStyle { name = "verticalscrollbarthumb" };
        public GUIStyle verticalScrollbarUpButton = new GUIStyle { name = "verticalscrollbarupbutton" };
        public GUIStyle verticalScrollbarDownButton = new GUIStyle { name = "verticalscrollbardownbutton" };
        public GUIStyle scrollView = new GUIStyle { name = "scrollview" };
        public GUIStyle[] customStyles = new GUIStyle[0];

        GUIStyle[] Builtins() => new[] { box, button, toggle, label, textField, textArea, window, horizontalSlider, horizontalSliderThumb,
            verticalSlider, verticalSliderThumb, horizontalScrollbar, horizontalScrollbarThumb, horizontalScrollbarLeftButton,
            horizontalScrollbarRightButton, verticalScrollbar, verticalScrollbarThumb, verticalScrollbarUpButton, verticalScrollbarDownButton, scrollView };

        /// <summary>The style of that name (case-insensitive, as Unity), or null.</summary>
        public GUIStyle FindStyle(string styleName)
        {
            foreach (GUIStyle s in Builtins())
                if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            if (customStyles != null)
                foreach (GUIStyle s in customStyles)
                    if (s != null && string.Equals(s.name, styleName, StringComparison.OrdinalIgnoreCase)) return s;
            return null;
        }

        /// <summary>As FindStyle; logs and gives GUIStyle.none when there is no such style, as Unity.</summary>
        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s = FindStyle(styleName);
            // The message is written to standard output through Console. Unity's GetStyle logs it
            // as a warning through Debug instead.
            if (s == null) Console.WriteLine("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return s ?? GUIStyle.none;
        }
    }
}
