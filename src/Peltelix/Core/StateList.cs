using System.Collections.Generic;
using UnityEngine;

namespace Peltelix.Core
{
	/// <summary>
	/// A named set of state flags (stars found, secrets opened, triggers used...) with optional
	/// sub-lists. A saveable list keeps its flags in the game save; the flags of a list that is not
	/// saveable are transient and cleared by ResetTransientFlags.
	/// </summary>
	[CreateAssetMenu(menuName = "State List")]
	public class StateList : ScriptableObject
	{
		/// <summary>
		/// Deepest sub-list counted, so a list that lists itself cannot recurse forever.
		/// </summary>
		const int MAX_DEPTH = 16;

		/// <summary>
		/// GamePrefs key prefix; a list named "Stars" is saved under "statelist_Stars".
		/// </summary>
		const string SAVE_KEY_PREFIX = "statelist_";

		public List<StateFlag> States = new List<StateFlag>();
		public List<StateList> SubLists = new List<StateList>();
		public bool Saveable = true;

		/// <summary>
		/// Flags by name: this list's own first, then its sub-lists' in order. Built by Init, or on
		/// first use.
		/// </summary>
		[System.NonSerialized]
		Dictionary<string, StateFlag> _lookup;

		public void Init()
		{
			InitInternal(0);
		}

		void InitInternal(int depth)
		{
			if (depth > MAX_DEPTH)
			{
				return;
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					SubLists[i].InitInternal(depth + 1);
				}
			}
			_lookup = new Dictionary<string, StateFlag>();
			AddToLookup(_lookup, 0);
		}

		void AddToLookup(Dictionary<string, StateFlag> lookup, int depth)
		{
			if (depth > MAX_DEPTH)
			{
				return;
			}
			for (int i = 0; i < States.Count; i++)
			{
				StateFlag flag = States[i];
				// With duplicate names the first flag wins.
				if (flag != null && !string.IsNullOrEmpty(flag.Name) && !lookup.ContainsKey(flag.Name))
				{
					lookup.Add(flag.Name, flag);
				}
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					SubLists[i].AddToLookup(lookup, depth + 1);
				}
			}
		}

		/// <summary>
		/// The flag with this name in this list or one of its sub-lists, or null.
		/// </summary>
		public StateFlag GetFlag(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (_lookup == null)
			{
				Init();
			}
			StateFlag flag;
			return _lookup.TryGetValue(name, out flag) ? flag : null;
		}

		public bool GetBool(string name)
		{
			StateFlag flag = GetFlag(name);
			return flag != null && flag.IsSet;
		}

		/// <summary>
		/// Sets the named flag; its listeners hear a real change. An unknown name is ignored with a
		/// warning. Nothing is saved here.
		/// </summary>
		public void SetBool(string name, bool value)
		{
			StateFlag flag = GetFlag(name);
			if (flag == null)
			{
				Debug.LogWarning("StateList " + this.name + ": no flag named " + name);
				return;
			}
			flag.Set(value);
		}

		public void AddEvent(string name, StateFlag.FlagChangedDelegate onFlagChanged)
		{
			StateFlag flag = GetFlag(name);
			if (flag != null)
			{
				flag.OnFlagChanged += onFlagChanged;
			}
		}

		public void RemoveEvent(string name, StateFlag.FlagChangedDelegate onFlagChanged)
		{
			StateFlag flag = GetFlag(name);
			if (flag != null)
			{
				flag.OnFlagChanged -= onFlagChanged;
			}
		}

		/// <summary>
		/// Listens to every flag of this list and of its sub-lists.
		/// </summary>
		public void AddEventForAll(StateFlag.FlagChangedDelegate onFlagChanged)
		{
			AddEventForAll(onFlagChanged, 0);
		}

		void AddEventForAll(StateFlag.FlagChangedDelegate onFlagChanged, int depth)
		{
			if (depth > MAX_DEPTH)
			{
				return;
			}
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i] != null)
				{
					States[i].OnFlagChanged += onFlagChanged;
				}
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					SubLists[i].AddEventForAll(onFlagChanged, depth + 1);
				}
			}
		}

		/// <summary>
		/// Number of set flags in this list and its sub-lists.
		/// </summary>
		public int CountTotalSet()
		{
			return CountTotalSet(0);
		}

		int CountTotalSet(int depth)
		{
			if (depth > MAX_DEPTH)
			{
				return 0;
			}
			int count = 0;
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i] != null && States[i].IsSet)
				{
					count++;
				}
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					count += SubLists[i].CountTotalSet(depth + 1);
				}
			}
			return count;
		}

		/// <summary>
		/// Number of flags in this list and its sub-lists. depth is how far down the sub-list tree
		/// this list is counted from (0 for the list asked).
		/// </summary>
		public int CountTotalPossible(int depth = 0)
		{
			if (depth > MAX_DEPTH)
			{
				return 0;
			}
			int count = 0;
			for (int i = 0; i < States.Count; i++)
			{
				if (States[i] != null)
				{
					count++;
				}
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					count += SubLists[i].CountTotalPossible(depth + 1);
				}
			}
			return count;
		}

		/// <summary>
		/// Unsets every flag of this list and its sub-lists, telling listeners. The save is left as
		/// it is until the next Save.
		/// </summary>
		public void Clear()
		{
			SetAll(false, 0, false);
		}

		/// <summary>
		/// Unsets the flags of every list that is not saveable, or lies under one that is not.
		/// </summary>
		public void ResetTransientFlags()
		{
			SetAll(false, 0, true);
		}

		void SetAll(bool value, int depth, bool transientOnly)
		{
			if (depth > MAX_DEPTH)
			{
				return;
			}
			bool affected = !transientOnly || !Saveable;
			if (affected)
			{
				for (int i = 0; i < States.Count; i++)
				{
					if (States[i] != null)
					{
						States[i].Set(value);
					}
				}
			}
			for (int i = 0; i < SubLists.Count; i++)
			{
				if (SubLists[i] != null)
				{
					// Below a transient list everything is transient.
					SubLists[i].SetAll(value, depth + 1, transientOnly && !affected);
				}
			}
		}

		string SaveKey
		{
			get { return SAVE_KEY_PREFIX + name; }
		}

		/// <summary>
		/// Writes this list and its sub-lists to the game save (GamePrefs), in the StateListSaveData
		/// form that the save file export also uses. A list that is not saveable writes nothing.
		/// </summary>
		public void Save()
		{
			if (!Saveable)
			{
				return;
			}
			GameData.GamePrefs.SetString(SaveKey, JsonUtility.ToJson(new StateListSaveData(this)));
			GameData.GamePrefs.Save();
		}

		/// <summary>
		/// Restores the flags written by Save; flags missing from the save keep their state.
		/// </summary>
		public void Load()
		{
			if (!Saveable || !GameData.GamePrefs.HasKey(SaveKey))
			{
				return;
			}
			string json = GameData.GamePrefs.GetString(SaveKey);
			if (string.IsNullOrEmpty(json))
			{
				return;
			}
			StateListSaveData data = JsonUtility.FromJson<StateListSaveData>(json);
			if (data != null)
			{
				if (data.Flags == null)
				{
					data.Flags = new string[0];
				}
				if (data.SubLists == null)
				{
					data.SubLists = new StateListSaveData[0];
				}
				data.Load(this);
			}
		}
	}
}
