/*
 * Named boolean flag that raises OnFlagChanged only when Set changes its value. The value is not
 * serialized, so a deserialized flag starts unset until Set is called.
 */
using System;
using UnityEngine;

namespace Peltelix.Core
{
    [Serializable]
    public class StateFlag
    {
        public FlagChangedDelegate OnFlagChanged;
        public string Name;
        public int Hash;

        [NonSerialized] bool _isSet;
        public bool IsSet { get { return _isSet; } }

        #region Methods


        public delegate void FlagChangedDelegate(StateFlag flag, bool isSet);

        #region Flag


        public void Set(bool value)
        {
            var oldValue = _isSet;
            _isSet = value;
            if (OnFlagChanged != null && _isSet != oldValue)
            {
                OnFlagChanged(this, _isSet);
            }
        }

        #endregion Flag

        #endregion Methods
    }
}
