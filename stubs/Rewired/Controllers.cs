// Stand-in for Rewired's controllers (Controller, Keyboard, Mouse, Joystick) and their elements,
// written from the game's callers. Keyboard and mouse read UnityEngine.Input; joysticks read what
// the host feeds them (ReInput.HostSetJoystickElement / HostPressJoystickButton).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    internal sealed class ElementDef
    {
        public int id;
        public string name;
        public ControllerElementType type;
        public KeyCode keyCode;
        public ElementDef(int id, string name, ControllerElementType type, KeyCode key = KeyCode.None)
        {
            this.id = id; this.name = name; this.type = type; keyCode = key;
        }
    }

    internal static class ElementDefs
    {
        const ControllerElementType Ax = ControllerElementType.Axis, Bt = ControllerElementType.Button;

        public static readonly ElementDef[] Mouse =
        {
            new ElementDef(0, "Mouse Horizontal", Ax), new ElementDef(1, "Mouse Vertical", Ax), new ElementDef(2, "Mouse Wheel", Ax),
            new ElementDef(3, "Left Mouse Button", Bt), new ElementDef(4, "Right Mouse Button", Bt), new ElementDef(5, "Mouse Button 3", Bt),
            new ElementDef(6, "Mouse Button 4", Bt), new ElementDef(7, "Mouse Button 5", Bt), new ElementDef(8, "Mouse Button 6", Bt),
            new ElementDef(9, "Mouse Button 7", Bt), new ElementDef(10, "Mouse Wheel Horizontal", Ax),
        };

        // The one joystick template (a standard dual-stick gamepad) every simulated joystick uses.
        public static readonly ElementDef[] Gamepad =
        {
            new ElementDef(0, "Left Stick X", Ax), new ElementDef(1, "Left Stick Y", Ax), new ElementDef(2, "Right Stick X", Ax),
            new ElementDef(3, "Right Stick Y", Ax), new ElementDef(4, "Left Trigger", Ax), new ElementDef(5, "Right Trigger", Ax),
            new ElementDef(6, "A", Bt), new ElementDef(7, "B", Bt), new ElementDef(8, "X", Bt), new ElementDef(9, "Y", Bt),
            new ElementDef(10, "Left Shoulder", Bt), new ElementDef(11, "Right Shoulder", Bt), new ElementDef(12, "Back", Bt),
            new ElementDef(13, "Start", Bt), new ElementDef(14, "Left Stick Button", Bt), new ElementDef(15, "Right Stick Button", Bt),
            new ElementDef(16, "D-Pad Up", Bt), new ElementDef(17, "D-Pad Right", Bt), new ElementDef(18, "D-Pad Down", Bt),
            new ElementDef(19, "D-Pad Left", Bt),
        };

        static ElementDef[] _keyboard;
        // One button per KeyCode (mouse and joystick codes left out); the element id is the KeyCode value.
        public static ElementDef[] Keyboard => _keyboard ??= Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct()
            .Where(k => k != KeyCode.None && !k.ToString().StartsWith("Mouse") && !k.ToString().StartsWith("Joystick"))
            .Select(k => new ElementDef((int)k, Humanize(k.ToString()), Bt, k)).ToArray();

        static readonly Dictionary<ElementDef[], Dictionary<int, int>> _indexById = new Dictionary<ElementDef[], Dictionary<int, int>>();

        public static ElementDef[] For(ControllerType type) =>
            type == ControllerType.Keyboard ? Keyboard : type == ControllerType.Mouse ? Mouse : Gamepad;

        public static int IndexOf(ElementDef[] defs, int id)
        {
            if (!_indexById.TryGetValue(defs, out var map))
            {
                map = new Dictionary<int, int>();
                for (int i = 0; i < defs.Length; i++) map[defs[i].id] = i;
                _indexById[defs] = map;
            }
            return map.TryGetValue(id, out int index) ? index : -1;
        }

        public static ElementDef Find(ElementDef[] defs, string name)
        {
            foreach (var e in defs)
                if (string.Equals(e.name, name, StringComparison.OrdinalIgnoreCase) ||
                    (e.keyCode != KeyCode.None && string.Equals(e.keyCode.ToString(), name, StringComparison.OrdinalIgnoreCase)))
                    return e;
            return null;
        }

        // "LeftArrow" -> "Left Arrow", "Alpha1" -> "Alpha 1".
        static string Humanize(string s)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (i > 0 && (char.IsUpper(s[i]) && !char.IsUpper(s[i - 1]) || char.IsDigit(s[i]) && !char.IsDigit(s[i - 1]))) sb.Append(' ');
                sb.Append(s[i]);
            }
            return sb.ToString();
        }
    }

    public abstract class Controller
    {
        internal readonly ElementDef[] defs;
        internal float[] cur, prev;

        internal Controller(ControllerType type, int id, string name, ElementDef[] defs)
        {
            this.type = type; this.id = id; this.name = name; this.defs = defs;
            cur = new float[defs.Length]; prev = new float[defs.Length];
        }

        public int id { get; internal set; }
        public string name { get; internal set; }
        public ControllerType type { get; }
        public bool enabled { get; set; } = true;
        public bool isConnected { get; internal set; } = true;

        internal abstract float Read(int index);

        internal void Poll()
        {
            var t = prev; prev = cur; cur = t;
            for (int i = 0; i < defs.Length; i++) cur[i] = enabled && isConnected ? Read(i) : 0f;
        }

        internal float ValueById(int elementId)
        {
            int i = ElementDefs.IndexOf(defs, elementId);
            return i < 0 ? 0f : cur[i];
        }

        internal bool ButtonDownAt(int i) => cur[i] > 0.5f && prev[i] <= 0.5f;

        // Any element in use this frame: a button held, a stick pushed past half (or the mouse moved).
        internal virtual bool IsActive()
        {
            for (int i = 0; i < defs.Length; i++)
                if (defs[i].type == ControllerElementType.Button ? cur[i] > 0.5f : Math.Abs(cur[i]) > 0.5f) return true;
            return false;
        }

        bool AnyButton(Func<int, bool> test)
        {
            ReInput.EnsureUpdated();
            for (int i = 0; i < defs.Length; i++)
                if (defs[i].type == ControllerElementType.Button && test(i)) return true;
            return false;
        }
        public bool GetAnyButtonDown() => AnyButton(ButtonDownAt);

        public override string ToString() => name;
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(ControllerType.Keyboard, 0, "Keyboard", ElementDefs.Keyboard) { }
        internal override float Read(int index) => Input.GetKey(defs[index].keyCode) ? 1f : 0f;

        internal ModifierKeyFlags HeldModifiers()
        {
            ModifierKeyFlags f = ModifierKeyFlags.None;
            foreach (var kv in Modifiers)
                if (ValueById((int)kv.Key) > 0.5f) f |= kv.Value;
            return f;
        }

        internal static ModifierKeyFlags ModifierOf(KeyCode k) => Modifiers.TryGetValue(k, out var f) ? f : ModifierKeyFlags.None;

        static readonly Dictionary<KeyCode, ModifierKeyFlags> Modifiers = new Dictionary<KeyCode, ModifierKeyFlags>();
        static Keyboard()
        {
            foreach (var pair in new[] { ("LeftControl", ModifierKeyFlags.Control), ("RightControl", ModifierKeyFlags.Control),
                ("LeftAlt", ModifierKeyFlags.Alt), ("RightAlt", ModifierKeyFlags.Alt), ("LeftShift", ModifierKeyFlags.Shift),
                ("RightShift", ModifierKeyFlags.Shift), ("LeftCommand", ModifierKeyFlags.Command), ("RightCommand", ModifierKeyFlags.Command) })
                if (Enum.TryParse(pair.Item1, out KeyCode k)) Modifiers[k] = pair.Item2;
        }
    }

    public sealed class Mouse : Controller
    {
        Vector3 _lastPos;
        bool _hasLastPos;

        internal Mouse() : base(ControllerType.Mouse, 0, "Mouse", ElementDefs.Mouse) { }

        internal override float Read(int index)
        {
            switch (index)
            {
                case 0:
                case 1:
                    Vector3 p = Input.mousePosition;
                    if (!_hasLastPos) { _lastPos = p; _hasLastPos = true; }
                    float d = index == 0 ? p.x - _lastPos.x : p.y - _lastPos.y;
                    if (index == 1) _lastPos = p;       // both deltas read, move the reference on
                    return d * 0.1f;
                case 2: return Input.mouseScrollDelta.y;
                case 10: return Input.mouseScrollDelta.x;
                default: return Input.GetMouseButton(index - 3) ? 1f : 0f;
            }
        }

        internal override bool IsActive() => base.IsActive() || cur[0] != 0f || cur[1] != 0f || cur[2] != 0f;
    }

    public sealed class Joystick : Controller
    {
        internal readonly float[] held;                                // persistent values set by the host
        internal readonly List<int> pendingPulses = new List<int>();   // buttons to press for the next frame
        internal readonly List<int> activePulses = new List<int>();    // buttons pressed this frame

        internal Joystick(int id) : base(ControllerType.Joystick, id, "Gamepad " + (id + 1), ElementDefs.Gamepad)
        {
            held = new float[defs.Length];
        }

        /// <summary>
        /// Every joystick returns the same ReInput.HostGamepadGuid here, and its name is "Gamepad "
        /// plus id + 1, so id 0 gives "Gamepad 1". In Rewired both come from the device the
        /// joystick was recognised as.
        /// </summary>
        public Guid hardwareTypeGuid => ReInput.HostGamepadGuid;
        internal override float Read(int index) => activePulses.Contains(index) ? 1f : held[index];
    }
}
