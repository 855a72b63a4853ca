// Stand-in for the Unity engine: Input and KeyCode. Nothing is pressed, turned or moved except what the player queued: the keys and mouse buttons it holds, the wheel and the pointer.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        A = 97,
        D = 100,
        E = 101,
        Q = 113,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F11 = 292,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
    }

    public static class Input
    {
        // The pointer the player moved, bottom-left origin.
        public static Vector3 mousePosition { get { return GuiHost.Pointer; } }

        public static Vector2 mouseScrollDelta { get { return new Vector2(0f, GuiHost.Scrolled); } }

        // Unity's default axes: the arrow keys or WASD give -1, 0 or 1 at once, and the mouse its
        // movement since the last frame at 0.1 a pixel.
        public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Pair(KeyCode.D, KeyCode.RightArrow) - Pair(KeyCode.A, KeyCode.LeftArrow);
                case "Vertical": return Pair(KeyCode.W, KeyCode.UpArrow) - Pair(KeyCode.S, KeyCode.DownArrow);
                case "Mouse X": return GuiHost.PointerDelta.x * 0.1f;
                case "Mouse Y": return GuiHost.PointerDelta.y * 0.1f;
                default: return 0f;
            }
        }

        static float Pair(KeyCode a, KeyCode b) { return GetKey(a) || GetKey(b) ? 1f : 0f; }

        public static bool GetKey(KeyCode key) { return GuiHost.Held(key); }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == GuiHost.FrameKey; }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }

        public static bool GetMouseButtonUp(int button) { return GuiHost.ButtonUp == button; }
    }
}
