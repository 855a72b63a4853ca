// Stand-in for the Unity engine: Event, the GUI event of the current OnGUI pass.
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, KeyDown = 4, Repaint = 7 }

    public sealed class Event
    {
        // Unity's EventType.Used, which the scripts never name.
        const EventType Used = (EventType)12;

        internal Event() { }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; }
        // The pointer on the screen; a script reads it in the coordinates of the GUI group, scroll
        // view or window it is drawing in, as the rectangles of its controls are.
        internal Vector2 screenPosition;
        public Vector2 mousePosition { get { return GUI.FromScreen(screenPosition); } }

        public void Use() { type = Used; }
    }
}
