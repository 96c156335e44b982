// Stand-in for Rewired's editor-made input configuration: the game's actions (every action name its
// scripts read), the map categories and the default keyboard / mouse / gamepad bindings.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    internal sealed class ActionDef
    {
        public string Name, Pos, Neg, Keys, Mouse, Pad;
        public string[] Maps;              // map categories whose default maps bind this action
        public InputActionType Type;
    }

    internal static class ActionTable
    {
        // Map categories: PlayerInfo toggles Default / UI / Overworld; Editor and Debug stay enabled.
        public static readonly string[] MapCategories = { "Default", "UI", "Overworld", "Editor", "Debug" };
        public static readonly string[] Layouts = { "Default" };

        // Bindings: items split by ',', "Pos/Neg" gives an axis action's two halves. Keys are KeyCode
        // names, mouse and pad items are element names (see ElementDefs). A lone axis element binds
        // the whole axis to an Axis action, or its positive half to a Button action.
        public static readonly ActionDef[] Actions =
        {
            // Gameplay (PlayerCamera, GolfBall, InGameView).
            B("Shoot", "Default", keys: "Space", pad: "A"),
            B("PowerShot", "Default", keys: "LeftShift", pad: "Right Shoulder"),
            B("HoldBreath", "Default", keys: "LeftControl", pad: "Left Shoulder"),
            B("Cancel", "Default", keys: "Backspace", pad: "B"),
            B("LookBehind", "Default", keys: "V", pad: "Right Stick Button"),
            B("ReturnToBall", "Default,Overworld", keys: "R", pad: "Y"),
            B("SpectateNext", "Default", keys: "Period", pad: "D-Pad Right"),
            B("SpectatePrev", "Default", keys: "Comma", pad: "D-Pad Left"),
            B("Pause", "Default,UI", keys: "Escape", pad: "Start"), // in UI too: InGameView reads it to leave its pause menu
            B("Bomb", "Default", keys: "Alpha1", pad: "X"),
            B("Grapple", "Default", keys: "Alpha2", pad: "Left Trigger"),
            B("Dash", "Default", keys: "Alpha3", pad: "Right Trigger"),
            B("SelectNode", "Default", keys: "N"),
            A("LookHoriz", "Default", "Look Right", "Look Left", keys: "RightArrow/LeftArrow", pad: "Right Stick X"),
            A("LookVert", "Default", "Look Up", "Look Down", keys: "UpArrow/DownArrow", pad: "Right Stick Y"),
            A("AimHoriz", "Default", "Aim Right", "Aim Left", keys: "D/A", pad: "Left Stick X"),
            A("AimVert", "Default", "Aim Up", "Aim Down", keys: "W/S", pad: "Left Stick Y"),
            A("MoveUpDown", "Default", "Ascend", "Descend", keys: "E/Q", pad: "D-Pad Up/D-Pad Down"),
            A("Zoom", "Default", "Zoom In", "Zoom Out", keys: "Equals/Minus", mouse: "Mouse Wheel"),

            // Menus (TextButton, views, input module).
            B("UISubmit", "UI", keys: "Return,KeypadEnter", pad: "A"),
            B("UICancel", "UI", keys: "Escape", pad: "B"),
            B("UIPause", "UI", keys: "Escape", pad: "Start"),
            A("UIHorizontal", "UI", "UI Right", "UI Left", keys: "RightArrow/LeftArrow,D/A", pad: "Left Stick X,D-Pad Right/D-Pad Left"),
            A("UIVertical", "UI", "UI Up", "UI Down", keys: "UpArrow/DownArrow,W/S", pad: "Left Stick Y,D-Pad Up/D-Pad Down"),
            A("UIHorizontalAlt", "UI", "UI Alt Right", "UI Alt Left", pad: "Right Stick X"),
            A("UIVerticalAlt", "UI", "UI Alt Up", "UI Alt Down", pad: "Right Stick Y"),
            B("PrevPage", "UI", keys: "Q", pad: "Left Shoulder"),
            B("NextPage", "UI", keys: "E", pad: "Right Shoulder"),

            // Overworld map (OverworldPlayer).
            A("MoveHoriz", "Overworld", "Move Right", "Move Left", keys: "D/A,RightArrow/LeftArrow", pad: "Left Stick X,D-Pad Right/D-Pad Left"),
            A("MoveVert", "Overworld", "Move Up", "Move Down", keys: "W/S,UpArrow/DownArrow", pad: "Left Stick Y,D-Pad Up/D-Pad Down"),
            A("PeekHoriz", "Overworld", "Peek Right", "Peek Left", keys: "L/J", pad: "Right Stick X"),
            A("PeekVert", "Overworld", "Peek Up", "Peek Down", keys: "I/K", pad: "Right Stick Y"),

            // Terrain editor (TerrainEditorController, SimpleXComCam, ControllerSwitcher).
            B("Paint", "Editor", mouse: "Left Mouse Button", pad: "Right Trigger"),
            B("PaintNegative", "Editor", mouse: "Right Mouse Button", pad: "Left Trigger"),
            B("ToggleMaskMode", "Editor", keys: "M", pad: "Back"),
            B("PreviousBrush", "Editor", keys: "LeftBracket"),
            B("NextBrush", "Editor", keys: "RightBracket"),
            B("PrevBrushShape", "Editor", keys: "Alpha9"),
            B("NextBrushShape", "Editor", keys: "Alpha0"),
            B("PaintTextureWithCircle", "Editor", keys: "C"),
            B("PaintTextureWithBrush", "Editor", keys: "B"),
            B("BrushSizeModal", "Editor", keys: "LeftAlt", pad: "Left Shoulder"),
            A("BrushSizeChange", "Editor", "Brush Bigger", "Brush Smaller", keys: "KeypadPlus/KeypadMinus", mouse: "Mouse Wheel"),
            A("OpacityChange", "Editor", "Opacity Up", "Opacity Down", keys: "Quote/Semicolon"),
            B("ModalUndoRedo", "Editor", keys: "LeftControl"),
            B("UndoModal", "Editor", keys: "Z"),
            B("RedoModal", "Editor", keys: "Y"),
            B("Undo", "Editor", pad: "D-Pad Left"),
            B("Redo", "Editor", pad: "D-Pad Right"),
            B("PreviousTexture", "Editor", keys: "PageDown"),
            B("NextTexture", "Editor", keys: "PageUp"),
            B("MoveSecretHole", "Editor", keys: "K"),
            B("MoveTee", "Editor", keys: "T"),
            B("MoveHole", "Editor", keys: "G"),
            B("Reset", "Editor", keys: "Delete"),
            A("CamRotate", "Editor", "Rotate Right", "Rotate Left", keys: "Home/End", pad: "Right Stick X"),
            A("CamInOut", "Editor", "Camera In", "Camera Out", keys: "Insert/F", pad: "Right Stick Y"),
            B("SwivelLeft", "Editor", keys: "Q"),
            B("SwivelRight", "Editor", keys: "E"),
            A("AimHoriz0", "Editor", "Pan Right", "Pan Left", keys: "D/A", pad: "Left Stick X"),
            A("AimVert0", "Editor", "Pan Up", "Pan Down", keys: "W/S", pad: "Left Stick Y"),
            B("GoToEditMode", "Editor", keys: "F5"),
            B("ReturnToGameplay", "Editor", keys: "F5"),
            B("LeaveEditMode", "Editor", keys: "F6"),
            B("Back", "Editor", keys: "Escape", pad: "B"),
            B("ResumeFromTee", "Editor", keys: "F7"),
            B("ResumeFromPoint", "Editor", keys: "F8"),
            B("ResumeFromLastPos", "Editor", keys: "F9"),
            B("OpenSaveLoad", "Editor", keys: "F10"),
            B("QuickSave", "Editor", keys: "F4"),
            B("OpenLoadMenu", "Editor", keys: "O"),
            B("OpenSaveMenu", "Editor", keys: "P"),
            B("Save", "Editor", keys: "Return"),
            B("Load", "Editor", keys: "Return"),
            B("LoadEmpty", "Editor", keys: "Backslash"),
            B("PrevInLoadList", "Editor", keys: "UpArrow"),
            B("NextInLoadList", "Editor", keys: "DownArrow"),

            // Debug menu (SmartConsole, system player).
            B("DebugMenu1", "Debug", keys: "F11", pad: "Left Stick Button"),
            B("DebugMenu2", "Debug", keys: "F12", pad: "Right Stick Button"),
            B("SelectLeft", "Debug", keys: "LeftArrow", pad: "D-Pad Left"),
            B("SelectRight", "Debug", keys: "RightArrow", pad: "D-Pad Right"),
            B("SelectUp", "Debug", keys: "UpArrow", pad: "D-Pad Up"),
            B("SelectDown", "Debug", keys: "DownArrow", pad: "D-Pad Down"),
            B("Confirm", "Debug", keys: "Return", pad: "A"),
        };

        static ActionDef B(string name, string maps, string keys = null, string mouse = null, string pad = null) =>
            new ActionDef { Name = name, Type = InputActionType.Button, Maps = maps.Split(','), Keys = keys, Mouse = mouse, Pad = pad };

        static ActionDef A(string name, string maps, string pos, string neg, string keys = null, string mouse = null, string pad = null) =>
            new ActionDef { Name = name, Type = InputActionType.Axis, Maps = maps.Split(','), Pos = pos, Neg = neg, Keys = keys, Mouse = mouse, Pad = pad };

        static readonly HashSet<string> _warned = new HashSet<string>();

        // The default element assignments of one controller type in one map category.
        public static List<ElementAssignment> DefaultAssignments(ControllerType type, int categoryId)
        {
            var result = new List<ElementAssignment>();
            string category = MapCategories[categoryId];
            ElementDef[] defs = ElementDefs.For(type);
            for (int a = 0; a < Actions.Length; a++)
            {
                ActionDef def = Actions[a];
                if (Array.IndexOf(def.Maps, category) < 0) continue;
                string spec = type == ControllerType.Keyboard ? def.Keys : type == ControllerType.Mouse ? def.Mouse : def.Pad;
                if (string.IsNullOrEmpty(spec)) continue;
                foreach (string item in spec.Split(','))
                {
                    string[] halves = item.Split('/');
                    for (int h = 0; h < halves.Length; h++)
                    {
                        ElementDef e = ElementDefs.Find(defs, halves[h].Trim());
                        if (e == null)
                        {
                            if (_warned.Add(halves[h])) Debug.LogWarning("Rewired: no " + type + " element named " + halves[h]);
                            continue;
                        }
                        result.Add(MakeAssignment(e, a, halves.Length == 1 ? AxisRange.Full : h == 0 ? AxisRange.Positive : AxisRange.Negative, def.Type));
                    }
                }
            }
            return result;
        }

        // actionRange: Full = the whole action, Positive / Negative = one half of an axis action.
        internal static ElementAssignment MakeAssignment(ElementDef e, int actionId, AxisRange actionRange, InputActionType actionType)
        {
            var asg = new ElementAssignment
            {
                actionId = actionId,
                elementIdentifierId = e.id,
                keyboardKey = e.keyCode,
                axisContribution = actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive,
            };
            if (e.type == ControllerElementType.Button)
            {
                asg.type = e.keyCode != KeyCode.None ? ElementAssignmentType.KeyboardKey : ElementAssignmentType.Button;
                asg.axisRange = AxisRange.Positive;
            }
            else if (actionRange == AxisRange.Full && actionType == InputActionType.Axis)
            {
                asg.type = ElementAssignmentType.FullAxis;
                asg.axisRange = AxisRange.Full;
            }
            else
            {
                asg.type = ElementAssignmentType.SplitAxis;
                asg.axisRange = AxisRange.Positive;
            }
            return asg;
        }
    }
}
