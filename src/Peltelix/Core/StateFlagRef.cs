/*
 * Refers to a flag by Name inside a StateList and forwards reads, writes and change listeners to
 * that list; without a list, writes and listener calls do nothing and reads report false or null.
 * SetBool can also trigger a full game save.
 */
using System;
using System.Collections.Generic;

namespace Peltelix.Core
{
    [Serializable]
    public class StateFlagRef
    {
        public string Name;
        public StateList List;

        public void SetBool(bool value, bool saveNow = true)
        {
            if (List != null)
            {
                List.SetBool(Name, value);
                if (saveNow && List.Saveable)
                {
                    // With the default saveNow, every write to a saveable list saves at once;
                    // passing false leaves saving to the caller.
                    GameData.Instance.Save();
                }
            }
        }

        public StateFlag GetRawFlag()
        {
            return List == null ? null : List.GetFlag(Name);
        }

        public bool EqualsFlag(StateFlag flag)
        {
            return List != null && List.GetFlag(Name) == flag;
        }

        public bool EqualsFlag(StateFlagRef flag)
        {
            return flag != null && flag.Name == Name && flag.List == List;
        }

        public bool IsValid { get { return List != null && !string.IsNullOrEmpty(Name); } }

        public bool IsSet { get { return List != null && List.GetBool(Name); } }

        /// <summary>
        /// A reference lacking a list or a name counts as passing, so an unassigned condition never
        /// blocks.
        /// </summary>
        public bool Passes { get { return !IsValid || IsSet; } }

        public void AddEvent(StateFlag.FlagChangedDelegate onFlagChanged)
        {
            if (List != null)
            {
                List.AddEvent(Name, onFlagChanged);
            }
        }

        public void RemoveEvent(StateFlag.FlagChangedDelegate onFlagChanged)
        {
            if (List != null)
            {
                List.RemoveEvent(Name, onFlagChanged);
            }
        }
    }
}
