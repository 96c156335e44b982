/*
 * A ScriptableObject that holds every StateList. Each of its methods (Init, ClearData, Load, Save,
 * ResetTransientFlags) makes the same call on each list in order, so callers can drive all state
 * lists through this one asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peltelix.Core
{
    public class StateMasterList : ScriptableObject
    {
        public List<StateList> StateLists = new List<StateList>();

        public void Init()
        {
            for (int i = 0; i < StateLists.Count; i++)
            {
                StateLists[i].Init();
            }
        }

        public void ClearData()
        {
            for (int i = 0; i < StateLists.Count; i++)
            {
                StateLists[i].Clear();
            }
        }

        public void Load()
        {
            for (int i = 0; i < StateLists.Count; i++)
            {
                StateLists[i].Load();
            }
        }

        public void Save()
        {
            for (int i = 0; i < StateLists.Count; i++)
            {
                StateLists[i].Save();
            }
        }

        public void ResetTransientFlags()
        {
            for (int i = 0; i < StateLists.Count; i++)
            {
                StateLists[i].ResetTransientFlags();
            }
        }
    }
}
