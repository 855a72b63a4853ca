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
        public Vector2 mousePosition { get; set; }

        public void Use() { type = Used; }
    }
}
