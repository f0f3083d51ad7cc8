// Stand-in of Unity's IMGUI Event (Event.current, EventType, Use) for the Bus it! scripts; not Unity.
// IMGUIHost sets Event.current for each OnGUI pass; outside OnGUI it is null, as in Unity.

namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6,
        Repaint = 7, Layout = 8, DragUpdated = 9, DragPerform = 10, Ignore = 11, Used = 12,
        ValidateCommand = 13, ExecuteCommand = 14, DragExited = 15, ContextClick = 16,
    }

    public class Event
    {
        public static Event current { get; set; }

        public EventType type;
        /// <summary>Typed text carried by a KeyDown event of the stand-in (a whole string at once).</summary>
        public char character;
        public int button;
        public int clickCount;

        // Where the mouse is, in screen GUI coordinates (origin top left); mousePosition is relative
        // to the current group / scroll view, as in Unity.
        internal Vector2 screenMousePosition;

        public Vector2 mousePosition
        {
            get => screenMousePosition - IMGUIHost.CurrentOffset;
            set => screenMousePosition = value + IMGUIHost.CurrentOffset;
        }


        /// <summary>Marks the event used: its type becomes Used. Ignored for Layout and Repaint, as Unity.</summary>
        public void Use()
        {
            if (type == EventType.Repaint || type == EventType.Layout) return;
            type = EventType.Used;
        }

        public override string ToString() => "Event:" + type;
    }
}
