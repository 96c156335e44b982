/*
 * Runs the pass-and-play player setup screen. Each HotSeatPlayerEntry row forwards selection
 * changes and delete clicks to its parent HotSeatView, which remembers the first selected row and
 * edits the shared GameScene.Players list and GameScene.NumPlayers count. Rows hidden by ClearList
 * go into a queue and are reused before new ones are instantiated. UpdateSelection only sets a
 * dirty flag, and the next Update recomputes delete-button visibility from it. Play writes the
 * pass-and-play game flags and loads the chosen hole's scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using DarkTonic.MasterAudio;
using ExitGames.Client.Photon;
using Peltelix;

public class HotSeatPlayerEntry : MonoBehaviour
{
    public Image Avatar;
    public Text Name;
    public PlayerInfo Player;
    public HotSeatView ParentUI;
    public TextButton Button;
    public TextButton DeletePlayerButton;

    private void Awake()
    {
        // Lets the parent recompute the selected row whenever this row's button changes selection.
        Button.OnSelectionChanged += SelectionChanged;
        DeletePlayerButton.gameObject.SetActive(false);
    }

    public void SelectionChanged()
    {
        if(ParentUI != null)
        {
            ParentUI.UpdateSelection();
        }
    }

    /// <summary>
    /// Removes whichever row the parent has selected, which is not necessarily this one.
    /// </summary>
    public void OnDeletePlayer()
    {
        if(ParentUI != null)
        {
            ParentUI.RemovePlayer();
        }
    }

    /// <summary>
    /// Called on both new and reused rows, so it rebinds the player and refreshes the shown name.
    /// </summary>
    public void Init(PlayerInfo player)
    {
        Player = player;
        Name.text = player.PlayerName;
    }
}

public class HotSeatView : View
{
    public HotSeatPlayerEntry PlayerUIPrefab;
    public Transform PlayerListParent;
    public HoleSelectorWidget HoleSelector;
    public TextButton StartButton;
    public TextButton DeletePlayerButton;

    private List<HotSeatPlayerEntry> _playerEntries = new List<HotSeatPlayerEntry>();
    /// <summary>
    /// Rows hidden by ClearList wait here until AddPlayerEntry reuses them.
    /// </summary>
    private Queue<HotSeatPlayerEntry> _unusedEntries = new Queue<HotSeatPlayerEntry>();

    private HotSeatPlayerEntry _selectedEntry = null;
    private bool _dirty = false;

    /// <summary>
    /// Rebuilds the list from scratch. In pass-and-play each of the first NumPlayers players is
    /// reset and listed; otherwise only the first player is shown. Start is enabled only in
    /// pass-and-play with at least two players.
    /// </summary>
    public override void Activate()
    {
        ClearList();
        if (GameScene.InPassAndPlay)
        {
            for (int i = 0; i < GameScene.NumPlayers; i++)
            {
                GameScene.Players[i].Reset();
                AddPlayerEntry(GameScene.Players[i]);
            }
        }
        else
        {
            AddPlayerEntry(GameScene.Players[0]);
        }
        StartButton.SetInteractible(GameScene.InPassAndPlay && GameScene.NumPlayers >= 2);
        UpdateSelection();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GameUI.Instance.OnShowScreenBlur(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameUI.Instance.OnShowScreenBlur(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (_dirty)
        {
            _dirty = false;
            // Delete is offered only for a selected row when more than one player exists and that
            // row is not the first player, the same first-player check RemovePlayer makes.
            DeletePlayerButton.gameObject.SetActive(_selectedEntry != null && GameScene.NumPlayers > 1 && _selectedEntry.Player != GameScene.Players[0]);
        }
    }
    
    /// <summary>
    /// Returns to single-player defaults and clears the remembered course and hole before going
    /// back to the main menu.
    /// </summary>
    public void Exit()
    {
        GameScene.NumPlayers = 1;
        GameScene.InPassAndPlay = false;
        GameScene.LastCourse = null;
        GameScene.LastHole = null;
        GameUI.Instance.SetUI(GameUI.UIType.MainMenu);
    }

    public void Play()
    {
        CourseData course = HoleSelector.CurrentCourse;
        // With no hole chosen, the course's first hole is loaded and the start index is -1;
        // otherwise the selector's index is stored.
        HoleData hole = HoleSelector.CurrentHole ?? course.Holes[0];

        GameScene.MultiplayerStartHoleIndex = HoleSelector.CurrentHole != null ? HoleSelector.CurrentHoleIndex : -1;

        GameScene.InChampionshipMode = true;
        GameScene.Instance.GameData.StartChampMode();
        GameScene.InChampionshipMode = true;
        GameScene.Instance.GameData.StartChampMode();

        GameScene.InPassAndPlay = true;
        GameScene.InOnlineGame = false;
        GameScene.IsSplitScreen = false;
        GameScene.GameMode = GameScene.EGameMode.Normal;
        GameScene.InTimedMode = false;

        GameScene.CurrentPlayerIdx = 0;

        GameUI.Instance.LoadSceneWithFade(hole.Scene, GameUI.ELoadScreenType.Default, 0f);
    }

    private void ClearList()
    {
        for (int i = 0; i < _playerEntries.Count; i++)
        {
            HotSeatPlayerEntry e = _playerEntries[i];
            e.gameObject.SetActive(false);
            _unusedEntries.Enqueue(e);
        }
        _playerEntries.Clear();
    }

    /// <summary>
    /// The new player reuses the PlayerInfo at slot NumPlayers and copies the first player's input.
    /// Its name uses the count after incrementing, so going from 2 to 3 players names it Player 3.
    /// Nothing happens once MAX_PLAYERS is reached.
    /// </summary>
    public void AddNewPlayerWithDefaultController()
    {
        if (GameScene.NumPlayers < GameScene.MAX_PLAYERS)
        {
            PlayerInfo player = GameScene.Players[GameScene.NumPlayers];
            player.PlayerInput = GameScene.Players[0].PlayerInput;

            GameScene.NumPlayers++;
            player.PlayerName = string.Format("Player {0}", GameScene.NumPlayers);
            AddPlayerEntry(player);
        }
    }

    /// <summary>
    /// Pooled rows already know their parent, so ParentUI is set only on freshly instantiated ones.
    /// </summary>
    private void AddPlayerEntry(PlayerInfo player)
    {
        HotSeatPlayerEntry ui = null;
        if (_unusedEntries.Count > 0)
        {
            ui = _unusedEntries.Dequeue();
            ui.gameObject.SetActive(true);
        }
        else
        {
            ui = Instantiate(PlayerUIPrefab, PlayerListParent);
            ui.ParentUI = this;
        }
        _playerEntries.Add(ui);
        ui.Init(player);
        // Enables Start once at least two players exist.
        StartButton.SetInteractible(GameScene.NumPlayers >= 2);
        UpdateSelection();
    }

    /// <summary>
    /// Picks the first selected row, or null if none is selected, and marks the view dirty for
    /// Update.
    /// </summary>
    public void UpdateSelection()
    {
        _selectedEntry = null;
        for (int i = 0; i < _playerEntries.Count; i++)
        {
            if (_playerEntries[i].Button.Selected)
            {
                _selectedEntry = _playerEntries[i];
                break;
            }
        }
        _dirty = true;
    }

    /// <summary>
    /// Deletes the selected player unless it is the first one. Players after it shift down one slot
    /// and are renamed by their new one-based position. The removed PlayerInfo then moves to the
    /// last slot, so the list keeps all its objects. For example, with A,B,C,D and B removed, C
    /// goes to slot 1 as Player 2, D goes to slot 2 as Player 3, and B ends in slot 3.
    /// </summary>
    public void RemovePlayer()
    {
        if (_selectedEntry != null && _selectedEntry.Player != GameScene.Players[0])
        {
            _playerEntries.Remove(_selectedEntry);
            _selectedEntry.gameObject.SetActive(false);

            GameScene.NumPlayers--;
            // Becomes true once the removed player is found, so only later slots are shifted.
            bool first = false;
            for (int i = 0; i < GameScene.Players.Count; i++)
            {
                if (GameScene.Players[i] == _selectedEntry.Player)
                {
                    first = true;
                }
                else if (first)
                {
                    GameScene.Players[i - 1] = GameScene.Players[i];

                    GameScene.Players[i].PlayerName = string.Format("Player {0}", i);
                    // Finds the row showing the moved player to refresh its label; players without
                    // a row are skipped.
                    HotSeatPlayerEntry entry = _playerEntries.Find(e => e.Player == GameScene.Players[i]);
                    if(entry != null)
                    {
                        entry.Name.text = entry.Player.PlayerName;
                    }
                }
            }
            GameScene.Players[GameScene.Players.Count - 1] = _selectedEntry.Player;
            
            StartButton.SetInteractible(GameScene.NumPlayers > 1);

            UpdateSelection();
        }
    }
}
