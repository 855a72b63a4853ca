// Stand-in for the Unity engine: GuiHost, the host's side of input and GUI: queued clicks, typing, slider moves and keys, the pointer and its buttons, the OnGUI passes, and screen captures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    internal static class GuiHost
    {
        static readonly Queue<string> clicks = new Queue<string>();
        static readonly Queue<string> typing = new Queue<string>();
        static readonly Queue<(KeyCode key, int held)> keys = new Queue<(KeyCode, int)>();
        static readonly Queue<(string label, float value)> slides = new Queue<(string, float)>();
        static readonly List<string> captures = new List<string>();
        static readonly List<string> controls = new List<string>();

        // The key that is down in this frame, or None.
        internal static KeyCode FrameKey { get; private set; }

        // The pointer, in screen pixels with y counted from the bottom; it rests at the bottom-left corner until moved.
        internal static Vector3 Pointer { get; private set; }

        // The pointer's movement since the last frame, and the wheel's notches in this frame.
        internal static Vector3 PointerDelta { get; private set; }
        static Vector3 lastPointer;
        internal static float Scrolled { get; private set; }
        static float scrolling;

        // The keys and mouse buttons held down (from the frame they went down in), with the frames each
        // stays down after that one, and the mouse button that came up in this frame; -1 for none.
        static readonly Dictionary<KeyCode, int> held = new Dictionary<KeyCode, int>();
        internal static bool Held(KeyCode key) { return held.ContainsKey(key); }
        internal static int ButtonUp { get; private set; } = -1;

        // The clicks in a row of the last mouse press: a press of the same button within 18 frames
        // (0.3 s) and 4 pixels of the one before counts on from it.
        static int clickCount, lastPressFrame = -100;
        static KeyCode lastPressed;
        static Vector3 lastPressAt;

        // True while a queued click, typing or slider move has not yet been taken by a control.
        internal static bool Pending { get { return clicks.Count > 0 || typing.Count > 0 || slides.Count > 0; } }

        // The next Button, Toggle or SelectionGrid item drawn whose text begins with text is clicked.
        internal static void Click(string text) { clicks.Enqueue(text); }

        // The focused text field, or the next one drawn, gets text as its value.
        internal static void Type(string text) { typing.Enqueue(text); }

        // The next slider drawn right after a label whose text begins with label returns value.
        internal static void Slide(string label, float value) { slides.Enqueue((label, value)); }

        // The key goes down in the next frame to start, stays held for held more frames and comes
        // up in the frame after those.
        internal static void Key(KeyCode key, int held = 0) { keys.Enqueue((key, held)); }

        // The wheel turns notches in the next frame to start; positive turns it away from the user.
        internal static void Scroll(float notches) { scrolling += notches; }

        // The pointer moves to x,y, in screen pixels from the top-left.
        internal static void MoveTo(float x, float y) { Pointer = new Vector3(x, Screen.height - y, 0f); }

        internal static void Capture(string path) { captures.Add(path); }

        internal static void StartFrame()
        {
            ButtonUp = -1;
            foreach (var key in held.Keys.ToList())
                if (held[key]-- == 0) { held.Remove(key); if (IsMouse(key)) ButtonUp = key - KeyCode.Mouse0; }
            var next = keys.Count > 0 ? keys.Dequeue() : (key: KeyCode.None, held: 0);
            FrameKey = next.key;
            if (FrameKey != KeyCode.None) held[FrameKey] = next.held;
            if (IsMouse(FrameKey))
            {
                bool again = FrameKey == lastPressed && Host.FrameCount - lastPressFrame <= 18 && Vector3.Distance(Pointer, lastPressAt) <= 4f;
                clickCount = again ? clickCount + 1 : 1;
                lastPressed = FrameKey; lastPressFrame = Host.FrameCount; lastPressAt = Pointer;
            }
            PointerDelta = Pointer - lastPointer;
            lastPointer = Pointer;
            Scrolled = scrolling;
            scrolling = 0f;
        }

        static bool IsMouse(KeyCode key) { return key >= KeyCode.Mouse0 && key <= KeyCode.Mouse3; }

        // A queued key is delivered first (a mouse key as a MouseDown of its button), then the
        // Repaint; the controls recorded are those of the last pass.
        internal static void RunOnGUI(Action callAll)
        {
            var events = new List<Event>();
            var mouse = new Vector2(Pointer.x, Screen.height - Pointer.y);
            if (IsMouse(FrameKey))
                events.Add(new Event { type = EventType.MouseDown, button = FrameKey - KeyCode.Mouse0, clickCount = clickCount, screenPosition = mouse });
            else if (FrameKey != KeyCode.None)
                events.Add(new Event { type = EventType.KeyDown, keyCode = FrameKey, screenPosition = mouse });
            events.Add(new Event { type = EventType.Repaint, screenPosition = mouse });
            foreach (var e in events)
            {
                controls.Clear();
                LastLabel = null;
                Event.current = e;
                GUI.BeginPass();
                try { callAll(); }
                finally { GUI.EndPass(); }
            }
            Event.current = null;
        }

        internal static void EndFrame()
        {
            FrameKey = KeyCode.None;
            foreach (var path in captures)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(path, ImageConversion.BlankPng(Screen.width, Screen.height));
                var text = new StringBuilder();
                foreach (var line in controls) text.Append(line).Append('\n');
                File.WriteAllText(path + ".txt", text.ToString());
            }
            captures.Clear();
        }

        internal static bool TakeClick(string text)
        {
            if (clicks.Count == 0 || !(text ?? "").StartsWith(clicks.Peek(), StringComparison.Ordinal)) return false;
            clicks.Dequeue();
            return true;
        }

        internal static bool TakeType(out string text)
        {
            text = typing.Count > 0 ? typing.Dequeue() : null;
            return text != null;
        }

        internal static bool TakeSlide(string label, out float value)
        {
            value = 0f;
            if (slides.Count == 0 || label == null || !label.StartsWith(slides.Peek().label, StringComparison.Ordinal)) return false;
            value = slides.Dequeue().value;
            return true;
        }

        // The text of the control recorded last when it is a label, else null.
        internal static string LastLabel { get; private set; }

        // One line a control: kind, x,y,width,height on the screen, and its text with line breaks
        // written as \n, separated by tabs.
        internal static void Record(string kind, Rect r, string text)
        {
            string rect = string.Join(",", new[] { r.x, r.y, r.width, r.height }.Select(v => v.ToString("0.#", CultureInfo.InvariantCulture)));
            LastLabel = kind == "Label" ? text : null;
            controls.Add(kind + "\t" + rect + "\t" + (text ?? "").Replace("\r", "").Replace("\n", "\\n"));
        }
    }
}
