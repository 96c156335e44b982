/*
 * Holds the per-player state for a golf match: identity and network ownership, per-hole and
 * championship scoring, the played-hole history, and input preferences. Input goes through a
 * Rewired player that is looked up lazily. Each lookup also refreshes the matching UI input
 * module. Controller-state flags decide which Rewired map categories are enabled. Reset puts a
 * player back to the start of a match and is called again by AssignNetPlayer when an online owner
 * is attached. Ranking reads the shot counts of every player in GameScene.Players.
 */
using UnityEngine;
using System;
using System.Linq;
using Rewired;
using Rewired.Integration.UnityUI;
using Photon.Pun;
using Photon.Realtime;
using Peltelix.Core;
using Peltelix.Multiplayer;
using static Peltelix.Core.ActionMapUtil;

[Serializable]
public class PlayerInfo
{
    public NetworkPlayer NetPlayer { get; private set; }
    public Action OnScoresUpdated;
    /// <summary>
    /// There is one entry per championship hole. SetScore accepts indexes 0 to 8.
    /// </summary>
    public int[] ChampionshipScores = new int[9];
    /// <summary>
    /// Spare buffer that SetScore swaps with ChampionshipScores on its first call.
    /// </summary>
    private int[] _swapScores = new int[9];
    /// <summary>
    /// Holds nine (courseIndex, holeIndex) pairs stored back to back, one pair per hole played.
    /// </summary>
    public int[] HoleHistory = new int[18];
    private bool _doneScoreSwap = false;
    public float TotalCourseTime = 0;
    public int TotalScore = 0;
    public string PlayerName;
    public int Index;
    public Photon.Realtime.Player Owner { get; private set; }
    public int NumHolesPlayed;
    public GolfBall Ball;
    public GameCamera GameCamera;
    public PlayerCamera PlayerCamera;
    public int BallSkinIndex;
    /// <summary>
    /// A null Owner means the player is local, so local players also count as Exists.
    /// </summary>
    public bool IsLocal => Owner == null;
    private bool _exists = true;
    public bool Exists => Owner == null || _exists;
    /// <summary>
    /// This becomes false once OnPlayerLeftRoom sees the owner leave.
    /// </summary>
    public bool ExistsOnline => Owner != null && _exists;

    /// <summary>
    /// True only before any owner has been assigned. After AssignOwner or AssignNetPlayer it stays
    /// false.
    /// </summary>
    public bool WaitingForOwner => !_hadOwner && Owner == null;

    public enum ESceneStatus
    {
        None,
        Loaded
    }

    public ESceneStatus SceneStatus;

    PhotonView _photonView;

    bool _hadOwner;

    /// <summary>
    /// These properties choose between controller and mouse/keyboard values using the global
    /// GameData.UsingController, not this player's UsingController property.
    /// </summary>
    public int MoveSensitivity => GameData.UsingController ? ControllerMoveSensitivity : KeyboardMoveSensitivity;
    public int LookSensitivityX => GameData.UsingController ? ControllerLookSensitivityX : MouseLookSensitivityX;
    public int LookSensitivityY => GameData.UsingController ? ControllerLookSensitivityY : MouseLookSensitivityY;
    public int AimSensitivityX => GameData.UsingController ? ControllerAimSensitivityX : MouseAimSensitivityX;
    public int AimSensitivityY => GameData.UsingController ? ControllerAimSensitivityY : MouseAimSensitivityY;
    public bool InvertLookX => GameData.UsingController ? InvertControllerLookX : InvertMouseLookX;
    public bool InvertLookY => GameData.UsingController ? InvertControllerLookY : InvertMouseLookY;
    public bool InvertAimY => GameData.UsingController ? InvertControllerAimY : InvertMouseAimY;

    public int NumShotsThisHole;

    public Rewired.Player PlayerInput;
    public Joystick CachedJoystickForSplitScreen;
    public bool CachedHadKeyboard;
    public bool CachedHadMouse;

    public bool InvertControllerLookX;
    public bool InvertControllerLookY;
    public bool InvertControllerAimY;
    public int ControllerLookSensitivityX;
    public int ControllerLookSensitivityY;
    public int ControllerAimSensitivityX;
    public int ControllerAimSensitivityY;
    public int ControllerMoveSensitivity;
    public bool InvertMouseAimX;
    public bool InvertMouseAimY;
    public bool InvertMouseLookX;
    public bool InvertMouseLookY;
    public int MouseLookSensitivityX;
    public int MouseLookSensitivityY;
    public int MouseAimSensitivityX;
    public int MouseAimSensitivityY;
    public int KeyboardMoveSensitivity;
    public int DefaultFov;

    public Action OnFOVChanged;

    public Rewired.Player GetPlayerInput(int playerId)
    {
        // Once a Rewired player is cached, later calls ignore playerId and return the cached one.
        if (PlayerInput == null)
            PlayerInput = ReInput.players.GetPlayer(playerId);

        UpdateInputModule();
        return PlayerInput;
    }

    void UpdateInputModule()
    {
        if (PlayerInput != null && ReInput.isReady) 
        {
            RewiredStandaloneInputModule[] inputModules = GameScene.Instance.InputModuleHolder.GetComponents<RewiredStandaloneInputModule>();

            for (int i = 0; i < inputModules.Length; ++i)
            {
                // If several modules list this id, the last one found is used.
                if (inputModules[i].RewiredPlayerIds.Contains(PlayerInput.id))
                    InputModule = inputModules[i];
            }
        }
    }

    public bool AssignedSplitScreenSettings;
    public RewiredStandaloneInputModule InputModule;

    EControllerState _controllerState;

    public EControllerState GetControllerState()
    {
        return _controllerState;
    }

    public void EnterControllerState(EControllerState state)
    {
        // States are bit flags. Entering Game and then Overworld keeps both set, and exiting Game
        // clears only that bit.
        _controllerState |= state;
        UpdateControllerState();
    }

    public void ExitControllerState(EControllerState state)
    {
        _controllerState &= ~state;
        UpdateControllerState();
    }

    public bool InMenuControllerState()
    {
        // These are exact comparisons. Any value other than the three listed, Game alone or any
        // combined set of flags included, counts as a menu state.
        return _controllerState != EControllerState.None
     && _controllerState != EControllerState.DebugWindow
     && _controllerState != EControllerState.Overworld;

    }

    void UpdateControllerState()
    {
        PlayerInput = GetPlayerInput(Index);

        if (ReInput.isReady)
        {
            // The Default map is enabled only when the whole flag value is exactly Game. Combined
            // flags disable it.
            PlayerInput.controllers.maps.SetMapsEnabled(_controllerState == EControllerState.Game, Default);

            bool inMenuState = InMenuControllerState();
            bool inOverworld = _controllerState == EControllerState.Overworld;

            PlayerInput.controllers.maps.SetMapsEnabled(inMenuState, UI);
            PlayerInput.controllers.maps.SetMapsEnabled(inOverworld, Overworld);
        }
    }

    /// <summary>
    /// True when at least one joystick is assigned to this player's Rewired player.
    /// </summary>
    public bool UsingController => PlayerInput != null && PlayerInput.controllers.joystickCount > 0;

    public void SetScore(int holeIdx,int score)
    {
        if(!_doneScoreSwap)
        {
            // On the first call the two arrays trade places and the old values are copied back.
            // After that, ChampionshipScores is a different array instance with the same contents,
            // so references taken earlier no longer see updates.
            int[] swapper = ChampionshipScores;
            ChampionshipScores = _swapScores;
            _swapScores = swapper;

            _doneScoreSwap = true;

            for(int i = 0; i < ChampionshipScores.Length; ++i)
            {
                ChampionshipScores[i] = _swapScores[i];
            }
        }

        // holeIdx must be below 9.
        ChampionshipScores[holeIdx] = score;
    }

    public int GetRankForScore()
    {
        int rank = 0;

        // A dead player always ranks 9999, and a dead opponent counts as 9999 shots.
        if(Dead)
        {
            return 9999;
        }

        for (int playerIndex = 0; playerIndex < GameScene.NumPlayers; ++playerIndex)
        {
            PlayerInfo player = GameScene.Players[playerIndex];

            if (player != this)
            {
                int otherPlayerNumShots;

                if(player.Dead)
                    otherPlayerNumShots = 9999;
                else
                    otherPlayerNumShots = player.NumShotsThisHole;

                if (otherPlayerNumShots < NumShotsThisHole)
                {
                    ++rank;
                }
            }
        }

        // Rank is 1 plus the number of players with fewer shots. Example: with 4 shots against 3,
        // 5 and a dead player, one opponent is lower, so the rank is 2. Equal counts share a rank.
        return rank+1;
    }

    public void Reset()
    {
        for (int i = 0; i < 18; ++i)
        {
            HoleHistory[i] = 0;
        }

        NumHolesPlayed = 0;
        TotalCourseTime = 0f;
        TotalScore = 0;
        NumShotsThisHole = 0;

        // The displayed number is one-based, so Index 0 gives player 1.
        PlayerName = string.Format(Localization.Get("LOC_MultiplayerPlayerNum"), (Index + 1));

        for (int i = 0; i < 9; ++i)
        {
            // Going through SetScore also performs the one-time array swap.
            SetScore(i,0);
        }

        // In an online game the Rewired player 0 is always used. Offline, the Rewired player
        // matches Index.
        PlayerInput = ReInput.players.GetPlayer(GameScene.InOnlineGame ? 0 : Index);
        UpdateInputModule();

        SetSceneStatus(ESceneStatus.None);
    }

    public void AssignNetPlayer(NetworkPlayer netPlayer)
    {
        NetPlayer = netPlayer;
        _photonView = NetPlayer.PhotonView;

        if (_photonView.Owner != null)
        {
            // The player subscribes only when the owner changes, so assigning the same owner again
            // does not add a second handler.
            if (Owner != _photonView.Owner)
            {
                Multiplayer.playerLeftRoom += OnPlayerLeftRoom;
            }

            Owner = _photonView.Owner;

            _hadOwner = true;
            // Reset runs only when the view has an owner. Otherwise only NetPlayer and _photonView
            // change.
            Reset();
        }
    }
    
    public void InitLocal()
    {
        BallSkinIndex = GameData.BallSkinIndex;
    }

    public void AssignOwner(Photon.Realtime.Player player)
    {
        // Unlike AssignNetPlayer, this does not subscribe to playerLeftRoom and does not call
        // Reset.
        Owner = player;
        _hadOwner = true;
    }

    public bool WaitForNextSend { get; set; }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
    }

    void OnPlayerLeftRoom(Photon.Realtime.Player player)
    {
        // Other players leaving the room are ignored.
        if(player == Owner)
        {
            _exists = false;
            Debug.Log("Player left room");
        }
    }

    /// <summary>
    /// These are false when there is no Ball. NumKills, by contrast, throws a
    /// NullReferenceException when there is no Ball.
    /// </summary>
    public bool Dead => Ball != null && Ball.Dead;
    public bool BallInHole => Ball != null && Ball.GotHole;
    public int NumKills => Ball.NumKills;

    public void RecordHoleInfo(int courseIndex, int holeIndex)
    {
        // Writes the pair at slot NumHolesPlayed*2. NumHolesPlayed 2 fills entries 4 and 5. The
        // counter is not advanced here.
        int s = NumHolesPlayed * 2;
        HoleHistory[s] = courseIndex;
        HoleHistory[s + 1] = holeIndex;
    }

    public HoleData GetHoleInfo(int holePlayedIndex)
    {
        int s = holePlayedIndex * 2;
        // Returns null for index 9 or higher, because 9*2 reaches the array length of 18.
        if (s < HoleHistory.Length)
        {
            int courseIndex = HoleHistory[s];
            int holeIndex = HoleHistory[s + 1];
            HoleData hole = GameData.Instance.Courses[courseIndex].Holes[holeIndex];
            return hole;
        }
        else
            return null;
    }

    public int GetTotalParForChampionship()
    {
        int totalPar = 0;

        int holeIndex = 0;

        for (int i = 0; i < NumHolesPlayed; ++i)
        {
            // Played holes past the ninth have no stored pair, so they add no par.
            if (holeIndex < HoleHistory.Length)
            {
                int courseIndex = HoleHistory[holeIndex];
                int storedholeIndex = HoleHistory[holeIndex + 1];
                HoleData hole = GameData.Instance.Courses[courseIndex].Holes[storedholeIndex];
                totalPar += hole.Par;
            }
            holeIndex += 2;
        }

        return totalPar;
    }

    public void SetSceneStatus(ESceneStatus status)
    {
        SceneStatus = status;
    }
}
