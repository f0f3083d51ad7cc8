// Stand-in of Unity's GUILayout (the calls the Bus it! scripts make); not Unity. No layout is
// computed: areas are groups, horizontal/vertical blocks and spaces only keep their nesting, and
// GUILayout controls are recorded without a rect (hasRect false); a button is clicked by its text.
using System;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Type { fixedWidth, fixedHeight, minWidth, maxWidth, minHeight, maxHeight, stretchWidth, stretchHeight }
        internal readonly Type type;
        internal readonly object value;
        internal GUILayoutOption(Type type, object value) { this.type = type; this.value = value; }
    }

    public static class GUILayout
    {
        static GUIContent C(string text) => new GUIContent(text ?? string.Empty);

        public static GUILayoutOption Height(float height) => new GUILayoutOption(GUILayoutOption.Type.fixedHeight, height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption(GUILayoutOption.Type.minWidth, minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption(GUILayoutOption.Type.maxWidth, maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption(GUILayoutOption.Type.minHeight, minHeight);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption(GUILayoutOption.Type.maxHeight, maxHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchWidth, expand);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption(GUILayoutOption.Type.stretchHeight, expand);

        // An area is a group: GUI.* calls inside it are offset and clipped by it.
        public static void BeginArea(Rect screenRect) => GUI.BeginGroup(screenRect);
        public static void BeginArea(Rect screenRect, GUIStyle style) => GUI.BeginGroup(screenRect, style);
        public static void EndArea() => GUI.EndGroup();

        /// <summary>
        /// These bodies are empty. Unlike Unity, an unbalanced Begin/End pair gives no error here,
        /// and the options and styles passed in have no effect.
        /// </summary>
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) => Label(C(text), GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(C(text), style, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) =>
            IMGUIHost.RecordLayout("Label", content);

        public static bool Button(string text, params GUILayoutOption[] options) => Button(C(text), GUI.skin.button, options);
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(C(text), style, options);
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            IMGUIHost.RecordLayout("Button", content);
            return IMGUIHost.TakeLayoutClick(content);
        }
    }
}
