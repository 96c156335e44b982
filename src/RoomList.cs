/*
 * Holds the state of a room browser view: a row prefab with a holder for up to MaxEntries rows, a
 * stack of spare rows for reuse, rows in use keyed by string, the selected row, host and join
 * buttons, a name field and two mode toggles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RoomList : View
{
    public RoomListEntry RoomListEntryPrefab;
    public Transform ListHolder;

    public int MaxEntries = 10;
    private Stack<RoomListEntry> _unusedEntries = new Stack<RoomListEntry>();
    private Dictionary<string, RoomListEntry> _usedEntries = new Dictionary<string, RoomListEntry>();
    private RoomListEntry _selectedEntry;

    /// <summary>
    /// Static, so the two mode filter choices are shared by every instance of the view and persist
    /// while the program runs.
    /// </summary>
    private static bool _wantsNormalMode = true;
    private static bool _wantsBattleMode = true;

    public TextButton HostButton;
    public TextButton JoinGameButton;

    public GameObject RoomListUpdatingGroup;

    public InputField PlayerNameInput;
    public ToggleButton ClassicModeButton;
    public ToggleButton BattleModeButton;
}
