/*
 * Runs the local split-screen lobby. Each anchor gets a PlayerSelectWidget, and joysticks or the
 * keyboard go to free Rewired players as people press buttons. When at least two slots are filled
 * and all are ready, a countdown leads to a confirmation panel. Activate prepares player inputs;
 * UpdateView assigns controllers and starts or stops the countdown. DoLaunchTimer writes
 * NumPlayers and the scene's inputs, Play copies settings and loads the hole, and Exit restores
 * player 0's cached devices before returning to the main menu. All of these share state through
 * static GameScene fields.
 */
using Peltelix.Core;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SplitScreenView : View
{
    public HoleSelectorWidget HoleSelector;
    public List<RectTransform> PlayerAnchors;

    private List<PlayerSelectWidget> _playerWidgets = new List<PlayerSelectWidget>();
    public PlayerSelectWidget PlayerSelectPrefab;
    public Text LaunchTimer;
    private IEnumerator _launchCoroutine;

    public GameObject PlayersGroup;
    public GameObject ConfirmationGroup;

    public CycleButton GameModeButton;
    public Text OptionsDescription;
    public List<string> _gameModeDescriptions = new List<string>();

    private void Awake()
    {
        // Index order matters: description i belongs to option i, and Play maps index 0 to Normal
        // and any other index to Battle.
        GameModeButton.Options = new List<string>();
        GameModeButton.Options.Add("OK Mode");
        GameModeButton.Options.Add("KO Mode");
        _gameModeDescriptions.Add("Classic golf. 9 holes. Fewest shots at end wins.");
        _gameModeDescriptions.Add("Battle golf. 9 holes, but avoid the lava and take out your opponents.");
    }

    public override void Activate()
    {
        // The handler keeps the description text in step with whichever mode is selected.
        GameModeButton.OnOptionChanged += OnGameModeChanged;
        GameModeButton.SelectedIndex = 0;

        // Already in split screen: slots below NumPlayers get HasKeyboard, but only when player 0
        // is off controller and has a keyboard. For example, with NumPlayers 2 and a keyboard
        // user, slots 0 and 1 are both flagged.
        if (GameScene.IsSplitScreen)
        {
            for (int i = 0; i < PlayerAnchors.Count; ++i)
            {
                var playerWidget = Instantiate(PlayerSelectPrefab, PlayerAnchors[i]);
                _playerWidgets.Add(playerWidget);
                playerWidget.HasKeyboard = i < GameScene.NumPlayers && !GameScene.Players[0].UsingController && GameScene.Players[0].PlayerInput.controllers.hasKeyboard;
                playerWidget.Init(i);
                GameScene.Players[0].ExitControllerState(EControllerState.Game);
                GameScene.Players[0].EnterControllerState(EControllerState.Menu);
            }
        }
        else
        {
            var playerInput = GameScene.Players[0].PlayerInput;
            // Player 0 has both keyboard and a joystick. Both are cached so Exit can restore them,
            // then only the device GameData.UsingController picks is kept: either the joystick
            // with keyboard and mouse off, or keyboard and mouse with the joystick removed. A
            // removed joystick becomes unowned, so AssignJoysticksToPlayers can give it to another
            // slot.
            if (playerInput.controllers.hasKeyboard && playerInput.controllers.joystickCount > 0)
            {
                GameScene.Players[0].CachedHadKeyboard = playerInput.controllers.hasKeyboard;
                GameScene.Players[0].CachedHadMouse = playerInput.controllers.hasMouse;
                GameScene.Players[0].CachedJoystickForSplitScreen = playerInput.controllers.Joysticks[0];
                if (GameData.UsingController)
                {
                    playerInput.controllers.hasKeyboard = false;
                    playerInput.controllers.hasMouse = false;
                }
                else
                {
                    playerInput.controllers.RemoveController(playerInput.controllers.Joysticks[0]);
                    playerInput.controllers.hasKeyboard = true;
                    playerInput.controllers.hasMouse = true;
                }
            }

            // Players 1 to 3 are stripped of keyboard, mouse and their first joystick, so
            // FindPlayerWithoutJoystick treats them as free. This needs at least four entries in
            // GameScene.Players.
            for (int i = 1; i < 4; ++i)
            {
                PlayerInfo playerInfo = GameScene.Players[i];
                playerInfo.PlayerInput.controllers.hasKeyboard = playerInfo.PlayerInput.controllers.hasMouse = false;
                playerInfo.PlayerName = string.Format("Player {0}", GameScene.NumPlayers);
                if (playerInfo.PlayerInput.controllers.joystickCount > 0)
                {
                    playerInfo.PlayerInput.controllers.RemoveController(playerInfo.PlayerInput.controllers.Joysticks[0]);
                }
            }

            for (int i = 0; i < PlayerAnchors.Count; ++i)
            {
                var playerWidget = Instantiate(PlayerSelectPrefab, PlayerAnchors[i]);
                _playerWidgets.Add(playerWidget);
                // In this branch only slot 0 can start with the keyboard.
                playerWidget.HasKeyboard = i == 0 && GameScene.Players[0].PlayerInput.controllers.hasKeyboard;
                playerWidget.Init(i);
            }
        }
        // Set after the widgets are built, so the branch above reflects the mode the view was
        // entered in.
        GameScene.IsSplitScreen = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The screen blur stays on exactly while this view is enabled.
        GameUI.Instance.OnShowScreenBlur(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameUI.Instance.OnShowScreenBlur(false);
    }

    protected override void UpdateView()
    {
        // While the console is open, nothing is assigned this refresh and a running countdown is
        // left alone.
        if (SmartConsole.ConsoleActive)
        {
            return;
        }

        AssignJoysticksToPlayers();

        int numReady = 0;
        int numHasPlayer = 0;
        for (int i = 0; i < _playerWidgets.Count; ++i)
        {
            if (_playerWidgets[i].IsReady)
            {
                ++numReady;
            }
            if (_playerWidgets[i].HasPlayer())
            {
                ++numHasPlayer;
            }
        }
        // The countdown needs two or more present slots, all of them ready. With 3 present and 2
        // ready, a running countdown is stopped and its text hidden; a lone player never launches.
        if (numHasPlayer >= 2 && numReady == numHasPlayer)
        {
            if (_launchCoroutine == null)
            {
                // The null check keeps a single countdown alive; it is cleared only by the stop
                // branch below.
                _launchCoroutine = StartGameCoroutine(DoLaunchTimer());
            }
        }
        else if (_launchCoroutine != null)
        {
            StopGameCoroutine(_launchCoroutine);
            _launchCoroutine = null;
            LaunchTimer.gameObject.SetActive(false);
        }
    }

    private void OnGameModeChanged()
    {
        OptionsDescription.text = _gameModeDescriptions[GameModeButton.SelectedIndex];
    }

    private IEnumerator DoLaunchTimer()
    {
        // Four seconds of real time pass, with the text hidden until under 3 remain. CeilToInt
        // rounds up, so 2.4 seconds left shows "Start in 3".
        RealTimer timer = new RealTimer(4.0f);
        while (!timer.Expired)
        {
            yield return null;
            if (timer.TimeRemaining < 3.0f)
            {
                LaunchTimer.gameObject.SetActive(true);
            }
            LaunchTimer.text = string.Format("Start in {0}", Mathf.CeilToInt(timer.TimeRemaining));
        }

        // Turns on Rewired's automatic joystick assignment once the lobby has finished its own
        // manual assignment.
        ReInput.configuration.autoAssignJoysticks = true;

        // Counting is done after the countdown, so NumPlayers reflects the slots filled at launch
        // time.
        int numPlayers = 0;
        for (int i = 0; i < _playerWidgets.Count; ++i)
        {
            if (_playerWidgets[i].HasPlayer())
            {
                ++numPlayers;
            }
        }
        GameScene.NumPlayers = numPlayers;

        // For each index below the count, the first present widget whose Rewired player id equals
        // that index supplies the scene player's input; the break stops after one match.
        for (int i = 0; i < numPlayers; ++i)
        {
            for (int j = 0; j < _playerWidgets.Count; ++j)
            {
                if (_playerWidgets[j].HasPlayer() && _playerWidgets[j].PlayerInput.id == i)
                {
                    GameScene.Players[i].PlayerInput = _playerWidgets[j].PlayerInput;
                    break;
                }
            }
        }

        // Swaps to the confirmation panel, from which Play starts the game or ReturnToPlayers goes
        // back.
        PlayersGroup.SetActive(false);
        ConfirmationGroup.SetActive(true);
    }

    public void ReturnToPlayers()
    {
        PlayersGroup.SetActive(true);
        ConfirmationGroup.SetActive(false);
    }

    public void Play()
    {
        CourseData course = HoleSelector.CurrentCourse;
        // With no hole chosen, the course's first hole loads and the start index is stored as -1.
        HoleData hole = HoleSelector.CurrentHole ?? course.Holes[0];

        GameScene.MultiplayerStartHoleIndex = HoleSelector.CurrentHole != null ? HoleSelector.CurrentHoleIndex : -1;
        GameScene.InChampionshipMode = true;
        GameScene.Instance.GameData.StartChampMode();
        GameScene.InPassAndPlay = false;
        GameScene.InOnlineGame = false;
        GameScene.IsSplitScreen = true;
        GameScene.GameMode = GameModeButton.SelectedIndex == 0 ? GameScene.EGameMode.Normal : GameScene.EGameMode.Battle;
        GameScene.InTimedMode = false;
        GameScene.CurrentPlayerIdx = 0;
        // The load is only requested here; the per-player setup below still runs within this call.
        GameUI.Instance.LoadSceneWithFade(hole.Scene);

        // Mouse mode turns on if any of the first NumPlayers players is off controller.
        GameScene.SplitScreenUsingMouse = false;
        for (int i = 0; i < GameScene.NumPlayers; ++i)
        {
            PlayerInfo playerInfo = GameScene.Players[i];
            if (!playerInfo.UsingController)
            {
                GameScene.SplitScreenUsingMouse = true;
            }
            // Global settings are copied once per player. Because the flag stays set, later games
            // keep each player's own adjustments.
            if (!playerInfo.AssignedSplitScreenSettings)
            {
                playerInfo.AssignedSplitScreenSettings = true;

                playerInfo.DefaultFov = GameData.DefaultFov;

                playerInfo.ControllerLookSensitivityX = GameData.ControllerLookSensitivityX;
                playerInfo.ControllerLookSensitivityY = GameData.ControllerLookSensitivityY;
                playerInfo.ControllerAimSensitivityX = GameData.ControllerAimSensitivityX;
                playerInfo.ControllerAimSensitivityY = GameData.ControllerAimSensitivityY;
                playerInfo.ControllerMoveSensitivity = GameData.ControllerMoveSensitivity;
                playerInfo.InvertControllerLookX = GameData.InvertControllerLookX;
                playerInfo.InvertControllerLookY = GameData.InvertControllerLookY;
                playerInfo.InvertControllerAimY = GameData.InvertControllerAimY;

                playerInfo.MouseLookSensitivityX = GameData.MouseLookSensitivityX;
                playerInfo.MouseLookSensitivityY = GameData.MouseLookSensitivityY;
                playerInfo.MouseAimSensitivityX = GameData.MouseAimSensitivityX;
                playerInfo.MouseAimSensitivityY = GameData.MouseAimSensitivityY;
                playerInfo.KeyboardMoveSensitivity = GameData.KeyboardMoveSensitivity;
                playerInfo.InvertMouseLookX = GameData.InvertMouseLookX;
                playerInfo.InvertMouseLookY = GameData.InvertMouseLookY;
                playerInfo.InvertMouseAimX = GameData.InvertMouseAimX;
                playerInfo.InvertMouseAimY = GameData.InvertMouseAimY;
            }
        }
    }

    private void AssignJoysticksToPlayers()
    {
        // An unowned joystick whose button goes down is given to the first fully free player. If
        // no player is free, the method returns early, which also skips the keyboard check for
        // that frame.
        var joysticks = ReInput.controllers.Joysticks;
        for (int j = 0; j < joysticks.Count; ++j)
        {
            Joystick joystick = joysticks[j];
            bool alreadyAssigned = false;
            var players = ReInput.players.Players;
            for (int i = 0; i < players.Count; ++i)
            {
                // Checks every Rewired player, so a joystick held by any of them, including one
                // not shown in a slot, is left alone.
                if (players[i].controllers.Joysticks.Contains(joystick))
                {
                    alreadyAssigned = true;
                }
            }
            if (!alreadyAssigned && joystick.GetAnyButtonDown())
            {
                Player player = FindPlayerWithoutJoystick();
                if (player == null)
                {
                    return;
                }
                player.controllers.AddController(joystick, false);
                // The new owner loses keyboard and mouse. Its widget drops HasKeyboard and rebinds
                // its buttons, so prompts follow the joystick.
                player.controllers.hasKeyboard = player.controllers.hasMouse = false;
                for (int i = 0; i < _playerWidgets.Count; ++i)
                {
                    if (_playerWidgets[i].PlayerInput == player)
                    {
                        _playerWidgets[i].HasKeyboard = false;
                        _playerWidgets[i].RefreshAllWidgets();
                    }
                }
            }
        }

        //Check if we should assign keyboard to a user
        Player systemPlayer = ReInput.players.GetSystemPlayer();
        // A UISubmit press from keyboard or mouse, or with no last active controller, gives the
        // keyboard to the first slot without a joystick. Because of the break, repeated presses
        // land on the same slot while it lacks a joystick.
        if (systemPlayer.GetButtonDown("UISubmit"))
        {
            Controller lastActiveController = systemPlayer.controllers.GetLastActiveController();
            if (lastActiveController == null || lastActiveController is Keyboard || lastActiveController is Mouse)
            {
                for (int i = 0; i < _playerWidgets.Count; ++i)
                {
                    if (!_playerWidgets[i].HasJoystick())
                    {
                        _playerWidgets[i].HasKeyboard = true;
                        _playerWidgets[i].PlayerInput.controllers.hasKeyboard = _playerWidgets[i].PlayerInput.controllers.hasMouse = true;
                        _playerWidgets[i].RefreshAllWidgets();
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A player is free only with no keyboard, no mouse and no joystick. Players are checked in
    /// order, so the lowest index wins; null means none is free.
    /// </summary>
    private Player FindPlayerWithoutJoystick()
    {
        var players = ReInput.players.Players;
        for (int i = 0; i < players.Count; ++i)
        {
            if (!players[i].controllers.hasKeyboard && !players[i].controllers.hasMouse && players[i].controllers.joystickCount <= 0)
            {
                return players[i];
            }
        }
        return null;
    }

    private bool DoAllPlayersHaveJoysticks()
    {
        return FindPlayerWithoutJoystick() == null;
    }

    public void Exit()
    {
        // Resets the split-screen globals so the main menu starts a single-player setup.
        GameScene.NumPlayers = 1;
        GameScene.IsSplitScreen = false;
        GameScene.LastCourse = null;
        GameScene.LastHole = null;
        GameUI.Instance.SetUI(GameUI.UIType.MainMenu);
        // This only applies when Activate cached player 0's joystick. The joystick is re-added
        // unless player 0 already has one, the keyboard and mouse flags are restored, and the
        // cache is cleared so a second Exit changes nothing.
        if (GameScene.Players[0].CachedJoystickForSplitScreen != null)
        {
            if (GameScene.Players[0].PlayerInput.controllers.joystickCount == 0)
            {
                GameScene.Players[0].PlayerInput.controllers.AddController(GameScene.Players[0].CachedJoystickForSplitScreen, true);
            }
            GameScene.Players[0].PlayerInput.controllers.hasKeyboard = GameScene.Players[0].CachedHadKeyboard;
            GameScene.Players[0].PlayerInput.controllers.hasMouse = GameScene.Players[0].CachedHadMouse;
            GameScene.Players[0].CachedJoystickForSplitScreen = null;
        }
    }
}
