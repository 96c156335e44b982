// Stand-in for Rewired's editor-made input configuration: the game's actions (every action name its
// scripts read), the map categories and the default keyboard / mouse / gamepad bindings, read from the
// game's data file Input/Rewired.json under Resources.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    [Serializable]
    internal sealed class ActionDef
    {
        public string Name, Pos, Neg, Keys, Mouse, Pad;
        public string[] Maps;              // map categories whose default maps bind this action
        public InputActionType Type;
    }

    internal static class ActionTable
    {
        [Serializable]
        sealed class Config { public string[] MapCategories; public string[] Layouts; public ActionDef[] Actions; }

        static Config s_config;
        static Config Data => s_config ??= JsonUtility.FromJson<Config>(Resources.Load<TextAsset>("Input/Rewired").text);

        // Map categories: PlayerInfo toggles Default / UI / Overworld; Editor and Debug stay enabled.
        public static string[] MapCategories => Data.MapCategories;
        public static string[] Layouts => Data.Layouts;

        // Bindings: items split by ',', "Pos/Neg" gives an axis action's two halves. Keys are KeyCode
        // names, mouse and pad items are element names (see ElementDefs). A lone axis element binds
        // the whole axis to an Axis action, or its positive half to a Button action.
        public static ActionDef[] Actions => Data.Actions;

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
