/*
 * Runs a sideways-scrolling course picker by sliding this transform along x between "rest points",
 * one for each selectable terrain. WaitForTerrains waits until terrains finish, collects and sorts
 * the points, picks a starting point and sets up lighting, then sets FinishedSetUp so Update
 * starts reading input. Drags, flings, stick presses and dot-menu picks all run the UpdateTouch
 * coroutine, which moves the transform and snaps it onto a point. UpdateClosestSelector and
 * UpdateLighting blend RenderSettings fog, ambient and light toward the nearest course's lighting.
 * MoveCameraBetweenMainMenu blends the shared camera between the splash anchor and this transform,
 * and ClickOnTerrain and RestoreControl bracket a zoom onto a chosen course.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DarkTonic.MasterAudio;
using UnityEngine.PostProcessing;
using Peltelix.Core;

public class MenuCamera : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy only when it still points at this instance.
	/// </summary>
	private static MenuCamera _instance;
	public static MenuCamera Instance { get { return _instance; } }

	/// <summary>
	/// Static, so it keeps its value across scene loads. While true, Update hides every active
	/// terrain each frame and ignores picker input.
	/// </summary>
	public static bool InMainMenu = true;
	/// <summary>
	/// True only while MoveCameraBetweenMainMenu runs. Update then just refreshes terrain
	/// visibility and skips input.
	/// </summary>
	public static bool BlendingBetweenMainMenu = false;
	/// <summary>
	/// World units moved per full screen width of drag. At 15, dragging across half the screen
	/// moves 7.5 units.
	/// </summary>
	public float MoveScalar = 15f;
	/// <summary>
	/// Rest points farther than this in x from this transform have their GameObject deactivated by
	/// UpdateClosestItem.
	/// </summary>
	public float DistFromCameraToTurnOffTerrains = 25f;
	/// <summary>
	/// Subtracted from the midpoint of each terrain's bounds when its rest x is computed.
	/// </summary>
	public float HoleRestOffset = 0.25f;
	[DarkTonic.MasterAudio.SoundGroupAttribute]
	public string SelectHoleSound;

	/// <summary>
	/// One stop along the x axis for each selectable terrain. Only x is compared; y and z are
	/// copied from this transform.
	/// </summary>
	public class RestData
	{
		public Vector3 Pos;
		public Transform Trans;
		public BlockyTerrain Terrain;
		public ScriptableObject TargetData;
		public MirrorReflection Mirror;

		/// <summary>
		/// The closest-point searches and the terrain toggling loops pass over entries where this
		/// is false.
		/// </summary>
		public bool Active = true;
		public RestData(Vector3 pos, Transform trans)
		{
			Pos = pos;
			Trans = trans;
			// Can be null when the transform has no BlockyTerrain, so every grass call checks it
			// first.
			Terrain = trans.GetComponent<BlockyTerrain>();
		}
	};
	/// <summary>
	/// Recomputed by every UpdateClosestItem call. The confirm button and the tap test in
	/// UpdateTouch both use it.
	/// </summary>
	private RestData _closestItem;
	/// <summary>
	/// Handle to the one running UpdateTouch. It is stopped before a new one starts so two never
	/// move the transform at once, and UpdateTouch nulls it when it ends.
	/// </summary>
	private Coroutine _scrollCouroutine;
	/// <summary>
	/// Sorted ascending by Pos.x once setup ends, so index order is left to right.
	/// _closestRestDataIndex, _focusRestPointIdx and SelectRestDataItem all index into this order.
	/// </summary>
	private List<RestData> _restPoints = new List<RestData>();
	public List<RestData> RestPoints { get { return _restPoints; } }
	/// <summary>
	/// Set when MapSelectorUI.SelectCourse accepts a click and cleared by RestoreControl. While
	/// set, input is ignored and the focus zoom eases in.
	/// </summary>
	private bool _waitingForUIDismiss;

	/// <summary>
	/// -1 means no focus zoom. ClickOnTerrain sets it, and Update resets it once _focusLerp has
	/// eased back to 0.
	/// </summary>
	private int _focusRestPointIdx = -1;
	private int _closestRestDataIndex = -1;
	/// <summary>
	/// Position at click time. The focus zoom's x eases from here, so zooming out returns to it.
	/// </summary>
	private Vector3 _cameraFocusStartPos;
	/// <summary>
	/// 0 to 1, moved 2 per second, so a full zoom in or out takes 0.5 s.
	/// </summary>
	private float _focusLerp;
	public float FocusLerp { get { return _focusLerp; } }
	/// <summary>
	/// Base position and rotation captured at the end of setup. The focus zoom eases y, z and
	/// rotation x away from these.
	/// </summary>
	private Vector3 _cameraOffset;
	private Vector3 _cameraRot;
	public Vector3 FocusCameraOffset;
	public Vector3 FocusCameraRot;
	public Vector3 FocusCameraOffsetPortrait;
	public Vector3 FocusCameraRotPortrait;
	/// <summary>
	/// The point UpdateTouch last committed to. Stick steps measure from it rather than from the
	/// moving position, so each press advances exactly one point.
	/// </summary>
	private RestData _currentTarget;
	private float _lastSwipeTime;
	private float _lastSwipeStartTime;
	private bool _loadingScene;
	/// <summary>
	/// Handed from SelectRestDataItem to the next UpdateTouch, which copies and nulls it on its
	/// first frame.
	/// </summary>
	private RestData _forcedTarget;
	private SceneSelection _closestSelector;
	public SceneSelection CurrentSelector { get; set; }
	private CourseData.LightingData _currentLighting;
	/// <summary>
	/// Snapshot of lighting at the start of a blend. _targetLighting is the lighting being blended
	/// toward.
	/// </summary>
	private CourseData.LightingData _oldLighting;
	private CourseData.LightingData _targetLighting;

	/// <summary>
	/// 1 means the lighting blend is finished. UpdateLighting advances it by 2.5 per second, about
	/// 0.4 s for a full blend. Setting 0.99 makes the next UpdateLighting call apply the target
	/// again.
	/// </summary>
	private float _lightingLerp = 1f;
	private Light _sceneLight;
	/// <summary>
	/// Axis value when the current UpdateTouch started. Update compares its magnitude against the
	/// live axis to decide whether to restart the scroll.
	/// </summary>
	private float _currentScrollDir;
	public Light CourseSelectorLight;
	public float StartFogDist = 25f;
	public float EndFogDist = 50f;
	/// <summary>
	/// Skybox material edited during blends. Its original _Fade is cached once and written back in
	/// OnDisable.
	/// </summary>
	private Material _skyboxMat;
	private float _startSkyFade;
	/// <summary>
	/// True when the horizontal axis magnitude is under 0.4. Recomputed at the top of every Update.
	/// </summary>
	private bool _releasedStick;

	private Camera _camera;
	public Camera Camera { get { return _camera; } }
	public bool FinishedSetUp { get; private set; }

	private SplashCamera _splashCamera;
    /// <summary>
    /// Invoked once at the end of each MoveCameraBetweenMainMenu run.
    /// </summary>
    public static System.Action OnFinishedMainMenuBlend;

	private PostProcessingBehaviour _postProcessing;
	private AmplifyOcclusionEffect _ambientOcclusion;

	void Awake()
	{
		_instance = this;

		// When a SplashCamera exists, its camera serves both the splash screen and this picker;
		// otherwise this object's own camera is used.
		_splashCamera = FindObjectOfType<SplashCamera>();
		QualitySettingData.OnSettingChanged += OnQualitySettingChanged;
		_camera = _splashCamera != null ? _splashCamera.Camera : GetComponent<Camera>();
		// These lookups must run before the OnQualitySettingChanged call below, which uses both
		// components.
		_postProcessing = _camera.GetComponent<PostProcessingBehaviour>();
		_ambientOcclusion = _camera.GetComponent<AmplifyOcclusionEffect>();
		// Applied once here so the current quality takes effect without waiting for a change
		// event.
		OnQualitySettingChanged(QualitySettingData.CurrentQuality.QualityName, QualitySettingData.CurrentQuality);

		// Fog in the post-processing profile is turned off, and UpdateLighting sets fog through
		// RenderSettings instead.
		_postProcessing.profile.fog.enabled = false;

		// Setup runs in a coroutine. FinishedSetUp stays false until it completes, so Update does
		// nothing until then.
		StartCoroutine(WaitForTerrains());
	}

	void OnDisable()
	{
		if (_skyboxMat != null)
		{
			_skyboxMat.SetFloat("_Fade", _startSkyFade);
		}
	}

	IEnumerator WaitForTerrains()
	{
		// Waits one frame, then until no BlockyTerrain reports waiting, before any terrain bounds
		// are read.
		yield return null;
		while (BlockyTerrain.NumTerrainsWaiting > 0)
		{
			yield return null;
		}

		BlockyTerrain[] terrains = FindObjectsOfType<BlockyTerrain>();

		SceneSelection nearestToFocus = null;
		SceneSelection nearestToMe = null;
		float nearestToFocusDistSq = float.MaxValue;
		Vector3 currentPos = transform.position;
		float startX = currentPos.x;
		for (int i = 0; i < terrains.Length; i++)
		{
			var terrain = terrains[i];

			SceneSelection selector = terrain.GetComponent<SceneSelection>();
			// Terrains without a selector, hidden courses, holes that do not exist and unfound
			// secret holes not shown when hidden get no rest point at all.
			if (selector != null && selector.Course != null && selector.Course.IsHidden())
            {
				continue;
            }
			if (selector == null)
			{
				continue;
			}
			if (selector != null && selector.Hole != null && !selector.Hole.Exists)
			{
				continue;
			}
			if(selector != null && selector.Hole != null && selector.Hole.IsSecret && !selector.Hole.SecretFound && !selector.Hole.IsVisibleWhenHidden)
            {
				continue;
            }

			TerrainBlock [] blocks = terrain.GetComponentsInChildren<TerrainBlock>();
			
			// Rest x is the midpoint of xMin+1 and xMax+1, less HoleRestOffset. For bounds 10 to
			// 20: x=11, x2=21, midpoint 16, rest x 15.75.
			var x = terrain.GetBounds().xMin+1;
			var x2 = terrain.GetBounds().xMax+1;

			var pos = transform.position;
			pos.x = Mathf.Lerp(x, x2, 0.5f);
			pos.x -= HoleRestOffset;
			RestData data = new RestData(pos, terrain.transform);
			_restPoints.Add(data);

			if (selector != null)
			{
				// When returning from play, the selector matching the last hole or course becomes
				// the start. From then on, the nearest-distance search below stops updating.
				if (GameScene.LastHole != null || GameScene.LastCourse != null)
				{
					if ((selector.Hole != null && selector.Hole == GameScene.LastHole) || 
                        (selector.Course != null && selector.Course == GameScene.LastCourse))
					{
						nearestToFocus = selector;
						startX = pos.x;
						currentPos.x = pos.x;
					}
				}
				// Until a match is found, this tracks the selector whose own transform x is
				// nearest to this transform's starting x. A later match still overrides startX.
				if (nearestToFocus == null)
				{
					float distSq = MathHelper.Square(selector.transform.position.x - currentPos.x);
					if (distSq < nearestToFocusDistSq)
					{
						nearestToFocusDistSq = distSq;
						nearestToMe = selector;
						startX = pos.x;
					}
				}

				// A course takes precedence over a hole as the point's TargetData.
				if (selector.Course != null)
				{
					data.TargetData = selector.Course;
				}
				else if (selector.Hole != null)
				{
					data.TargetData = selector.Hole;
				}

				data.Mirror = selector.transform.GetComponentInChildren<MirrorReflection>();
			}
		}
		// With no last-played match, the nearest selector is used. Both stay null if no terrain
		// passed the filters.
		if (nearestToFocus == null)
		{
			nearestToFocus = nearestToMe;
		}

		// Sorting happens after the loop, so indices only become meaningful here.
		_restPoints.Sort(delegate (RestData a, RestData b)
		{
			return a.Pos.x.CompareTo(b.Pos.x);
		});
		
		_sceneLight = CourseSelectorLight;
		// Without an assigned light, the last directional light found in the scene is used.
		if (_sceneLight == null)
		{
			Light[] lights = FindObjectsOfType<Light>();
			for (int i = 0; i < lights.Length; i++)
			{
				if (lights[i].type == LightType.Directional)
				{
					_sceneLight = lights[i];
				}
			}
		}

		// With no rest points, this transform keeps its position and no start selector is set.
		if (nearestToFocus != null)
		{
			_closestSelector = nearestToFocus;

			currentPos.x = startX;
			transform.position = currentPos;

			// Coming back from a single player course skips the title screen. Split screen and
			// pass and play still return to it, as does a menu that GameUI opened on its title.
			if (GameScene.LastCourse != null && !GameScene.IsSplitScreen && !GameScene.InPassAndPlay && GameUI.Instance.MapSelectorUI != null)
			{
				InMainMenu = false;
			}

			// The picker is shown straight away: the camera is parented to this transform and
			// snapped onto it, with no blend.
			if (!InMainMenu)
			{
				StartSoundsForSelector(nearestToFocus);

				// move camera because we're not in the main menu
				_camera.transform.SetParent(transform);
				_camera.transform.position = transform.position;
				_camera.transform.rotation = transform.rotation;
				BlendingBetweenMainMenu = false;

				GameUI.Instance.MapSelectorUI.EnterCourseSelector(false);
			}
			// Records the start selector and sets up _oldLighting and _targetLighting for it.
			UpdateClosestSelector();
		}
		if (InMainMenu)
		{
			// One UpdateLighting step from 0.99 is enough to land the splash terrain's lighting in
			// a normal frame.
			_lightingLerp = 0.99f;

			// Read before _targetLighting is replaced. The previous target's fog colour becomes
			// the skybox fade colour.
			Color oldFogColor = _targetLighting.FogColor;
			_targetLighting = _splashCamera.CurrentTerrain.Lighting;
			GameScene.Instance.StartSoundsForHole(_splashCamera.CurrentTerrain.BackgroundAudio);
			UpdateLighting();
			// The picker's light is switched off and the splash terrain's light is set to full
			// intensity.
			_sceneLight.intensity = 0f;
			_splashCamera.TerrainLight.intensity = _splashCamera.CurrentTerrain.Lighting.LightIntensity;
			if (_splashCamera.CurrentTerrain.Lighting.HoleForSkybox != null)
			{
				GameScene.Instance.ApplySkyForHole(_splashCamera.CurrentTerrain.Lighting.HoleForSkybox);
				if (RenderSettings.skybox != null)
				{
					// The original _Fade is cached only the first time, so OnDisable restores the
					// pre-menu value rather than a faded one.
					if (_skyboxMat == null)
					{
						_skyboxMat = RenderSettings.skybox;
						_startSkyFade = _skyboxMat.GetFloat("_Fade");
					}
					_skyboxMat.SetFloat("_Fade", 0f);
					if (_skyboxMat != null)
					{
						_skyboxMat.SetColor("_FadeColor", oldFogColor);
					}
				}
			}
			// Refreshes environment lighting so it picks up the new ambient and sky settings.
			DynamicGI.UpdateEnvironment();
		}

		// Captured after the position is final, as the base for the focus zoom's y, z and
		// rotation.
		_cameraOffset = transform.position;
		_cameraRot = transform.eulerAngles;
		FinishedSetUp = true;

		if (GameUI.Instance.MapSelectorUI != null)
		{
			// Runs after rest points exist and are sorted.
			GameUI.Instance.MapSelectorUI.FinalizeUI();
		}
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}

		QualitySettingData.OnSettingChanged -= OnQualitySettingChanged;
	}

	private void OnQualitySettingChanged(string newSetting, QualitySettingData.QualityInfo info)
	{
		// Motion blur and bloom are forced off at every quality level; only SSAO follows the
		// setting.
		_postProcessing.profile.motionBlur.enabled = false;
		_ambientOcclusion.enabled = info.EnableSSAO;
		_postProcessing.profile.bloom.enabled = false;
	}

	private void StartSoundsForSelector(SceneSelection selector)
	{
		if (selector != null)
		{
			// A hole plays its audio at music volume 1. A course uses its CourseSelectorVolume. A
			// selector with neither stops the background sounds at volume 1.
			if (selector.Hole != null)
			{
				GameScene.Instance.SetMusicVolumeOverride(1f);
				GameScene.Instance.StartSoundsForHole(selector.Hole.BackgroundAudio);
			}
			else if (selector.Course != null)
			{
				GameScene.Instance.SetMusicVolumeOverride(selector.Course.CourseSelectorVolume);
				GameScene.Instance.StartSoundsForHole(selector.Course.BackgroundAudio);
			}
			else
			{
				GameScene.Instance.SetMusicVolumeOverride(1f);
				GameScene.Instance.StartSoundsForHole(null);
			}
		}
	}

	void Update()
	{
		if (!FinishedSetUp)
		{
			return;
		}
		
		float dir = InputHelper.GetHorizAxis();
		// Used together with the 0.707 push threshold below: the stick must be pushed past 0.707
		// to step, and below 0.4 counts as released.
		_releasedStick = Mathf.Abs(dir) < 0.4f;

		if (BlendingBetweenMainMenu)
		{
			// During a menu blend, only terrain visibility is updated, and only once every terrain
			// is ready.
			if (BlockyTerrain.NumTerrainsWaiting == 0)
			{
				UpdateClosestItem();
			}
			return;
		}

		if (InMainMenu)
		{
			if (BlockyTerrain.NumTerrainsWaiting == 0)
			{
				// While on the title screen, each active terrain is hidden every frame. Grass is
				// hidden first, while its object is still active.
				for (int i = 0; i < _restPoints.Count; i++)
				{
					if (_restPoints[i].Active)
					{
						if (_restPoints[i].Terrain != null && _restPoints[i].Terrain.gameObject.activeSelf)
						{
							_restPoints[i].Terrain.SetGrassVisibility(false);
						}
						_restPoints[i].Trans.gameObject.SetActive(false);
					}
				}
			}
			return;
		}
		
		if (GameUI.Instance.MapSelectorUI != null)
		{
			// update which is active
			if (_closestSelector == null)
			{
				GameUI.Instance.MapSelectorUI.SetSelectedDotMenuItem(-1);
			}
			else
			{
				GameUI.Instance.MapSelectorUI.SetSelectedDotMenuItem(_closestRestDataIndex);
			}
		}

		// Picker input is read only when no course is focused and the map UI allows it.
		if (!_waitingForUIDismiss && GameUI.Instance.MapSelectorUI.CanShowMapUI())
		{
			// A press not over UI restarts UpdateTouch. With the axis at rest, it tracks the drag
			// until release.
			if (Input.GetMouseButtonDown(0) && !_waitingForUIDismiss && !View.IsPointerOverAnyUI())
			{
				if (_scrollCouroutine != null)
				{
					StopCoroutine(_scrollCouroutine);
				}
				_scrollCouroutine = StartCoroutine(UpdateTouch(false));
			}
			else if (Mathf.Abs(dir) > 0.707f)
			{
				// While a scroll runs, _lastSwipeTime is refreshed each frame, so timeSinceSwipe
				// is 0 until the scroll ends.
				if (_scrollCouroutine != null)
				{
					_lastSwipeTime = Time.time;
				}
				float timeSinceSwipe = Time.time - _lastSwipeTime;
				float timeSinceStartSwipe = Time.time - _lastSwipeStartTime;
				// With no scroll running, a new step needs more than 0.1 s since the last one
				// ended. A running scroll is replaced only after 0.1 s, and only if the axis
				// magnitude differs from the one it started with.
				if (((_scrollCouroutine == null && timeSinceSwipe > 0.1f) || _releasedStick)
					|| (_scrollCouroutine != null && timeSinceStartSwipe > 0.1f && Mathf.Abs(_currentScrollDir) != Mathf.Abs(dir)))
				{
					_lastSwipeTime = _lastSwipeStartTime = Time.time;
					if (_scrollCouroutine != null)
					{
						StopCoroutine(_scrollCouroutine);
					}
					// A step starting within 0.2 s of the previous one, as when the stick is held,
					// gets the short 0.2 s glide instead of 0.6 s.
					_scrollCouroutine = StartCoroutine(UpdateTouch(timeSinceSwipe < 0.2f && !_releasedStick));
					_releasedStick = false;
				}
			}
			else if (InputHelper.PressedConfirmButton() && GameUI.Instance.MapSelectorUI.CanClickOnTerrain())
			{
				ClickOnClosestTerrain();
			}
		}

		// up camera
		if (_focusRestPointIdx != -1)
		{
			// The zoom eases x from the click position to the point's x plus the focus offset. The
			// offset's y and z are used as absolute targets. Once eased back to 0, the zoom ends
			// and this transform sits where it was clicked.
			float editX = _restPoints[_focusRestPointIdx].Pos.x;
			if (_waitingForUIDismiss)
			{
				_focusLerp = Mathf.MoveTowards(_focusLerp, 1f, Time.deltaTime*2f);
			}
			else
			{
				_focusLerp = Mathf.MoveTowards(_focusLerp, 0f, Time.deltaTime*2f);
			}
			Vector3 newPos = this.transform.position;
			Vector3 newRot = this.transform.eulerAngles;
			newPos.x = iTween.FloatInterp(_cameraFocusStartPos.x, editX + FocusCameraOffset.x, _focusLerp, iTween.EaseType.easeInOutCubic);
			newPos.y = iTween.FloatInterp(_cameraOffset.y, FocusCameraOffset.y, _focusLerp, iTween.EaseType.easeInOutCubic);
			newPos.z = iTween.FloatInterp(_cameraOffset.z, FocusCameraOffset.z, _focusLerp, iTween.EaseType.easeInOutCubic);
			newRot.x = iTween.FloatInterp(_cameraRot.x, FocusCameraRot.x, _focusLerp, iTween.EaseType.easeInOutCubic);
			this.transform.position = newPos;
			this.transform.eulerAngles = newRot;
			if (_focusLerp == 0f)
			{
				_focusRestPointIdx = -1;
			}
		}
		
		// Runs after any movement this frame, so closest-item and visibility match the final
		// position.
		UpdateClosestItem();
	}

	public IEnumerator MoveCameraBetweenMainMenu(bool doBlend)
	{
		// Blend length in real time: 0.7 s.
		RealTimer timer = new RealTimer(0.7f);

		// blend to splash menu
		Transform splashMenuAnchor = _splashCamera.CameraHolder.transform;
		Transform courseMenuAnchor = transform;

		// Callers set InMainMenu before starting this, and it decides the direction. p runs 0 to 1
		// toward the splash anchor, or 1 to 0 back to this transform.
		bool wantsSplash = InMainMenu;

		float startLerp = wantsSplash ? 0 : 1;
		float endLerp = 1f - startLerp;

		// Unparented so the camera can move between the two anchors freely.
		_camera.transform.SetParent(null);
		BlendingBetweenMainMenu = true;

		if (InMainMenu)
		{
			_targetLighting = _splashCamera.CurrentTerrain.Lighting;
			// _targetLighting refers to the terrain's LightingData object, so this also writes
			// SkyboxStartDist into that object: 1 with FadeToSkybox, else 100.
			_targetLighting.SkyboxStartDist = _targetLighting.FadeToSkybox? 1 : 100;

			GameScene.Instance.SetMusicVolumeOverride(1f);
			GameScene.Instance.StartSoundsForHole(_splashCamera.CurrentTerrain.BackgroundAudio);
		}
		else if (_closestSelector != null && _closestSelector.Course != null)
		{
			_targetLighting = _closestSelector.Course.Lighting;

			GameScene.Instance.SetMusicVolumeOverride(_closestSelector.Course.CourseSelectorVolume);
			GameScene.Instance.StartSoundsForHole(_closestSelector.Course.BackgroundAudio);
		}
		// The current render state becomes the blend's start values.
		if (_oldLighting == null)
		{
			_oldLighting = new CourseData.LightingData();
		}
		_oldLighting.AmbientLightColor = RenderSettings.ambientLight;
		_oldLighting.AmbientEquatorColor = RenderSettings.ambientEquatorColor;
		_oldLighting.AmbientGroundColor = RenderSettings.ambientGroundColor;
		_oldLighting.AmbientSkyColor = RenderSettings.ambientSkyColor;
		_oldLighting.FogColor = RenderSettings.fogColor;
		_oldLighting.FogStartDist = RenderSettings.fogStartDistance;
		_oldLighting.FogEndDist = RenderSettings.fogEndDistance;
		_oldLighting.FogDensity = RenderSettings.fogDensity;
		_oldLighting.LightIntensity = _sceneLight.intensity;
		_oldLighting.LightColor = _sceneLight.color;
		_oldLighting.SkyboxStartDist = _splashCamera.SkyboxFog.startDistance;

		_lightingLerp = 0f;

		if (_skyboxMat == null && _splashCamera.CurrentTerrain.Lighting.HoleForSkybox != null)
		{
			GameScene.Instance.ApplySkyForHole(_splashCamera.CurrentTerrain.Lighting.HoleForSkybox);
			_skyboxMat = RenderSettings.skybox;
			_startSkyFade = _skyboxMat.GetFloat("_Fade");
		}

		// Without a blend, the camera snaps to this transform, lighting completes at once, and the
		// fade and light jump to their end values.
		if (!doBlend)
		{
			_camera.transform.position = courseMenuAnchor.position;
			_camera.transform.rotation = courseMenuAnchor.rotation;
			_splashCamera.TerrainLight.intensity = 0f;
			UpdateLighting(1f);
			if (_skyboxMat != null)
			{
				_skyboxMat.SetFloat("_Fade", 1f - endLerp);
			}
			_sceneLight.intensity = 1f - endLerp;			
		}
		else
		{
			while (!timer.Expired)
			{
				yield return null;
				// p is eased, while UpdateLighting receives the raw elapsed fraction.
				float p = iTween.FloatInterp(startLerp, endLerp, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
				_camera.transform.position = Vector3.Lerp(courseMenuAnchor.position, splashMenuAnchor.position, p);
				_camera.transform.rotation = Quaternion.Lerp(courseMenuAnchor.rotation, splashMenuAnchor.rotation, p);
				// The splash light fades in with p while this picker's light and skybox _Fade fade
				// out, and the reverse when p falls.
				_splashCamera.TerrainLight.intensity = p * _splashCamera.CurrentTerrain.Lighting.LightIntensity;
				UpdateLighting(timer.ElapsedFraction);
				if (_skyboxMat != null)
				{
					_skyboxMat.SetFloat("_Fade", 1f - p);
				}
				_sceneLight.intensity = 1f - p;
			}			
		}

		// The camera is reparented to whichever anchor it ended on, so later moves of that anchor
		// carry it along.
		_camera.transform.SetParent(wantsSplash ? _splashCamera.transform : transform);
		BlendingBetweenMainMenu = false;

        OnFinishedMainMenuBlend?.Invoke();
	}

	public void SelectRestDataItem(int index)
	{
		// A negative index is ignored. Otherwise the point becomes the forced target of a fresh
		// UpdateTouch.
		if (index > -1)
		{
			_forcedTarget = _restPoints[index];
			if (_scrollCouroutine != null)
			{
				StopCoroutine(_scrollCouroutine);
			}
			_scrollCouroutine = StartCoroutine(UpdateTouch(false));
		}
	}

	private void UpdateClosestItem()
	{
		// Picks the active point with the smallest absolute x distance. On ties, the earlier,
		// leftmost one wins. It stays null if none is active.
		float maxDist = float.MaxValue;
		float camX = transform.position.x;
		_closestItem = null;
		for (int i = 0; i < _restPoints.Count; i++)
		{
			if (_restPoints[i].Active)
			{
				float dist = Mathf.Abs(_restPoints[i].Pos.x - camX);
				if (dist < maxDist)
				{
					maxDist = dist;
					_closestItem = _restPoints[i];
				}
			}
		}

		if (BlockyTerrain.NumTerrainsWaiting == 0)
		{
			for (int i = 0; i < _restPoints.Count; i++)
			{
				if (_restPoints[i].Active)
				{
					// Example: at camera x 0 with the default 25, a point at 24 is kept active and
					// one at 26 is switched off.
					bool wantActive = Mathf.Abs(_restPoints[i].Pos.x - camX) < DistFromCameraToTurnOffTerrains;
					if (wantActive != _restPoints[i].Trans.gameObject.activeSelf)
					{
						// Grass is hidden before the object is deactivated and shown after it is
						// reactivated.
						if (!wantActive)
						{
							if (_restPoints[i].Terrain != null)
							{
								_restPoints[i].Terrain.SetGrassVisibility(false);
							}
						}
						_restPoints[i].Trans.gameObject.SetActive(wantActive);
						if (wantActive)
						{
							if (_restPoints[i].Terrain != null)
							{
								_restPoints[i].Terrain.SetGrassVisibility(true);
							}
						}
					}
				}
			}
		}
	}

	private void ClickOnClosestTerrain()
	{
		if(_closestItem != null)
		{
			ClickOnTerrain(_closestItem.Trans);
		}
	}

	public bool ClickOnTerrain(Transform terrainTransform)
	{
		if (terrainTransform == null)
		{
			return false;
		}

		// The selector is looked up on the root of the given transform. Only selectors with a
		// Course respond; holes return false.
		SceneSelection selector = terrainTransform.root.GetComponent<SceneSelection>();
		if (selector != null && selector.Course != null)
		{
			// Set before the unlock check, so a locked course still becomes CurrentSelector.
			CurrentSelector = selector;
			// Unlocks when the star total reaches StarsRequired, or when everything is unlocked by
			// cheat.
			if (GameData.HasUnlockedAllByCheat || (GameScene.Instance.GameData.GetNumStars() >= selector.Course.StarsRequired))
			{
				for (int i = 0; i < _restPoints.Count; i++)
				{
					if (_restPoints[i].Active)
					{
						if (_restPoints[i].Trans == selector.transform)
						{
							_cameraFocusStartPos = this.transform.position;
							_focusRestPointIdx = i;
						}
					}
				}

				// Input stays blocked only if the UI accepts the selection. RestoreControl clears
				// the block later.
				if (GameUI.Instance.MapSelectorUI.SelectCourse(selector.Course))
				{
					_waitingForUIDismiss = true;
				}

				if (_scrollCouroutine != null)
				{
					StopCoroutine(_scrollCouroutine);
				}
				// Returns true once unlocked, even if no active point matched and no zoom began.
				return true;
			}
		}
		return false;
	}

	IEnumerator UpdateTouch(bool repeat)
	{
		Vector3 velocity = Vector3.zero;
		Vector3 lastScreenPos = Input.mousePosition;

		float screenDistanceMoved = 0;
		Vector3 screenPos = lastScreenPos;
		float forcedDir = InputHelper.GetHorizAxis();
		_currentScrollDir = forcedDir;

		// The forced target is taken and cleared at once, so each pick drives exactly one scroll.
		RestData forcedTarget = _forcedTarget;
		_forcedTarget = null;
		if (_loadingScene)
		{
			yield break;
		}
		// Drag mode runs only when the axis is at rest and no point was forced.
		if (forcedDir == 0f && forcedTarget == null)
		{
			float timeAtZero = 0f;
			while (Input.GetMouseButton(0))
			{
				screenPos = Input.mousePosition;
				// Dragging left (screen x falling) moves this transform right. Example: a
				// 100-pixel move on a 1000-pixel screen moves 1.5 units at MoveScalar 15.
				float scrollDelta = MoveScalar * ((lastScreenPos.x - screenPos.x) / Screen.width);
				transform.position += new Vector3(scrollDelta, 0f, 0f);
				UpdateClosestSelector();

				// Velocity keeps the last non-zero drag speed. It is zeroed only after the pointer
				// has been still for more than 0.3 s, so a quick release still flings.
				if (scrollDelta == 0)
				{
					timeAtZero += Time.deltaTime;
					if (timeAtZero > 0.3f)
					{
						velocity.x = 0f;
					}
				}
				else
				{
					timeAtZero = 0f;
					velocity.x = scrollDelta / Time.deltaTime;
				}

				screenDistanceMoved += Mathf.Abs(screenPos.x - lastScreenPos.x) / Screen.width;
				lastScreenPos = screenPos;
				yield return null;
			}

			// A drag covering under 5% of the screen width counts as a tap, and a ray is cast up
			// to 100 units against the listed layers.
			if (screenDistanceMoved < float.Epsilon+0.05f)
			{
				RaycastHit hit;
				int mask = MiscHelper.GetLayerMask("Floor") | MiscHelper.GetLayerMask("Water") | MiscHelper.GetLayerMask("ReflectOnly") |
					MiscHelper.GetLayerMask("Walls") | MiscHelper.GetLayerMask("Default") | MiscHelper.GetLayerMask("WaterEdge");
				if (Physics.Raycast(_camera.ScreenPointToRay(screenPos), out hit, 100f, mask))
				{
					SceneSelection selector = hit.transform.GetComponentInParent<SceneSelection>();
					// Tapping the terrain already centred, or tapping when no point is centred, is
					// treated as a click. Tapping another terrain scrolls to it instead.
					if (_closestItem == null || (selector != null && _closestItem.Trans == selector.transform))
					{
						if (ClickOnTerrain(hit.transform))
						{
							yield break;
						}
					}
					else
					{
						if (selector != null)
						{
							forcedTarget = _restPoints.Find(r => r.Trans == selector.transform);
						}
					}
				}
			}
		}
		if (_loadingScene)
		{
			yield break;
		}

		if (forcedDir != 0f)
		{
			// The stick sets a speed proportional to its push, for example 0.8 gives 24 units per
			// second.
			velocity.x = forcedDir * 30f;
		}
		
		Vector3 pos = transform.position;
		RestData closest = null;
		float minDist = float.MaxValue;
		for (int i = 0; i < _restPoints.Count; i++)
		{
			float dist = MathHelper.Square(_restPoints[i].Pos.x - pos.x);
			if (_restPoints[i].Active && dist < minDist)
			{
				minDist = dist;
				closest = _restPoints[i];
			}
		}

		float alreadyMotionThreshold = 0.5f;
		// A fling more than 0.5 units from the nearest point retargets to the nearest active point
		// in the direction of travel. If none lies that way, the nearest point is kept.
		if (closest != null && Mathf.Abs(closest.Pos.x - pos.x) > alreadyMotionThreshold && Mathf.Abs(velocity.x) > 0.5f)
		{
			// if it's negative, you want to turn around
			minDist = float.MaxValue;
			for (int i = 0; i < _restPoints.Count; i++)
			{
				if (_restPoints[i].Active && Mathf.Sign(velocity.x) == Mathf.Sign(_restPoints[i].Pos.x - pos.x))
				{
					float dist = MathHelper.Square(_restPoints[i].Pos.x - pos.x); // distance to spot flung towards
					if (dist < minDist)
					{
						minDist = dist;
						closest = _restPoints[i];
					}
				}
			}
		}
		else if (closest != null && forcedDir != 0f)
		{
			// Stick steps search outward from the last committed target. If no point lies beyond
			// it in that direction, for example at either end of the row, the scroll ends where it
			// is.
			if (_currentTarget == null)
			{
				_currentTarget = closest;
			}
			
			// if it's negative, you want to turn around
			minDist = float.MaxValue;
			RestData currentTarget = _currentTarget;
			bool foundTarget = false;
			for (int i = 0; i < _restPoints.Count; i++)
			{
				if (currentTarget != _restPoints[i] && Mathf.Sign(velocity.x) == Mathf.Sign(_restPoints[i].Pos.x - currentTarget.Pos.x))
				{
					float dist = MathHelper.Square(_restPoints[i].Pos.x - currentTarget.Pos.x);
					if (dist < minDist)
					{
						minDist = dist;
						closest = _restPoints[i];
						foundTarget = true;
					}
				}
			}
			if (!foundTarget)
			{
				_scrollCouroutine = null;
				yield break;
			}
		}
		// A forced target, from the dot menu or a tap, overrides whatever the search chose.
		if (forcedTarget != null)
		{
			closest = forcedTarget;
		}

		_currentTarget = closest;

		if (closest.Trans != null)
		{
			SceneSelection selector = closest.Trans.GetComponent<SceneSelection>();
			StartSoundsForSelector(selector);
		}

		bool reversed = false;
		// Speed is capped at 50. Braking at 20 times the speed always stops within 0.05 s; at 40
		// units per second that covers 1 unit.
		velocity.x = Mathf.Sign(velocity.x) * Mathf.Min(50f, Mathf.Abs(velocity.x));
		float decel = Mathf.Abs(velocity.x) * 20f;

		// When moving away from the target faster than 1 unit per second, this transform brakes to
		// a stop first, then glides back linearly instead of eased.
		if (Mathf.Abs(velocity.x) > 1f && Mathf.Sign(closest.Pos.x - pos.x) != Mathf.Sign(velocity.x))
		{
			while (velocity.x != 0f)
			{
				velocity.x = Mathf.MoveTowards(velocity.x, 0f, decel * Time.deltaTime);
				pos.x += velocity.x * Time.deltaTime;
				transform.position = pos;
				UpdateClosestSelector();
				yield return null;
			}
			reversed = true;
		}

		Vector3 targetPos = pos;
		targetPos.x = closest.Pos.x;

		Vector3 startPos = pos;
		// Real-time glide: 0.2 s for a repeated stick step, 0.6 s otherwise.
		RealTimer timer = new RealTimer(repeat? 0.2f : 0.6f);
		while (!timer.Expired)
		{
			pos.x = iTween.FloatInterp(startPos.x, targetPos.x, timer.ElapsedFraction, reversed ? iTween.EaseType.linear : iTween.EaseType.easeInOutCubic);
			transform.position = pos;
			UpdateClosestSelector();
			yield return null;
		}

		// Forces a final lighting step once the glide ends.
		_lightingLerp = 0.99f;
		UpdateClosestSelector();

		_scrollCouroutine = null;
	}

	void UpdateClosestSelector()
	{
		Vector3 pos = transform.position;
		float maxDist = float.MaxValue;
		RestData closest = null;
		// Stays -1 when no point is active, which clears the dot selection in Update.
		_closestRestDataIndex = -1;
		for (int i = 0; i < _restPoints.Count; i++)
		{
			float dist = MathHelper.Square(_restPoints[i].Pos.x - pos.x);
			if (_restPoints[i].Active && dist < maxDist)
			{
				maxDist = dist;
				closest = _restPoints[i];
				_closestRestDataIndex = i;
			}
		}

		if (closest != null && closest.Trans != null)
		{
			SceneSelection selector = closest.Trans.GetComponent<SceneSelection>();

			// Lighting is retargeted only when the closest selector changes, or before any blend
			// start exists.
			if (selector != _closestSelector || _oldLighting == null)
			{
				// Only courses change lighting; holes keep the current target. A new blend starts
				// only if at least one of the five compared fields differs.
				if (selector.Course != null)
				{
					if (_targetLighting == null ||
						_targetLighting.AmbientLightColor != selector.Course.Lighting.AmbientLightColor ||
						_targetLighting.FogColor != selector.Course.Lighting.FogColor ||
						_targetLighting.LightColor != selector.Course.Lighting.LightColor ||
						_targetLighting.LightIntensity != selector.Course.Lighting.LightIntensity || 
						_targetLighting.FadeToSkybox != selector.Course.Lighting.FadeToSkybox)
					{
						_targetLighting = selector.Course.Lighting;
						_targetLighting.SkyboxStartDist = _targetLighting.FadeToSkybox? 1 : 100;
						// On the first call, the target is applied at once with nothing to blend
						// from. Only some fields are copied into _oldLighting; the rest keep their
						// defaults.
						if (_oldLighting == null)
						{
							_oldLighting = new CourseData.LightingData();
							_oldLighting.AmbientLightColor = _targetLighting.AmbientLightColor;
							_oldLighting.FogColor = _targetLighting.FogColor;
							_oldLighting.LightColor = _targetLighting.LightColor;
							_oldLighting.LightIntensity = _targetLighting.LightIntensity;
							_oldLighting.SkyboxStartDist = _targetLighting.SkyboxStartDist;

							RenderSettings.ambientLight = _targetLighting.AmbientLightColor;
							RenderSettings.ambientEquatorColor = _targetLighting.AmbientEquatorColor;
							RenderSettings.ambientGroundColor = _targetLighting.AmbientGroundColor;
							RenderSettings.ambientSkyColor = _targetLighting.AmbientSkyColor;
							RenderSettings.fogColor = _targetLighting.FogColor;
							_sceneLight.intensity = _targetLighting.LightIntensity;
							_sceneLight.color = _targetLighting.LightColor;
							_lightingLerp = 1f;
						}
						else
						{
							// Later changes blend from the current render state, so a blend
							// already under way continues smoothly from where it is.
							_oldLighting.AmbientLightColor = RenderSettings.ambientLight;
							_oldLighting.AmbientEquatorColor = RenderSettings.ambientEquatorColor;
							_oldLighting.AmbientGroundColor = RenderSettings.ambientGroundColor;
							_oldLighting.AmbientSkyColor = RenderSettings.ambientSkyColor;
							_oldLighting.FogColor = RenderSettings.fogColor;
							_oldLighting.LightIntensity = _sceneLight.intensity;
							_oldLighting.LightColor = _sceneLight.color;
							_oldLighting.SkyboxStartDist = _splashCamera.SkyboxFog.startDistance;

							_lightingLerp = 0f;
						}
					}
				}
				_closestSelector = selector;
			}

			// With no course lighting chosen yet, the current course's lighting is applied
			// directly.
			if (_targetLighting == null && GameScene.CurrentCourse != null)
			{
				RenderSettings.ambientLight = GameScene.CurrentCourse.Lighting.AmbientLightColor;
				RenderSettings.ambientEquatorColor = GameScene.CurrentCourse.Lighting.AmbientEquatorColor;
				RenderSettings.ambientGroundColor = GameScene.CurrentCourse.Lighting.AmbientGroundColor;
				RenderSettings.ambientSkyColor = GameScene.CurrentCourse.Lighting.AmbientSkyColor;
				RenderSettings.fogColor = GameScene.CurrentCourse.Lighting.FogColor;
				_sceneLight.intensity = GameScene.CurrentCourse.Lighting.LightIntensity;
				_sceneLight.color = GameScene.CurrentCourse.Lighting.LightColor;
			}

			UpdateLighting();
		}
	}

	private void UpdateLighting(float lerpValue = -1f)
	{
		// Called without an argument, it steps only while a blend is unfinished. Called with a
		// value, it sets the blend to that value and applies it even at 1.
		if(lerpValue != -1f)
		{
			_lightingLerp = lerpValue;
		}
		if (_lightingLerp < 1f || (lerpValue != -1f))
		{
			// Example: from 0 at 60 frames per second, each step adds about 0.04, so the blend
			// finishes in about 25 frames.
			_lightingLerp = Mathf.MoveTowards(_lightingLerp, 1f, Time.deltaTime*2.5f);
			RenderSettings.ambientLight = Color.Lerp(_oldLighting.AmbientLightColor, _targetLighting.AmbientLightColor, _lightingLerp);
			RenderSettings.ambientEquatorColor = Color.Lerp(_oldLighting.AmbientEquatorColor, _targetLighting.AmbientEquatorColor, _lightingLerp);
			RenderSettings.ambientGroundColor = Color.Lerp(_oldLighting.AmbientGroundColor, _targetLighting.AmbientGroundColor, _lightingLerp);
			RenderSettings.ambientSkyColor = Color.Lerp(_oldLighting.AmbientSkyColor, _targetLighting.AmbientSkyColor, _lightingLerp);
			// The camera background follows the fog colour.
			_camera.backgroundColor = (RenderSettings.fogColor = Color.Lerp(_oldLighting.FogColor, _targetLighting.FogColor, _lightingLerp));
			RenderSettings.fogStartDistance = Mathf.Lerp(_oldLighting.FogStartDist, _targetLighting.FogStartDist, _lightingLerp);
			RenderSettings.fogEndDistance = Mathf.Lerp(_oldLighting.FogEndDist, _targetLighting.FogEndDist, _lightingLerp);
			RenderSettings.fogDensity = Mathf.Lerp(_oldLighting.FogDensity, _targetLighting.FogDensity, _lightingLerp);
			_splashCamera.SkyboxFog.startDistance = Mathf.Lerp(_oldLighting.SkyboxStartDist, _targetLighting.SkyboxStartDist, _lightingLerp);
			if (_sceneLight != null)
			{
				_sceneLight.intensity = Mathf.Lerp(_oldLighting.LightIntensity, _targetLighting.LightIntensity, _lightingLerp);
				_sceneLight.color = Color.Lerp(_oldLighting.LightColor, _targetLighting.LightColor, _lightingLerp);
			}
		}
	}

	public void RestoreControl()
	{
		// Clears the input block. Update then eases the focus zoom back out over 0.5 s.
		_waitingForUIDismiss = false;
	}

	public bool IsFocused()
	{
		// True while zoomed in or zooming in. It turns false once RestoreControl is called, even
		// while still zooming out.
		return _focusRestPointIdx != -1 && _waitingForUIDismiss;
	}
}
