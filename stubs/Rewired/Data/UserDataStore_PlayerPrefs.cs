// Stand-in for Rewired.Data.UserDataStore_PlayerPrefs (saves the players' controller maps in
// UnityEngine.PlayerPrefs and reads them back), written from the game's callers.
using UnityEngine;

namespace Rewired.Data
{
    public class UserDataStore_PlayerPrefs : MonoBehaviour
    {
        [SerializeField] string playerPrefsKeyPrefix = "RewiredSaveData";
        [SerializeField] bool loadDataOnStart = true;

        public string PlayerPrefsKeyPrefix { get => playerPrefsKeyPrefix; set => playerPrefsKeyPrefix = value; }

        // As Rewired does when it starts, the store registers itself and puts back the saved maps.
        void Awake()
        {
            ReInput.dataStore = this;
            if (loadDataOnStart) Load();
        }

        void OnDestroy()
        {
            if (ReInput.dataStore == this) ReInput.dataStore = null;
        }

        public void Save()
        {
            foreach (Player p in ReInput.players.AllPlayers) SavePlayer(p);
            PlayerPrefs.Save();
        }

        public void Load()
        {
            foreach (Player p in ReInput.players.AllPlayers) LoadPlayer(p);
        }

        public void LoadControllerData(int playerId, ControllerType controllerType, int controllerId)
        {
            Player p = ReInput.players.GetPlayer(playerId);
            if (p == null) return;
            foreach (ControllerMap m in p.controllers.maps.GetMaps(controllerType, controllerId)) LoadMap(p, m);
        }

        void SavePlayer(Player p)
        {
            foreach (ControllerMap m in p.controllers.maps.GetAllMaps()) PlayerPrefs.SetString(Key(p, m), m.Encode());
        }

        void LoadPlayer(Player p)
        {
            foreach (ControllerMap m in p.controllers.maps.GetAllMaps()) LoadMap(p, m);
        }

        // A map never saved under this prefix keeps its current bindings.
        void LoadMap(Player p, ControllerMap m)
        {
            string data = PlayerPrefs.GetString(Key(p, m), null);
            if (data != null) m.Decode(data);
        }

        string Key(Player p, ControllerMap m) =>
            playerPrefsKeyPrefix + "|playerName=" + p.name + "|dataType=ControllerMap|controllerMapType=" + m.GetType().Name
            + "|categoryId=" + m.categoryId + "|layoutId=" + m.layoutId
            + "|hardwareIdentifier=" + (m.controllerType == ControllerType.Joystick ? m.hardwareGuid.ToString() : m.controllerType.ToString());
    }
}
