/*
 * Stores one hole's settings together with progress that is reset on each load: best score,
 * completion, unlock and secret state. InitData sorts the stroke tiers and derives both stroke
 * thresholds from them. It must run before SetBestScore, because StrokeRequirementForAdventure
 * stays 0 until then and no score could count as newly completing the hole. SetBestScore keeps the
 * lowest nonzero score and remembers the previous best, so GetNumStars can report stars from
 * before or after the round. Star counts add stroke-tier stars (only when GivesStars and
 * Completed) to one star per set StarFlag.
 */
using StateFlagSet = Peltelix.Core.StateFlagSet;
using StateFlagRef = Peltelix.Core.StateFlagRef;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Collections.Generic;
using System;
using UnityEngine.PostProcessing;
using Rewired.UI.ControlMapper;
using UnityEngine.Rendering.PostProcessing;

[System.Serializable]
public class StrokeStarData
{
	/// <summary>
	/// A score at or below MaxShots earns NumStarsRewarded stars in GetNumStarsFromScore.
	/// </summary>
	public int MaxShots = 2;
	public int NumStarsRewarded = 1;
}

public class HoleData : ScriptableObject
{
	#region Fields
	[Localize(true, 1)]
	public string Name;
	public string Id = "X";
	public int Par = 3;
	public string Scene;
	public bool IsSecret;
	public bool DoSecretHoleOffset = true;

	public bool GivesStars = true;
	public int TimeRequirementForAdventure;
	/// <summary>
	/// Set only by InitData, from the loosest stroke tier; it reads 0 until InitData runs.
	/// </summary>
	public int StrokeRequirementForAdventure { get; private set; }
	public List<StateFlagRef> StarFlags = new List<StateFlagRef>();
	public List<StateFlagRef> CollectibleFlags = new List<StateFlagRef>();
	public StateFlagRef SecretHoleFlag;
	public StateFlagRef CompletionStateFlag;
	public StateFlagRef CollectibleRewardFlag;
	public int NumStarsForHoleIn = 1;
	public int NumStarsForGoodHoleIn = 1;
	/// <summary>
	/// The default tiers are 8 and 4 shots; InitData re-sorts the list, so the order written here
	/// does not matter.
	/// </summary>
	public List<StrokeStarData> StrokeStars = new List<StrokeStarData> { new StrokeStarData { MaxShots = 8 }, new StrokeStarData { MaxShots = 4 } } ;
	/// <summary>
	/// Set by InitData from the tightest stroke tier.
	/// </summary>
	public int StarStrokeRequirement { get; private set; }
	public bool IsBossLevel;
	public List<HoleData> CollectibleLevelsAfterCompletion = new List<HoleData>();
	public bool UseCollectibleLevelsOrderForReveal;
	public bool IsMapLevel;
	public bool IsPlayableLevel = true;
	public bool IsTronLevel;
	public bool IsDarkModeLevel;


	public HoleData HoleThatUnlocksCollectibles { get; set; }

	/// <summary>
	/// Zero means no score is recorded; the backing field is NonSerialized, so it is not kept in
	/// the asset.
	/// </summary>
	public int BestScore {
		get {
			return _bestScore;
		}
		private set {
			_bestScore = value;
		}
	}

	/// <summary>
	/// When a best already exists, the lower score is kept: with a best of 5, a new 7 leaves 5.
	/// </summary>
	public void SetBestScore (int newScore, bool fromGameplay = false)
	{
		if (BestScore > 0)
			newScore = Mathf.Min (newScore, BestScore);
		
		// Marks the hole as newly completed only for the first gameplay score within the adventure
		// requirement; with a requirement of 8, a first score of 6 marks it and a 9 does not.
		if(BestScore == 0 && newScore > 0 && fromGameplay && newScore <= StrokeRequirementForAdventure)
			GameData.LastNewlyCompletedLevel = this;

		// A gameplay score stores the old best so GetNumStars(true) can show the stars held before
		// this round; any other call makes the previous and current values equal.
		_prevBestScore = fromGameplay ? BestScore : newScore;
		BestScore = newScore;
	}

	public bool BallFakeFalls;
	public bool ShownOnMap = true;
	public bool Exists = true;
	public bool IsVisibleWhenHidden = true;
	public bool HasBloomOnSwitch = false;
	public bool OverrideBloomIntensity = false;
	public float BloomIntensityOverride = 1f;
	public bool HasLensFlare = false;
	public float LensFlarePitch = 10f;
	public float LensFlareBrightness = 0.7f;
	public bool UseGlobalFog = false;
	public float FogHeight = 6.5f;
	public float FogDensity = 0.6f;
	public float InacurracyScalar = 1f;
	public float PitchScalar = 1f;
	public bool UsesFakeWater = false;
	public bool ReflectiveGroundUsesAlternateReflectiveAlpha = false;
	public float AlternateReflectiveAlpha = 1f;
	public bool ForceSharedReflections = false;
	public float ReflectionHeightOffset = 0f;
	public bool UseSharedReflectionHeightOffset = false;
	public float AltSharedReflectionHeightOffset = 0f;
	[System.Serializable] 
	public class SkyboxReflectionAlternative
	{
		public string Param;
		public float Value;
	}
	public List<SkyboxReflectionAlternative> SkyboxReflectionAlternatives = new List<SkyboxReflectionAlternative>();

	[NonSerialized]
	private int _prevBestScore;

	[NonSerialized]
	private int _bestScore;
	
	public PostProcessingProfile PostProcessingProfile;
	public PostProcessProfile PostProcessProfile;

	public AimingColourSettings AimingColours;

	[NonSerialized]
	public int ScoreThisRound = 0;

	[NonSerialized]
	public bool SecretFound;

	[NonSerialized]
	public bool GotHoleStar;

	[NonSerialized]
	public bool Completed = false;

	public bool IsExitLevel = false;

	[NonSerialized]
	public bool Unlocked;

	#endregion


	public BackgroundAudioData BackgroundAudio;
	public CourseData.LightingData Lighting;
	public Material GroundMaterialOverride;
	
	public bool InstantOOB;
	public ParticleGroup OutOfBoundsFX;
	public ParticleGroup RespawnFX;
	
	public bool DisableAmbientOcclusion;

	public bool UnlockedAtStart;

	public bool HasHeatHaze;
	public bool HasArcadeFX;

	public float MaxShootPitchOverride;
	public float Gravity = -9.81f;

	public bool OverrideCameraSettings;
	public float PowerShotCameraFocusRatioOverride;
	public float FarHeightSwingingOverride;
	
	public float DepthOfFieldFocalLengthScalar = 1f;

	public MusicEntry.ECategory MusicCategories = MusicEntry.ECategory.Generic;

	public bool ShowEndGameUIWhenLoading = true;
	public Color LevelFadeColour = Color.white;

	public bool DoFallDownAnim = true;

	public AssetReference SkySetupDataRef;
	public bool HasShaderBubbleCollisions;
	
	public HoleData LevelToComplete;
	
	public bool DisableTronGround = false;
	
	public bool DisableWallParallaxOnSwitch;

	public CourseData LoadingOverrideCourseData;
	
	public bool CanShowWaterImpactCircle = true;
	
	public bool IsFinalLevel;

	public bool HasWindTriggers;

	#region Methods
	public bool HasHoleStar()
	{
		return GotHoleStar;
	}

	void SaveCurrentLighting()
	{
		Lighting.SaveCurrentLighting();
	}

	/// <summary>
	/// Being unlocked or having the secret found overrides everything else; otherwise a non-secret
	/// hole is playable when there is no previous level, or the previous one is completed or is a
	/// map level.
	/// </summary>
	public bool CanPlayLevel(HoleData prevLevel)
	{
		if(Unlocked || SecretFound)
			return true;
		
		return !IsSecret && (prevLevel == null || prevLevel.Completed || prevLevel.IsMapLevel);
	}
	
	/// <summary>
	/// Each tier whose MaxShots is at least the score adds its stars, so tiers 8 and 4 give 2 stars
	/// for a score of 3 and 1 star for 6. Flag stars count even when the hole is not completed.
	/// </summary>
	public int GetNumStarsFromScore(int score)
	{
		int numStars = 0;

		if (GivesStars && Completed) {
			StrokeStars.ForEach (delegate(StrokeStarData entry) {
				if (score <= entry.MaxShots)
					numStars += entry.NumStarsRewarded;
			});
		}

		for(int i = 0; i < StarFlags.Count; ++i)
			if(StarFlags[i].IsSet)
				numStars++;
	
		return numStars;
	}

	public int GetNumStars(bool usePrevScore = false)
	{
		// A zero previous best becomes 999, so it passes no stroke tier.
		int prevScore = _prevBestScore == 0 ? 999 : _prevBestScore;
		int score = usePrevScore ? prevScore : BestScore;
		return GetNumStarsFromScore(score);
	}

	/// <summary>
	/// Counts every tier's stars plus one per star flag, without regard to progress.
	/// </summary>
	public int GetNumStarsPossible()
	{
		int numStars = 0;

		if (GivesStars) {
			StrokeStars.ForEach (delegate(StrokeStarData e) {
				numStars += e.NumStarsRewarded;
			});
		}

		return StarFlags.Count + (GivesStars ? numStars : 0);
	}

	public bool HasScore()
	{
		// True only for a recorded score at most one over par; with par 3, scores 1 to 4 qualify.
		return BestScore > 0 && BestScore <= Par + 1;
	}

	public int GetNumCollectiblesFound()
	{
		int numSet = 0;
		CollectibleFlags.ForEach(flag => { numSet += flag.IsSet ? 1 : 0; });
		return numSet;
	}

	public bool HasAllCollectibles()
	{
		int numSet = 0;
		CollectibleFlags.ForEach(flag => { numSet += flag.IsSet ? 1 : 0; });
		// An empty list yields false, because numSet must be positive.
		return numSet > 0 && numSet == CollectibleFlags.Count;
	}

	public void InitData() {
		// Sorts by MaxShots in descending order, so index 0 is the loosest tier and the last index
		// the tightest; for example {4, 8} becomes {8, 4}.
		StrokeStars.Sort ((StrokeStarData left, StrokeStarData right) => {
			if (left.MaxShots < right.MaxShots)
				return 1;
			if (left.MaxShots > right.MaxShots)
				return -1;
			return 0;
		});
		if (StrokeStars.Count > 0)
		{
			StarStrokeRequirement = StrokeStars [StrokeStars.Count-1].MaxShots; 		
			StrokeRequirementForAdventure = StrokeStars[0].MaxShots;
		}
		else
		{
			// With no tiers, both thresholds fall back to 3.
			StarStrokeRequirement = 3;
			StrokeRequirementForAdventure = 3;
		}
	}

	#endregion
}
