// Stand-in of Unity's immediate-mode GUI class (the GUI.* calls the Bus it! scripts make); not Unity.
// Nothing is drawn: in the Repaint pass each control records what it shows (IMGUIHost.LastControls);
// in an input pass the control that takes the host's click or typed text reacts as in Unity.
using System;

namespace UnityEngine
{
    public static class GUI
    {
        static GUISkin s_Skin, s_DefaultSkin;

        /// <summary>The skin in use; set to null (and at the start of each OnGUI call) it is the plain default skin.</summary>
        public static GUISkin skin
        {
            get => s_Skin ?? (s_DefaultSkin ??= ScriptableObject.CreateInstance<GUISkin>());
            set => s_Skin = value;
        }

        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static Color contentColor = Color.white;
        public static bool enabled = true;
        public static bool changed;

        internal static void ResetState()
        {
            s_Skin = null;
            color = backgroundColor = contentColor = Color.white;
            enabled = true;
            changed = false;
        }

        static GUIStyle S(GUIStyle style) => style ?? GUIStyle.none;
        static GUIContent C(string text) => new GUIContent(text ?? string.Empty);
        static GUIContent C(Texture image) => new GUIContent(image);

        // ---------------------------------------------------------------- shown only

        public static void Box(Rect position, string text) => Box(position, C(text), skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Box(position, C(text), style);
        public static void Box(Rect position, Texture image, GUIStyle style) => Box(position, C(image), style);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => IMGUIHost.Record("Box", content, position);

        public static void Label(Rect position, string text) => Label(position, C(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Label(position, C(text), style);
        public static void Label(Rect position, Texture image) => Label(position, C(image), skin.label);
        public static void Label(Rect position, Texture image, GUIStyle style) => Label(position, C(image), style);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => IMGUIHost.Record("Label", content, position);

        public static void DrawTexture(Rect position, Texture image) => DrawTexture(position, image, ScaleMode.StretchToFill);
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) =>
            IMGUIHost.Record("DrawTexture", C(image), position);

        // ---------------------------------------------------------------- controls

        public static bool Button(Rect position, string text) => Button(position, C(text), skin.button);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, C(text), style);
        public static bool Button(Rect position, Texture image) => Button(position, C(image), skin.button);
        public static bool Button(Rect position, Texture image, GUIStyle style) => Button(position, C(image), style);
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            IMGUIHost.Record("Button", content, position);
            return IMGUIHost.TakeClick(position);
        }

        public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, C(text), skin.toggle);
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => Toggle(position, value, C(text), style);
        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            IMGUIHost.Record("Toggle", content, position, value);
            if (!IMGUIHost.TakeClick(position)) return value;
            changed = true;
            return !value;
        }

        public static int Toolbar(Rect position, int selected, string[] texts) => Toolbar(position, selected, texts, skin.button);
        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style)
        {
            int n = texts?.Length ?? 0;
            if (n == 0) return selected;
            style = S(style);
            // Unity's button grid: one row, gaps of the style's larger side margin, fixed sizes win.
            float gap = n > 1 ? Math.Max(style.margin.left, style.margin.right) : 0f;
            float w = style.fixedWidth != 0f ? style.fixedWidth : (position.width - gap * (n - 1)) / n;
            float h = style.fixedHeight != 0f ? style.fixedHeight : position.height;
            var cells = new Rect[n];
            for (int i = 0; i < n; i++)
            {
                cells[i] = new Rect(position.x + i * (w + gap), position.y, w, h);
                IMGUIHost.Record("Toolbar", C(texts[i]), cells[i], i == selected);
            }
            Event e = Event.current;
            Vector2 p = e != null ? e.mousePosition : Vector2.zero;
            if (!IMGUIHost.TakeClick(position)) return selected;
            for (int i = 0; i < n; i++)
                if (cells[i].Contains(p))
                {
                    if (i != selected) changed = true;
                    return i;
                }
            return selected;
        }

        public static string TextField(Rect position, string text) => TextField(position, text, -1, skin.textField);
        public static string TextField(Rect position, string text, GUIStyle style) => TextField(position, text, -1, style);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) =>
            DoText("TextField", position, text, false, maxLength);

        public static string TextArea(Rect position, string text) => TextArea(position, text, -1, skin.textArea);
        public static string TextArea(Rect position, string text, GUIStyle style) => TextArea(position, text, -1, style);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) =>
            DoText("TextArea", position, text, true, maxLength);

        static string DoText(string kind, Rect position, string text, bool multiline, int maxLength)
        {
            text ??= string.Empty;
            IMGUIHost.Record(kind, C(text), position);
            IMGUIHost.TakeClick(position);   // a click on the field gives it the keyboard (uses the event)
            if (IMGUIHost.TakeTyping(ref text, multiline, maxLength)) changed = true;
            return text;
        }

        // ---------------------------------------------------------------- groups and scroll views

        public static void BeginGroup(Rect position) => BeginGroup(position, GUIContent.none, GUIStyle.none);
        public static void BeginGroup(Rect position, GUIStyle style) => BeginGroup(position, GUIContent.none, style);
        public static void BeginGroup(Rect position, string text, GUIStyle style) => BeginGroup(position, C(text), style);
        public static void BeginGroup(Rect position, GUIContent content, GUIStyle style)
        {
            if (content != null && (!string.IsNullOrEmpty(content.text) || content.image != null))
                IMGUIHost.Record("Group", content, position);
            IMGUIHost.PushClip(position, Vector2.zero);
        }

        public static void EndGroup()
        {
            if (!IMGUIHost.PopClip()) Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing. Make sure they are balanced.");
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
            BeginScrollView(position, scrollPosition, viewRect, skin.horizontalScrollbar, skin.verticalScrollbar);

        // As Unity: outside Layout, the scrollbars a view needs take their room from the visible area,
        // and the scroll position is clamped to the content (0 on an axis without a scrollbar).
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect,
            GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar)
        {
            GUIStyle hs = S(horizontalScrollbar), vs = S(verticalScrollbar);
            Rect clip = position;
            EventType t = Event.current != null ? Event.current.type : EventType.Layout;
            if (t != EventType.Layout && t != EventType.Used)
            {
                bool needH = false, needV = false;
                if (viewRect.width > clip.width) { clip.height -= hs.fixedHeight + hs.margin.top; needH = true; }
                if (viewRect.height > clip.height)
                {
                    clip.width -= vs.fixedWidth + vs.margin.left; needV = true;
                    if (!needH && viewRect.width > clip.width) { clip.height -= hs.fixedHeight + hs.margin.top; needH = true; }
                }
                if (needH && hs != GUIStyle.none)
                    scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0f, viewRect.width - Math.Min(clip.width, viewRect.width));
                else
                    scrollPosition.x = hs != GUIStyle.none ? 0f : Mathf.Clamp(scrollPosition.x, 0f, Math.Max(viewRect.width - position.width, 0f));
                if (needV && vs != GUIStyle.none)
                    scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, viewRect.height - Math.Min(clip.height, viewRect.height));
                else
                    scrollPosition.y = vs != GUIStyle.none ? 0f : Mathf.Clamp(scrollPosition.y, 0f, Math.Max(viewRect.height - position.height, 0f));
            }
            // No scrollbar is recorded or can be dragged here, unlike Unity, where the scrollbars
            // are controls the user can move; here the position changes only when the caller
            // passes a new one.
            IMGUIHost.PushClip(clip, new Vector2(Mathf.Round(-scrollPosition.x - viewRect.x), Mathf.Round(-scrollPosition.y - viewRect.y)));
            return scrollPosition;
        }

        public static void EndScrollView() => EndScrollView(true);
        /// <summary>
        /// handleScrollWheel is ignored and the wheel never scrolls the view. In Unity, true lets
        /// scroll wheel events over the view move it.
        /// </summary>
        public static void EndScrollView(bool handleScrollWheel) => EndGroup();
    }
}
