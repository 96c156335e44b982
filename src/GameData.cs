/*
 * Holds the game's configuration in one ScriptableObject, including courses, scene names, prefabs
 * and surface data, and exposes every player setting as a static property. Init must run first: it
 * sets the singleton that many static getters read through Instance, and it applies stored
 * language, vsync, frame rate and skin choices. Setting getters read from the SettingsPrefs or
 * GamePrefs stores and fall back to a default. Setters write the value, save the store at once,
 * then raise a static Action so listeners can react. Assist-mode options keep a raw stored value
 * beside a gated getter. Shot and landing counters feed Stats and the GA calls, and a
 * reference-counted table maps physics materials to surface data.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Rewired;
using UnityEngine;

public class GameData : ScriptableObject
{
	/// <summary>
	/// One entry per physics material in _surfaceLookUp. Surface is fixed by the first
	/// registration. NumTerrains counts every RegisterSurface call, while Tiles keeps each tile
	/// only once.
	/// </summary>
	private class SurfaceLookUpData
	{
		public SurfaceData Surface;

		public int NumTerrains;

		public List<TerrainTile> Tiles = new List<TerrainTile>();
	}

	/// <summary>
	/// Plain counters raised by LandOnSurface, OOB and DoShot. ResetStats swaps in a fresh instance
	/// instead of zeroing these fields.
	/// </summary>
	public class StatsData
	{
		public int NumInWater;

		public int NumInSand;

		public int NumInRough;

		public int NumOOB;

		public int NumBase;

		public int NumShots;

		public int NumPowerShots;

		public int NumPutts;

		public int NumPerfectShots;

		public int NumPerfectPowerShots;

		public float TimePlayed;
	}

	/// <summary>
	/// Pairs a localized label with a stroke count relative to par.
	/// </summary>
	[Serializable]
	public class ScoreTerms
	{
		[Localize(true, 1)]
		public string Text;

		public int DiffFromPar;
	}

	/// <summary>
	/// Per-language entry. The Language setter adds Font to the TextMeshPro fallback fonts, and
	/// ReplaceTextForStyle swaps SourceStyle for Replacement through LanguagesWithReplacements,
	/// which Init fills.
	/// </summary>
	[Serializable]
	public class LanguageStyle
	{
		public string Language;

		public string SourceStyle;

		public string Replacement;

		public TMPro.TMP_FontAsset Font;
	}

	/// <summary>
	/// When false, Save skips both the state and player-data saves.
	/// </summary>
	public static bool SavingAllowed = true;

	public static bool ChallengesAlwaysRespawn = false;

	public static bool HasUnlockedAllByCheat = false;

	public static bool ToggleUIModeActivated = false;

	/// <summary>
	/// Assigned only in Init, so Instance is null before Init runs, and any static getter that
	/// reads Instance fails then.
	/// </summary>
	private static GameData _instance;

	public CourseData[] Courses;

	public HoleData FirstLevel;

	public string StartScene = "StartScene";

	public string CourseSelectorScene = "CourseSelector";

	public string MainMenuScene = "SplashScreen";

	public string TutorialScene = "GC01_Tutorial01";

	public string OverworldScene = "DEV_AdventureMap";

	public string DummyOverworldScene = "OverworldDummy";

	public string MultiplayerVersionNumber = "1.0.0";

	/// <summary>
	/// ResetData copies this into LastCompatibleVersion.
	/// </summary>
	public int CompatibleVersion = 1;

	public string BuildNumber = "1.0.0";

	public QualitySettingData Quality;

	public AchievementsConfig Achievements;

	public string[] Tooltips;

	public string CheatUnlockScene;

	/// <summary>
	/// NonSerialized, so it lives only at runtime and is never written into the asset.
	/// </summary>
	[NonSerialized]
	public PlayerData SaveData;

	public float TerrainInvisibleWallHeightOffset = 0.35f;

	public HoleData[] SplashScenes;

	public Shockwave ShockwavePrefab;

	public GolfBall BallPrefab;

	public Material DarkWorldSkybox;

	public Peltelix.Core.StateMasterList States;

	public Peltelix.Core.StateList StarsList;

	public Peltelix.Core.StateList CollectiblesList;

	public SecretData Secrets;

	public float BombCooldownTime = 5f;

	public Star StarPrefab;

	public SurfaceData NullSurface;

	public List<SurfaceData> ExtraSurfaces;

	/// <summary>
	/// Seven values in descending order, from 10 down to 1.
	/// </summary>
	public int[] PointsPerRank = new int[7] { 10, 8, 5, 4, 3, 2, 1 };

	public ScoreTerms[] ScoreText;

	/// <summary>
	/// Raised at the end of DoShot, after every counter for that shot has been updated.
	/// </summary>
	public static Action OnShotTaken;

	/// <summary>
	/// In-memory only. Nothing in this class saves it.
	/// </summary>
	public GameData.StatsData Stats = new GameData.StatsData();

	public ButtonMapper ButtonMapper;

	public bool ForceGameOverOnStrokeLimit;

	public CustomBallSkin[] Skins = new CustomBallSkin[0];

	/// <summary>
	/// Change callbacks. Setters pass them to SetBool, SetInt or SetFloat, which invoke them only
	/// when they are non-null. ResetSettings also raises most of them after deleting the stored
	/// values.
	/// </summary>
	public static Action OnVignetteChanged;

	public static Action OnFovChanged;

	public static Action OnShowHUDChanged;

	public static Action OnBallReturnChanged;

	public static Action OnGrassChanged;

	public static Action OnMotionBlurChanged;

	public static Action OnUseDOFChanged;

	public static Action OnUseFXAAChanged;

	public static Action OnUseSSAOChanged;

	public static Action OnUseScreenFXChanged;

	public float DefaultBloomIntensity = 1.2f;

	public static Action<float> OnBloomChanged;

	public static Action OnUseHDRChanged;

	public static Action OnAssistModeChanged;

	public static Action OnAllowUndoShotChanged;

	public static Action OnDisableChallengeTimersChanged;

	public static Action OnUnlimitedFocusModeChanged;

	public static Action OnShowBouncesChanged;

	public static Action OnShowFullPuttChanged;

	public static Action OnShowFullAimIntersectionChanged;

	public static Action OnHoleSizeChanged;

	public static Action OnAimingSwaySpeedChanged;

	public static Action OnAimingSwayStrengthChanged;

	public static Controller CurrentController = null;

	/// <summary>
	/// SettingsPrefs backs the PlayerPrefs_* helpers, and GamePrefs backs the GameData_* helpers.
	/// Progress flags such as the tutorial and compatibility keys go to the game save, and options
	/// go to the settings file.
	/// </summary>
	public static ConsolePlayerPrefs SettingsPrefs = new ConsolePlayerPrefs("settings\\playerprefs.sav", "playerprefs");

	public static ConsolePlayerPrefs GamePrefs = new ConsolePlayerPrefs("saves\\gamesave.sav", "gamesave");

	public static ConsolePlayerPrefs InputsPrefs = new ConsolePlayerPrefs("settings\\inputsprefs.sav", "inputsprefs");

	/// <summary>
	/// Runtime-only selection. CurrentLevel reads FirstLevel while this is null.
	/// </summary>
	[NonSerialized]
	private HoleData _currentLevel;

	/// <summary>
	/// Keyed by physics material so that collision code can turn a hit material into SurfaceData or
	/// TerrainTile.
	/// </summary>
	private Dictionary<PhysicMaterial, SurfaceLookUpData> _surfaceLookUp = new Dictionary<PhysicMaterial, SurfaceLookUpData>();

	public static Action OnFakeDecalsChanged;

	public List<MusicEntry> Music = new List<MusicEntry>();

	public float MinDelaySecondsBetweenMusic = 20f;

	/// <summary>
	/// The default stored music value is this divided by MaxMusicVolume: 0.13 / 0.3 ≈ 0.433.
	/// ApplyAudioVolumes multiplies it back, which sets the music bus to 0.13.
	/// </summary>
	public float DefaultMusicVolume = 0.13f;

	/// <summary>
	/// Scale from the stored music value to the bus volume, so a stored 1.0 becomes a bus volume of
	/// 0.3.
	/// </summary>
	public float MaxMusicVolume = 0.3f;

	public float DistanceFadeWhenNotAiming = 4f;

	public float MaxDistanceFade = 8f;

	public List<HoleData> ScenesToBake = new List<HoleData>();

	public List<LanguageStyle> LanguageStyles = new List<LanguageStyle>();

	public List<string> CommonFontLanguages = new List<string>();

	/// <summary>
	/// Default for every mouse, keyboard and controller sensitivity getter, for both the X and the
	/// Y axis.
	/// </summary>
	public int DefaultSensitivityX = 100;

	public static GameData Instance
	{
		get
		{
			return _instance;
		}
	}

	public static string Language
	{
		get
		{
			// Falls back to the device locale when no language is stored. The plain "Chinese"
			// value is turned into "ChineseSimplified" before it is returned.
			string language = PlayerPrefs_GetString("Language", Localization.GetDeviceLocale());
			if (language == "Chinese")
			{
				language = "ChineseSimplified";
			}
			return language;
		}
		set
		{
            // Stores the language, then rebuilds the TextMeshPro fallback font list. It uses the
            // fonts of styles whose Language matches, and every style's font when none match. For
            // example, with styles en, ja, ja: "ja" adds two fonts and "fr" adds all three. Needs
            // Instance to be set.
            PlayerPrefs_SetString("Language", value);
            List<TMPro.TMP_FontAsset> fallbackFontAssets = TMPro.TMP_Settings.fallbackFontAssets;
            GameData instance = Instance;
            bool foundStyle = false;
            // Cleared first so that switching language replaces the fallback fonts rather than
            // adding to them.
            fallbackFontAssets.Clear();
            for (int i = 0; i < instance.LanguageStyles.Count; i++)
            {
                if (instance.LanguageStyles[i].Language == value)
                {
                    foundStyle = true;
                    fallbackFontAssets.Add(instance.LanguageStyles[i].Font);
                }
            }
            if (!foundStyle)
            {
                for (int j = 0; j < instance.LanguageStyles.Count; j++)
                {
                    fallbackFontAssets.Add(instance.LanguageStyles[j].Font);
                }
            }
            // Set last, after the fonts are in place for the new language.
            Localization.language = value;
		}
	}

	/// <summary>
	/// Maps each language to its styles in LanguageStyles order. Init fills it.
	/// </summary>
	private static Dictionary<string, List<LanguageStyle>> LanguagesWithReplacements = new Dictionary<string, List<LanguageStyle>>();

	/// <summary>
	/// Runs every replacement for the current Localization.language in list order, so each
	/// replacement sees the result of the ones before it. For example, the pair a→b followed by b→c
	/// turns "a" into "c". If the current language has no entry, the text comes back unchanged.
	/// </summary>
	public static string ReplaceTextForStyle(string text)
	{
		List<LanguageStyle> value = null;
		if (LanguagesWithReplacements.TryGetValue(Localization.language, out value))
		{
			value.ForEach(delegate(LanguageStyle style)
			{
				text = text.Replace(style.SourceStyle, style.Replacement);
			});
		}
		return text;
	}

	/// <summary>
	/// True once any language has been stored under the "Language" key.
	/// </summary>
	public static bool HasChangedLanguage()
	{
		return PlayerPrefs_HasKey("Language");
	}

	/// <summary>
	/// Reads from the game save. Only a stored 1 is true, and a missing key reads as 0, which is
	/// false.
	/// </summary>
	private static bool GetBoolGameData(string boolName)
	{
		return GameData_GetInt(boolName) == 1;
	}

	/// <summary>
	/// Same rule as above, except that a missing key yields defaultValue.
	/// </summary>
	private static bool GetBoolGameData(string boolName, bool defaultValue)
	{
		return GameData_GetInt(boolName, defaultValue ? 1 : 0) == 1;
	}

	/// <summary>
	/// Writes 1 or 0 and saves the game store immediately, then invokes the optional callback.
	/// </summary>
	private static void SetBoolGameData(string boolName, bool value, Action onChanged = null)
	{
		GameData_SetInt(boolName, value ? 1 : 0);
		if (onChanged != null)
		{
			onChanged();
		}
	}

	/// <summary>
	/// Settings-store counterpart of GetBoolGameData: only 1 is true, and a missing key is false.
	/// </summary>
	private static bool GetBool(string boolName)
	{
		return PlayerPrefs_GetInt(boolName) == 1;
	}

	/// <summary>
	/// Same as above, but a missing key yields defaultValue.
	/// </summary>
	private static bool GetBool(string boolName, bool defaultValue)
	{
		return PlayerPrefs_GetInt(boolName, defaultValue ? 1 : 0) == 1;
	}

	/// <summary>
	/// Writes and saves the settings store, then calls onChanged if one was given.
	/// </summary>
	private static void SetBool(string boolName, bool value, Action onChanged = null)
	{
		PlayerPrefs_SetInt(boolName, value ? 1 : 0);
		if (onChanged != null)
		{
			onChanged();
		}
	}

	private static int GetInt(string intName, int defaultValue)
	{
		return PlayerPrefs_GetInt(intName, defaultValue);
	}

	private static void SetInt(string intName, int value, Action onChanged = null)
	{
		PlayerPrefs_SetInt(intName, value);
		if (onChanged != null)
		{
			onChanged();
		}
	}

	private static float GetFloat(string floatName, float defaultValue)
	{
		return PlayerPrefs_GetFloat(floatName, defaultValue);
	}

	/// <summary>
	/// The only setter helper that hands the new value to its callback. BloomAmount uses it that
	/// way.
	/// </summary>
	private static void SetFloat(string floatName, float value, Action<float> onChanged = null)
	{
		PlayerPrefs_SetFloat(floatName, value);
		if (onChanged != null)
		{
			onChanged(value);
		}
	}

	/// <summary>
	/// Kept in the game save. Reads 0 when absent.
	/// </summary>
	public static int LastCompatibleVersion
	{
		get
		{
			return GameData_GetInt("CompatVersion");
		}
		set
		{
			GameData_SetInt("CompatVersion", value);
		}
	}

	public static string MultiplayerGameName
	{
		get
		{
			return PlayerPrefs_GetString("MPGameName", "");
		}
		set
		{
			PlayerPrefs_SetString("MPGameName", value);
		}
	}

	public static string PlayerName
	{
		get
		{
			// The stored name, or "New Player", passes through PlatformHelper.GetPlayerName before
			// it is returned.
			return PlatformHelper.GetPlayerName(PlayerPrefs_GetString("PlayerName", "New Player"));
		}
		set
		{
			PlayerPrefs_SetString("PlayerName", value);
		}
	}

	public static bool HasGameData
	{
		get
		{
			return GetBool("GameData");
		}
		set
		{
			SetBool("GameData", value);
		}
	}

	/// <summary>
	/// Stored inverted as "NoAudio", so a missing key reads as audio on.
	/// </summary>
	public static bool AudioOn
	{
		get
		{
			return !GetBool("NoAudio");
		}
		set
		{
			SetBool("NoAudio", !value);
		}
	}

	/// <summary>
	/// Stored as a fraction of MaxMusicVolume. The setter re-applies the bus volumes straight after
	/// saving.
	/// </summary>
	public static float MusicVolume
	{
		get
		{
			return GetFloat("MusicVol", Instance.DefaultMusicVolume / Instance.MaxMusicVolume);
		}
		set
		{
			SetFloat("MusicVol", value);
			Instance.ApplyAudioVolumes();
		}
	}

	public static float SoundsVolume
	{
		get
		{
			return GetFloat("SoundsVol", 1f);
		}
		set
		{
			SetFloat("SoundsVol", value);
			Instance.ApplyAudioVolumes();
		}
	}

	/// <summary>
	/// Music bus = MusicVolume × MaxMusicVolume. For example, 0.5 × 0.3 = 0.15. One sounds value is
	/// applied to the AMB, SFX, UI and 3D buses alike.
	/// </summary>
	public void ApplyAudioVolumes()
	{
		MasterAudio.SetBusVolumeByName("MUS", MusicVolume * MaxMusicVolume);
		float soundsVolume = SoundsVolume;
		MasterAudio.SetBusVolumeByName("AMB", soundsVolume);
		MasterAudio.SetBusVolumeByName("SFX", soundsVolume);
		MasterAudio.SetBusVolumeByName("UI", soundsVolume);
		MasterAudio.SetBusVolumeByName("3D", soundsVolume);
	}

	/// <summary>
	/// On when no value is stored.
	/// </summary>
	public static bool RumbleOn
	{
		get
		{
			return GetBool("Rumble", true);
		}
		set
		{
			SetBool("Rumble", value);
		}
	}

	public static bool HoldToReverseCamera
	{
		get
		{
			return GetBool("HoldToFlipCam", true);
		}
		set
		{
			SetBool("HoldToFlipCam", value);
		}
	}

	public static bool InvertAimDir
	{
		get
		{
			return GetBool("InvertAimDir");
		}
		set
		{
			SetBool("InvertAimDir", value);
		}
	}

	public static bool DismissedCloudSync
	{
		get
		{
			return GetBool("NoCloudSync");
		}
		set
		{
			SetBool("NoCloudSync", value);
		}
	}

	public static bool TetheredToCloud
	{
		get
		{
			return GetBool("OnCloud");
		}
		set
		{
			SetBool("OnCloud", value);
		}
	}

	public static bool CompletedTutorial
	{
		get
		{
			return GetBoolGameData("DoneTut");
		}
		set
		{
			SetBoolGameData("DoneTut", value);
		}
	}

	/// <summary>
	/// The sensitivity getters default to DefaultSensitivityX. Their setters write through
	/// PlayerPrefs_SetInt and raise no callback, so readers pick up changes on their next read.
	/// </summary>
	public static int ControllerMoveSensitivity
	{
		get
		{
			return PlayerPrefs_GetInt("PadMoveSensitivity", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("PadMoveSensitivity", value);
		}
	}

	public static int ControllerLookSensitivityX
	{
		get
		{
			return PlayerPrefs_GetInt("PadLookSensitivityX", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("PadLookSensitivityX", value);
		}
	}

	public static int ControllerLookSensitivityY
	{
		get
		{
			return PlayerPrefs_GetInt("PadLookSensitivityY", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("PadLookSensitivityY", value);
		}
	}

	public static int ControllerAimSensitivityX
	{
		get
		{
			return PlayerPrefs_GetInt("PadAimSensitivityX", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("PadAimSensitivityX", value);
		}
	}

	public static int ControllerAimSensitivityY
	{
		get
		{
			return PlayerPrefs_GetInt("PadAimSensitivityY", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("PadAimSensitivityY", value);
		}
	}

	public static bool InvertControllerLookX
	{
		get
		{
			return GetBool("InvertPadLookX");
		}
		set
		{
			SetBool("InvertPadLookX", value);
		}
	}

	public static bool InvertControllerLookY
	{
		get
		{
			return GetBool("InvertPadLookY");
		}
		set
		{
			SetBool("InvertPadLookY", value);
		}
	}

	public static bool InvertControllerAimY
	{
		get
		{
			return GetBool("InvertPadAimY");
		}
		set
		{
			SetBool("InvertPadAimY", value);
		}
	}

	public static int KeyboardMoveSensitivity
	{
		get
		{
			return PlayerPrefs_GetInt("KeyboardMoveSensitivity", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("KeyboardMoveSensitivity", value);
		}
	}

	public static int MouseLookSensitivityX
	{
		get
		{
			return PlayerPrefs_GetInt("MouseLookSensitivityX", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("MouseLookSensitivityX", value);
		}
	}

	public static int MouseLookSensitivityY
	{
		get
		{
			return PlayerPrefs_GetInt("MouseLookSensitivityY", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("MouseLookSensitivityY", value);
		}
	}

	public static int MouseAimSensitivityX
	{
		get
		{
			return PlayerPrefs_GetInt("MouseAimSensitivityX", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("MouseAimSensitivityX", value);
		}
	}

	public static int MouseAimSensitivityY
	{
		get
		{
			return PlayerPrefs_GetInt("MouseAimSensitivityY", Instance.DefaultSensitivityX);
		}
		set
		{
			PlayerPrefs_SetInt("MouseAimSensitivityY", value);
		}
	}

	public static bool InvertMouseAimX
	{
		get
		{
			return GetBool("InvertMouseAimX");
		}
		set
		{
			SetBool("InvertMouseAimX", value);
		}
	}

	public static bool InvertMouseAimY
	{
		get
		{
			return GetBool("InvertMouseAimY");
		}
		set
		{
			SetBool("InvertMouseAimY", value);
		}
	}

	public static bool InvertMouseLookX
	{
		get
		{
			return GetBool("InvertMouseLookX");
		}
		set
		{
			SetBool("InvertMouseLookX", value);
		}
	}

	public static bool InvertMouseLookY
	{
		get
		{
			return GetBool("InvertMouseLookY");
		}
		set
		{
			SetBool("InvertMouseLookY", value);
		}
	}

	/// <summary>
	/// The combined getters choose the keyboard and mouse value or the controller value from
	/// UsingController at the moment of the call. Only move, look, aim and look inversion have
	/// combined forms.
	/// </summary>
	public static int MoveSensitivity
	{
		get
		{
			if (!UsingController)
			{
				return KeyboardMoveSensitivity;
			}
			return ControllerMoveSensitivity;
		}
	}

	public static int LookSensitivityX
	{
		get
		{
			if (!UsingController)
			{
				return MouseLookSensitivityX;
			}
			return ControllerLookSensitivityX;
		}
	}

	public static int LookSensitivityY
	{
		get
		{
			if (!UsingController)
			{
				return MouseLookSensitivityY;
			}
			return ControllerLookSensitivityY;
		}
	}

	public static int AimSensitivityX
	{
		get
		{
			if (!UsingController)
			{
				return MouseAimSensitivityX;
			}
			return ControllerAimSensitivityX;
		}
	}

	public static int AimSensitivityY
	{
		get
		{
			if (!UsingController)
			{
				return MouseAimSensitivityY;
			}
			return ControllerAimSensitivityY;
		}
	}

	public static bool InvertLookX
	{
		get
		{
			if (!UsingController)
			{
				return InvertMouseLookX;
			}
			return InvertControllerLookX;
		}
	}

	public static bool InvertLookY
	{
		get
		{
			if (!UsingController)
			{
				return InvertMouseLookY;
			}
			return InvertControllerLookY;
		}
	}

	/// <summary>
	/// The missing-key default is -1, which is not 0, so frame-rate fixing is on by default. Only a
	/// stored 0 turns it off. The setter applies 60 or -1, and -1 means the platform default rate
	/// in Unity.
	/// </summary>
	public static bool FixedFrameRate
	{
		get
		{
			return PlayerPrefs_GetInt("FrameRateFixed", -1) != 0;
		}
		set
		{
			PlayerPrefs_SetInt("FrameRateFixed", value ? 1 : 0);
			UnityEngine.Application.targetFrameRate = (value ? 60 : (-1));
		}
	}

	/// <summary>
	/// Off when no value is stored. The setter applies VSyncCount when turning vsync on and 0 when
	/// turning it off.
	/// </summary>
	public static bool VSyncOn
	{
		get
		{
			return PlayerPrefs_GetInt("VSync") != 0;
		}
		set
		{
			PlayerPrefs_SetInt("VSync", value ? 1 : 0);
			QualitySettings.vSyncCount = (value ? VSyncCount : 0);
		}
	}

	/// <summary>
	/// Defaults to the current QualitySettings.vSyncCount, raised to at least 1. The setter applies
	/// the stored count only while vsync is on, with a floor of 1; for example, setting 0 while on
	/// applies 1.
	/// </summary>
	public static int VSyncCount
	{
		get
		{
			return PlayerPrefs_GetInt("VSyncCount", Mathf.Max(1, QualitySettings.vSyncCount));
		}
		set
		{
			PlayerPrefs_SetInt("VSyncCount", value);
			QualitySettings.vSyncCount = (VSyncOn ? Mathf.Max(1, value) : 0);
		}
	}

	public static bool VignetteOn
	{
		get
		{
			return GetBool("Vignette", true);
		}
		set
		{
			SetBool("Vignette", value, OnVignetteChanged);
		}
	}

	/// <summary>
	/// With no stored value, this uses the ball prefab camera's MaxFOV cast to int, which
	/// truncates: 70.8 becomes 70.
	/// </summary>
	public static int DefaultFov
	{
		get
		{
			return GetInt("Fov", (int)Instance.BallPrefab.Camera.MaxFOV);
		}
		set
		{
			SetInt("Fov", value, OnFovChanged);
		}
	}

	public static bool ShowHUD
	{
		get
		{
			return GetBool("ShowHUD", true);
		}
		set
		{
			SetBool("ShowHUD", value, OnShowHUDChanged);
		}
	}

	/// <summary>
	/// The setter also pushes the value to PlayerCamera.CameraRestoreTimerEnabled. Init does the
	/// same at startup.
	/// </summary>
	public static bool BallAutoReturn
	{
		get
		{
			return GetBool("BallReturn", true);
		}
		set
		{
			SetBool("BallReturn", value, OnBallReturnChanged);
			PlayerCamera.CameraRestoreTimerEnabled = value;
		}
	}

	public static bool UseGrass
	{
		get
		{
			return GetBool("UseGrass", true);
		}
		set
		{
			SetBool("UseGrass", value, OnGrassChanged);
		}
	}

	public static float MotionBlur
	{
		get
		{
			return GetFloat("MotionBlur", 0f);
		}
		set
		{
			SetFloat("MotionBlur", value);
			ApplyMotionBlur();
		}
	}

	private static void ApplyMotionBlur()
	{
	}

	public static bool UseDOF
	{
		get
		{
			return GetBool("UseDOF", true);
		}
		set
		{
			SetBool("UseDOF", value, OnUseDOFChanged);
		}
	}

	public static bool UseFXAA
	{
		get
		{
			return GetBool("UseFXAA", true);
		}
		set
		{
			SetBool("UseFXAA", value, OnUseFXAAChanged);
		}
	}

	public static bool UseSSAO
	{
		get
		{
			return GetBool("UseSSAO", true);
		}
		set
		{
			SetBool("UseSSAO", value, OnUseSSAOChanged);
		}
	}

	public static bool UseScreenFX
	{
		get
		{
			return GetBool("UseScreenFX", true);
		}
		set
		{
			SetBool("UseScreenFX", value, OnUseScreenFXChanged);
		}
	}

	/// <summary>
	/// Defaults to 0.5, and the callback receives the new value.
	/// </summary>
	public static float BloomAmount
	{
		get
		{
			return GetFloat("Bloom", 0.5f);
		}
		set
		{
			SetFloat("Bloom", value, OnBloomChanged);
		}
	}

	/// <summary>
	/// No callback, so consumers must re-read this value.
	/// </summary>
	public static float ObjectDistFadeScalar
	{
		get
		{
			return GetFloat("DistFade", 0.5f);
		}
		set
		{
			SetFloat("DistFade", value);
		}
	}

	public static bool UseHDR
	{
		get
		{
			return GetBool("UseHDR", true);
		}
		set
		{
			SetBool("UseHDR", value, OnUseHDRChanged);
		}
	}

	/// <summary>
	/// Falls back to the "UnitySelectMonitor" key, and to 0 when that key is also absent.
	/// </summary>
	public static int Monitor
	{
		get
		{
			return PlayerPrefs_GetInt("Monitor", PlayerPrefs_GetInt("UnitySelectMonitor"));
		}
		set
		{
			PlayerPrefs_SetInt("Monitor", value);
			PlayerPrefs_GetInt("UnitySelectMonitor", value);
		}
	}

	public static bool AssistModeOn
	{
		get
		{
			return GetBool("AssistMode");
		}
		set
		{
			SetBool("AssistMode", value, OnAssistModeChanged);
		}
	}

	/// <summary>
	/// The Raw properties keep the player's choice. The gated form next to each one returns false
	/// while assist mode is off, so turning assist off disables these options without erasing them.
	/// </summary>
	public static bool AllowUndoShotRaw
	{
		get
		{
			return GetBool("AllowUndos");
		}
		set
		{
			SetBool("AllowUndos", value, OnAllowUndoShotChanged);
		}
	}

	public static bool AllowUndos
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return AllowUndoShotRaw;
		}
	}

	public static bool DisableChallengeTimersRaw
	{
		get
		{
			return GetBool("NoChallengeTimers");
		}
		set
		{
			SetBool("NoChallengeTimers", value, OnDisableChallengeTimersChanged);
		}
	}

	public static bool DisableChallengeTimers
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return DisableChallengeTimersRaw;
		}
	}

	public static bool UnlimitedFocusModeRaw
	{
		get
		{
			return GetBool("UnlimitedFocus");
		}
		set
		{
			SetBool("UnlimitedFocus", value, OnUnlimitedFocusModeChanged);
		}
	}

	public static bool UnlimitedFocusMode
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return UnlimitedFocusModeRaw;
		}
	}

	public static bool ShowBouncesRaw
	{
		get
		{
			return GetBool("ShowBounces");
		}
		set
		{
			SetBool("ShowBounces", value, OnShowBouncesChanged);
		}
	}

	public static bool ShowBounces
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return ShowBouncesRaw;
		}
	}

	public static bool ShowFullPuttRaw
	{
		get
		{
			return GetBool("ShowPutt");
		}
		set
		{
			SetBool("ShowPutt", value, OnShowFullPuttChanged);
		}
	}

	public static bool ShowFullPutt
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return ShowFullPuttRaw;
		}
	}

	public static bool ShowFullAimIntersectRaw
	{
		get
		{
			return GetBool("ShowFullAimIntersect");
		}
		set
		{
			SetBool("ShowFullAimIntersect", value, OnShowFullAimIntersectionChanged);
		}
	}

	public static bool ShowFullAimIntersection
	{
		get
		{
			if (!AssistModeOn)
			{
				return false;
			}
			return ShowFullAimIntersectRaw;
		}
	}

	/// <summary>
	/// Defaults to 1. The callback fires after the value is saved.
	/// </summary>
	public static int HoleSizeInt
	{
		get
		{
			return PlayerPrefs_GetInt("HoleSize", 1);
		}
		set
		{
			PlayerPrefs_SetInt("HoleSize", value);
			if (OnHoleSizeChanged != null)
			{
				OnHoleSizeChanged();
			}
		}
	}

	/// <summary>
	/// Applies only in assist mode. 0 gives 0.5, 1 gives 1, and any other value, such as 2 or -1,
	/// gives 1.5. Outside assist mode the result is always 1.
	/// </summary>
	public static float HoleSize
	{
		get
		{
			if (AssistModeOn)
			{
				switch (HoleSizeInt)
				{
				case 0:
					return 0.5f;
				case 1:
					return 1f;
				default:
					return 1.5f;
				}
			}
			return 1f;
		}
	}

	/// <summary>
	/// Defaults to 1. The gated getter below returns the neutral 1 while assist mode is off.
	/// </summary>
	public static float AimingSwaySpeedRaw
	{
		get
		{
			return GetFloat("SwaySpeed", 1f);
		}
		set
		{
			SetFloat("SwaySpeed", value);
			if (OnAimingSwaySpeedChanged != null)
			{
				OnAimingSwaySpeedChanged();
			}
		}
	}

	public static float AimingSwaySpeed
	{
		get
		{
			if (!AssistModeOn)
			{
				return 1f;
			}
			return AimingSwaySpeedRaw;
		}
	}

	public static float AimingSwayStrengthRaw
	{
		get
		{
			return GetFloat("SwayStrength", 1f);
		}
		set
		{
			SetFloat("SwayStrength", value);
			if (OnAimingSwayStrengthChanged != null)
			{
				OnAimingSwayStrengthChanged();
			}
		}
	}

	public static float AimingSwayStrength
	{
		get
		{
			if (!AssistModeOn)
			{
				return 1f;
			}
			return AimingSwayStrengthRaw;
		}
	}

	/// <summary>
	/// Runtime-only and never persisted. UsingController drives every combined sensitivity and
	/// inversion getter.
	/// </summary>
	public static ControllerType CurrentControllerType
	{
		get;
		set;
	}

	public static bool UsingController
	{
		get;
		set;
	}

	/// <summary>
	/// Uses Quality.DefaultQualityLevel until a name is stored. The setter re-runs
	/// GameScene.SetTargetFramerate after saving.
	/// </summary>
	public static string QualityName
	{
		get
		{
			if (!PlayerPrefs_HasKey("QualityName"))
			{
				return Instance.Quality.DefaultQualityLevel;
			}
			return PlayerPrefs_GetString("QualityName");
		}
		set
		{
            PlayerPrefs_SetString("QualityName", value.ToString());
            GameScene.SetTargetFramerate();
		}
	}

	/// <summary>
	/// The setter clamps negative values to 0. The upper bound and the InUse check happen in
	/// ValidateBallSkin.
	/// </summary>
	public static int BallSkinIndex
	{
		get
		{
			return PlayerPrefs_GetInt("skin");
		}
		set
		{
			PlayerPrefs_SetInt("skin", Mathf.Max(value, 0));
		}
	}

	/// <summary>
	/// Indexes Skins directly with the stored index. Init's ValidateLocalBallSkin keeps that index
	/// in range at startup.
	/// </summary>
	public CustomBallSkin BallSkin
	{
		get
		{
			return Skins[BallSkinIndex];
		}
	}

	public HoleData CurrentLevel
	{
		get
		{
			// Setting null brings back the fallback to FirstLevel, and ResetData does exactly
			// that.
			return _currentLevel ?? Instance.FirstLevel;
		}
		set
		{
			_currentLevel = value;
		}
	}

	public static HoleData LastNewlyCompletedLevel
	{
		get;
		set;
	}

	public static string CurrentMapNode
	{
		get;
		set;
	}

	public static string LastMapScene
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the overworld scene until some map scene has been recorded. An empty string also
	/// counts as none.
	/// </summary>
	public static string GetMapScene()
	{
		if (string.IsNullOrEmpty(LastMapScene))
		{
			return Instance.OverworldScene;
		}
		return LastMapScene;
	}

	public static bool UsingFakeDecals
	{
		get
		{
			return GetBool("FakeDecals", false);
		}
		set
		{
			SetBool("FakeDecals", value, OnFakeDecalsChanged);
		}
	}

	public void Init()
	{
		// Must come first, because the Language setter and the static getters used below read
		// Instance.
		_instance = this;
		// Re-applies the stored language so the fallback fonts and Localization match it.
		Language = Language;
		// Groups the styles by language for ReplaceTextForStyle. The dictionary is static and is
		// appended to on each call.
		LanguageStyles.ForEach(delegate(LanguageStyle style)
		{
			List<LanguageStyle> value = null;
			if (!LanguagesWithReplacements.TryGetValue(style.Language, out value))
			{
				value = new List<LanguageStyle>();
				LanguagesWithReplacements[style.Language] = value;
			}
			value.Add(style);
		});
		ValidateLocalBallSkin();
		// Applies the stored vsync and frame-rate choices at startup, in the same way their
		// setters do.
		QualitySettings.vSyncCount = (VSyncOn ? VSyncCount : 0);
		UnityEngine.Application.targetFrameRate = (FixedFrameRate ? 60 : (-1));
		InitForScene();
		PlayerCamera.CameraRestoreTimerEnabled = BallAutoReturn;
		for (int i = 0; i < ExtraSurfaces.Count; i++)
		{
			// Registers with a null tile, so these materials have a null entry in Tiles.
			RegisterSurface(ExtraSurfaces[i].Material, ExtraSurfaces[i], null);
		}
		States.Init();
		// Runs after States.Init and before each course's InitData.
		InitCollectibles();
		for (int j = 0; j < Courses.Length; j++)
		{
			Courses[j].InitData();
		}
	}

	/// <summary>
	/// For every boss hole, points each level in its CollectibleLevelsAfterCompletion back to that
	/// boss. If two bosses list the same level, the last one in course-then-hole order wins.
	/// </summary>
	private void InitCollectibles()
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			for (int j = 0; j < courseData.Holes.Length; j++)
			{
				HoleData holeData = courseData.Holes[j];
				if (holeData.IsBossLevel)
				{
					holeData.CollectibleLevelsAfterCompletion.ForEach(delegate(HoleData level)
					{
						level.HoleThatUnlocksCollectibles = holeData;
					});
				}
			}
		}
	}

	/// <summary>
	/// Loads player data first, then states. Save writes them in the reverse order.
	/// </summary>
	public void Load()
	{
		PlayerData.Load();
		States.Load();
	}

	public void Save()
	{
		if (SavingAllowed)
		{
			States.Save();
			PlayerData.Save();
		}
	}

	/// <summary>
	/// Commits the in-memory state through Save, then writes the save file. Because it calls Save,
	/// it is still subject to SavingAllowed.
	/// </summary>
	public void SaveToFile()
	{
		Save();
		SaveGameData.Save();
	}

	/// <summary>
	/// Reads the save file, then calls Save, which does nothing while SavingAllowed is false.
	/// </summary>
	public void LoadFromFile()
	{
		SaveGameData.Load();
		Save();
	}

	public void InitForScene()
	{
		ApplyMotionBlur();
	}

	/// <summary>
	/// Writes back only when validation changed the index, which avoids a settings save when
	/// nothing changed.
	/// </summary>
	private void ValidateLocalBallSkin()
	{
		int skinIndex = BallSkinIndex;
		ValidateBallSkin(ref skinIndex);
		if (skinIndex != BallSkinIndex)
		{
			BallSkinIndex = skinIndex;
		}
	}

	/// <summary>
	/// Clamps the index into range, then falls back to 0 when that skin is not InUse. For example,
	/// with 4 skins an index of 9 becomes 3, and becomes 0 if skin 3 is unused. Skins must be
	/// non-empty.
	/// </summary>
	public void ValidateBallSkin(ref int skinIndex)
	{
		if (skinIndex < 0)
		{
			skinIndex = 0;
		}
		else if (skinIndex >= Skins.Length)
		{
			skinIndex = Skins.Length - 1;
		}
		if (!Skins[skinIndex].InUse)
		{
			skinIndex = 0;
		}
	}

	/// <summary>
	/// Returns the first match in course order, then hole order, and skips null holes. On a miss it
	/// returns null with both indices set to 0.
	/// </summary>
	public HoleData GetHoleFromSceneName(string sceneName, out CourseData courseObject, out int holeIndex, out int courseIndex)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			for (int j = 0; j < courseData.Holes.Length; j++)
			{
				HoleData holeData = courseData.Holes[j];
				if (!(holeData == null))
				{
					if (holeData.Scene == sceneName)
					{
						courseObject = courseData;
						holeIndex = j;
						courseIndex = i;
						return holeData;
					}
				}
			}
		}
		courseIndex = 0;
		holeIndex = 0;
		courseObject = null;
		return null;
	}

	/// <summary>
	/// Matches on the asset name of the hole, not on its scene.
	/// </summary>
	public HoleData GetLevelFromName(string levelName)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			for (int j = 0; j < courseData.Holes.Length; j++)
			{
				if (courseData.Holes[j].name == levelName)
				{
					return courseData.Holes[j];
				}
			}
		}
		return null;
	}

	public int GetCourseIndex(CourseData course)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			if (Courses[i] == course)
			{
				return i;
			}
		}
		// A miss is reported as -1.
		return -1;
	}

	/// <summary>
	/// On a miss it returns null and courseIndex 0.
	/// </summary>
	public CourseData GetCourseFromSceneName(string sceneName, out int courseIndex)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			if (courseData.Scene == sceneName)
			{
				courseIndex = i;
				return courseData;
			}
		}
		courseIndex = 0;
		return null;
	}

	/// <summary>
	/// Same search as GetHoleFromSceneName, but a miss gives holeIndex -1, and null holes are not
	/// skipped.
	/// </summary>
	public CourseData GetCourseFromHoleSceneName(string sceneName, out int courseIndex, out int holeIndex)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			for (int j = 0; j < courseData.Holes.Length; j++)
			{
				if (courseData.Holes[j].Scene == sceneName)
				{
					courseIndex = i;
					holeIndex = j;
					return courseData;
				}
			}
		}
		courseIndex = 0;
		holeIndex = -1;
		return null;
	}

	/// <summary>
	/// Compares references. On a miss it returns null, courseIndex 0 and holeIndex -1.
	/// </summary>
	public CourseData GetCourseFromHole(HoleData hole, out int courseIndex, out int holeIndex)
	{
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			for (int j = 0; j < courseData.Holes.Length; j++)
			{
				if (courseData.Holes[j] == hole)
				{
					courseIndex = i;
					holeIndex = j;
					return courseData;
				}
			}
		}
		courseIndex = 0;
		holeIndex = -1;
		return null;
	}

	public void CompleteAllLevels()
	{
	}

	public void CompleteAllFreePlay()
	{
	}

	public void CompleteAllChampionships()
	{
	}

	/// <summary>
	/// Sums each course's star count. The total possible below is added up the same way.
	/// </summary>
	public int GetNumStars()
	{
		int stars = 0;
		for (int i = 0; i < Courses.Length; i++)
		{
			stars += Courses[i].GetNumStarsInCourse();
		}
		return stars;
	}

	public int GetNumStarsPossible()
	{
		int stars = 0;
		for (int i = 0; i < Courses.Length; i++)
		{
			stars += Courses[i].GetNumStarsPossibleInCourse();
		}
		return stars;
	}

	/// <summary>
	/// Both collectible counts come from CollectiblesList. The possible count is taken with the
	/// argument 0.
	/// </summary>
	public int GetNumCollectibles()
	{
		return CollectiblesList.CountTotalSet();
	}

	public int GetNumPossibleCollectibles()
	{
		return CollectiblesList.CountTotalPossible(0);
	}

	/// <summary>
	/// Only sand and long grass are counted locally. Every tile type is still forwarded to GA.
	/// </summary>
	public void LandOnSurface(TerrainTile.ETileType tileType)
	{
		if (tileType == TerrainTile.ETileType.Sand)
		{
			Stats.NumInSand++;
		}
		else if (tileType == TerrainTile.ETileType.LongGrass)
		{
			Stats.NumInRough++;
		}
		GA.LandOnSurface(tileType);
	}

	/// <summary>
	/// Water takes priority over terrain. When neither flag is set, the event is counted as
	/// NumBase.
	/// </summary>
	public void OOB(bool water = false, bool terrain = false)
	{
		if (water)
		{
			Stats.NumInWater++;
		}
		else if (terrain)
		{
			Stats.NumOOB++;
		}
		else
		{
			Stats.NumBase++;
		}
		GA.OOB(water, terrain);
	}

	/// <summary>
	/// A risky shot counts as a power shot even if isPutt is set. A perfect shot always raises
	/// NumPerfectShots. For example, a risky perfect shot adds 1 each to NumPowerShots,
	/// NumPerfectPowerShots, NumPerfectShots and NumShots.
	/// </summary>
	public void DoShot(float strength, bool isRisky, bool isPutt, bool isPerfect)
	{
		if (isRisky)
		{
			Stats.NumPowerShots++;
			if (isPerfect)
			{
				Stats.NumPerfectPowerShots++;
			}
		}
		else if (isPutt)
		{
			Stats.NumPutts++;
		}
		if (isPerfect)
		{
			Stats.NumPerfectShots++;
		}
		Stats.NumShots++;
		GA.DoShot(strength, isRisky, isPutt);
		if (OnShotTaken != null)
		{
			OnShotTaken();
		}
	}

	public void FinishHole()
	{
	}

	public void StartHole()
	{
	}

	public void StartChampMode()
	{
	}

	public void StartTimedMode()
	{
	}

	public void FinishChampMode()
	{
	}

	public void FinishTimedMode()
	{
	}

	/// <summary>
	/// Replaces the counters and removes the "stats" key from the settings store.
	/// </summary>
	public void ResetStats()
	{
		Stats = new GameData.StatsData();
		PlayerPrefs_DeleteKey("stats");
	}

	/// <summary>
	/// Clears the saved states and every course's and hole's progress, skipping null courses. It
	/// then resets the navigation statics and map nodes, and stamps the current CompatibleVersion
	/// into the game save.
	/// </summary>
	public void ResetData()
	{
		States.ClearData();
		for (int i = 0; i < Courses.Length; i++)
		{
			CourseData courseData = Courses[i];
			if (courseData != null)
			{
				courseData.BestScore = 0;
				courseData.BestTime = 0;
				for (int j = 0; j < courseData.Holes.Length; j++)
				{
					HoleData holeData = courseData.Holes[j];
					holeData.SecretFound = false;
					holeData.SetBestScore(0, false);
					holeData.GotHoleStar = false;
					holeData.Completed = false;
					holeData.Unlocked = false;
					holeData.ScoreThisRound = 0;
				}
			}
		}
		LastNewlyCompletedLevel = null;
		LastMapScene = null;
		Instance.CurrentLevel = null;
		MapNode.ResetData();
		LastCompatibleVersion = Instance.CompatibleVersion;
	}

	/// <summary>
	/// A null material is ignored. The first call for a material fixes its Surface, and later calls
	/// with another surface do not change it. Registering one tile twice leaves one entry in Tiles
	/// with NumTerrains at 2.
	/// </summary>
	public void RegisterSurface(PhysicMaterial material, SurfaceData surface, TerrainTile tile)
	{
		if (material != null)
		{
			if (!_surfaceLookUp.TryGetValue(material, out SurfaceLookUpData value))
			{
				value = new SurfaceLookUpData();
				value.Surface = surface;
				_surfaceLookUp[material] = value;
			}
			if (!value.Tiles.Contains(tile))
			{
				value.Tiles.Add(tile);
			}
			value.NumTerrains++;
		}
	}

	/// <summary>
	/// Each call undoes one registration. The entry is removed, together with all its tiles, once
	/// the count reaches zero or below.
	/// </summary>
	public void UnregisterSurface(PhysicMaterial material, SurfaceData surface)
	{
		if (!(material == null) && _surfaceLookUp.TryGetValue(material, out SurfaceLookUpData value))
		{
			value.NumTerrains--;
			if (value.NumTerrains <= 0)
			{
				_surfaceLookUp.Remove(material);
			}
		}
	}

	/// <summary>
	/// A null or unknown material yields NullSurface rather than null.
	/// </summary>
	public SurfaceData GetSurfaceForPhysicsMaterial(PhysicMaterial material)
	{
		if (material != null && _surfaceLookUp.TryGetValue(material, out SurfaceLookUpData value))
		{
			return value.Surface;
		}
		return NullSurface;
	}

	/// <summary>
	/// Returns the first tile registered for the material. That tile is null for materials
	/// registered from ExtraSurfaces.
	/// </summary>
	public TerrainTile GetTileDataForPhysicsMaterial(PhysicMaterial material)
	{
		if (material != null && _surfaceLookUp.TryGetValue(material, out SurfaceLookUpData value))
		{
			return value.Tiles[0];
		}
		return null;
	}

	/// <summary>
	/// Looks first for a registered non-null tile whose GrassPrefabOverride is prefab. Failing
	/// that, it reports the first tile and returns true only if the surface's own GrassPrefab
	/// matches. tile stays set to that first tile even when the result is false. An unknown
	/// material leaves tile null.
	/// </summary>
	public bool HasGrassPrefabForSurface(PhysicMaterial material, GrassPointCloudRenderer prefab, out TerrainTile tile)
	{
		tile = null;
		if (material != null && _surfaceLookUp.TryGetValue(material, out SurfaceLookUpData value))
		{
			tile = value.Tiles.Find((TerrainTile t) => t != null && t.GrassPrefabOverride == prefab);
			if (tile != null)
			{
				return true;
			}
			tile = value.Tiles[0];
			if (value.Surface.GrassPrefab == prefab)
			{
				return true;
			}
		}
		return false;
	}

	private static int GameData_GetInt(string key, int _default = 0)
	{
		return GamePrefs.GetInt(key, _default);
	}

	/// <summary>
	/// Saves after every write, so each progress flag reaches disk immediately.
	/// </summary>
	private static void GameData_SetInt(string key, int value)
	{
		GamePrefs.SetInt(key, value);
		GamePrefs.Save();
	}

	/// <summary>
	/// Despite the prefix, these helpers use SettingsPrefs. Each setter saves immediately after
	/// writing.
	/// </summary>
	private static int PlayerPrefs_GetInt(string key, int _default = 0)
	{
		return SettingsPrefs.GetInt(key, _default);
	}

	private static void PlayerPrefs_SetInt(string key, int value)
	{
		SettingsPrefs.SetInt(key, value);
		SettingsPrefs.Save();
	}

	private static float PlayerPrefs_GetFloat(string key, float _default = 0f)
	{
		return SettingsPrefs.GetFloat(key, _default);
	}

	private static void PlayerPrefs_SetFloat(string key, float value)
	{
		SettingsPrefs.SetFloat(key, value);
		SettingsPrefs.Save();
	}

	private static string PlayerPrefs_GetString(string key, string _default = null)
	{
		return SettingsPrefs.GetString(key, _default);
	}

	private static void PlayerPrefs_SetString(string key, string value)
	{
		SettingsPrefs.SetString(key, value);
		SettingsPrefs.Save();
	}

	private static bool PlayerPrefs_HasKey(string key)
	{
		return SettingsPrefs.HasKey(key);
	}

	private static void PlayerPrefs_DeleteKey(string key)
	{
		SettingsPrefs.DeleteKey(key);
	}

	/// <summary>
	/// Deletes the stored options so every getter returns its default. It then raises the change
	/// callbacks so listeners re-read, re-applies vsync, and copies the inversion flags onto
	/// GameScene.Players[0], which must exist.
	/// </summary>
	public static void ResetSettings()
	{
		PlayerPrefs_DeleteKey("Fov");
		PlayerPrefs_DeleteKey("Rumble");
		PlayerPrefs_DeleteKey("HoldToFlipCam");
		PlayerPrefs_DeleteKey("Vignette");
		PlayerPrefs_DeleteKey("ShowHUD");
		PlayerPrefs_DeleteKey("BallReturn");
		PlayerPrefs_DeleteKey("UseGrass");
		PlayerPrefs_DeleteKey("UseDOF");
		PlayerPrefs_DeleteKey("UseFXAA");
		PlayerPrefs_DeleteKey("UseSSAO");
		PlayerPrefs_DeleteKey("UseHDR");
		PlayerPrefs_DeleteKey("AssistMode");
		PlayerPrefs_DeleteKey("ShowBounces");
		PlayerPrefs_DeleteKey("ShowPutt");
		PlayerPrefs_DeleteKey("ShowFullAimIntersect");
		PlayerPrefs_DeleteKey("FakeDecals");
		PlayerPrefs_DeleteKey("AllowUndos");
		PlayerPrefs_DeleteKey("NoChallengeTimers");
		PlayerPrefs_DeleteKey("PadMoveSensitivity");
		PlayerPrefs_DeleteKey("PadLookSensitivityX");
		PlayerPrefs_DeleteKey("PadLookSensitivityY");
		PlayerPrefs_DeleteKey("PadAimSensitivityX");
		PlayerPrefs_DeleteKey("PadAimSensitivityY");
		PlayerPrefs_DeleteKey("KeyboardMoveSensitivity");
		PlayerPrefs_DeleteKey("MouseLookSensitivityX");
		PlayerPrefs_DeleteKey("MouseLookSensitivityY");
		PlayerPrefs_DeleteKey("MouseAimSensitivityX");
		PlayerPrefs_DeleteKey("MouseAimSensitivityY");
		PlayerPrefs_DeleteKey("InvertPadLookX");
		PlayerPrefs_DeleteKey("InvertPadLookY");
		PlayerPrefs_DeleteKey("InvertPadAimY");
		PlayerPrefs_DeleteKey("InvertMouseAimX");
		PlayerPrefs_DeleteKey("InvertMouseAimY");
		PlayerPrefs_DeleteKey("InvertMouseLookX");
		PlayerPrefs_DeleteKey("InvertMouseLookY");
		PlayerPrefs_DeleteKey("FrameRateFixed");
		PlayerPrefs_DeleteKey("VSync");
		PlayerPrefs_DeleteKey("VSyncCount");
		PlayerPrefs_DeleteKey("Monitor");
		PlayerPrefs_DeleteKey("HoleSize");
		PlayerPrefs_DeleteKey("SwayStrength");
		PlayerPrefs_DeleteKey("MusicVol");
		PlayerPrefs_DeleteKey("SoundsVol");
		PlayerPrefs_DeleteKey("MotionBlur");
		PlayerPrefs_DeleteKey("Bloom");
		PlayerPrefs_DeleteKey("DistFade");
		PlayerPrefs_DeleteKey("SwaySpeed");
		PlayerPrefs_DeleteKey("UseScreenFX");
		if (OnVignetteChanged != null)
		{
			OnVignetteChanged();
		}
		if (OnFovChanged != null)
		{
			OnFovChanged();
		}
		if (OnShowHUDChanged != null)
		{
			OnShowHUDChanged();
		}
		if (OnBallReturnChanged != null)
		{
			OnBallReturnChanged();
		}
		if (OnGrassChanged != null)
		{
			OnGrassChanged();
		}
		if (OnUseDOFChanged != null)
		{
			OnUseDOFChanged();
		}
		if (OnUseFXAAChanged != null)
		{
			OnUseFXAAChanged();
		}
		if (OnUseSSAOChanged != null)
		{
			OnUseSSAOChanged();
		}
		if (OnBloomChanged != null)
		{
			// The reset bloom value, 0.5 by default, is passed because this callback takes the new
			// amount.
			OnBloomChanged(BloomAmount);
		}
		if (OnUseHDRChanged != null)
		{
			OnUseHDRChanged();
		}
		if (OnAssistModeChanged != null)
		{
			OnAssistModeChanged();
		}
		if (OnShowBouncesChanged != null)
		{
			OnShowBouncesChanged();
		}
		if (OnShowFullPuttChanged != null)
		{
			OnShowFullPuttChanged();
		}
		if (OnShowFullAimIntersectionChanged != null)
		{
			OnShowFullAimIntersectionChanged();
		}
		if (OnFakeDecalsChanged != null)
		{
			OnFakeDecalsChanged();
		}
		if (OnAllowUndoShotChanged != null)
		{
			OnAllowUndoShotChanged();
		}
		if (OnDisableChallengeTimersChanged != null)
		{
			OnDisableChallengeTimersChanged();
		}
		if (OnUseScreenFXChanged != null)
		{
			OnUseScreenFXChanged();
		}
		QualitySettings.vSyncCount = (VSyncOn ? VSyncCount : 0);
		GameScene.Players[0].InvertControllerLookX = InvertControllerLookX;
		GameScene.Players[0].InvertControllerLookY = InvertControllerLookY;
		GameScene.Players[0].InvertControllerAimY = InvertControllerAimY;
		GameScene.Players[0].InvertMouseAimX = InvertMouseAimX;
		GameScene.Players[0].InvertMouseAimY = InvertMouseAimY;
		GameScene.Players[0].InvertMouseLookX = InvertMouseLookX;
		GameScene.Players[0].InvertMouseLookY = InvertMouseLookY;
	}
}
