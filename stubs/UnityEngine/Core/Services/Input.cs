// Stand-in for UnityEngine's legacy Input (keys, mouse, touches, axes, buttons, typed text), Touch, TouchPhase and
// TouchType, written from the game's callers. The host feeds the state through the Host* methods; the engine loop
// calls Input.HostEndFrame() after each frame so that Down/Up last exactly one frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float radius { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly HashSet<string> s_btnDown = new HashSet<string>(), s_btnUp = new HashSet<string>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly StringBuilder s_typed = new StringBuilder();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static string inputString => s_typed.ToString();
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => s_touches.Count;

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetMouseButton(int button) => button >= 0 && button <= 6 && GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => button >= 0 && button <= 6 && GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => button >= 0 && button <= 6 && GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButtonDown(string buttonName) => s_btnDown.Contains(buttonName);
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }

        // ---- host side ----
        public static void HostSetKey(KeyCode key, bool down)
        {
            if (down) { if (s_held.Add(key)) s_down.Add(key); else return; }
            else if (s_held.Remove(key)) s_up.Add(key);
            // As in Unity, return/enter and backspace also reach the frame's typed text.
            if (down && (key == KeyCode.Return || key == KeyCode.KeypadEnter)) s_typed.Append('\n');
            else if (down && key == KeyCode.Backspace) s_typed.Append('\b');
        }
        public static void HostSetMouseButton(int button, bool down) { if (button >= 0 && button <= 6) HostSetKey(KeyCode.Mouse0 + button, down); }
        public static void HostSetMousePosition(Vector3 position) => mousePosition = position;
        public static void HostAddInputString(string text) { if (text != null) s_typed.Append(text); }

        // End of frame: Down/Up and typed text and the scroll delta last one frame; ended touches go, the others
        // become stationary. Screen changes asked for during the frame take effect now.
        public static void HostEndFrame()
        {
            s_down.Clear(); s_up.Clear(); s_btnDown.Clear(); s_btnUp.Clear();
            s_typed.Clear();
            mouseScrollDelta = Vector2.zero;
            for (int i = s_touches.Count - 1; i >= 0; i--)
            {
                Touch t = s_touches[i];
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) { s_touches.RemoveAt(i); continue; }
                t.phase = TouchPhase.Stationary;
                s_touches[i] = t;
            }
            Screen.HostEndFrame();
        }
    }
}
