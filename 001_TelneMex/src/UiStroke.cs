/*
 * Draws a line in immediate-mode GUI by stamping small white squares, tinted by the given colour,
 * along the segment during repaint events only.
 */
using System.Linq;
using UnityEngine;

namespace TelneMex
{
    public static class UiStroke
    {
        public static void Draw(Vector2 a, Vector2 b, Color color, float width = 2) {
            if (Event.current.type != EventType.Repaint) return;
            Color old = GUI.color; GUI.color = color;
            // There is one stamp per pixel of the longer axis: from (0,0) to (10,3) this gives 10
            // steps and 11 squares.
            int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Max(Mathf.Abs(b.x - a.x), Mathf.Abs(b.y - a.y))));
            for (int i = 0; i <= steps; i++) { Vector2 p = Vector2.Lerp(a, b, i / (float)steps); GUI.DrawTexture(new Rect(p.x - width * .5f, p.y - width * .5f, width, width), Texture2D.whiteTexture); }
            GUI.color = old;
        }
    }
}
