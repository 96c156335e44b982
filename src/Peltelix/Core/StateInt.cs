/*
 * Named integer whose Set raises OnIntChanged with the new value only when it differs from the old
 * one. Unlike StateFlag, the value is serialized and so persists with the object.
 */
using System;
using UnityEngine;

namespace Peltelix.Core
{
    [Serializable]
    public class StateInt
    {
        public delegate void IntChangedDelegate(int newValue);
        public IntChangedDelegate OnIntChanged;
        public string Name;
        [SerializeField]int _value;
        public int Value => _value;

        #region Int

        public void Set(int value)
        {
            var oldValue = _value;
            _value = value;
            if (OnIntChanged != null && _value != oldValue)
            {
                OnIntChanged.Invoke(_value);
            }
        }
        #endregion Int
    }
}
