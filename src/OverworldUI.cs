/*
 * Drives the overworld map's on-screen layer: the play-level prompt, the level and world titles,
 * the star icons for each level, the game-wide star and collectible totals, floating widgets over
 * gated map connections, and the pause menu with its sub-screens. Start calls Init, and so does
 * each later map scene change once OverworldManager exists. Init finds the OverworldPlayer,
 * subscribes to its move events, refreshes the readouts and rebuilds the gate widgets from
 * OverworldManager.MapNodes. When the player stops on a node, that node's info is refreshed and
 * queued gate unlock animations touching the node may play. The menu methods toggle MainContents
 * and MenuContents while pairing the Menu controller state with GameUI.IsPaused.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using ZentanexGames.ExtensionMethods;
using NaughtyAttributes;
using Peltelix.Core;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Cursor = UnityEngine.Cursor;

public class OverworldUI : View
{
    public GameObject PlayLevelGroup;
    public TextButton PlayLevelButton;

    /// <summary>
    /// Set by Init; it stays null when no OverworldPlayer exists, and then LateUpdate does nothing.
    /// </summary>
    OverworldPlayer _player;
    PlayerInfo _playerInfo;
    /// <summary>
    /// Holds one icon slot per star a level can offer; slots past the current level's possible
    /// count are hidden.
    /// </summary>
    public Image[] Stars;
    public Sprite StarCollectedSprite;
    public Sprite StarEmptySprite;
    public Image CollectibleImage;

    public TextMeshProUGUI StarText;

    public TextMeshProUGUI CollectibleCountText;

    public Transform FloatingUIHolder;
    public StarGateWidget StarGateUIPrefab;
    public StarGateWidget CollectibleGateUIPrefab;
    public TextMeshProUGUI LevelName;
    public TextMeshProUGUI WorldName;

    public GameObject MainContents;
    public GameObject OptionsHolder;
    public GameObject MenuContents;
    public MapScreenUI MapScreen;
    public CreditsUI CreditsScreen;
    public AchievementsView AchievementsScreen;
    public TextButton WishlistButton;
    public TextButton ExitAppButton;
    
    private OptionsUI _optionsUI;


    /// <summary>
    /// Cleared in OnDestroy only while it still points at this object, so destroying an older copy
    /// does not wipe a newer one.
    /// </summary>
    public static OverworldUI Instance { get; private set; }

    private void Start()
    {
        Instance = this;

        // The Init call right after may return early if no OverworldPlayer is in the scene yet.
        GameScene.OnSceneChanged += OnSceneChanged;
        Init();

        // The vignette is hidden while this map screen exists, and OnDestroy turns it back on.
        GameUI.ShowVignette = false;
        GameUI.Instance.UpdateVignetteVisibility();
        
        Localization.onLocalize += OnLanguageChanged;
    }

    protected override void OnDestroy()
    {
        // Undoes what Start and Init set up: the event subscriptions, the Overworld controller
        // state (only for the live instance), the pause flag and the vignette.
        base.OnDestroy();

        GameScene.OnSceneChanged -= OnSceneChanged;
        Localization.onLocalize -= OnLanguageChanged;

        if (Instance == this)
        {
            GameScene.ExitControllerState(EControllerState.Overworld);
            Instance = null;
        }

        // OnShowMenu sets the pause flag, so clearing it here keeps a menu that was open at
        // destruction from leaving the game paused.
        GameUI.IsPaused = false;

        Star.OnStarCollected -= OnStarCollected;
        
        GameUI.ShowVignette = true;
        GameUI.Instance.UpdateVignetteVisibility();

        if (_player != null)
        {
            _player.OnPlayerStartMoving -= OnPlayerStartMoving;
            _player.OnPlayerStopMoving -= OnPlayerStopMoving;
        }
    }

    private void OnLanguageChanged()
    {
        LocalizeCurrentLevel();
    }

    private void LocalizeCurrentLevel()
    {
        // Storing the node here is what LateUpdate compares against, so titles are rewritten only
        // when the player reaches a different node.
        _currentNode = _player.CurrentNode;

        // Nodes without a level leave both titles as they were; teleport nodes are titled in
        // UpdateLevelInfo instead.
        if (_currentNode.Level != null)
        {
            var course = GameData.Instance.GetCourseFromHole(_currentNode.Level, out int index, out int totalIndex);
            if (course != null)
            {
                LevelName.text = course.GetNameForHoleWithNumbers(_currentNode.Level, course.WorldNumber);
                // ToUpperInvariant keeps the upper-casing independent of the device's culture.
                WorldName.text = Localization.Get(course.Name).ToUpperInvariant();
            }
            else
            {
                // With no course owning the level, only the level's own localized name is shown
                // and the world title is blanked.
                LevelName.text = Localization.Get(_currentNode.Level.Name);
                WorldName.text = "";
            }
            
        }
    }

    private void OnSceneChanged()
    {
        // Only map levels host this screen, and coroutines cannot start on an inactive object; leaving the map,
        // GameUI has already put this screen away, and a scene without a hole is not read.
        if (gameObject.activeSelf && GameScene.CurrentHole.IsMapLevel)
        {
            StartCoroutine(InitWhenManagerReady());
        }
    }

    /// <summary>
    /// Polls once per frame until OverworldManager.Instance exists, because Init reads
    /// OverworldManager.MapNodes; if the manager never appears, the loop keeps waiting until the
    /// object is disabled or destroyed.
    /// </summary>
    IEnumerator InitWhenManagerReady()
    {
        while (OverworldManager.Instance == null)
        {
            yield return null;
        }

        Init();
    }

    private void Init()
    {
        // Without a player on the map, nothing below runs, and the old gate widgets and readouts
        // are left in place.
        _player = FindObjectOfType<OverworldPlayer>();
        if (_player == null)
            return;

        WishlistButton.gameObject.SetActive(false);

        _player.Init();
        _player.OnPlayerStartMoving -= OnPlayerStartMoving;
        _player.OnPlayerStartMoving += OnPlayerStartMoving;
        _player.OnPlayerStopMoving -= OnPlayerStopMoving;
        _player.OnPlayerStopMoving += OnPlayerStopMoving;
        // Init can run more than once (Start, then each map scene change); each handler stays
        // added once and the gate widgets are rebuilt each time.
        Star.OnStarCollected -= OnStarCollected;
        Star.OnStarCollected += OnStarCollected;

        // Only the first player's info is used on the map.
        _playerInfo = GameScene.Players[0];
        UpdateStars();
        UpdateCollectibles();
        UpdateLevelInfo();

        // Switching to Overworld and leaving any Menu state means a re-init after a scene change
        // starts with menu input released.
        GameScene.EnterControllerState(EControllerState.Overworld);
        GameScene.ExitControllerState(EControllerState.Menu);

        // The totals are read once here and compared against every gated connection below.
        int numStars = GameScene.Instance.GameData.GetNumStars();
        int numCollected = GameScene.Instance.GameData.GetNumCollectibles();
        // Old widgets are destroyed before the lists are cleared; the null checks skip widgets
        // Unity has already destroyed.
        for (int i = 0; i < _starGates.Count; ++i)
        {
            if (_starGates[i] != null)
                Destroy(_starGates[i].gameObject);
        }
        for (int i = 0; i < _collectibleGates.Count; ++i)
        {
            if (_collectibleGates[i] != null)
                Destroy(_collectibleGates[i].gameObject);
        }
        _starGates.Clear();
        _starGatesToUnlock.Clear();
        _collectibleGates.Clear();
        _collectibleGatesToUnlock.Clear();
        for (int i = 0; i < OverworldManager.MapNodes.Count; ++i)
        {
            MapNode mapNode = OverworldManager.MapNodes[i];
            for (int connectionIndex = 0; connectionIndex < mapNode.Connections.Count; connectionIndex++)
            {
                MapConnector.Connection connection = mapNode.Connections[connectionIndex];
                if (connection.Connector != null)
                {
                    if (connection.StarsRequired > 0)
                    {
                        // A widget is made while the gate is still locked, or while it is open but
                        // its unlock flag is unset. Example: StarsRequired 10 with 12 stars and
                        // the flag unset gives a widget with a pending unlock; with the flag set,
                        // no widget is made.
                        if (connection.StarsRequired > numStars || !connection.SeenStarGateUnlockFlag.IsSet)
                        {
                            var spawnedStarGateWidget = Instantiate(StarGateUIPrefab, FloatingUIHolder);
                            spawnedStarGateWidget.Init(connection.StarsRequired, connection.Connector, connection.SeenStarGateUnlockFlag);
                            _starGates.Add(spawnedStarGateWidget);

                            // For a pending unlock, the animation plays at once if the player
                            // stands at either end of the connection; otherwise the widget is
                            // queued until the player stops on one of those ends.
                            if (numStars >= connection.StarsRequired && !connection.SeenStarGateUnlockFlag.IsSet)
                            {
                                if (_player.CurrentNode == connection.StartNode || _player.CurrentNode == connection.EndNode)
                                {
                                    spawnedStarGateWidget.DoGateUnlockedAnim(_player.CurrentNode);
                                }
                                else if (!_starGatesToUnlock.Contains(spawnedStarGateWidget))
                                {
                                    _starGatesToUnlock.Add(spawnedStarGateWidget);
                                }
                            }
                        }
                    }
                    
                    // Applies the same rules using the collectible total and the connection's own
                    // collectible unlock flag.
                    if (connection.CollectiblesRequired > 0)
                    {
                        if (connection.CollectiblesRequired > numCollected || !connection.SeenCollectibleGateUnlockFlag.IsSet)
                        {
                            var spawnedStarGateWidget = Instantiate(CollectibleGateUIPrefab, FloatingUIHolder);
                            spawnedStarGateWidget.Init(connection.CollectiblesRequired, connection.Connector, connection.SeenCollectibleGateUnlockFlag);
                            _collectibleGates.Add(spawnedStarGateWidget);

                            if (numCollected >= connection.CollectiblesRequired && !connection.SeenCollectibleGateUnlockFlag.IsSet)
                            {
                                if (_player.CurrentNode == connection.StartNode || _player.CurrentNode == connection.EndNode)
                                {
                                    spawnedStarGateWidget.DoGateUnlockedAnim(_player.CurrentNode);
                                }
                                else if (!_collectibleGatesToUnlock.Contains(spawnedStarGateWidget))
                                {
                                    _collectibleGatesToUnlock.Add(spawnedStarGateWidget);
                                }
                            }
                        }
                    }
                }
            }
        }
        
    }

    /// <summary>
    /// Re-reads the totals and queues every existing widget whose requirement is now met, so stars
    /// or collectibles gained since Init still unlock gates. Collectible widgets also expose their
    /// requirement through NumStarsNeeded, because Init passes CollectiblesRequired into the same
    /// widget Init.
    /// </summary>
    private void CheckForGatesToUnlock()
    {
        int numStars = GameScene.Instance.GameData.GetNumStars();
        int numCollected = GameScene.Instance.GameData.GetNumCollectibles();
        
        for (var i = 0; i < _starGates.Count; i++)
        {
            var starGateWidget = _starGates[i];
            if (starGateWidget != null && starGateWidget.NumStarsNeeded <= numStars && !_starGatesToUnlock.Contains(starGateWidget))
            {
                _starGatesToUnlock.Add(starGateWidget);
            }
        }

        for (var i = 0; i < _collectibleGates.Count; i++)
        {
            var starGateWidget = _collectibleGates[i];
            if (starGateWidget != null && starGateWidget.NumStarsNeeded <= numCollected && !_collectibleGatesToUnlock.Contains(starGateWidget))
            {
                _collectibleGatesToUnlock.Add(starGateWidget);
            }
        }
    }

    /// <summary>
    /// The two gate lists hold every spawned widget for positioning; the two ToUnlock lists are
    /// subsets still waiting for their unlock animation.
    /// </summary>
    List<StarGateWidget> _starGates = new List<StarGateWidget>();
    List<StarGateWidget> _starGatesToUnlock = new List<StarGateWidget>();
    List<StarGateWidget> _collectibleGates = new List<StarGateWidget>();
    List<StarGateWidget> _collectibleGatesToUnlock = new List<StarGateWidget>();
    MapNode _currentNode;



    /// <summary>
    /// Each frame, every widget gets a screen position projected through the player's camera,
    /// together with its own world position and the player's. The Play button shows only when the
    /// player cannot return to the ball, no locked tutorial is active and no fade-up is pending.
    /// </summary>
    private void LateUpdate()
    {
        if (_player != null)
        {
            if (_player.CurrentNode != _currentNode)
            {
                LocalizeCurrentLevel();
            }
            
            var camera = _player.CameraObj;
            for (var i = 0; i < _starGates.Count; i++)
            {
                if (_starGates[i] != null)
                {
                    var screenPos = GameUI.Instance.GetScreenPosForUI(_starGates[i].WorldPos, camera);
                    _starGates[i].UpdatePos(screenPos, _starGates[i].WorldPos, _player.transform.position);
                }
            }

            for (var i = 0; i < _collectibleGates.Count; i++)
            {
                if (_collectibleGates[i] != null)
                {
                    var screenPos = GameUI.Instance.GetScreenPosForUI(_collectibleGates[i].WorldPos, camera);
                    _collectibleGates[i].UpdatePos(screenPos, _collectibleGates[i].WorldPos, _player.transform.position);
                }
            }

            PlayLevelButton.gameObject.SetActive(!_player.CanReturnToBall() && !TutorialUI.IsPlayerLockedTutorialActive && !GameUI.WaitingForFadeUp);
        }
    }

    private void Update()
    {
        // While the pause menu is open, the system player's cancel or pause button closes it
        // through OnResume.
        if (MenuContents.activeSelf)
        {
            Rewired.Player player = ReInput.players.SystemPlayer;
            if (player.GetButtonDown("UICancel") || player.GetButtonDown("UIPause"))
            {
                OnResume();
            }
        }
    }

    void OnPlayerStartMoving()
    {
        PlayLevelGroup.SetActive(false);
    }

    void OnPlayerStopMoving(MapNode node)
    {
        // The group is hidden when the player starts moving and only re-shown here, so on nodes
        // with no level or teleport it stays hidden.
        if (node.Level != null || node.IsTeleportNode)
        {
            PlayLevelGroup.SetActive(true);
        }
        UpdateLevelInfo();

        // Queues newly met gates first, so an unlock earned before this stop can animate on
        // arrival.
        CheckForGatesToUnlock();

        // At most one star widget and one collectible widget animate per stop, since each loop
        // breaks after removing its match. Example: with two queued star gates touching this node,
        // the first animates now and the second waits for a later stop here.
        for (var i = 0; i < _starGatesToUnlock.Count; i++)
        {
            var starGateWidget = _starGatesToUnlock[i];
            var connection = starGateWidget.Connector.ConnectionData;
            if (connection.StartNode == node || connection.EndNode == node)
            {
                starGateWidget.DoGateUnlockedAnim(node);
                _starGatesToUnlock.Remove(starGateWidget);
                break;
            }
        }
        
        for (var i = 0; i < _collectibleGatesToUnlock.Count; i++)
        {
            var starGateWidget = _collectibleGatesToUnlock[i];
            var connection = starGateWidget.Connector.ConnectionData;
            if (connection.StartNode == node || connection.EndNode == node)
            {
                starGateWidget.DoGateUnlockedAnim(node);
                _collectibleGatesToUnlock.Remove(starGateWidget);
                break;
            }
        }
    }

    /// <summary>
    /// For a teleport node, the level title is blanked, the world title becomes the localized
    /// "travel to" heading with the destination course's name, and the star icons are hidden. For a
    /// level node, the stars and collectible badge are shown. For any other node, everything stays
    /// as it was.
    /// </summary>
    void UpdateLevelInfo()
    {
        if (_player.CurrentNode.IsTeleportNode)
        {
            LevelName.text = "";
            
            var overworldManager = OverworldManager.Instance;
            
            OverworldWorldGroup nodeWorldGroup = _player.CurrentNode.TeleportNode.GetComponentInParent<OverworldWorldGroup>();
            // If the teleport target has no OverworldWorldGroup ancestor, the search below matches
            // an entry whose ParentObjects is null.
            Transform nodeWorldGroupTransform = nodeWorldGroup != null ? nodeWorldGroup.transform : null;
            OverworldManager.UIMapNode uiMapNode = overworldManager.UIMapData.Find(data => data.ParentObjects == nodeWorldGroupTransform);
            if (uiMapNode != null && uiMapNode.Course != null)
            {
                string localizedLevelString = Localization.Get(uiMapNode.Course.Name).ToUpperInvariant();
                WorldName.text = string.Format(Localization.Get("LOC_HeadingTravelTo"), localizedLevelString);
            }
            else
            {
                WorldName.text = "";
            }
            for (int i = 0; i < Stars.Length; ++i)
            {
                Stars[i].gameObject.SetActive(false);
            }
        }
        else if (_player.CurrentNode.Level != null)
        {
            int numStars = _player.CurrentNode.Level.GetNumStars(false);
            int numStarsPossible = _player.CurrentNode.Level.GetNumStarsPossible();
            // Icons up to the possible count are shown, and the first numStars of them are filled.
            // Example: with 3 possible, 1 collected and 5 slots, slot 0 is filled, slots 1–2 are
            // empty and slots 3–4 are hidden.
            for (int i = 0; i < Stars.Length; ++i)
            {
                if (i < numStarsPossible)
                {
                    Stars[i].gameObject.SetActive(true);
                    Stars[i].sprite = i < numStars ? StarCollectedSprite : StarEmptySprite;
                }
                else
                {
                    Stars[i].gameObject.SetActive(false);
                }
            }

            LocalizeCurrentLevel();
            
            // The collectible badge shows only when every collectible of this level has been
            // found.
            CollectibleImage.gameObject.SetActive(_player.CurrentNode.Level.HasAllCollectibles());
        }
    }

    void OnStarCollected()
    {
        UpdateStars();
    }

    /// <summary>
    /// Writes the game-wide "collected/possible" count, such as "12/30"; it runs from Init and on
    /// every collected star.
    /// </summary>
    void UpdateStars()
    {
        int numStars = GameScene.Instance.GameData.GetNumStars();
        int maxNumStars = GameScene.Instance.GameData.GetNumStarsPossible();

        StarText.text = $"{numStars}/{maxNumStars}";
    }

    /// <summary>
    /// Runs only from Init, so the collectible count refreshes when the map is re-initialised.
    /// </summary>
    void UpdateCollectibles()
    {
        int numStars = GameScene.Instance.GameData.GetNumCollectibles();
        int maxNumStars = GameScene.Instance.GameData.GetNumPossibleCollectibles();

        CollectibleCountText.text = $"{numStars}/{maxNumStars}";
    }

    public void PlayLevel()
    {
        // Input is ignored while the debug menu, a cutscene, a locked tutorial or a scene load is
        // active, and also on nodes with no level or teleport, or when the player can return to
        // the ball.
        if (!SmartConsole.DebugMenuActive && !_player.DoingCutscene && !TutorialUI.InLockedTutorial && !GameUI.IsLoadingScene)
        {
            MapNode node = _player.CurrentNode;
            if (node.Level != null || node.IsTeleportNode)
            {
                if (!_player.CanReturnToBall())
                {
                    StartCoroutine(LoadLevel(node));
                }
            }
        }
    }

    /// <summary>
    /// Waits for the enter-hole animation to report ReadyToLoadLevel. A teleport node then moves
    /// the player to its target node without loading a scene; a level node records progress and
    /// loads the hole's scene.
    /// </summary>
    IEnumerator LoadLevel(MapNode node)
    {
        _player.PlayEnterHoleAnim();
        while (!_player.ReadyToLoadLevel)
        {
            yield return null;
        }

        if (node.IsTeleportNode)
        {
            _player.TeleportToNode(node.TeleportNode, false);
        }
        else
        {
            GameData.Instance.CurrentLevel = node.Level;
            if (node.UsageStateFlag.IsValid)
            {
                node.UsageStateFlag.SetBool(true, false);
            }

            // Saving after CurrentLevel and the node's usage flag are set means the save holds
            // both.
            GameData.Instance.Save();

            // GameData.CurrentMapNode receives the node's target name, or an empty string when the
            // node has none.
            if (!string.IsNullOrEmpty(node.TargetNodeName))
            {
                GameData.CurrentMapNode = node.TargetNodeName;
            }
            else
            {
                GameData.CurrentMapNode = "";
            }
            
            GameScene.Instance.LoadHole(node.Level.Scene);
        }
    }

    public void OnShowMapScreen()
    {
        // Opening the map is refused during a scene load or while the player is entering a hole.
        if (!GameUI.IsLoadingScene && !OverworldPlayer.Instance.EnteringHole)
        {
            MainContents.SetActive(false);
            MapScreen.gameObject.SetActive(true);
        }
    }

    public void OnShowCredits()
    {
        MenuContents.SetActive(false);
        CreditsScreen.gameObject.SetActive(true);
        // WaitForSettings brings the pause menu back once the credits screen deactivates itself.
        StartCoroutine(WaitForSettings(CreditsScreen.gameObject));
    }

    public void OnShowAchievements()
    {
        MenuContents.SetActive(false);
        AchievementsScreen.gameObject.SetActive(true);
        StartCoroutine(WaitForSettings(AchievementsScreen.gameObject));
    }

    /// <summary>
    /// Pairs with OnResume, which undoes the Menu controller state, the content swap and the pause
    /// flag.
    /// </summary>
    public void OnShowMenu()
    {
        if (!SmartConsole.DebugMenuActive)
        {
            GameScene.EnterControllerState(EControllerState.Menu);
            MenuContents.SetActive(true);
            MainContents.SetActive(false);
            GameUI.IsPaused = true;
        }
    }

    public void OnShowSettings()
    {
        if (!SmartConsole.DebugMenuActive)
        {
            MenuContents.SetActive(false);
            // The options screen is created on first use under OptionsHolder and then reused on
            // each later opening.
            if (_optionsUI == null)
            {
                _optionsUI = Instantiate(GameUI.Instance.OptionsPrefab, OptionsHolder.transform);
            }
            _optionsUI.gameObject.SetActive(true);
            StartCoroutine(WaitForSettings(_optionsUI.gameObject));
        }
    }

    /// <summary>
    /// Polls activeSelf each frame; when the sub-screen closes itself, OnBackToMainMenu re-shows
    /// the menu, which it skips while the debug menu is active.
    /// </summary>
    private IEnumerator WaitForSettings(GameObject group)
    {
        while (group.activeSelf)
        {
            yield return null;
        }
        OnBackToMainMenu();
    }

    public void OnBackToMainMenu()
    {
        if (!SmartConsole.DebugMenuActive)
        {
            MenuContents.SetActive(true);
        }
    }

    public void OnQuit()
    {
        if (!SmartConsole.DebugMenuActive)
        {
            Application.Quit();
        }
    }

    public void OnResume()
    {
        GameScene.ExitControllerState(EControllerState.Menu);
        MenuContents.SetActive(false);
        MainContents.SetActive(true);
        GameUI.IsPaused = false;
    }

    public void OnWishList()
    {
    }
}
