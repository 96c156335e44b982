using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// One course (world): its holes in order, its art and lighting, its unlock rules, and the
/// player's best championship score and timed-mode time on it.
/// </summary>
[CreateAssetMenu(menuName = "Course Data")]
public class CourseData : ScriptableObject
{
	/// <summary>
	/// The lighting of a course, a hole or an overworld area: ambient colours, fog, the main and
	/// back lights, the skybox blend and the water reflection settings.
	/// </summary>
	[Serializable]
	public class LightingData
	{
		public Color AmbientLightColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public Color AmbientSkyColor = new Color(0.212f, 0.227f, 0.259f, 1f);
		public Color AmbientEquatorColor = new Color(0.114f, 0.125f, 0.133f, 1f);
		public Color AmbientGroundColor = new Color(0.047f, 0.043f, 0.035f, 1f);

		public bool HasFog;
		public Color FogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
		public float FogStartDist = 0f;
		public float FogEndDist = 300f;
		public float FogDensity = 0.01f;

		[Tooltip("When set, the hole's main and back lights take LightColor and LightIntensity.")]
		public bool Override3dLight;
		public Color LightColor = Color.white;
		public float LightIntensity = 1f;
		public Color BackLightColor = Color.white;
		public float BackLightIntensity = 0.5f;
		[Tooltip("Pitch of the main light, in degrees, in the overworld.")]
		public float OverworldLightPitch = 50f;

		[Tooltip("The far geometry fades into the skybox.")]
		public bool FadeToSkybox;
		public float SkyboxStartDist = 100f;
		[Tooltip("Blend between the skybox's two textures (its _TexBlend).")]
		public float MultiTexBlend;
		[Tooltip("Hole whose sky is used behind this lighting in the menus.")]
		public HoleData HoleForSkybox;

		public bool Bloom = true;
		public bool DepthOfField;

		[Tooltip("Water reflections are redrawn at most every this many frames.")]
		public int MinRenderFrameInterval = 1;
		public float WaterReflectionExtraYOffset;
		[Tooltip("Reflection alpha of the water; below 0 keeps the water material's own.")]
		public float WaterReflectionAlphaOverride = -1f;
		public Color WaterTintColor = Color.white;

		/// <summary>
		/// Puts this lighting on the scene: render settings, the skybox blend, the shared water
		/// reflection and, when Override3dLight is set, the main and back lights.
		/// </summary>
		public void ApplyLighting()
		{
			// ambientLight is the flat colour; the three gradient colours are set after it.
			RenderSettings.ambientLight = AmbientLightColor;
			RenderSettings.ambientSkyColor = AmbientSkyColor;
			RenderSettings.ambientEquatorColor = AmbientEquatorColor;
			RenderSettings.ambientGroundColor = AmbientGroundColor;

			RenderSettings.fog = HasFog;
			RenderSettings.fogColor = FogColor;
			RenderSettings.fogStartDistance = FogStartDist;
			RenderSettings.fogEndDistance = FogEndDist;
			RenderSettings.fogDensity = FogDensity;

			if (RenderSettings.skybox != null)
			{
				RenderSettings.skybox.SetFloat("_TexBlend", MultiTexBlend);
			}

			MirrorReflectionShared.MinRenderFrameInterval = MinRenderFrameInterval;
			MirrorReflectionShared.SharedExtraHeightOffset = WaterReflectionExtraYOffset;

			if (Override3dLight)
			{
				// As MainLightSource and BackLightSource do when they are enabled in a hole.
				if (MainLightSource.Instance != null && MainLightSource.Instance.Light != null)
				{
					MainLightSource.Instance.Light.intensity = LightIntensity;
					MainLightSource.Instance.Light.color = LightColor;
				}
				if (BackLightSource.Instance != null && BackLightSource.Instance.Light != null)
				{
					BackLightSource.Instance.Light.intensity = LightIntensity;
					BackLightSource.Instance.Light.color = LightColor;
				}
			}
		}

		/// <summary>
		/// Reads the scene's current lighting back into this data, the reverse of ApplyLighting.
		/// </summary>
		public void SaveCurrentLighting()
		{
			// Read before the sky colour, because the flat ambient colour shares its value.
			AmbientLightColor = RenderSettings.ambientLight;
			AmbientSkyColor = RenderSettings.ambientSkyColor;
			AmbientEquatorColor = RenderSettings.ambientEquatorColor;
			AmbientGroundColor = RenderSettings.ambientGroundColor;

			HasFog = RenderSettings.fog;
			FogColor = RenderSettings.fogColor;
			FogStartDist = RenderSettings.fogStartDistance;
			FogEndDist = RenderSettings.fogEndDistance;
			FogDensity = RenderSettings.fogDensity;

			Light mainLight = MainLightSource.Instance != null ? MainLightSource.Instance.Light : RenderSettings.sun;
			if (mainLight != null)
			{
				LightColor = mainLight.color;
				LightIntensity = mainLight.intensity;
				OverworldLightPitch = mainLight.transform.eulerAngles.x;
			}
			if (BackLightSource.Instance != null && BackLightSource.Instance.Light != null)
			{
				BackLightColor = BackLightSource.Instance.Light.color;
				BackLightIntensity = BackLightSource.Instance.Light.intensity;
			}

			if (RenderSettings.skybox != null)
			{
				MultiTexBlend = RenderSettings.skybox.GetFloat("_TexBlend");
			}

			MinRenderFrameInterval = MirrorReflectionShared.MinRenderFrameInterval;
			WaterReflectionExtraYOffset = MirrorReflectionShared.SharedExtraHeightOffset;
		}
	}

	/// <summary>
	/// Stars that the championship and the timed mode can each give.
	/// </summary>
	const int NUM_MODE_STARS = 3;

	[Localize(true, 1)]
	public string Name;
	[Localize(true, 1)]
	public string Location;
	[Tooltip("Number of the world, shown before the hole number, as in 2-5.")]
	public int WorldNumber = 1;
	[Tooltip("Scene of the course itself (its map), as opposed to its holes' scenes.")]
	public string Scene;

	public HoleData[] Holes = new HoleData[0];

	[Tooltip("Stars needed in total before the course opens.")]
	public int StarsRequired;
	[Tooltip("Whether the course can be opened in this build at all.")]
	public bool CanPlay = true;
	[Tooltip("Whether the course offers the championship and timed modes.")]
	public bool CanPlayChampionship = true;
	[Tooltip("Hidden courses are left out of the course selector and the unlock announcements.")]
	public bool Hidden;
	[Tooltip("Order of the course in the course selector.")]
	public float DefaultPosition;

	[Tooltip("Timed mode targets, in seconds: gold is the fastest.")]
	public float TargetTimeGold = 180f;
	public float TargetTimeSilver = 240f;
	public float TargetTimeBronze = 300f;

	public string ScoresLeaderboardID;
	public string TimesLeaderboardID;

	public LightingData Lighting = new LightingData();
	public BackgroundAudioData BackgroundAudio;
	[Tooltip("Music volume (0 to 1) while this course is in view in the course selector.")]
	public float CourseSelectorVolume = 1f;
	public AssetReference SkySetupDataRef;

	public Sprite IconSource;
	public Sprite Logo;
	public float LogoHeight = 100f;
	public Sprite TitleWallpaper;
	public float TitleWallpaperHeight = 300f;
	public Sprite TitleBottomBarSprite;
	public Material TitleTopMaterial;
	public Sprite TitleTopSprite;
	public float TitleTopBarHeight = 40f;

	[NonSerialized]
	private int _bestScore;

	[NonSerialized]
	private int _bestTime;

	/// <summary>
	/// Lowest championship total; 0 means the championship has not been finished.
	/// </summary>
	public int BestScore
	{
		get { return _bestScore; }
		set { _bestScore = value; }
	}

	/// <summary>
	/// Fastest timed-mode run, in whole seconds; 0 means no time is recorded.
	/// </summary>
	public int BestTime
	{
		get { return _bestTime; }
		set { _bestTime = value; }
	}

	/// <summary>
	/// Prepares every hole's data (its stroke tiers); called once from GameData.Init.
	/// </summary>
	public void InitData()
	{
		for (int i = 0; i < Holes.Length; i++)
		{
			if (Holes[i] != null)
			{
				Holes[i].InitData();
			}
		}
	}

	public bool IsHidden()
	{
		return Hidden;
	}

	/// <summary>
	/// Position of the hole in Holes, or -1 when it is not in this course.
	/// </summary>
	public int GetIndex(HoleData hole)
	{
		if (hole == null)
		{
			return -1;
		}
		return Array.IndexOf(Holes, hole);
	}

	/// <summary>
	/// Championship holes are the existing, non-secret ones.
	/// </summary>
	static bool IsChampionshipHole(HoleData hole)
	{
		return hole != null && hole.Exists && !hole.IsSecret;
	}

	public int GetNumChampionshipHoles()
	{
		int count = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (IsChampionshipHole(Holes[i]))
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Sum of the pars of the championship holes.
	/// </summary>
	int GetChampionshipPar()
	{
		int par = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (IsChampionshipHole(Holes[i]))
			{
				par += Holes[i].Par;
			}
		}
		return par;
	}

	/// <summary>
	/// The championship opens once every championship hole has a best score.
	/// </summary>
	public bool IsChampionshipUnlocked()
	{
		bool any = false;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (IsChampionshipHole(Holes[i]))
			{
				any = true;
				if (Holes[i].BestScore == 0)
				{
					return false;
				}
			}
		}
		return any;
	}

	/// <summary>
	/// Stars of the best championship total, as the end screen gives them: under par 3, par 2,
	/// one over 1, otherwise (or never finished) 0.
	/// </summary>
	public int GetNumChampionshipStars()
	{
		if (BestScore <= 0)
		{
			return 0;
		}
		int par = GetChampionshipPar();
		if (BestScore < par)
		{
			return 3;
		}
		if (BestScore == par)
		{
			return 2;
		}
		return BestScore <= par + 1 ? 1 : 0;
	}

	/// <summary>
	/// Stars of the best timed run: within gold 3, silver 2, bronze 1, otherwise (or none) 0.
	/// </summary>
	public int GetNumTimedModeStars()
	{
		if (BestTime <= 0)
		{
			return 0;
		}
		if (BestTime <= TargetTimeGold)
		{
			return 3;
		}
		if (BestTime <= TargetTimeSilver)
		{
			return 2;
		}
		return BestTime <= TargetTimeBronze ? 1 : 0;
	}

	/// <summary>
	/// Stars earned on the holes themselves (stroke tiers and star flags).
	/// </summary>
	public int GetNumFreePlayStars()
	{
		int stars = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (Holes[i] != null && Holes[i].Exists)
			{
				stars += Holes[i].GetNumStars();
			}
		}
		return stars;
	}

	public int GetPossibleFreePlayStars()
	{
		int stars = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (Holes[i] != null && Holes[i].Exists)
			{
				stars += Holes[i].GetNumStarsPossible();
			}
		}
		return stars;
	}

	/// <summary>
	/// Every star of the course: the holes' stars plus, where the course has them, the
	/// championship and timed-mode stars.
	/// </summary>
	public int GetNumStarsInCourse()
	{
		int stars = GetNumFreePlayStars();
		if (CanPlayChampionship)
		{
			stars += GetNumChampionshipStars() + GetNumTimedModeStars();
		}
		return stars;
	}

	public int GetNumStarsPossibleInCourse()
	{
		int stars = GetPossibleFreePlayStars();
		if (CanPlayChampionship)
		{
			stars += NUM_MODE_STARS * 2;
		}
		return stars;
	}

	public int GetNumCollectibles()
	{
		int count = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (Holes[i] != null)
			{
				count += Holes[i].GetNumCollectiblesFound();
			}
		}
		return count;
	}

	public int GetNumCollectiblesPossible()
	{
		int count = 0;
		for (int i = 0; i < Holes.Length; i++)
		{
			if (Holes[i] != null)
			{
				count += Holes[i].CollectibleFlags.Count;
			}
		}
		return count;
	}

	/// <summary>
	/// True when the hole stays locked because the hole before it (the previous existing,
	/// non-secret one) is not completed. Secret holes are locked by their own flag instead.
	/// </summary>
	public bool HoleRequiresPreviousHolesCompleted(HoleData hole)
	{
		if (hole == null || hole.IsSecret || GameData.HasUnlockedAllByCheat)
		{
			return false;
		}
		int index = GetIndex(hole);
		if (index < 0)
		{
			return false;
		}
		HoleData prev = null;
		for (int i = index - 1; i >= 0; i--)
		{
			if (IsChampionshipHole(Holes[i]))
			{
				prev = Holes[i];
				break;
			}
		}
		return !hole.CanPlayLevel(prev);
	}

	/// <summary>
	/// The hole's localised name, or "Hole n" when it has none.
	/// </summary>
	public string GetNameForHole(HoleData hole)
	{
		if (hole == null)
		{
			return "";
		}
		string name = string.IsNullOrEmpty(hole.Name) ? null : Localization.Get(hole.Name);
		if (string.IsNullOrEmpty(name))
		{
			name = string.Format(Localization.Get("LOC_Game_HoleNumber") ?? "Hole {0}", GetIndex(hole) + 1);
		}
		return name;
	}

	/// <summary>
	/// The hole's name led by its world and hole numbers, as in "2-5 Name". Secret holes and holes
	/// of another course get no numbers.
	/// </summary>
	public string GetNameForHoleWithNumbers(HoleData hole, int worldNumber)
	{
		string name = GetNameForHole(hole);
		int index = GetIndex(hole);
		if (index < 0 || hole.IsSecret)
		{
			return name;
		}
		// Numbered among the course's non-secret holes, so a secret hole leaves no gap.
		int number = 0;
		for (int i = 0; i <= index; i++)
		{
			if (IsChampionshipHole(Holes[i]) || Holes[i] == hole)
			{
				number++;
			}
		}
		return string.Format("{0}-{1} {2}", worldNumber, number, name);
	}
}
