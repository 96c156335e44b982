/*
 * Holds the game's global session state and scene-level services in one persistent MonoBehaviour.
 * The first instance marks itself DontDestroyOnLoad and sets up players, input, audio and saved
 * data. Each later scene's copy destroys itself and calls Init on the persistent instance, which
 * resolves the hole and course from the scene name, applies gravity, sky, lighting, controller
 * states, ambient sounds and music, and fires the scene events. Update restarts music, plays
 * weighted random ambient sounds and eases the shader distance fade. Static registries of holes,
 * sprays and ripples are packed into Vector4 arrays and pushed to global shader arrays, and static
 * delegates let other code react to scoring, scene and challenge changes.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Rewired;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Input = Rewired.ReInput;
using AssetReference = UnityEngine.AddressableAssets.AssetReference;
using EControllerState = Peltelix.Core.EControllerState;
using MyExtensions = Peltelix.Core.MyExtensions;

public class GameScene : MonoBehaviour
{
	#region Static
	/// <summary>
	/// Listeners receive a player and a number to display: OnLaunchBall passes that player's shot
	/// count, while ResetShots and ResetGame pass _currentScore.
	/// </summary>
	public delegate void OnScoreChangedDelegate(PlayerInfo player, int newScore);

	public delegate void OnCompletedCourseDelegate();

	public delegate void OnHoleWonDelegate(GolfBall ball, GolfHole hole, HoleData secretHole, Peltelix.Core.StateFlagRef flagJustSet, bool allowFail);

	public delegate void OnHolePostWonDelegate(GolfHole hole);

	public delegate void OnSceneChangedDelegate();

	public delegate void OnResetMapDelegate();

	public delegate void OnBasePlayerControllerChangedDelegate(Player player, Controller controller);

	/// <summary>
	/// Static delegates shared across scenes. Every invocation inside this class checks for null
	/// first, so an unsubscribed delegate is simply skipped.
	/// </summary>
	public static OnScoreChangedDelegate OnScoreChanged;
	public static OnCompletedCourseDelegate OnCompletedCourse;
	public static OnHoleWonDelegate OnHoleWon;
	public static OnHolePostWonDelegate OnHolePostWon;
	public static OnSceneChangedDelegate OnSceneChanged;
	/// <summary>
	/// OnSceneChanging fires at the start of Init, before CurrentHole and CurrentCourse are
	/// recomputed, so its listeners still see the previous scene's values. OnSceneChanged fires
	/// only after they are resolved.
	/// </summary>
	public static OnSceneChangedDelegate OnSceneChanging;
	/// <summary>
	/// Fired from Init right after OnSceneChanged, and only when the resolved hole is a map level.
	/// </summary>
	public static OnSceneChangedDelegate OnLoadedOverworld;
	public static OnResetMapDelegate OnResetMap;
	public static System.Action<PlayerInfo> OnPlayerDead;
	public static OnBasePlayerControllerChangedDelegate OnBasePlayerControllerChanged;

	public enum EGameMode
	{
		Normal,
		Battle
	}

	/// <summary>
	/// One ambient sound slot, keyed by ChannelId in _channels. Data holds the weighted entries the
	/// slot may pick from and TotalWeighting holds their summed weights. CanPlay and Timer decide
	/// when Update may start the next sound, so a channel plays at most one sound at a time.
	/// </summary>
	public class AudioChannel
	{
		public List<BackgroundAudioData.AudioDataEntry> Data = new List<BackgroundAudioData.AudioDataEntry>();
		public GameRealTimer Timer;
		public bool CanPlay = true;
		public AudioData CurrentAudio;
		public float StartVolume;
		public int TotalWeighting;

		/// <summary>
		/// Hooked to SoundFinished of the variation that Update started. It re-arms the channel and
		/// schedules the next pick after a random delay between the finished audio's MinDelay and
		/// MaxDelay. With 4 and 10, for example, the next sound waits somewhere from 4 to 10
		/// seconds.
		/// </summary>
		public void OnFinished(SoundGroupVariation variation)
		{
			CanPlay = true; 
			if (CurrentAudio != null)
				Timer = new GameRealTimer(Random.Range(CurrentAudio.MinDelay, CurrentAudio.MaxDelay));
		}
	}

	/// <summary>
	/// Set by the first GameScene to wake. Later copies find it non-null and destroy themselves.
	/// </summary>
	private static GameScene _instance;
	public static GameScene Instance => _instance;

	private static bool _gameStarted = false;
	public static bool GameStarted => _gameStarted;

	public static bool GameActive = false;
	private static int _currentScore = 0;
	public static int CurrentScore => _currentScore;

	public static int CurrentTotalScore = 0;

	public static float CurrentSceneTime { get; private set; }

	/// <summary>
	/// A static field rather than a const. Awake creates exactly this many PlayerInfo entries once,
	/// and the controller-state loops index Players up to this count, so Players must be filled
	/// before they run.
	/// </summary>
	public static int MAX_PLAYERS = 8;
	public static List<PlayerInfo> Players = new List<PlayerInfo>();
	public static HoleData LastHole;
	public static CourseData LastCourse;
	public static HoleData CurrentHole;
	public static CourseData CurrentCourse;
	public static int HoleIndex = 0;
	public static int CourseIndex = 0;
	public static bool CanPause = true;
	public static float CurrentHoleTime;
	public static EGameMode GameMode = EGameMode.Normal;
	public static GameScene.EGameMode GetGameMode() { return GameMode; }

	public static bool InTutorialScene
	{
		get;
		private set;
	}

	public static int NumPlayers = 1;
	public static int MultiplayerStartHoleIndex;
	public static int NextCourseIndex;
	public static int NextHoleIndex;
	public static bool InChampionshipMode;
	public static bool InPassAndPlay;
	public static bool InOnlineGame;
	public static bool IsSplitScreen;
	public static bool SplitScreenUsingMouse;
	public static bool InTimedMode;

	/// <summary>
	/// A session counts as adventure when it is neither championship nor any multiplayer mode.
	/// </summary>
	public static bool InAdventureGame
	{
		get
		{
			return !InChampionshipMode && !InMultiplayerGame;
		}
	}

	public static bool InMultiplayerGame
	{
		get
		{
			// Any of the three multiplayer flavours counts. LoadHole clears all three together
			// with championship and timed mode.
			return InPassAndPlay || InOnlineGame || IsSplitScreen;
		}
	}

	private static int _currentPlayerIdx = 0;
	public static int CurrentPlayerIdx
	{
		get { return _currentPlayerIdx; }
		// Also refreshes the cached _currentPlayer, so the index must be within Players. Awake
		// only sets it after Players is filled.
		set
		{
			_currentPlayerIdx = value;
			_currentPlayer = Players[_currentPlayerIdx];
		}
	}

	private static PlayerInfo _currentPlayer;
	public static PlayerInfo CurrentPlayer
	{
		get { return _currentPlayer; }
	}

	/// <summary>
	/// Set true by the persistent first instance and false whenever a later scene's duplicate is
	/// discarded.
	/// </summary>
	public static bool IsStartScene = true;
	/// <summary>
	/// Stays false until the first handled controller change, which guarantees that
	/// OnBasePlayerControllerChanged fires at least once.
	/// </summary>
	private static bool _assignedController = false;
	public static bool IsFadingOutScene = false;

	public static GameTimer ChallengeIntroTimer { get; private set; }
	public static GameTimer ChallengeCountdownTimer { get; private set; }
	public static GameTimer ChallengeTimer { get; private set; }

	/// <summary>
	/// True in either the real or the dummy overworld scene. RegisterHole and ApplySkyForHole
	/// branch on this.
	/// </summary>
	public static bool InOverworld
	{
		get { return (SceneManager.GetActiveScene().name == GameData.Instance.OverworldScene || SceneManager.GetActiveScene().name == GameData.Instance.DummyOverworldScene); }
	}

	public Dictionary<string, SkyData> BundleSkyData = new Dictionary<string, SkyData>();

	#endregion
	public GameData GameData;

	public GameObject InputModuleHolder;
	public GameObject LoadingAudioListener;
	public MasterAudio MasterAudioPrefab;
	public static MaterialPropertyBlock GreyScaleMaterialProperties;

	/// <summary>
	/// Recorded in Init from the first PlayerStart that spawns a player. ResetGame moves the ball
	/// back here.
	/// </summary>
	private Vector3 _startBallPos;
	private Quaternion _startBallRot;
	/// <summary>
	/// The set most recently passed to StartSoundsForHole. Update plays ambient sounds only while
	/// it is non-null.
	/// </summary>
	private BackgroundAudioData _backgroundAudio;

	private static bool _isDarkWorld = false;
	/// <summary>
	/// Publishes the combined dark state to shaders as 1 or 0. On playable, non-map holes it also
	/// toggles each active player's dark-world lights and reapplies the hole lighting. Only the
	/// first NumPlayers entries are visited, and players without a camera or without an impact
	/// light are skipped.
	/// </summary>
	private static void ApplyDarkWorldSettings()
	{
		bool dark = CurrentLevelIsDark;
		Shader.SetGlobalFloat("_IsDarkWorld", dark ? 1 : 0);

		if (CurrentHole != null && !CurrentHole.IsMapLevel)
		{
			for (int i = 0; i < GameScene.NumPlayers; ++i)
			{
				PlayerInfo player = GameScene.Players[i];

				if (player.PlayerCamera != null)
				{
					if (player.PlayerCamera.DarkWorldImpactLight != null)
					{
						player.PlayerCamera.DarkWorldImpactLight.gameObject.SetActive(dark);
						player.PlayerCamera.DarkWorldLight.gameObject.SetActive(dark);
					}
				}
			}

			CurrentHole.Lighting.ApplyLighting();
		}
	}

	public static bool IsDarkWorld
	{
		get
		{
			return _isDarkWorld;
		}

		// Only an actual change re-applies the settings and raises OnDarkWorldChanged, so setting
		// the same value again does nothing.
		set
		{
			if (_isDarkWorld != value)
			{
				_isDarkWorld = value;
				ApplyDarkWorldSettings();

				if (OnDarkWorldChanged != null)
					OnDarkWorldChanged();
			}
		}
	}
	/// <summary>
	/// Dark when the global flag is on, or when an adventure game is on a playable hole that is
	/// marked as a dark-mode level.
	/// </summary>
	public static bool CurrentLevelIsDark
	{
		get { return IsDarkWorld || (InAdventureGame && CurrentHole != null && !CurrentHole.IsMapLevel && CurrentHole.IsDarkModeLevel); }
	}

	public static System.Action OnDarkWorldChanged;

	private Dictionary<int, AudioChannel> _channels = new Dictionary<int, AudioChannel>();
	/// <summary>
	/// Linear search over the channels for one whose current sound has this name. Returns null if
	/// none matches, including channels that have not played anything yet.
	/// </summary>
	public AudioChannel GetAudioChannel(string name)
	{
		foreach (KeyValuePair<int, AudioChannel> pair in _channels)
		{
			if (pair.Value != null && pair.Value.CurrentAudio != null)
			{
				if (pair.Value.CurrentAudio.Sound == name)
					return pair.Value;
			}
		}
		return null;
	}

	public static TimeIndex GameTimeOrRealTime
	{
		// Always returns game time. No real-time alternative is chosen here.
		get { return TimeHelper.GameTime; }
	}

	private void Awake()
	{
		// The UI singleton is taken from this object's children only if none is assigned yet.
		if (GameUI.Instance == null)
			GameUI.AssignInstance(GetComponentInChildren<GameUI>());

		// A GameScene already persists from an earlier scene. This copy is destroyed and the
		// persistent one re-runs Init for the newly loaded scene, then gives the system player a
		// joystick again if it has none.
		if (_instance != null)
		{
			IsStartScene = false;
			Destroy(gameObject);
			_instance.Init();

			AssignJoysticksToSystemPlayer();
		}
		else
		{
			IsStartScene = true;
			_instance = this;

			// Stored data from an older compatibility version is erased before anything loads it,
			// and then the version is raised so the erase happens only once.
			if (GameData.LastCompatibleVersion < GameData.CompatibleVersion)
			{
				PlayerData.EraseData(false);
				GameData.LastCompatibleVersion = GameData.CompatibleVersion;
			}

			// Runs before GameData.Init and Load. On the first run it stores the current Rewired
			// mappings under the defaults prefix, which LoadDefaultInputs later reads.
			SaveDefaultInputs();

			GameData.Init();

			for (int i = 0; i < MAX_PLAYERS; ++i)
			{
				Players.Add(new PlayerInfo());
				Players[i].Index = i;
			}

			// This must come after Players is filled, because the setter indexes the list.
			CurrentPlayerIdx = 0;

			for (int i = 0; i < MAX_PLAYERS; ++i)
			{
				Players[i].Reset();
			}

			// Both the system player and player 0 report their last active controller to
			// PlayerActiveControllerChanged.
			Input.players.GetSystemPlayer().controllers.AddLastActiveControllerChangedDelegate(PlayerActiveControllerChanged);
			Input.players.GetPlayer(0).controllers.AddLastActiveControllerChangedDelegate(PlayerActiveControllerChanged);

			AssignJoysticksToSystemPlayer();

			// The initial input mode comes from whether player 0 owns any joystick. Later
			// controller changes overwrite it.
			GameData.UsingController = Input.players.GetPlayer(0).controllers.Joysticks.Count > 0;
			GameData.CurrentController = Input.players.GetPlayer(0).controllers.GetLastActiveController();


			Input.ControllerConnectedEvent += OnControllerConnected;

			// Keeps this object and its children alive across scene loads, which is what lets
			// later duplicates defer to it.
			DontDestroyOnLoad(this);
			//Load in level data
			GameData.Instance.Load();
			GameData.Instance.Achievements.Init();
			SetTargetFramerate();

			GolfBall.OnLaunched += OnLaunchBall;

			// MasterAudio is created once and kept across scenes, and saved volumes are applied to
			// it straight away.
			MasterAudio masterAudio = Instantiate(MasterAudioPrefab);
			GameData.Instance.ApplyAudioVolumes();
			DontDestroyOnLoad(masterAudio.gameObject);

			UnityEngine.AddressableAssets.Addressables.InitializeAsync();

			DebugMenu.RegisterMenuItems();
		}

		// Runs in both branches, so every scene load starts all players at zero shots for the
		// hole.
		for (int i = 0; i < MAX_PLAYERS; ++i)
		{
			Players[i].NumShotsThisHole = 0;
		}

		GameData.InitForScene();
	}

	/// <summary>
	/// For the persistent instance this gives the first scene its Init. Later scenes reach Init
	/// through a duplicate's Awake.
	/// </summary>
	private void OnEnable()
	{
		Init();
	}
	

	private void OnControllerConnected(ControllerStatusChangedEventArgs args)
	{
		AssignJoysticksToSystemPlayer();
	}

	/// <summary>
	/// Gives the system player the first connected joystick if it has none yet. Passing false to
	/// AddController leaves the joystick with any other player that already has it.
	/// </summary>
	private void AssignJoysticksToSystemPlayer()
	{
		Rewired.Player systemPlayer = Input.players.GetSystemPlayer();
		if(systemPlayer.controllers.joystickCount > 0)
			return;

		IList<Joystick> joysticks = Rewired.ReInput.controllers.Joysticks;

		if (joysticks.Count > 0)
		{
			Joystick stick = joysticks[0];
			systemPlayer.controllers.AddController(stick, false);
		}
	}

	/// <summary>
	/// Re-derives all per-scene state from the active scene's name. The order matters:
	/// OnSceneChanging fires on stale state, then the hole and course are resolved, then gravity,
	/// sky, lighting and controller states are applied, then the scene events, ball start, audio,
	/// fades and timed challenge follow.
	/// </summary>
	private void Init()
	{
		CurrentSceneTime = 0;

		// Challenge timers from the previous scene are cleared here. ChallengeCountdownTimer is
		// not cleared.
		GreyScaleMaterialProperties = new MaterialPropertyBlock();

		ChallengeIntroTimer = null;
		ChallengeTimer = null;

		if (OnSceneChanging != null)
			OnSceneChanging();

		// Saved look, aim and move settings are copied only to player 0.
		Players[0].DefaultFov = GameData.DefaultFov;
		Players[0].ControllerLookSensitivityX = GameData.ControllerLookSensitivityX;
		Players[0].ControllerLookSensitivityY = GameData.ControllerLookSensitivityY;
		Players[0].ControllerAimSensitivityX = GameData.ControllerAimSensitivityX;
		Players[0].ControllerAimSensitivityY = GameData.ControllerAimSensitivityY;
		Players[0].ControllerMoveSensitivity = GameData.ControllerMoveSensitivity;
		Players[0].InvertControllerLookX = GameData.InvertControllerLookX;
		Players[0].InvertControllerLookY = GameData.InvertControllerLookY;
		Players[0].InvertControllerAimY = GameData.InvertControllerAimY;

		Players[0].MouseLookSensitivityX = GameData.MouseLookSensitivityX;
		Players[0].MouseLookSensitivityY = GameData.MouseLookSensitivityY;
		Players[0].MouseAimSensitivityX = GameData.MouseAimSensitivityX;
		Players[0].MouseAimSensitivityY = GameData.MouseAimSensitivityY;
		Players[0].KeyboardMoveSensitivity = GameData.KeyboardMoveSensitivity;
		Players[0].InvertMouseLookX = GameData.InvertMouseLookX;
		Players[0].InvertMouseLookY = GameData.InvertMouseLookY;
		Players[0].InvertMouseAimX = GameData.InvertMouseAimX;
		Players[0].InvertMouseAimY = GameData.InvertMouseAimY;

		GameData.States.ResetTransientFlags();
		string sceneName = SceneManager.GetActiveScene().name;

		ResetSprays();

		IsFadingOutScene = false;
		// The previous hole is remembered before the lookup overwrites CurrentHole. LastCourse is
		// updated only when a course was set, so a courseless scene does not erase it.
		LastHole = CurrentHole;
		if (CurrentCourse != null)
			LastCourse = CurrentCourse;

		CurrentHole = GameData.GetHoleFromSceneName(sceneName, out CurrentCourse, out HoleIndex, out CourseIndex);

		// With no hole or on a map level, the course is found from the scene name alone, gravity
		// returns to the default -9.81, and players leave the Game controller state.
		if (CurrentHole == null || CurrentHole.IsMapLevel)
		{
			CurrentCourse = GameData.GetCourseFromSceneName(sceneName, out CourseIndex);

			Physics.gravity = new Vector3(0, -9.81f, 0);

			if (CurrentHole != null)
				CurrentHole.Lighting.ApplyLighting();
			ExitControllerState(EControllerState.Game);
		}
		else
		{
			// Each playable hole supplies its own vertical gravity value.
			Physics.gravity = new Vector3(0, CurrentHole.Gravity, 0);

			// GameData.CurrentLevel advances to this hole only when it still pointed at the
			// previous hole and this hole is shown on the map.
			if (GameData.CurrentLevel == LastHole && LastHole != null && CurrentHole.ShownOnMap)
				GameData.CurrentLevel = CurrentHole;

			GameData.LastNewlyCompletedLevel = null;
			ApplySkyForHole();
			CurrentHole.Lighting.ApplyLighting();
			// Menu is exited before Game is entered, so players end up in game controls.
			ExitControllerState(EControllerState.Menu);
			EnterControllerState(EControllerState.Game);
		}

		if (sceneName == GameData.TutorialScene)
		{
			InTutorialScene = true;
			// The tutorial scene never belongs to a course, even if the lookup above found one.
			CurrentCourse = null;
		}
		else
		{
			InTutorialScene = false;
		}

		CurrentHoleTime = 0;

		if (OnSceneChanged != null)
			OnSceneChanged();

		if (CurrentHole != null && CurrentHole.IsMapLevel)
		{
			if (OnLoadedOverworld != null)
				OnLoadedOverworld();
		}

		// Only the first PlayerStart with SpawnsPlayer counts. Its transform becomes the reset
		// position for ResetGame, and GameData.StartHole runs once.
		PlayerStart[] starts = GameObject.FindObjectsOfType<PlayerStart>();
		for (int i = 0; i < starts.Length; i++)
		{
			if (starts[i].SpawnsPlayer)
			{
				_startBallPos = starts[i].transform.position;
				_startBallRot = starts[i].transform.rotation;

				GameData.StartHole();
				break;
			}
		}

		GA.Reset();

		bool splashScene = false;
		// Splash scenes have neither a hole nor a course. Every matching splash entry starts its
		// own sound set, and each call replaces the previous set.
		if (CurrentHole == null && CurrentCourse == null)
		{
			for (int i = 0; i < GameData.SplashScenes.Length; ++i)
			{
				if (GameData.SplashScenes[i].Scene == sceneName)
				{
					splashScene = true;
					StartSoundsForHole(GameData.SplashScenes[i].BackgroundAudio);
				}
			}
		}

		if (!splashScene)
			StartSoundsForHole(CurrentHole != null && !CurrentHole.IsMapLevel ? CurrentHole.BackgroundAudio : null);
		if (CurrentHole != null && !CurrentHole.IsMapLevel)
		{
			if (CurrentHole.OutOfBoundsFX != null)
			{
				// The hole's out-of-bounds and respawn effects are pooled ahead of time.
				ParticleGroupPool.PoolFX(CurrentHole.OutOfBoundsFX);

			}
			if (CurrentHole.RespawnFX != null)
			{
				ParticleGroupPool.PoolFX(CurrentHole.RespawnFX);

			}
		}
		StartMusicForLevel();

		ApplyObjectDistFade();
		// This runs after CurrentHole is resolved, because the dark state depends on the hole's
		// flags.
		ApplyDarkWorldSettings();

		CheckForTimedLevelChallenge();
	}

	/// <summary>
	/// Read by TryToCompleteHole: while this is true, a hole only counts if ChallengeTimer has not
	/// expired.
	/// </summary>
	bool _inTimedLevelChallenge = false;
	private void CheckForTimedLevelChallenge()
	{
		// Adventure holes with a positive time requirement start a challenge with a 2-second
		// intro, a visible timer and a countdown, aimed at the main hole.
		if (CurrentHole != null && !CurrentHole.IsMapLevel && GameScene.InAdventureGame && CurrentHole.TimeRequirementForAdventure > 0)
		{
			_inTimedLevelChallenge = true;
			GameScene.StartTimedHoleChallenge(CurrentHole.TimeRequirementForAdventure, 2.0f, GameScene.FindMainHole(), true, true, null);
		}
		else
		{
			_inTimedLevelChallenge = false;
		}
	}

	/// <summary>
	/// Eases the global shader value _DistanceFadeMaxDist toward a target that depends on whether
	/// the current ball's camera is aiming. The step is MaxDistanceFade per second of unscaled
	/// time. For example, from 20 toward 50 with MaxDistanceFade 100 and a 0.016 s frame, the value
	/// moves to 21.6. Without a player, a ball or a playable hole, nothing is written.
	/// </summary>
	public void ApplyObjectDistFade()
	{
		float distanceScaled = Shader.GetGlobalFloat("_DistanceFadeMaxDist");

		if (GameScene.CurrentPlayer == null || GameScene.CurrentPlayer.Ball == null || CurrentHole == null || CurrentHole.IsMapLevel)
		{
			distanceScaled = 0;
		}
		else
		{
			float target = GameData.ObjectDistFadeScalar * ((GameScene.CurrentPlayer != null && GameScene.CurrentPlayer.Ball.Camera.IsAimingBall) ? GameData.MaxDistanceFade : GameData.DistanceFadeWhenNotAiming);

			distanceScaled = Mathf.MoveTowards(distanceScaled, target, Time.unscaledDeltaTime * GameData.MaxDistanceFade);
			Shader.SetGlobalFloat("_DistanceFadeMaxDist", distanceScaled);
		}
	}



    /// <summary>
    /// Keeps the global input mode in step with the device most recently used by the system player
    /// or player 0. Nothing happens during a button remap or for a null controller.
    /// </summary>
    private static void PlayerActiveControllerChanged(Player player, Controller controller)
    {
        if (InputRemapButton.IsRemapping == false && controller != null)
        {
            ControllerType oldControlType = GameData.CurrentControllerType;

            // The cursor shows for keyboard or mouse, and also in split screen when split screen
            // uses the mouse. UsingController is then set to the opposite of that.
            Cursor.visible = controller.type == ControllerType.Keyboard || controller.type == ControllerType.Mouse ||
                             IsSplitScreen && SplitScreenUsingMouse;

            // Custom controllers count as joysticks and the mouse counts as keyboard, so only two
            // kinds of change matter below.
            if (controller.type == ControllerType.Custom)
            {
                GameData.CurrentControllerType = ControllerType.Joystick;
            }
            else if (controller.type == ControllerType.Mouse)
            {
                GameData.CurrentControllerType = ControllerType.Keyboard;
            }
            else
            {
                GameData.CurrentControllerType = controller.type;
            }

            GameData.UsingController = !Cursor.visible;
            GameData.CurrentController = controller;

            // Listeners hear of the first assignment and of changes of type only. Switching
            // between two joysticks does not notify them.
            if (!_assignedController || GameData.CurrentControllerType != oldControlType)
            {
                if (OnBasePlayerControllerChanged != null)
                {
                    OnBasePlayerControllerChanged(player, controller);
                }
            }
            _assignedController = true;
        }

    }

    public static void SetTargetFramerate()
	{
	}

	/// <summary>
	/// Sets the MUS bus to ratio × MaxMusicVolume × MusicVolume. For example, 0.5 × 1 × 0.8 gives
	/// 0.4.
	/// </summary>
	public void SetMusicVolumeOverride(float volumeRatio)
	{
		MasterAudio.SetBusVolumeByName("MUS", volumeRatio * GameData.MaxMusicVolume * GameData.MusicVolume);
	}

	/// <summary>
	/// Index into GameData.Music of the last track started, or -1 before any. It stops the same
	/// track from being picked twice in a row.
	/// </summary>
	int _lastPlayedMusicIndex = -1;
	MusicEntry.ECategory _currentPlayingCategory;
	/// <summary>
	/// With no hole, Generic music is used. Playable holes use their own categories. Map levels
	/// reuse the category already playing, so music carries on through the map.
	/// </summary>
	public void StartMusicForLevel()
	{
		MusicEntry.ECategory categories = MusicEntry.ECategory.Generic;
		if (CurrentHole == null)
		{
			StartMusicForCategory(categories);
		}
		else if (!CurrentHole.IsMapLevel)
		{
			categories = CurrentHole.MusicCategories;
			StartMusicForCategory(categories);
		}
		else
		{
			StartMusicForCategory(_currentPlayingCategory);
		}
	}

	bool _playingMusic = false;
	float _timeForNextMusic = 0;
	MusicEntry _currentMusicEntry;

	/// <summary>
	/// Categories are bit flags. If the current track shares no bit with the requested categories,
	/// it fades out over 0.5 s. The picker then runs in the same call, so a replacement starts at
	/// once rather than waiting for the delay it just set.
	/// </summary>
	public void StartMusicForCategory(MusicEntry.ECategory currentCategories)
	{
		SetMusicVolumeOverride(1);

		if (_playingMusic && ((currentCategories & _currentPlayingCategory)) == 0)
		{
			if (_currentMusicEntry != null)
				MasterAudio.FadeOutAllOfSound(_currentMusicEntry.Sound, 0.5f);

			_playingMusic = false;
			_timeForNextMusic = Time.time + GameData.MinDelaySecondsBetweenMusic;
		}

		if (!_playingMusic)
		{
			// Collects the indices of every track whose category overlaps the request. When more
			// than one qualifies, the last-played index is dropped.
			List<int> usableMusic = new List<int>();
			for (int i = 0; i < GameData.Music.Count; ++i)
			{
				if ((GameData.Music[i].Category & currentCategories) != 0)
				{
					usableMusic.Add(i);
				}
			}
			//Remove the last one played, as to not repeat it
			if (usableMusic.Count > 1)
			{
				for (int i = 0; i < usableMusic.Count; ++i)
				{
					if (usableMusic[i] == _lastPlayedMusicIndex)
					{
						usableMusic.RemoveAt(i);
						break;
					}
				}
			}

			//Pick one at random and play it
			if (usableMusic.Count > 0)
			{
				// Random.Range with ints excludes the upper bound, so any remaining candidate can
				// be chosen. With candidates {1, 4}, for example, it returns index 0 or 1.
				int index = Random.Range(0, usableMusic.Count);
				_lastPlayedMusicIndex = usableMusic[index];
				_currentMusicEntry = GameData.Music[_lastPlayedMusicIndex];
				PlaySoundResult res = MasterAudio.PlaySound(_currentMusicEntry.Sound);
				if (res != null)
				{
					res.ActingVariation.SoundFinished += OnFinishedMusic;
				}

				// The track's own category is stored, not the requested one. This is what the next
				// overlap test compares against.
				_currentPlayingCategory = _currentMusicEntry.Category;
				_playingMusic = true;
			}
		}
	}

	/// <summary>
	/// Unhooks itself, then ignores any variation that is not the current track. A LoopMusic chain
	/// plays its next entry. Otherwise music is marked stopped and Update restarts it once
	/// MinDelaySecondsBetweenMusic has passed.
	/// </summary>
	void OnFinishedMusic(SoundGroupVariation variation)
	{
		variation.SoundFinished -= OnFinishedMusic;

		if (_currentMusicEntry != null && variation.SoundGroupName == _currentMusicEntry.Sound)
		{
			if (_currentMusicEntry.LoopMusic != null)
			{
				_currentMusicEntry = _currentMusicEntry.LoopMusic;

				PlaySoundResult res = MasterAudio.PlaySound(_currentMusicEntry.Sound);
				if (res != null)
				{
					res.ActingVariation.SoundFinished += OnFinishedMusic;
					return;
				}
			}

			_playingMusic = false;
			_timeForNextMusic = Time.time + GameData.MinDelaySecondsBetweenMusic;
		}

	}

	public void StartSoundsForHole(BackgroundAudioData audioEntries)
	{
		// Channels whose current sound is also in the new set keep playing, their entries replaced
		// by the new set's. All others fade out over 0.5 seconds and are removed.
		if (audioEntries != _backgroundAudio)
		{
			List<int> toRemove = new List<int>();
			foreach (KeyValuePair<int, AudioChannel> pair in _channels)
			{
				AudioChannel channel = pair.Value;
				bool delete = true;

				if (channel != null && channel.CurrentAudio != null && audioEntries != null)
				{
					for (int i = 0; i < audioEntries.Entries.Length; ++i)
					{
						if (audioEntries.Entries[i].Audio == channel.CurrentAudio)
						{
							delete = false;
							break;
						}
					}
				}

				if (delete)
				{
					if (channel != null && channel.CurrentAudio != null)
						MasterAudio.FadeOutAllOfSound(channel.CurrentAudio.Sound, 0.5f);
					toRemove.Add(pair.Key);
				}
				else
				{
					channel.Data.Clear();
				}
			}

			for (int i = 0; i < toRemove.Count; i++)
			{
				_channels.Remove(toRemove[i]);
			}

			if (audioEntries != null)
			{
				for (int i = 0; i < audioEntries.Entries.Length; ++i)
				{
					// Entries are grouped by ChannelId into one channel each. A new channel waits
					// a random MinDelay to MaxDelay, or 0.01 s if StartImmediately is set. Kept
					// channels keep their running timers.
					AudioChannel channel;
					if (!_channels.TryGetValue(audioEntries.Entries[i].Audio.ChannelId, out channel))
					{
						channel = new AudioChannel();
						_channels[audioEntries.Entries[i].Audio.ChannelId] = channel;

						if (!audioEntries.Entries[i].Audio.StartImmediately)
							channel.Timer = new GameRealTimer(Random.Range(audioEntries.Entries[i].Audio.MinDelay, audioEntries.Entries[i].Audio.MaxDelay));
						else
							channel.Timer = new GameRealTimer(0.01f);
					}

					channel.Data.Add(audioEntries.Entries[i]);
				}

				// Recomputes every channel's weight sum, which Update's weighted pick depends on.
				foreach (KeyValuePair<int, AudioChannel> pair in _channels)
				{
					AudioChannel channel = pair.Value;
					int totalWeighting = 0;
					for (int i = 0; i < channel.Data.Count; i++)
						totalWeighting += channel.Data[i].Weighting;

					channel.TotalWeighting = totalWeighting;
				}
			}

			_backgroundAudio = audioEntries;
		}
	}

	/// <summary>
	/// Runs every frame on the persistent instance: input polling, scene time, the _GAME_TIME
	/// shader global, the distance fade, the music restart and ambient channel scheduling.
	/// </summary>
	private void Update()
	{
		InputHelper.Update();

		CurrentSceneTime += Time.deltaTime;
		Shader.SetGlobalFloat("_GAME_TIME", GameTime.CurrentTime);
		ApplyObjectDistFade();

		// Music that stopped is restarted only with audio on and after the delay set when it
		// stopped.
		if (GameData.AudioOn && !_playingMusic && Time.time > _timeForNextMusic)
		{
			StartMusicForLevel();
		}

		// Ambient sounds pause while a scene fades out or audio is off, but their timers keep
		// counting.
		if (_backgroundAudio != null && !IsFadingOutScene && GameData.AudioOn)
		{
			foreach (KeyValuePair<int, AudioChannel> pair in _channels)
			{
				AudioChannel channel = pair.Value;
				if (channel.CanPlay && channel.Timer.Expired)
				{
					// rnd lies between 1 and TotalWeighting. The first entry whose running weight
					// sum exceeds rnd is chosen, and index stays 0 if none does. With weights 2
					// and 3, rnd 1 picks entry 0 and rnd 3 picks entry 1.
					int rnd = Random.Range(0, channel.TotalWeighting) + 1;
					int curWeight = 0;
					int index = 0;
					for (int i = 0; i < channel.Data.Count; ++i)
					{
						curWeight += channel.Data[i].Weighting;
						if (rnd < curWeight)
						{
							index = i;
							break;
						}
					}

					PlaySoundResult res = MasterAudio.PlaySound(channel.Data[index].Audio.Sound);
					// If the sound cannot start, every instance of it is stopped and one retry is
					// made.
					if (res == null)
					{
						MasterAudio.StopAllOfSound(channel.Data[index].Audio.Sound);
						res = MasterAudio.PlaySound(channel.Data[index].Audio.Sound);
					}

					// Only a sound that actually started blocks the channel. A failed attempt
					// leaves CanPlay true, so the pick is retried on the next frame.
					if (res != null)
					{
						channel.CanPlay = false;
						channel.CurrentAudio = channel.Data[index].Audio;
						channel.StartVolume = MasterAudio.GetGroupVolume(channel.Data[index].Audio.Sound);

						res.ActingVariation.SoundFinished += channel.OnFinished;
					}
				}
			}
		}
	}

	/// <summary>
	/// Subscribed to GolfBall.OnLaunched in Awake. Every launch adds one shot to the ball's player
	/// and reports the new count.
	/// </summary>
	private void OnLaunchBall(GolfBall ball)
	{
		ball.Player.NumShotsThisHole++;

		if (OnScoreChanged != null)
			OnScoreChanged(ball.Player, ball.Player.NumShotsThisHole);
	}

	/// <summary>
	/// Clears only this ball's player's shots and reports _currentScore, which is only ever read in
	/// this class.
	/// </summary>
	public static void ResetShots(GolfBall ball)
	{
		ball.Player.NumShotsThisHole = 0;

		if (OnScoreChanged != null)
			OnScoreChanged(ball.Player, _currentScore);
	}

	/// <summary>
	/// Re-broadcasts the current player's shot count and a rest event for their ball, so listeners
	/// can refresh without a new shot.
	/// </summary>
	public static void ResyncShotCount()
	{
		if (OnScoreChanged != null)
			OnScoreChanged(CurrentPlayer, CurrentPlayer.NumShotsThisHole);

		if (GolfBall.OnAnyBallRest != null)
			GolfBall.OnAnyBallRest(CurrentPlayer.Ball);
	}

	/// <summary>
	/// Returns the first GolfBall found to the start pose recorded in Init, tells map objects to
	/// reset, and zeroes every player's shots. Outside multiplayer, every player is fully reset as
	/// well.
	/// </summary>
	public void ResetGame()
	{
		GA.Reset();

		GolfBall ball = FindObjectOfType<GolfBall>();
		if (ball != null)
		{
			ball.transform.position = _startBallPos;
			ball.transform.rotation = _startBallRot;

			GameData.StartHole();
			ball.Reset();
		}

		if (OnResetMap != null)
			OnResetMap();

		for (int i = 0; i < Players.Count; ++i)
		{
			Players[i].NumShotsThisHole = 0;
		}

		if (OnScoreChanged != null && ball != null)
			OnScoreChanged(ball.Player, _currentScore);

		CurrentHoleTime = 0;

		if (!InMultiplayerGame)
		{
			for (int i = 0; i < Players.Count; ++i)
			{
				Players[i].Reset();
			}
		}
	}

	/// <summary>
	/// Returns the first hole with no SecretHole. If every hole has one, it returns the last hole
	/// that has a WarpPoint, or null.
	/// </summary>
	public static GolfHole FindMainHole()
	{
		GolfHole[] holes = FindObjectsOfType<GolfHole>();
		GolfHole warpHole = null;
		for (int i = 0; i < holes.Length; ++i)
		{
			if (holes[i].SecretHole == null)
				return holes[i];

			if (holes[i].WarpPoint != null)
				warpHole = holes[i];
		}

		return warpHole;
	}

	/// <summary>
	/// Only flag poles whose state differs are toggled. Shadows are refreshed only if at least one
	/// of them changed.
	/// </summary>
	public void SetFlagActive(bool active)
	{
		GolfHole[] holes = FindObjectsOfType<GolfHole>();
		bool changed = false;
		for (int i = 0; i < holes.Length; ++i)
		{
			if (holes[i].FlagPole != null && holes[i].FlagPole.activeSelf != active)
			{
				changed = true;
				holes[i].SetFlagActive(active);
			}
		}

		if (changed)
			StartCoroutine(UpdateShadows());
	}

	/// <summary>
	/// Marks every shadow draw target dirty and enables it with its renderer for one frame so it
	/// re-renders, then disables both again.
	/// </summary>
	private IEnumerator UpdateShadows()
	{
		DynamicShadowProjector.DrawTargetObject[] drawTargets = FindObjectsOfType<DynamicShadowProjector.DrawTargetObject>();
		for (int i = 0; i < drawTargets.Length; ++i)
		{
			drawTargets[i].SetCommandBufferDirty();
			drawTargets[i].enabled = true;
			drawTargets[i].ShadowRenderer.enabled = true;
		}

		yield return null;

		for (int i = 0; i < drawTargets.Length; ++i)
		{
			drawTargets[i].enabled = false;
			drawTargets[i].ShadowRenderer.enabled = false;
		}
	}

	/// <summary>
	/// In multiplayer with a start hole set, play ends after 9 holes and returns -1 for both
	/// indices. Otherwise the preset next indices are returned.
	/// </summary>
	public static int GetNextHoleInSeries(out int nextCourseIndex)
	{
		CourseData course = GameScene.CurrentCourse;
		if (GameScene.InMultiplayerGame && GameScene.MultiplayerStartHoleIndex > -1)
		{
			if (GameScene.CurrentPlayer.NumHolesPlayed >= 9)
			{
				nextCourseIndex = -1;
				return -1;
			}

			nextCourseIndex = GameScene.NextCourseIndex;
			return GameScene.NextHoleIndex;
		}

		// Otherwise this returns the first existing, non-secret hole after the current one in the
		// course. With holes [A current, B secret, C], it returns 2. It returns -1 if the current
		// hole is not in the course or nothing follows it.
		nextCourseIndex = GameScene.CourseIndex;
		if (course != null)
		{
			int index = -1;
			for (int i = 0; i < course.Holes.Length; ++i)
			{
				if (index > -1 && !course.Holes[i].IsSecret &&
					course.Holes[i].Exists)
				{
					return i;
				}

				if (GameScene.CurrentHole == course.Holes[i])
				{
					index = i;
				}
			}
		}

		return -1;
	}

	#region holes
	/// <summary>
	/// Each registered hole is stored as a Vector4 of position in xyz and radius in w. The arrays
	/// stay packed in registration order: slots below _numHolesRegistered are live, and removal
	/// shifts later entries down.
	/// </summary>
	static Vector4[] _registeredHoles = new Vector4[MAX_NUM_HOLES];
	static float[] _holeSquareRadius = new float[MAX_NUM_HOLES];
	static BaseHole[] _holeLookup = new BaseHole[MAX_NUM_HOLES];
	/// <summary>
	/// Sentinel written into cleared slots.
	/// </summary>
	static readonly Vector4 NO_HOLE = new Vector4(-99999.0f, -99999.0f, -99999.0f, 1.0f);
	const int MAX_NUM_HOLES = 300;
	const int MAX_VISIBLE_HOLES = 20;
	/// <summary>
	/// The subset sent to shaders as _HolePoints, capped at 20 entries, with _HolePoints_Length
	/// giving how many are live.
	/// </summary>
	static Vector4[] _visibleHoles = new Vector4[MAX_VISIBLE_HOLES];
	static BaseHole[] _visibleHoleLookup = new BaseHole[MAX_VISIBLE_HOLES];
	static int _numHolesVisible = 0;
	static int _numHolesRegistered = 0;

	/// <summary>
	/// Set when a hole registers in the overworld. AssignVisibleHoles clears it after rebuilding
	/// the visible set.
	/// </summary>
	public static bool UpdateHoleVisibility { get; private set; }

	public static bool IsHoleVisible(BaseHole hole)
	{
		for (int i = 0; i < _numHolesVisible; ++i)
		{
			if (_visibleHoleLookup[i] == hole)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Empties both registries and tells shaders there are no hole points. The visible array keeps
	/// its old data but gets a length of 0.
	/// </summary>
	public static void ResetHoles()
	{
		for (int i = 0; i < MAX_NUM_HOLES; ++i)
		{
			_registeredHoles[i] = NO_HOLE;
		}

		_numHolesVisible = _numHolesRegistered = 0;

		Shader.SetGlobalVectorArray("_HolePoints", _visibleHoles);
		Shader.SetGlobalInt("_HolePoints_Length", 0);
	}

	/// <summary>
	/// Calls beyond the 300th are ignored. In the overworld a hole only raises the visibility flag
	/// and waits for a camera pass. Elsewhere it is added straight to the shader set while fewer
	/// than 20 are visible.
	/// </summary>
	public static void RegisterHole(BaseHole hole)
	{
		if (_numHolesRegistered < MAX_NUM_HOLES)
		{
			Vector4 ballPos = hole.transform.position;
			ballPos.w = hole.ActualRadius;

			_registeredHoles[_numHolesRegistered] = ballPos;
			_holeSquareRadius[_numHolesRegistered] = ballPos.w * ballPos.w;
			_holeLookup[_numHolesRegistered] = hole;
			_numHolesRegistered++;

			if (InOverworld)
				UpdateHoleVisibility = true;
			else
			{
				if (_numHolesVisible < MAX_VISIBLE_HOLES)
				{
					_visibleHoleLookup[_numHolesVisible] = hole;
					_visibleHoles[_numHolesVisible] = ballPos;
					_numHolesVisible++;

					Shader.SetGlobalVectorArray("_HolePoints", _visibleHoles);
					Shader.SetGlobalInt("_HolePoints_Length", _numHolesVisible);
				}
			}
		}
	}

	/// <summary>
	/// Removes the hole from both lists. Every entry after it moves down one slot, so order stays
	/// stable and no gaps remain. The count drops and the shader arrays are re-sent only when the
	/// hole was found in that list.
	/// </summary>
	public static void UnregisterHole(BaseHole hole)
	{
		bool found = false;
		for (int i = 0; i < _numHolesRegistered; ++i)
		{
			if (!found)
			{
				if (_holeLookup[i] == hole)
				{
					found = true;
					_holeLookup[i] = null;
					_registeredHoles[i] = NO_HOLE;
				}
			}
			else if (found)
			{
				_holeLookup[i - 1] = _holeLookup[i];
				_registeredHoles[i - 1] = _registeredHoles[i];
			}
		}
		if (found)
			_numHolesRegistered--;


		found = false;
		for (int i = 0; i < _numHolesVisible; ++i)
		{
			if (!found)
			{
				if (_visibleHoleLookup[i] == hole)
				{
					found = true;
					_visibleHoleLookup[i] = null;
					_visibleHoles[i] = NO_HOLE;
				}
			}
			else if (found)
			{
				_visibleHoleLookup[i - 1] = _visibleHoleLookup[i];
				_visibleHoles[i - 1] = _visibleHoles[i];
			}
		}
		if (found)
		{
			_numHolesVisible--;

			Shader.SetGlobalVectorArray("_HolePoints", _visibleHoles);
			Shader.SetGlobalInt("_HolePoints_Length", _numHolesVisible);
		}
	}

	/// <summary>
	/// Refreshes the stored position, radius and squared radius after a hole moves or resizes. The
	/// shader array is re-sent only if the hole is currently visible.
	/// </summary>
	public static void UpdateHole(BaseHole hole)
	{
		Vector4 ball = hole.transform.position;
		ball.w = hole.ActualRadius;

		for (int i = 0; i < _numHolesRegistered; ++i)
		{
			if (_holeLookup[i] == hole)
			{
				_registeredHoles[i] = ball;
				_holeSquareRadius[i] = ball.w * ball.w;
				break;
			}
		}

		for (int i = 0; i < _numHolesVisible; ++i)
		{
			if (_visibleHoleLookup[i] == hole)
			{
				_visibleHoles[i] = ball;
				Shader.SetGlobalVectorArray("_HolePoints", _visibleHoles);
				break;
			}
		}
	}

	/// <summary>
	/// A point counts as in a hole when its XZ squared distance is below radius² + squareThreshold
	/// and it is within 6 units vertically. For a radius of 0.5 with the default threshold, 0.25 +
	/// 0.25 = 0.5, which allows about 0.71 units horizontally.
	/// </summary>
	public static bool PointIsInHole(Vector3 pos, float squareThreshold = 0.25f)
	{
		for (int i = 0; i < _numHolesRegistered; ++i)
		{
			if (MyExtensions.SquareDistanceXZ(pos, _registeredHoles[i]) < _holeSquareRadius[i] + squareThreshold &&
				Mathf.Abs(_registeredHoles[i].y - pos.y) < 6.0f)
			{
				return true;
			}
		}

		return false;
	}

	//Assign all GolfHoles that are close to the camera's center view to the shader
	public static void AssignVisibleHoles(Camera camera)
	{
		// Widens the field of view by 5 degrees for the test and restores it afterwards.
		UpdateHoleVisibility = false;

		//Register the balls near the camera
		camera.fieldOfView += 5; // add more FOV to capture more

		// Rebuilds the visible set from registered holes whose centres project inside the viewport
		// in front of the camera. Once 20 are found the rest are skipped, so earlier registrations
		// take priority.
		_numHolesVisible = 0;
		for (int i = 0; i < _numHolesRegistered && _numHolesVisible < MAX_VISIBLE_HOLES; ++i)
		{
			Vector3 pos = camera.WorldToViewportPoint(_registeredHoles[i]);
			if (pos.x >= 0 && pos.x <= 1 && pos.y >= 0 && pos.y <= 1 && pos.z > 0)
			{
				_visibleHoles[_numHolesVisible] = _registeredHoles[i];
				_visibleHoleLookup[_numHolesVisible] = _holeLookup[i];
				_numHolesVisible++;
			}
		}

		Shader.SetGlobalVectorArray("_HolePoints", _visibleHoles);
		Shader.SetGlobalInt("_HolePoints_Length", _numHolesVisible);
		camera.fieldOfView -= 5;
	}
	#endregion

	#region spray
	/// <summary>
	/// Unlike holes, each spray is packed as world X, world Z, radius and alpha. Up to 10 fit, kept
	/// packed in registration order.
	/// </summary>
	static Vector4[] _registeredSprays = new Vector4[MAX_NUM_SPRAYS];
	static Transform[] _sprayLookup = new Transform[MAX_NUM_SPRAYS];
	static readonly Vector4 NO_SPRAY = new Vector4(-99999, -99999, 0, 1);
	const int MAX_NUM_SPRAYS = 10;
	static int _numSpraysRegistered = 0;


	/// <summary>
	/// Fills every slot with the sentinel and tells shaders there are no live spray points. Init
	/// calls this on every scene change.
	/// </summary>
	static void ResetSprays()
	{
		for (int i = 0; i < MAX_NUM_SPRAYS; ++i)
		{
			_registeredSprays[i] = NO_SPRAY;
		}

		Shader.SetGlobalVectorArray("_SprayPoints", _registeredSprays);
		Shader.SetGlobalInt("_SprayPoints_Length", 0);
	}

	/// <summary>
	/// Registrations beyond the 10th are ignored. Each successful one re-sends the whole array with
	/// the new length.
	/// </summary>
	public static void RegisterSpray(Transform transform, float radius, float alpha)
	{
		if (_numSpraysRegistered < MAX_NUM_SPRAYS)
		{
			Vector4 sprayPos = new Vector4(transform.position.x, transform.position.z, radius, alpha);
			_registeredSprays[_numSpraysRegistered] = sprayPos;
			_sprayLookup[_numSpraysRegistered] = transform;
			_numSpraysRegistered++;

			Shader.SetGlobalVectorArray("_SprayPoints", _registeredSprays);
			Shader.SetGlobalInt("_SprayPoints_Length", _numSpraysRegistered);
		}
	}

	/// <summary>
	/// Changes only radius and alpha. The stored X and Z are kept from registration, so a moving
	/// transform does not update its position here.
	/// </summary>
	public static void UpdateSpray(Transform spray, float radius, float alpha)
	{
		for (int i = 0; i < _numSpraysRegistered; ++i)
		{
			if (_sprayLookup[i] == spray)
			{
				Vector4 sprayPos = _registeredSprays[i];
				sprayPos.z = radius;
				sprayPos.w = alpha;

				_registeredSprays[i] = sprayPos;

				Shader.SetGlobalVectorArray("_SprayPoints", _registeredSprays);
				Shader.SetGlobalInt("_SprayPoints_Length", _numSpraysRegistered);

				break;
			}
		}
	}

	/// <summary>
	/// Same shift-down removal as UnregisterHole, re-sending the shader data only when the
	/// transform was found.
	/// </summary>
	public static void UnregisterSpray(Transform transform)
	{
		bool found = false;
		for (int i = 0; i < _numSpraysRegistered; ++i)
		{
			if (!found)
			{
				if (_sprayLookup[i] == transform)
				{
					found = true;
					_sprayLookup[i] = null;
					_registeredSprays[i] = NO_SPRAY;
				}
			}
			else if (found)
			{
				_sprayLookup[i - 1] = _sprayLookup[i];
				_registeredSprays[i - 1] = _registeredSprays[i];
			}
		}

		if (found)
		{
			_numSpraysRegistered--;

			Shader.SetGlobalVectorArray("_SprayPoints", _registeredSprays);
			Shader.SetGlobalInt("_SprayPoints_Length", _numSpraysRegistered);
		}
	}
	#endregion

	#region ripple
	//Exact same structure as spray
	static Vector4[] _registeredRipples = new Vector4[MAX_NUM_RIPPLES];
	/// <summary>
	/// Each ripple is packed as world X, world Z, radius and alpha, up to 10, with the same packing
	/// and removal rules as sprays.
	/// </summary>
	static Transform[] _rippleLookup = new Transform[MAX_NUM_RIPPLES];
	readonly static Vector4 NO_RIPPLE = new Vector4(-99999, -99999, 0, 1);
	const int MAX_NUM_RIPPLES = 10;
	static int _numRipplesRegistered = 0;


	/// <summary>
	/// Fills every slot with the sentinel and publishes a length of 0 to _RipplePoints.
	/// </summary>
	static void ResetRipples()
	{
		for (int i = 0; i < MAX_NUM_RIPPLES; ++i)
		{
			_registeredRipples[i] = NO_RIPPLE;
		}

		Shader.SetGlobalVectorArray("_RipplePoints", _registeredRipples);
		Shader.SetGlobalInt("_RipplePoints_Length", 0);
	}

	/// <summary>
	/// Registrations beyond the 10th are ignored. A successful one re-sends the whole array with
	/// the new length.
	/// </summary>
	public static void RegisterRipple(Transform transform, float radius, float alpha)
	{
		if (_numRipplesRegistered < MAX_NUM_RIPPLES)
		{
			Vector4 ripplePos = new Vector4(transform.position.x, transform.position.z, radius, alpha);
			_registeredRipples[_numRipplesRegistered] = ripplePos;
			_rippleLookup[_numRipplesRegistered] = transform;
			_numRipplesRegistered++;

			Shader.SetGlobalVectorArray("_RipplePoints", _registeredRipples);
			Shader.SetGlobalInt("_RipplePoints_Length", _numRipplesRegistered);
		}
	}

	/// <summary>
	/// Changes only radius and alpha. The X and Z position stays as it was registered.
	/// </summary>
	public static void UpdateRipple(Transform ripple, float radius, float alpha)
	{
		for (int i = 0; i < _numRipplesRegistered; ++i)
		{
			if (_rippleLookup[i] == ripple)
			{
				Vector4 ripplePos = _registeredRipples[i];
				ripplePos.z = radius;
				ripplePos.w = alpha;

				_registeredRipples[i] = ripplePos;

				Shader.SetGlobalVectorArray("_RipplePoints", _registeredRipples);
				Shader.SetGlobalInt("_RipplePoints_Length", _numRipplesRegistered);

				break;
			}
		}
	}

	/// <summary>
	/// Shifts later ripples down one slot and re-sends the shader data only when the transform was
	/// found.
	/// </summary>
	public static void UnregisterRipple(Transform transform)
	{
		bool found = false;
		for (int i = 0; i < _numRipplesRegistered; ++i)
		{
			if (!found)
			{
				if (_rippleLookup[i] == transform)
				{
					found = true;
					_rippleLookup[i] = null;
					_registeredRipples[i] = NO_RIPPLE;
				}
			}
			else if (found)
			{
				_rippleLookup[i - 1] = _rippleLookup[i];
				_registeredRipples[i - 1] = _registeredRipples[i];
			}
		}

		if (found)
		{
			_numRipplesRegistered--;

			Shader.SetGlobalVectorArray("_RipplePoints", _registeredRipples);
			Shader.SetGlobalInt("_RipplePoints_Length", _numRipplesRegistered);
		}
	}
	#endregion

	/// <summary>
	/// Drops any multiplayer, championship, battle or timed setup and resets every player. It then
	/// sets CurrentCourse from the hole's scene and starts a faded load with the level-name screen.
	/// The hole and course indices it looks up are discarded.
	/// </summary>
	public void LoadHole(string sceneName)
	{
		InChampionshipMode = false;
		InOnlineGame = false;
		GameMode = GameScene.EGameMode.Normal;
		InPassAndPlay = false;
		IsSplitScreen = false;
		InTimedMode = false;
		CurrentPlayerIdx = 0;

		for (int i = 0; i < GameScene.Players.Count; ++i)
			GameScene.Players[i].Reset();

		int holeIdx = -1, courseIdx = -1;
		CurrentCourse = GameData.Instance.GetCourseFromHoleSceneName(sceneName, out holeIdx, out courseIdx);

		GameUI.Instance.LoadSceneWithFade(sceneName, GameUI.ELoadScreenType.LevelName, 0f);
	}

	/// <summary>
	/// Applies to all MAX_PLAYERS entries, including inactive ones, so every PlayerInfo stays in
	/// the same controller state.
	/// </summary>
	public static void EnterControllerState(EControllerState state)
	{
		for (int i = 0, count = MAX_PLAYERS; i < count; i++)
		{
			GameScene.Players[i].EnterControllerState(state);
		}
	}

	public static void ExitControllerState(EControllerState state)
	{
		for (int i = 0, count = MAX_PLAYERS; i < count; i++)
		{
			GameScene.Players[i].ExitControllerState(state);
		}
	}

	/// <summary>
	/// Player 0 stands in for everyone, which relies on Enter/ExitControllerState always updating
	/// all players together.
	/// </summary>
	public static bool InMenuControllerSate()
	{
		//Should be the same for all players
		return GameScene.Players[0].InMenuControllerState();
	}
	#region sky
	/// <summary>
	/// True while either sky handle is valid and still loading. Reads _instance, so it needs the
	/// persistent GameScene to exist.
	/// </summary>
	public static bool LoadingSky
	{
		get
		{
			AsyncOperationHandle<SkySetupData> overworldHandle = _instance._overworldSkySetupDataLoadHandle;
	
			AsyncOperationHandle<SkySetupData> holeHandle = _instance._holeSkySetupDataLoadHandle;
			
			return (overworldHandle.IsValid() && !overworldHandle.IsDone) || (holeHandle.IsValid() && !holeHandle.IsDone);
		}
	}

	/// <summary>
	/// Runs the load on the persistent instance's coroutine, so the load continues across scene
	/// changes.
	/// </summary>
	public static void LoadSky(string scene)
	{
		GameScene gameScene = GameScene.Instance;
		gameScene.StartCoroutine(gameScene.WaitForSkyToLoad(scene));
	}

	//Using addressables with config profiles to load sky setup data + other data e.g. sky gradient textures
	private AsyncOperationHandle<SkySetupData> _overworldSkySetupDataLoadHandle;
	/// <summary>
	/// Overworld and hole sky data use separate handles. Once loaded, the overworld handle is
	/// reused, while the hole handle is swapped each time a new hole sky loads.
	/// </summary>
	private AsyncOperationHandle<SkySetupData> _holeSkySetupDataLoadHandle;

	/// <summary>
	/// The hole's sky reference wins, then the course's. A missing or invalid reference loads
	/// nothing, but the previous hole handle is still released.
	/// </summary>
	private IEnumerator WaitForSkyToLoad(string scene)
	{
		CourseData course;
		int holeIdx;
		int courseIdx;
		HoleData hole = GameData.Instance.GetHoleFromSceneName(scene, out course, out holeIdx, out courseIdx);

		AssetReference skySetupDataRef = null;

		//If the next level has a skysetup, use that
		//else use the skysetup for the overworld instead
		if (hole && hole.SkySetupDataRef != null)
		{
			skySetupDataRef = hole.SkySetupDataRef;
		}
		else if (course && course.SkySetupDataRef != null)
		{
			skySetupDataRef = course.SkySetupDataRef;
		}

		// Unknown scenes count as the overworld only when their name matches OverworldScene.
		bool isOverworld = hole ? hole.IsMapLevel : scene == GameData.Instance.OverworldScene;

		//If we load a secret area and we already have an overworld handle, DONT load our own
		if (isOverworld && _overworldSkySetupDataLoadHandle.IsValid())
		{
			skySetupDataRef = null;
		}

		// The old hole handle is kept until the new load finishes, so its data stays usable while
		// the next sky is loading.
		AsyncOperationHandle<SkySetupData> previousHoleLoadHandle = _holeSkySetupDataLoadHandle;

		//Load new one
		if (skySetupDataRef != null && skySetupDataRef.RuntimeKeyIsValid())
		{
			if (isOverworld)
			{
				_overworldSkySetupDataLoadHandle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<SkySetupData>(skySetupDataRef.RuntimeKey);
				yield return _overworldSkySetupDataLoadHandle;

				Debug.Log("Load OW SkySetupData result = " + _overworldSkySetupDataLoadHandle.Status + " [scene = " + scene + "]", this);
			}
			else
			{
				_holeSkySetupDataLoadHandle = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<SkySetupData>(skySetupDataRef.RuntimeKey);
				yield return _holeSkySetupDataLoadHandle;

				Debug.Log("Load hole SkySetupData result = " + _holeSkySetupDataLoadHandle.Status + " [scene = " + scene + "]", this);
			}
		}

		//We're done, can let go of the previous data now
		if (previousHoleLoadHandle.IsValid())
			UnityEngine.AddressableAssets.Addressables.Release(previousHoleLoadHandle);
	}
	
	/// <summary>
	/// Resets to a skybox-reflection default with no skybox, then applies whichever handle matches
	/// the current scene type, if it loaded. new Material makes a copy, so runtime changes never
	/// touch the loaded asset. Reflection switches to Custom only when a cubemap exists.
	/// </summary>
	public void ApplySkyForHole(HoleData holeOverride = null)
	{
		RenderSettings.defaultReflectionMode = DefaultReflectionMode.Skybox;
		RenderSettings.skybox = null;

		AsyncOperationHandle<SkySetupData> setupDataHandle = InOverworld ? _overworldSkySetupDataLoadHandle : _holeSkySetupDataLoadHandle;
		SkySetupData setupData = setupDataHandle.IsValid() ? setupDataHandle.Result : null;

		if (setupData)
		{
			if (setupData.SkyboxMat)
				RenderSettings.skybox = new Material(setupData.SkyboxMat);

			if (setupData.ReflectionCubemap != null)
				RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;

			RenderSettings.customReflection = setupData.ReflectionCubemap;
		}
	}
	#endregion
	/// <summary>
	/// Loads mappings from the defaults prefix, then restores the store's own prefix so later saves
	/// and loads use the player's mappings again.
	/// </summary>
	public void LoadDefaultInputs()
	{
		var datastore = GetComponentInChildren<Rewired.Data.UserDataStore_PlayerPrefs>();
		if (datastore != null)
		{
			string prefsKeyPrefix = datastore.PlayerPrefsKeyPrefix;
			datastore.PlayerPrefsKeyPrefix = "RewiredDefaults";
			datastore.Load();
			datastore.PlayerPrefsKeyPrefix = prefsKeyPrefix;
		}
	}

	/// <summary>
	/// Guarded by a key in InputsPrefs, so defaults are captured only once. Save is called under
	/// the defaults prefix, then the store's prefix is restored.
	/// </summary>
	private void SaveDefaultInputs()
	{
		string key = "HasRewiredDefaults";
		if (!GameData.InputsPrefs.HasKey(key))
		{
			GameData.InputsPrefs.SetInt(key, 1);
			var datastore = GetComponentInChildren<Rewired.Data.UserDataStore_PlayerPrefs>();
			if (datastore != null)
			{
				string prefsKeyPrefix = datastore.PlayerPrefsKeyPrefix;
				datastore.PlayerPrefsKeyPrefix = "RewiredDefaults";
				datastore.Save();
				datastore.PlayerPrefsKeyPrefix = prefsKeyPrefix;
			}

		}
	}

	/// <summary>
	/// A downward ray no longer than ClearanceToSpawn finds nearby ground, water, default or
	/// out-of-bounds surfaces, and the star is lifted to sit that far above the hit. With a
	/// clearance of 2 and y 10 over ground at 9, y becomes 11. Farther ground leaves pos unchanged.
	/// Stars spawned here are not collectible.
	/// </summary>
	public void SpawnStar(Vector3 pos, bool doRayCheck = false)
	{
		LayerMask mask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("OutOfBounds");
		RaycastHit hit;
		if (Physics.Raycast(pos, Vector3.down, out hit, GameData.StarPrefab.ClearanceToSpawn, mask, QueryTriggerInteraction.Ignore))
		{
			pos.y = hit.point.y + GameData.StarPrefab.ClearanceToSpawn;
		}

		Star star = Instantiate(GameData.StarPrefab, pos, Quaternion.identity);
		star.IsCollectible = false;
	}

	/// <summary>
	/// The three timers share a start time. The intro lasts introTime, the countdown adds 3 seconds
	/// when shown, and the challenge runs for the countdown plus duration. For duration 60, intro 2
	/// and a countdown, that gives 2, 5 and 65 seconds. DisableChallengeTimers replaces duration
	/// with 999999.
	/// </summary>
	public static void StartTimedHoleChallenge(int duration, float introTime, GolfHole targetHole, bool showTimer, bool showCountdown, System.Action onRetryChallenge)
	{
		duration = GameData.DisableChallengeTimers ? 999999 : duration;

		ChallengeIntroTimer = new GameTimer(introTime);
		ChallengeCountdownTimer = new GameTimer(introTime + ((showCountdown) ? 3 : 0));
		ChallengeTimer = new GameTimer(ChallengeCountdownTimer.Duration + duration);

		if (OnTimedHoleChallengeStarted != null)
			OnTimedHoleChallengeStarted(duration, introTime, targetHole, showTimer, showCountdown, onRetryChallenge);
	}

	/// <summary>
	/// Only forwards the result to listeners. Timers and _inTimedLevelChallenge are left as they
	/// are.
	/// </summary>
	public static void FinishTimedHoleChallenge(bool success)
	{
		if (OnTimedHoleChallengeFinished != null)
			OnTimedHoleChallengeFinished(success);
	}

	public static void InterruptTimedHoleChallenge()
	{
		if (OnInterruptHoleChallenge != null)
			OnInterruptHoleChallenge();
	}

	/// <summary>
	/// The arguments arrive in StartTimedHoleChallenge's order, with duration already replaced when
	/// timers are disabled.
	/// </summary>
	public static System.Action<int, float, GolfHole, bool, bool, System.Action> OnTimedHoleChallengeStarted;

	public static System.Action OnTimedChallengeProperlyStarted;

	public static System.Action<bool> OnTimedHoleChallengeFinished;
	public static System.Action OnInterruptHoleChallenge;

	/// <summary>
	/// Always records the best score first. In adventure mode, before the hole's star is earned and
	/// within any running timed challenge, the star needs shots no more than StarStrokeRequirement.
	/// First completion needs StrokeRequirementForAdventure to be 0 or met, and it also completes
	/// LevelToComplete and sets both completion flags. Other cases just save.
	/// </summary>
	public void TryToCompleteHole(PlayerInfo player, GolfHole hole)
	{
		CurrentHole.SetBestScore(player.NumShotsThisHole, true);

		if (InAdventureGame && !CurrentHole.HasHoleStar())
		{
			//If we're in a timed game, we have to complete it in the challenge timer
			if (!_inTimedLevelChallenge || (ChallengeTimer != null && !ChallengeTimer.Expired))
			{

				if (player.NumShotsThisHole <= CurrentHole.StarStrokeRequirement)
				{
					CurrentHole.GotHoleStar = true;
					GameData.Instance.Save();
				}

				if ((CurrentHole.StrokeRequirementForAdventure == 0 || player.NumShotsThisHole <= CurrentHole.StrokeRequirementForAdventure) && !CurrentHole.Completed)
				{
					GameData.LastNewlyCompletedLevel = CurrentHole;
					CurrentHole.Completed = true;

					//Set a permanently true state flag (used for goon ballies)
					if (CurrentHole.CompletionStateFlag.IsValid)
						CurrentHole.CompletionStateFlag.SetBool(true, false);

					if (CurrentHole.LevelToComplete != null)
					{
						//Unless we're a "secret level" only point to the new level
						if (!CurrentHole.IsExitLevel)
							GameData.LastNewlyCompletedLevel = CurrentHole.LevelToComplete;

						CurrentHole.LevelToComplete.Completed = true;

						//Same as above, but for the linked level
						if (CurrentHole.LevelToComplete.CompletionStateFlag.IsValid)
							CurrentHole.LevelToComplete.CompletionStateFlag.SetBool(true, false);
					}

					GameData.Instance.Save();
				}
			}
		}
		else
		{
			GameData.Instance.Save();
		}
	}

	/// <summary>
	/// Tracks which mixer snapshot is active, so repeated calls do not restart the 1-second
	/// transition.
	/// </summary>
	private bool _inHoldBreathMode;
	public AudioMixerSnapshot NormalAudioMixerSnapshot;
	public AudioMixerSnapshot FocusedAudioMixerSnapshot;

	/// <summary>
	/// Blends to the focused snapshot over one second. Calls made while it is already active do
	/// nothing.
	/// </summary>
	public void DoHoldBreathSounds()
	{ 
		if (!_inHoldBreathMode)
		{
			_inHoldBreathMode = true;
			FocusedAudioMixerSnapshot.TransitionTo(1.0f);
		}
	}

	/// <summary>
	/// Blends back to the normal snapshot over one second, but only if focused mode was on.
	/// </summary>
	public void StopHoldBreathSounds()
	{
		if (_inHoldBreathMode)
		{
			_inHoldBreathMode = false;
			NormalAudioMixerSnapshot.TransitionTo(1.0f);
		}
	}
}
