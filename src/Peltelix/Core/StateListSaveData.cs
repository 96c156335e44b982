/*
 * Captures a StateList as plain serializable data and writes it back later. The constructor stores
 * the list name, one "name:1" or "name:0" string per state, and the same snapshot for each
 * sub-list, recursively. Load reverses this by setting each stored flag on a target list and
 * descending into sub-lists that have matching names.
 */
using System;

namespace Peltelix.Core
{
    [Serializable]
    public class StateListSaveData
    {
        public string Name;
        public string[] Flags;
        public StateListSaveData[] SubLists;

        public StateListSaveData(StateList list)
        {
            Name = list.name;

            Flags = new string[list.States.Count];
            for (int i = 0; i < list.States.Count; i++)
            {
                // A set state is stored as "Name:1" and a clear one as "Name:0".
                Flags[i] = list.States[i].Name + ":" + (list.States[i].IsSet ? "1" : "0");
            }

            SubLists = new StateListSaveData[list.SubLists.Count];
            for (var i = 0; i < SubLists.Length; i++) {
                var saveData = new StateListSaveData(list.SubLists[i]);
                SubLists[i] = saveData;
            }
        }

        public void Load(StateList list)
        {
            for (int i = 0; i < Flags.Length; i++)
            {
                // An entry is applied only if it splits into exactly two parts. A name containing
                // a colon gives more parts, so that entry is skipped.
                var nameVal = Flags[i].Split(':');
                if (nameVal.Length == 2)
                {
                    list.SetBool(nameVal[0], nameVal[1] == "1");
                }
            }

            foreach (var listData in SubLists) {
                // Sub-lists are matched by name, not by position. Saved sub-lists with no match in
                // the target list are skipped.
                StateList subList = list.SubLists.Find(l => l.name == listData.Name);
                if (subList != null) {
                    listData.Load(subList);
                }
            }
        }
    }
}
