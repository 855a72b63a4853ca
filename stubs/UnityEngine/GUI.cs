// Stand-in for the Unity engine: GUI, immediate-mode controls that draw nothing, keep their state and are recorded for screen captures.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { ScaleToFit = 2 }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin builtin;
        static GUISkin current;

        public static GUISkin skin
        {
            get { return current ?? (current = Builtin); }
            set { current = value ?? Builtin; }
        }

        static GUISkin Builtin { get { return builtin ?? (builtin = GUISkin.Builtin()); } }

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static string tooltip { get; set; } = "";

        // The origins of the nested groups, scroll views, areas and windows, in screen space
        // before the GUI matrix; the last one is the current one.
        static readonly List<Vector2> origins = new List<Vector2> { Vector2.zero };

        // Control ids of this pass (0 is none), the names given to them, and those of the last pass.
        static int lastId;
        static string nextName;
        static Dictionary<int, string> names = new Dictionary<int, string>();
        static Dictionary<int, string> lastNames = new Dictionary<int, string>();
        static readonly HashSet<int> textIds = new HashSet<int>();
        static bool textFocused;

        // Each OnGUI pass starts from the built-in skin, white colour, enabled controls, the
        // identity matrix and a layout over the whole screen.
        internal static void BeginPass()
        {
            current = Builtin;
            color = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            tooltip = "";
            origins.Clear();
            origins.Add(Vector2.zero);
            lastId = 0;
            nextName = null;
            names = new Dictionary<int, string>();
            textIds.Clear();
            GUILayoutUtility.BeginPass(new Rect(0f, 0f, Screen.width, Screen.height));
        }

        internal static void EndPass()
        {
            textFocused = textIds.Contains(GUIUtility.keyboardControl);
            lastNames = names;
        }

        internal static Vector2 Origin { get { return origins[origins.Count - 1]; } }

        internal static void PushOrigin(Vector2 offset) { origins.Add(Origin + offset); }

        internal static void PopOrigin() { if (origins.Count > 1) origins.RemoveAt(origins.Count - 1); }

        internal static int NextControl(bool text)
        {
            int id = ++lastId;
            if (nextName != null) { names[id] = nextName; nextName = null; }
            if (text) textIds.Add(id);
            return id;
        }

        // A text control takes queued typing when it has keyboard focus, or when no text control
        // had focus in the last pass; it then keeps the focus. A click whose text begins its
        // contents focuses it, as a click on the field would.
        internal static string TextControl(string kind, Rect position, string text)
        {
            int id = NextControl(true);
            if (enabled && !string.IsNullOrEmpty(text) && GuiHost.TakeClick(text)) { GUIUtility.keyboardControl = id; textFocused = true; }
            if ((id == GUIUtility.keyboardControl || !textFocused || GUIUtility.keyboardControl == 0) && enabled && GuiHost.TakeType(out var typed))
            {
                text = typed;
                GUIUtility.keyboardControl = id;
                textFocused = true;
            }
            GuiHost.Record(kind, ToScreen(position), text);
            return text;
        }

        // A control is clicked by a queued click on its text, or by a left mouse-down over it, which it uses.
        internal static bool ClickControl(string kind, Rect position, string text, string shown)
        {
            NextControl(false);
            GuiHost.Record(kind, ToScreen(position), shown);
            if (!enabled) return false;
            var e = Event.current;
            if (e != null && e.type == EventType.MouseDown && e.button == 0 && position.Contains(e.mousePosition)) { e.Use(); return true; }
            return GuiHost.TakeClick(text);
        }

        // The rectangle's bounds on the screen, through the current origin and the GUI matrix.
        internal static Rect ToScreen(Rect r)
        {
            Vector2 o = Origin;
            float xMin = float.MaxValue, yMin = float.MaxValue, xMax = float.MinValue, yMax = float.MinValue;
            foreach (var corner in new[] { new Vector3(r.xMin, r.yMin), new Vector3(r.xMax, r.yMin), new Vector3(r.xMin, r.yMax), new Vector3(r.xMax, r.yMax) })
            {
                Vector3 p = matrix.MultiplyPoint(new Vector3(corner.x + o.x, corner.y + o.y));
                xMin = Mathf.Min(xMin, p.x); yMin = Mathf.Min(yMin, p.y);
                xMax = Mathf.Max(xMax, p.x); yMax = Mathf.Max(yMax, p.y);
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        // A point on the screen in the current GUI coordinates, the inverse of ToScreen.
        internal static Vector2 FromScreen(Vector2 p)
        {
            var m = matrix;
            float x = p.x - m.m03, y = p.y - m.m13, det = m.m00 * m.m11 - m.m01 * m.m10;
            return new Vector2((m.m11 * x - m.m01 * y) / det, (m.m00 * y - m.m10 * x) / det) - Origin;
        }

        public static void Label(Rect position, string text, GUIStyle style) { GuiHost.Record("Label", ToScreen(position), text); }

        public static void Label(Rect position, GUIContent content, GUIStyle style) { GuiHost.Record("Label", ToScreen(position), content.text); }

        public static void Box(Rect position, string text, GUIStyle style) { GuiHost.Record("Box", ToScreen(position), text); }

        public static void Box(Rect position, GUIContent content, GUIStyle style) { GuiHost.Record("Box", ToScreen(position), content.text); }

        public static bool Button(Rect position, string text, GUIStyle style) { return ClickControl("Button", position, text, text); }

        // An icon button, which has no text, is known by its tooltip, in a capture and to a click.
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { string name = string.IsNullOrEmpty(content.text) ? content.tooltip : content.text; return ClickControl("Button", position, name, name); }

        public static void DrawTexture(Rect position, Texture image) { }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static void BeginGroup(Rect position) { PushOrigin(position.position); }

        public static void EndGroup() { PopOrigin(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            PushOrigin(position.position - scrollPosition - viewRect.position);
            return scrollPosition;
        }

        public static void EndScrollView() { PopOrigin(); }

        // The window function runs at once, with GUILayout laid out inside the window's rectangle
        // less the style's padding, in coordinates relative to the window.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            GuiHost.Record("Window", ToScreen(clientRect), text);
            PushOrigin(clientRect.position);
            var padding = style.padding;
            GUILayoutUtility.BeginRoot(new Rect(padding.left, padding.top, clientRect.width - padding.horizontal, clientRect.height - padding.vertical));
            try { func(id); }
            finally
            {
                GUILayoutUtility.EndRoot();
                PopOrigin();
            }
            return clientRect;
        }

        public static void DragWindow(Rect position) { }

        public static void BringWindowToFront(int windowID) { }

        public static void SetNextControlName(string name) { nextName = name; }

        public static string GetNameOfFocusedControl()
        {
            int id = GUIUtility.keyboardControl;
            if (id == 0) return "";
            if (names.TryGetValue(id, out var name) || lastNames.TryGetValue(id, out name)) return name;
            return "";
        }
    }

    public static class GUIUtility
    {
        public static int keyboardControl { get; set; }

        public static string systemCopyBuffer { get; set; } = "";

        // Rotates the GUI matrix by angle degrees around pivot, a point in the current GUI coordinates.
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            Vector2 p = GUI.Origin + pivot;
            var to = Matrix4x4.TRS(new Vector3(p.x, p.y), Quaternion.identity, Vector3.one);
            var turn = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, angle), Vector3.one);
            var back = Matrix4x4.TRS(new Vector3(-p.x, -p.y), Quaternion.identity, Vector3.one);
            GUI.matrix = Matrix4x4.Multiply(GUI.matrix, Matrix4x4.Multiply(to, Matrix4x4.Multiply(turn, back)));
        }
    }
}
