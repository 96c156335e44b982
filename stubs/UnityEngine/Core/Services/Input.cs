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
    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>(), s_down = new HashSet<KeyCode>(), s_up = new HashSet<KeyCode>();
        static readonly HashSet<string> s_btnHeld = new HashSet<string>(), s_btnDown = new HashSet<string>(), s_btnUp = new HashSet<string>();
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static readonly List<Touch> s_touches = new List<Touch>();
        static readonly StringBuilder s_typed = new StringBuilder();
        static Dictionary<string, KeyCode> s_names;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool mousePresent => true;
        public static string inputString => s_typed.ToString();
        public static string compositionString => "";
        public static IMECompositionMode imeCompositionMode { get; set; }
        public static Vector2 compositionCursorPos { get; set; }
        public static bool anyKey => s_held.Count > 0 || s_btnHeld.Count > 0;
        public static bool anyKeyDown => s_down.Count > 0 || s_btnDown.Count > 0;
        public static bool touchSupported { get; private set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static int touchCount => s_touches.Count;
        public static Touch[] touches => s_touches.ToArray();

        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => s_up.Contains(key);
        public static bool GetKey(string name) => GetKey(KeyFromName(name));
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        public static bool GetKeyUp(string name) => GetKeyUp(KeyFromName(name));
        public static bool GetMouseButton(int button) => button >= 0 && button <= 6 && GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => button >= 0 && button <= 6 && GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => button >= 0 && button <= 6 && GetKeyUp(KeyCode.Mouse0 + button);
        public static bool GetButton(string buttonName) => s_btnHeld.Contains(buttonName);
        public static bool GetButtonDown(string buttonName) => s_btnDown.Contains(buttonName);
        public static bool GetButtonUp(string buttonName) => s_btnUp.Contains(buttonName);
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float v) ? v : 0f;
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_touches[index];
        }
        public static string[] GetJoystickNames() => new string[0];
        public static void ResetInputAxes()
        {
            s_held.Clear(); s_down.Clear(); s_up.Clear(); s_btnHeld.Clear(); s_btnDown.Clear(); s_btnUp.Clear(); s_axes.Clear();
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
        public static void HostSetScroll(Vector2 delta) => mouseScrollDelta = delta;
        public static void HostAddInputString(string text) { if (text != null) s_typed.Append(text); }
        public static void HostSetAxis(string axisName, float value) => s_axes[axisName] = value;
        public static void HostSetButton(string buttonName, bool down)
        {
            if (down) { if (s_btnHeld.Add(buttonName)) s_btnDown.Add(buttonName); }
            else if (s_btnHeld.Remove(buttonName)) s_btnUp.Add(buttonName);
        }
        public static void HostSetTouches(params Touch[] current)
        {
            s_touches.Clear();
            if (current != null) s_touches.AddRange(current);
            if (current != null && current.Length > 0) touchSupported = true;
        }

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
                t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero;
                s_touches[i] = t;
            }
            Screen.HostEndFrame();
        }

        // Unity's key names ("a", "1", "[1]", "left shift", "mouse 0", "joystick 1 button 2", ...).
        static KeyCode KeyFromName(string name)
        {
            if (s_names == null)
            {
                var d = new Dictionary<string, KeyCode>();
                for (int i = 0; i < 26; i++) d[((char)('a' + i)).ToString()] = KeyCode.A + i;
                for (int i = 0; i < 10; i++) { d[i.ToString()] = KeyCode.Alpha0 + i; d["[" + i + "]"] = KeyCode.Keypad0 + i; }
                for (int i = 1; i <= 15; i++) d["f" + i] = KeyCode.F1 + (i - 1);
                for (int i = 0; i <= 6; i++) d["mouse " + i] = KeyCode.Mouse0 + i;
                for (int b = 0; b < 20; b++)
                {
                    d["joystick button " + b] = KeyCode.JoystickButton0 + b;
                    for (int j = 1; j <= 8; j++) d["joystick " + j + " button " + b] = KeyCode.JoystickButton0 + 20 * j + b;
                }
                string[] names = { "backspace", "tab", "clear", "return", "pause", "escape", "space", "delete", "up", "down", "right", "left",
                    "insert", "home", "end", "page up", "page down", "[.]", "[/]", "[*]", "[-]", "[+]", "enter", "equals",
                    "numlock", "caps lock", "scroll lock", "right shift", "left shift", "right ctrl", "left ctrl", "right alt", "left alt",
                    "right cmd", "left cmd", "left super", "right super", "alt gr", "help", "print", "sys req", "break", "menu",
                    "!", "\"", "#", "$", "%", "&", "'", "(", ")", "*", "+", ",", "-", ".", "/", ":", ";", "<", "=", ">", "?", "@",
                    "[", "\\", "]", "^", "_", "`", "{", "|", "}", "~" };
                KeyCode[] codes = { KeyCode.Backspace, KeyCode.Tab, KeyCode.Clear, KeyCode.Return, KeyCode.Pause, KeyCode.Escape, KeyCode.Space,
                    KeyCode.Delete, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.Insert, KeyCode.Home,
                    KeyCode.End, KeyCode.PageUp, KeyCode.PageDown, KeyCode.KeypadPeriod, KeyCode.KeypadDivide, KeyCode.KeypadMultiply,
                    KeyCode.KeypadMinus, KeyCode.KeypadPlus, KeyCode.KeypadEnter, KeyCode.KeypadEquals, KeyCode.Numlock, KeyCode.CapsLock,
                    KeyCode.ScrollLock, KeyCode.RightShift, KeyCode.LeftShift, KeyCode.RightControl, KeyCode.LeftControl, KeyCode.RightAlt,
                    KeyCode.LeftAlt, KeyCode.RightCommand, KeyCode.LeftCommand, KeyCode.LeftWindows, KeyCode.RightWindows, KeyCode.AltGr,
                    KeyCode.Help, KeyCode.Print, KeyCode.SysReq, KeyCode.Break, KeyCode.Menu,
                    KeyCode.Exclaim, KeyCode.DoubleQuote, KeyCode.Hash, KeyCode.Dollar, KeyCode.Percent, KeyCode.Ampersand, KeyCode.Quote,
                    KeyCode.LeftParen, KeyCode.RightParen, KeyCode.Asterisk, KeyCode.Plus, KeyCode.Comma, KeyCode.Minus, KeyCode.Period,
                    KeyCode.Slash, KeyCode.Colon, KeyCode.Semicolon, KeyCode.Less, KeyCode.Equals, KeyCode.Greater, KeyCode.Question, KeyCode.At,
                    KeyCode.LeftBracket, KeyCode.Backslash, KeyCode.RightBracket, KeyCode.Caret, KeyCode.Underscore, KeyCode.BackQuote,
                    KeyCode.LeftCurlyBracket, KeyCode.Pipe, KeyCode.RightCurlyBracket, KeyCode.Tilde };
                for (int i = 0; i < names.Length; i++) d[names[i]] = codes[i];
                s_names = d;
            }
            if (name != null && s_names.TryGetValue(name, out KeyCode k)) return k;
            if (name != null && Enum.TryParse(name, true, out KeyCode e) && !int.TryParse(name, out _)) return e;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
