// Stand-in for Rewired's enums, delegates and event args (input package), written from the game's callers.
using System;

namespace Rewired
{
    public enum ControllerType { Keyboard = 0, Mouse = 1, Joystick = 2, Custom = 20 }
    public enum Pole { Positive = 0, Negative = 1 }
    public enum AxisRange { Full = 0, Positive = 1, Negative = 2 }
    public enum AxisType { None = 0, Normal = 1, Split = 2 }
    public enum ControllerElementType { Axis = 0, Button = 1 }
    public enum InputActionType { Axis = 0, Button = 1 }
    public enum ElementAssignmentType { KeyboardKey = 0, FullAxis = 1, SplitAxis = 2, Button = 3 }

    [Flags]
    public enum ModifierKeyFlags { None = 0, Control = 1, Alt = 2, Shift = 4, Command = 8 }

    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public ControllerStatusChangedEventArgs(Controller controller)
        {
            this.controller = controller;
        }

        public Controller controller { get; }
        public string name => controller.name;
    }

    // What the InputMapper (or a caller) asks a ControllerMap to bind.
    public struct ElementAssignment
    {
        public ElementAssignmentType type;
        public int elementMapId;
        public int elementIdentifierId;
        public AxisRange axisRange;
        public UnityEngine.KeyCode keyboardKey;
        public ModifierKeyFlags modifierKeyFlags;
        public int actionId;
        public Pole axisContribution;
        public bool invert;
    }
}
