/*
 * Declares the online lobby screen's controls and the player rows it lists; each LobbyPlayerName
 * row exposes its Player and ready state through private setters.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;

public class LobbyPlayerName : MonoBehaviour
{
    public Image Avatar;
    public Text Name;
    public Image ReadyIcon;

    public Player Player { get; private set; }
    public bool IsReady { get; private set; }
}

public class LobbyView : View
{
    public TextButton CreateButton; // Create a new room
    public TextButton ReadyButton; // Ready up
    public TextButton NotReadyButton; // Unready
    public TextButton StartButton;

    public Dropdown PlayerCounts;
    public InputField RoomNameInput;
    public Transform PlayersHolder;
    public LobbyPlayerName PlayerPrefab;
    public HoleSelectorWidget HoleSelector;
    public ToggleButton ClassicModeButton;
    public ToggleButton BattleModeButton;
    public Toggle FriendsOnlyButton;

    /// <summary>
    /// The dropdown's first option means two players, so option index 2 gives a room of four.
    /// </summary>
    private int MaxPlayers { get { return PlayerCounts.value + 2; } }

    private List<LobbyPlayerName> _players = new List<LobbyPlayerName>();
    private List<string> _playerCountOptions = new List<string>();
}
