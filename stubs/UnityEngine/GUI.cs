/*
 * Part of the stand-in for the Unity engine: the immediate-mode GUI. Every control drawn in OnGUI
 * is recorded with its screen rectangle (GUI.matrix and scroll views applied) and GUI.enabled, so
 * the player can list them. A button returns true once when the player clicks it; a text field
 * and a slider return what the player typed or slid. Nothing is drawn.
 */
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor;
        public Texture2D background;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public bool wordWrap, richText = true;
        public TextAnchor alignment;
        public RectOffset padding = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font; fontSize = other.fontSize; wordWrap = other.wordWrap; richText = other.richText; alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = Copy(other.normal); hover = Copy(other.hover); active = Copy(other.active); focused = Copy(other.focused);
        }
        static GUIStyleState Copy(GUIStyleState s) { return new GUIStyleState { textColor = s.textColor, background = s.background }; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Event
    {
        static readonly Event instance = new Event();
        /// <summary>
        /// Unity gives the event being handled, and null outside OnGUI; this stub always returns
        /// one shared instance that only reports the mouse position.
        /// </summary>
        public static Event current { get { return instance; } }
        /// <summary>The mouse in the coordinates of the control being drawn (GUI.matrix and scroll views undone).</summary>
        public Vector2 mousePosition { get { return GUI.ToLocal(Input.Canvas); } }
    }

    public static class GUI
    {
        internal enum Kind { Label, Button, Field, Slider }

        internal sealed class Control
        {
            public Kind kind;
            public string text;
            public Rect screen;
            public bool enabled;
            public float value;
            public bool Matches(Control other) { return other != null && kind == other.kind && text == other.text && Near(screen, other.screen); }
            static bool Near(Rect a, Rect b) { return Mathf.Abs(a.x - b.x) < .5f && Mathf.Abs(a.y - b.y) < .5f && Mathf.Abs(a.width - b.width) < .5f && Mathf.Abs(a.height - b.height) < .5f; }
        }

        public static Color color = Color.white, backgroundColor = Color.white;
        public static bool enabled = true;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static readonly Stack<Vector2> scrollOffsets = new Stack<Vector2>();
        static List<Control> drawing = new List<Control>();
        internal static List<Control> lastFrame = new List<Control>();
        /// <summary>What the player asked for, waiting for the control it targets to be drawn.</summary>
        internal static Control click, focus;
        internal static string typed;
        internal static float? slid;

        internal static void BeginFrame() { drawing = new List<Control>(); }
        internal static void BeginBehaviour()
        {
            color = backgroundColor = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            scrollOffsets.Clear();
        }
        internal static void EndFrame()
        {
            lastFrame = drawing;
            click = null;
            typed = null;
            slid = null;
        }
        internal static void Reset()
        {
            drawing = new List<Control>();
            lastFrame = drawing;
            click = focus = null;
            typed = null;
            slid = null;
        }

        static Vector2 Offset { get { return scrollOffsets.Count > 0 ? scrollOffsets.Peek() : Vector2.zero; } }

        internal static Vector2 ToLocal(Vector2 canvas) { return (Vector2)matrix.inverse.MultiplyPoint3x4(canvas) - Offset; }

        static Control Record(Kind kind, Rect r, string text)
        {
            var offset = Offset;
            Vector2 min = matrix.MultiplyPoint3x4(new Vector3(r.x + offset.x, r.y + offset.y, 0f)), max = matrix.MultiplyPoint3x4(new Vector3(r.xMax + offset.x, r.yMax + offset.y, 0f));
            var control = new Control { kind = kind, text = text ?? "", screen = Rect.MinMaxRect(min.x, min.y, max.x, max.y), enabled = enabled };
            drawing.Add(control);
            return control;
        }

        public static void Label(Rect position, string text, GUIStyle style) { Record(Kind.Label, position, text); }
        /// <summary>
        /// Unity draws the texture; this stub records nothing, so the texture never appears among
        /// the listed controls.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        public static bool Button(Rect position, string text, GUIStyle style)
        {
            var control = Record(Kind.Button, position, text);
            // Unity returns true when a click ends inside the rectangle; here a pending click
            // matching kind, text and rectangle within half a pixel is used up, even on a disabled
            // control.
            if (!control.Matches(click)) return false;
            click = null;
            return control.enabled;
        }

        public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
        {
            var control = Record(Kind.Field, position, text);
            // Unity edits the focused field; here typed text replaces the whole text of the
            // focused field, or of the first field drawn so far, cut to maxLength: 12 typed
            // characters with maxLength 8 keep 8.
            if (typed == null || !control.enabled || (focus != null ? !Same(control, focus) : First(Kind.Field) != control)) return text;
            var result = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
            typed = null;
            control.text = result;
            return result;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            var control = Record(Kind.Slider, position, null);
            control.value = value;
            if (slid == null || !control.enabled || (focus != null ? !Same(control, focus) : First(Kind.Slider) != control)) return value;
            var result = Mathf.Clamp(slid.Value, Mathf.Min(leftValue, rightValue), Mathf.Max(leftValue, rightValue));
            slid = null;
            control.value = result;
            return result;
        }

        static bool Same(Control a, Control b) { return a.kind == b.kind && Mathf.Abs(a.screen.x - b.screen.x) < .5f && Mathf.Abs(a.screen.y - b.screen.y) < .5f; }
        static Control First(Kind kind)
        {
            foreach (var c in drawing) if (c.kind == kind) return c;
            return null;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            // Unity clips the view and returns where the user scrolled; this stub clips nothing,
            // returns scrollPosition as given and shifts later controls by position minus it.
            scrollOffsets.Push(Offset + new Vector2(position.x, position.y) - scrollPosition);
            return scrollPosition;
        }
        public static void EndScrollView() { if (scrollOffsets.Count > 0) scrollOffsets.Pop(); }

        /// <summary>The last frame's controls as the player's show command lists them.</summary>
        internal static string Describe()
        {
            var lines = new System.Text.StringBuilder();
            var number = 0;
            foreach (var c in lastFrame)
            {
                var text = c.text.Replace("\r", "").Replace("\n", " / ");
                switch (c.kind)
                {
                    case Kind.Label: if (text.Length > 0) lines.AppendLine(text); break;
                    case Kind.Button: lines.AppendLine(++number + " [" + text + "]" + (c.enabled ? "" : " (off)")); break;
                    case Kind.Field: lines.AppendLine(++number + " {" + text + "}"); break;
                    default: lines.AppendLine(++number + " <" + c.value.ToString("0.###", CultureInfo.InvariantCulture) + ">"); break;
                }
            }
            return lines.ToString();
        }

        /// <summary>The interactive control numbered N by Describe, or the first button with that text.</summary>
        internal static Control Find(string target)
        {
            var number = 0;
            var isNumber = int.TryParse(target, out var wanted);
            foreach (var c in lastFrame)
            {
                if (c.kind == Kind.Label) continue;
                number++;
                if (isNumber ? number == wanted : c.kind == Kind.Button && c.text == target) return c;
            }
            if (isNumber) return null;
            foreach (var c in lastFrame) if (c.kind == Kind.Button && c.text.Trim() == target.Trim()) return c;
            return null;
        }
    }
}
