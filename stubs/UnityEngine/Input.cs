// Stand-in for the Unity engine: Input and KeyCode. Nothing is pressed except the key the player queued for this frame and the mouse button it holds.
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
        // The pointer the player moved, bottom-left origin; it never scrolls.
        public static Vector3 mousePosition { get { return GuiHost.Pointer; } }

        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }

        public static float GetAxis(string axisName) { return 0f; }

        public static float GetAxisRaw(string axisName) { return 0f; }

        public static bool GetKey(KeyCode key) { return GetKeyDown(key); }

        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == GuiHost.FrameKey; }

        public static bool GetMouseButton(int button) { return GuiHost.HeldButton == button; }

        public static bool GetMouseButtonDown(int button) { return GuiHost.FrameKey == KeyCode.Mouse0 + button; }

        public static bool GetMouseButtonUp(int button) { return GuiHost.ButtonUp == button; }
    }
}
