/*
 * Part of the stand-in for the Unity engine: Input, fed by the player's commands. Keys and mouse
 * buttons are held between a press and a release; the "down" flags, the mouse movement and the
 * scroll last for one frame. The mouse position is in screen pixels with y up, as in Unity.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>The keys the game and the README use, with Unity's values.</summary>
    public enum KeyCode
    {
        Escape = 27, Space = 32, Alpha1 = 49, Alpha2, Alpha3, Alpha4,
        A = 97, D = 100, R = 114, S, W = 119, X,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, F2 = 283, F12 = 293
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3];
        static Vector2 mouse = new Vector2(800, 450), mouseDelta;

        public static Vector3 mousePosition { get { return new Vector3(mouse.x, mouse.y, 0f); } }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }

        /// <summary>"Mouse X" is the frame's mouse movement times the default sensitivity 0.1.</summary>
        public static float GetAxis(string axis) { return axis == "Mouse X" ? mouseDelta.x * .1f : GetAxisRaw(axis); }
        public static float GetAxisRaw(string axis)
        {
            if (axis == "Horizontal") return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
            throw new System.ArgumentException("Input Axis " + axis + " is not setup.");
        }

        internal static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        internal static void Release(KeyCode key) { held.Remove(key); }
        internal static void Button(int button, bool pressed)
        {
            if (pressed && !buttons[button]) buttonsDown[button] = true;
            buttons[button] = pressed;
        }
        /// <summary>Moves the mouse to a point of the 1600×900 canvas (y down).</summary>
        internal static void MoveTo(Vector2 canvas)
        {
            var screen = new Vector2(canvas.x, Screen.height - canvas.y);
            mouseDelta += screen - mouse;
            mouse = screen;
        }
        internal static void Scroll(float dy) { mouseScrollDelta = new Vector2(0f, dy); }
        internal static Vector2 Canvas { get { return new Vector2(mouse.x, Screen.height - mouse.y); } }

        internal static void EndFrame()
        {
            down.Clear();
            buttonsDown[0] = buttonsDown[1] = buttonsDown[2] = false;
            mouseDelta = Vector2.zero;
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            held.Clear();
            buttons[0] = buttons[1] = buttons[2] = false;
            mouse = new Vector2(800, 450);
            EndFrame();
        }
    }
}
