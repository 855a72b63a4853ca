// Stand-in for the Unity engine: GUILayout and GUILayoutUtility, controls placed by a plain one-pass vertical and horizontal layout.
using System;
using System.Globalization;

namespace UnityEngine
{
    public sealed class GUILayoutOption
    {
        internal enum Kind { Width, Height, ExpandWidth }

        internal readonly Kind kind;
        internal readonly float value;

        internal GUILayoutOption(Kind kind, float value) { this.kind = kind; this.value = value; }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Kind.Width, width); }

        public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Kind.Height, height); }

        public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Kind.ExpandWidth, expand ? 1f : 0f); }

        public static void BeginArea(Rect screenRect) { BeginArea(screenRect, null); }

        // An area is a group of its own: what is laid out inside has coordinates relative to it.
        // With a style it is drawn as a box.
        public static void BeginArea(Rect screenRect, GUIStyle style)
        {
            if (style != null) GuiHost.Record("Box", GUI.ToScreen(screenRect), "");
            GUI.PushOrigin(screenRect.position);
            var padding = style != null ? style.padding : new RectOffset();
            GUILayoutUtility.BeginRoot(new Rect(padding.left, padding.top, screenRect.width - padding.horizontal, screenRect.height - padding.vertical));
        }

        public static void EndArea()
        {
            GUILayoutUtility.EndRoot();
            GUI.PopOrigin();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(true, null, options); }

        public static void EndHorizontal() { GUILayoutUtility.EndGroup(); }

        public static void BeginVertical(params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, null, options); }

        /// <summary>
        /// A styled vertical group only takes the style's padding here and is not recorded as a
        /// box, though Unity draws the style's background behind the group.
        /// </summary>
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { GUILayoutUtility.BeginGroup(false, style, options); }

        public static void EndVertical() { GUILayoutUtility.EndGroup(); }

        // The view takes the rest of the group's height unless given one; its content is laid out
        // from the view's top left less the scroll position.
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
        {
            // No scrollbars are drawn and no input changes the scroll position, so it is returned
            // exactly as given; in Unity dragging or the wheel can change the returned position.
            Rect view = GUILayoutUtility.Place(0f, float.NaN, true, null, options);
            GUI.PushOrigin(view.position - scrollPosition);
            GUILayoutUtility.BeginRoot(new Rect(0f, 0f, view.width, float.PositiveInfinity));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUILayoutUtility.EndRoot();
            GUI.PopOrigin();
        }

        public static void Space(float pixels) { GUILayoutUtility.Space(pixels); }

        // Nothing is measured ahead, so there is no free space to share out.
        public static void FlexibleSpace() { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            var content = new GUIContent(text);
            GUI.Label(GUILayoutUtility.Place(content, style, true, options), text, style);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(GUILayoutUtility.Place(new GUIContent(text), style, true, options), text, style);
        }

        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.Button(GUILayoutUtility.Place(content, style, true, options), content, style);
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            Rect r = GUILayoutUtility.Place(new GUIContent(text), style, false, options);
            return GUI.ClickControl("Toggle", r, text, (value ? "[x] " : "[ ] ") + text) ? !value : value;
        }

        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.TextControl("TextField", GUILayoutUtility.PlaceText(text, style, options), text);
        }

        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return GUI.TextControl("TextArea", GUILayoutUtility.PlaceText(text, style, options), text);
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            Rect r = GUILayoutUtility.Place(100f, 12f, true, null, options);
            GUI.NextControl(false);
            // No mouse drag moves this slider, as one would in Unity; only a value from
            // GuiHost.TakeSlide changes it, and that value is clamped to the range whichever end
            // is larger.
            if (GUI.enabled && GuiHost.TakeSlide(GuiHost.LastLabel, out float moved))
                value = Mathf.Clamp(moved, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
            GuiHost.Record("Slider", GUI.ToScreen(r), value.ToString("0.###", CultureInfo.InvariantCulture));
            return value;
        }

        // Items are laid out xCount to a row; the one clicked becomes the selection.
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options)
        {
            xCount = Math.Max(1, xCount);
            int rows = (texts.Length + xCount - 1) / xCount;
            float itemHeight = 0f, itemWidth = 0f;
            foreach (var t in texts)
            {
                Vector2 size = style.CalcSize(new GUIContent(t));
                itemHeight = Math.Max(itemHeight, size.y);
                itemWidth = Math.Max(itemWidth, size.x);
            }
            float gap = GUILayoutUtility.Spacing;
            Rect r = GUILayoutUtility.Place(itemWidth * xCount + gap * (xCount - 1), rows * itemHeight + gap * Math.Max(0, rows - 1), true, null, options);
            float cellWidth = (r.width - gap * (xCount - 1)) / xCount, cellHeight = rows > 0 ? (r.height - gap * (rows - 1)) / rows : 0f;
            GUI.NextControl(false);
            int result = selected;
            bool clicked = false;
            for (int i = 0; i < texts.Length; i++)
            {
                var cell = new Rect(r.x + (i % xCount) * (cellWidth + gap), r.y + (i / xCount) * (cellHeight + gap), cellWidth, cellHeight);
                GuiHost.Record("SelectionGrid", GUI.ToScreen(cell), (i == selected ? "[x] " : "[ ] ") + texts[i]);
                // Only a queued click on an item's text selects it, and the first such item wins;
                // a mouse-down event is ignored here, unlike in Unity and unlike this stub's
                // buttons and toggles.
                if (!clicked && GUI.enabled && GuiHost.TakeClick(texts[i])) { result = i; clicked = true; }
            }
            return result;
        }
    }

    public static class GUILayoutUtility
    {
        /// <summary>
        /// Unity spaces layout controls by their styles' margins; this stub puts a fixed 4-pixel
        /// gap between neighbouring rectangles and groups.
        /// </summary>
        internal const float Spacing = 4f;

        // A vertical or horizontal run of rectangles. A root (the screen, an area, a window, a
        // scroll view's content) has no parent to report its size to.
        sealed class Group
        {
            internal bool horizontal;
            internal Rect rect;
            internal float cursor;
            internal float extent;
            internal int count;
            internal bool root;
            internal float fixedWidth = float.NaN, fixedHeight = float.NaN;
            internal RectOffset padding;
            internal Group parent;
        }

        static Group current;
        static Rect lastRect;

        internal static void BeginPass(Rect screen)
        {
            current = new Group { rect = screen, root = true };
            lastRect = new Rect(0f, 0f, 1f, 1f);
        }

        internal static void BeginRoot(Rect rect) { current = new Group { rect = rect, root = true, parent = current }; }

        internal static void EndRoot()
        {
            // A root ends whatever groups were left open inside it.
            while (current.parent != null && !current.root) current = current.parent;
            if (current.parent != null) current = current.parent;
        }

        internal static void BeginGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            var g = current;
            float fixedWidth, fixedHeight;
            Options(options, out fixedWidth, out fixedHeight, out _);
            float x = g.rect.x, y = g.rect.y, width, height;
            float gap = g.count > 0 ? Spacing : 0f;
            if (g.horizontal)
            {
                x += g.cursor + gap;
                width = float.IsNaN(fixedWidth) ? Math.Max(0f, g.rect.xMax - x) : fixedWidth;
                height = float.IsNaN(fixedHeight) ? g.rect.height : fixedHeight;
            }
            else
            {
                y += g.cursor + gap;
                width = float.IsNaN(fixedWidth) ? g.rect.width : fixedWidth;
                height = float.IsNaN(fixedHeight) ? Math.Max(0f, g.rect.yMax - y) : fixedHeight;
            }
            var padding = style != null ? style.padding.Copy() : new RectOffset();
            current = new Group
            {
                horizontal = horizontal,
                rect = new Rect(x + padding.left, y + padding.top, width - padding.horizontal, height - padding.vertical),
                fixedWidth = fixedWidth,
                fixedHeight = fixedHeight,
                padding = padding,
                parent = g
            };
        }

        internal static void EndGroup()
        {
            var g = current;
            if (g.root) return;
            float usedWidth = g.horizontal ? g.cursor : g.extent, usedHeight = g.horizontal ? g.extent : g.cursor;
            var used = new Rect(g.rect.x - g.padding.left, g.rect.y - g.padding.top,
                float.IsNaN(g.fixedWidth) ? usedWidth + g.padding.horizontal : g.fixedWidth,
                float.IsNaN(g.fixedHeight) ? usedHeight + g.padding.vertical : g.fixedHeight);
            current = g.parent;
            Advance(current, used);
        }

        static void Advance(Group g, Rect used)
        {
            if (g.horizontal)
            {
                g.cursor = used.xMax - g.rect.x;
                g.extent = Math.Max(g.extent, used.height);
            }
            else
            {
                g.cursor = used.yMax - g.rect.y;
                g.extent = Math.Max(g.extent, used.width);
            }
            g.count++;
            lastRect = used;
        }

        internal static void Space(float pixels)
        {
            current.cursor += pixels;
        }

        static void Options(GUILayoutOption[] options, out float width, out float height, out bool? expand)
        {
            width = float.NaN;
            height = float.NaN;
            expand = null;
            if (options == null) return;
            foreach (var o in options)
            {
                if (o == null) continue;
                if (o.kind == GUILayoutOption.Kind.Width) width = o.value;
                else if (o.kind == GUILayoutOption.Kind.Height) height = o.value;
                else expand = o.value != 0f;
            }
        }

        // Places the next rectangle of the current group. In a vertical group a stretching control
        // takes the group's width; in a horizontal one it takes its own width, unless ExpandWidth
        // asks for the rest of the row. heightFor gives the height for the width chosen; a NaN
        // height takes the rest of the group's height.
        internal static Rect Place(float width, float height, bool stretch, Func<float, float> heightFor, GUILayoutOption[] options)
        {
            var g = current;
            float fixedWidth, fixedHeight;
            bool? expand;
            Options(options, out fixedWidth, out fixedHeight, out expand);
            float gap = g.count > 0 ? Spacing : 0f;
            float x = g.rect.x, y = g.rect.y;
            if (g.horizontal) x += g.cursor + gap; else y += g.cursor + gap;
            float w;
            if (!float.IsNaN(fixedWidth)) w = fixedWidth;
            else if (g.horizontal) w = expand == true ? Math.Max(0f, g.rect.xMax - x) : width;
            else w = (expand ?? stretch) ? g.rect.width : Math.Min(width, g.rect.width);
            float h;
            if (!float.IsNaN(fixedHeight)) h = fixedHeight;
            else if (heightFor != null) h = heightFor(w);
            else if (float.IsNaN(height)) h = float.IsInfinity(g.rect.yMax) ? 200f : Math.Max(0f, g.rect.yMax - y);
            else h = height;
            var r = new Rect(x, y, w, h);
            Advance(g, r);
            return r;
        }

        internal static Rect Place(GUIContent content, GUIStyle style, bool stretch, GUILayoutOption[] options, float minWidth = 0f)
        {
            Vector2 size = style.CalcSize(content);
            Func<float, float> heightFor = null;
            if (style.wordWrap && style.fixedHeight <= 0f) heightFor = w => style.CalcHeight(content, w);
            return Place(Math.Max(size.x, minWidth), size.y, stretch, heightFor, options);
        }

        // A text field is at least wide enough for a short entry.
        internal static Rect PlaceText(string text, GUIStyle style, GUILayoutOption[] options)
        {
            return Place(new GUIContent(text), style, true, options, 160f);
        }

        public static Rect GetRect(float width, float height) { return Place(width, height, false, null, null); }

        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) { return Place(width, height, false, null, options); }

        public static Rect GetLastRect() { return lastRect; }
    }
}
