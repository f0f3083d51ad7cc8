// Part of the stand-in of Unity's engine API for the Bus it! scripts; not Unity. IMGUIHost is the
// stand-in's own (not Unity's) driver of the immediate-mode GUI: each frame it runs the OnGUI calls
// in a Layout pass and a Repaint pass (which records every control shown), then one Layout + input
// pass for each click or typed text the host queued. Clicks follow Unity's rule: the first
// interactive, enabled control (in draw order) whose on-screen rect, inside the visible part of its
// groups / scroll views, holds the point takes the click and uses the event.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>One control shown in the last Repaint pass.</summary>
    public class GUIControlInfo
    {
        public string kind;        // Box, Label, Button, Toggle, Toolbar (one per cell), TextField, TextArea, DrawTexture, Group
        public string text;        // the text shown ("" if none)
        public string image;       // the image's name (null if none)
        public Rect rect;          // on screen, after group and scroll offsets (not clipped); GUILayout controls: none
        public bool enabled;       // GUI.enabled when drawn
        public bool hasRect;       // false for GUILayout controls (clicked by their text)
        public bool visible;       // some of the rect is inside the visible part of its groups / scroll views
        public Rect visibleRect;   // the part of rect that is visible
        public bool on;            // Toggle: its value; Toolbar cell: the selected one

        public override string ToString()
        {
            string s = kind + " \"" + text + "\"";
            if (image != null) s += " [" + image + "]";
            if (!hasRect) s += " (layout)";
            else
            {
                s += " (" + Num(rect.x) + ", " + Num(rect.y) + ", " + Num(rect.width) + ", " + Num(rect.height) + ")";
                if (!visible) s += " hidden";
            }
            if (on) s += " on";
            if (!enabled) s += " disabled";
            return s;
        }
        static string Num(float f) => f.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static class IMGUIHost
    {
        enum InputKind { Click, LayoutClick, Type }
        sealed class PendingInput { public InputKind kind; public Vector2 point; public string text; }
        struct Clip { public Rect rect; public Vector2 offset; }   // rect: visible area on screen; offset: local -> screen

        static readonly Vector2 s_Nowhere = new Vector2(-10000f, -10000f);
        static readonly Queue<PendingInput> s_Queue = new Queue<PendingInput>();
        static readonly List<Clip> s_Clips = new List<Clip>();
        static List<GUIControlInfo> s_Recording;
        static List<GUIControlInfo> s_Last = new List<GUIControlInfo>();
        static PendingInput s_Input;

        public static IReadOnlyList<GUIControlInfo> LastControls => s_Last;

        /// <summary>Runs the GUI of one frame: Layout, Repaint (recorded), then a Layout + input pass per queued input.</summary>
        public static void RunFrame(IList<Action> onGUICalls)
        {
            RunPass(EventType.Layout, onGUICalls, null);
            var recording = new List<GUIControlInfo>();
            s_Recording = recording;
            try { RunPass(EventType.Repaint, onGUICalls, null); }
            finally { s_Recording = null; }
            s_Last = recording;

            for (int n = s_Queue.Count; n > 0 && s_Queue.Count > 0; n--)
            {
                PendingInput input = s_Queue.Dequeue();
                RunPass(EventType.Layout, onGUICalls, null);
                RunPass(input.kind == InputKind.Type ? EventType.KeyDown : EventType.MouseUp, onGUICalls, input);
            }
            Event.current = null;
        }

        /// <summary>A click at a GUI point (origin top left), delivered in the next frame's input pass.</summary>
        public static void QueueClick(Vector2 guiPoint) =>
            s_Queue.Enqueue(new PendingInput { kind = InputKind.Click, point = guiPoint });

        /// <summary>Clicks the last drawn control of the last frame showing that text (rich-text tags
        /// ignored) or image name: at the centre of its visible part, or a GUILayout control by its text.</summary>
        public static bool QueueClickControl(string textOrImage)
        {
            GUIControlInfo found = null;
            for (int pass = 0; pass < 2 && found == null; pass++)
                for (int i = s_Last.Count - 1; i >= 0; i--)
                {
                    GUIControlInfo c = s_Last[i];
                    if (!Shows(c, textOrImage)) continue;
                    if (pass == 0 && !(c.enabled && (c.visible || !c.hasRect))) continue;
                    found = c;
                    break;
                }
            if (found == null) return false;
            if (found.hasRect) QueueClick(found.visible ? found.visibleRect.center : found.rect.center);
            else s_Queue.Enqueue(new PendingInput { kind = InputKind.LayoutClick, text = found.text });
            return true;
        }

        /// <summary>Text typed into the next TextField / TextArea drawn in the next frame's input pass ('\b' deletes).</summary>
        public static void QueueType(string text) =>
            s_Queue.Enqueue(new PendingInput { kind = InputKind.Type, text = text ?? string.Empty });

        public static void Reset()
        {
            s_Queue.Clear();
            s_Last = new List<GUIControlInfo>();
            s_Recording = null;
            s_Input = null;
            Event.current = null;
            ResetState();
        }

        static bool Shows(GUIControlInfo c, string query)
        {
            if (query == null) return false;
            if (c.image != null && c.image == query) return true;
            if (c.text == null) return false;
            if (c.text == query) return true;
            string plain = GUIStyle.StripTags(c.text);
            return plain == query || (query.Trim().Length > 0 && plain.Trim() == query.Trim());
        }

        static void RunPass(EventType type, IList<Action> calls, PendingInput input)
        {
            var e = new Event { type = type, screenMousePosition = input != null && input.kind == InputKind.Click ? input.point : s_Nowhere };
            if (type == EventType.MouseUp) { e.button = 0; e.clickCount = 1; }
            if (type == EventType.KeyDown && input != null && input.text.Length > 0) e.character = input.text[0];
            s_Input = input;
            Event.current = e;
            try
            {
                foreach (Action call in calls)
                {
                    ResetState();
                    try { call(); }
                    catch (Exception ex) { Debug.LogException(ex); }
                }
            }
            finally { ResetState(); s_Input = null; }
        }

        // Unity resets these before each OnGUI call.
        static void ResetState()
        {
            GUI.ResetState();
            s_Clips.Clear();
        }

        // ------------------------------------------------------------ used by GUI / GUILayout / Event

        static Clip Top
        {
            get
            {
                if (s_Clips.Count > 0) return s_Clips[s_Clips.Count - 1];
                int w = Screen.width, h = Screen.height;
                Rect root = w > 0 && h > 0 ? new Rect(0f, 0f, w, h) : new Rect(-1e6f, -1e6f, 2e6f, 2e6f);
                return new Clip { rect = root, offset = Vector2.zero };
            }
        }

        internal static Vector2 CurrentOffset => Top.offset;

        internal static bool Repainting => s_Recording != null && Event.current != null && Event.current.type == EventType.Repaint;

        internal static Rect ToScreen(Rect local)
        {
            Vector2 o = Top.offset;
            return new Rect(local.x + o.x, local.y + o.y, local.width, local.height);
        }

        static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            return x1 > x0 && y1 > y0 ? new Rect(x0, y0, x1 - x0, y1 - y0) : new Rect(x0, y0, 0f, 0f);
        }

        /// <summary>Begins a group / scroll view: visible area localClip (in the current coordinates),
        /// contents offset by localClip.position + scrollOffset.</summary>
        internal static void PushClip(Rect localClip, Vector2 scrollOffset)
        {
            Clip top = Top;
            s_Clips.Add(new Clip
            {
                rect = Intersect(ToScreen(localClip), top.rect),
                offset = top.offset + localClip.position + scrollOffset,
            });
        }

        internal static bool PopClip()
        {
            if (s_Clips.Count == 0) return false;
            s_Clips.RemoveAt(s_Clips.Count - 1);
            return true;
        }

        internal static void Record(string kind, GUIContent content, Rect local, bool on = false)
        {
            if (!Repainting) return;
            Rect screen = ToScreen(local);
            Rect vis = Intersect(screen, Top.rect);
            s_Recording.Add(new GUIControlInfo
            {
                kind = kind,
                text = content?.text ?? string.Empty,
                image = content?.image != null ? content.image.name : null,
                rect = screen,
                enabled = GUI.enabled,
                hasRect = true,
                visible = vis.width > 0f && vis.height > 0f,
                visibleRect = vis,
                on = on,
            });
        }

        internal static void RecordLayout(string kind, GUIContent content)
        {
            if (!Repainting) return;
            s_Recording.Add(new GUIControlInfo
            {
                kind = kind,
                text = content?.text ?? string.Empty,
                image = content?.image != null ? content.image.name : null,
                enabled = GUI.enabled,
                hasRect = false,
            });
        }

        /// <summary>In a click pass: true (and the event used) if the click is on this enabled control's visible rect.</summary>
        internal static bool TakeClick(Rect local)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseUp || s_Input == null || s_Input.kind != InputKind.Click || !GUI.enabled) return false;
            Vector2 p = e.screenMousePosition;
            if (!ToScreen(local).Contains(p) || !Top.rect.Contains(p)) return false;
            e.Use();
            return true;
        }

        /// <summary>In a GUILayout click pass: true (and the event used) for the enabled layout button showing that text.</summary>
        internal static bool TakeLayoutClick(GUIContent content)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseUp || s_Input == null || s_Input.kind != InputKind.LayoutClick || !GUI.enabled) return false;
            if ((content?.text ?? string.Empty) != s_Input.text) return false;
            e.Use();
            return true;
        }

        /// <summary>In a typing pass: the first enabled text field drawn takes the typed text.</summary>
        internal static bool TakeTyping(ref string value, bool multiline, int maxLength)
        {
            Event e = Event.current;
            if (e == null || e.type != EventType.KeyDown || s_Input == null || s_Input.kind != InputKind.Type || !GUI.enabled) return false;
            var sb = new System.Text.StringBuilder(value ?? string.Empty);
            foreach (char ch in s_Input.text)
            {
                if (ch == '\b') { if (sb.Length > 0) sb.Length--; }
                else if ((ch == '\n' || ch == '\r') && !multiline) { }
                else sb.Append(ch);
            }
            if (maxLength >= 0 && sb.Length > maxLength) sb.Length = maxLength;
            value = sb.ToString();
            e.Use();
            return true;
        }
    }
}
