// Stand-in for Rewired.Data.Mapping.HardwareJoystickMap (the definition asset of one joystick model),
// written from the game's callers (ButtonMapper, ControllerGlyphs).
using System;
using UnityEngine;

namespace Rewired.Data.Mapping
{
    public class HardwareJoystickMap : ScriptableObject
    {
        // A new asset describes the simulated gamepad (see ReInput.HostGamepadGuid).
        [SerializeField] string joystickGuid = ReInput.HostGamepadGuid.ToString();

        public Guid Guid
        {
            get => Guid.TryParse(joystickGuid, out Guid g) ? g : Guid.Empty;
            set => joystickGuid = value.ToString();
        }
    }
}
