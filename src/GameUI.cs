/*
 * Drives the game's screen-space UI. It picks and builds the top-level view for each scene, covers
 * and uncovers the screen around scene loads with fades or animated loading panels, keeps one
 * split-screen viewport per player camera, and hosts helpers for popups, debug text, touch
 * markers, flashes and screen blur. OnEnable stores the static instance that the static helpers
 * use. A load runs as the DoSceneLoad coroutine. It sets _waitingForSceneLoad, and the
 * scene-changed event calls InitUI, which clears that flag. Terrain events fill and drain
 * _waitingTerrains, which also holds the screen covered. Blur requests are counted so that nested
 * callers stack.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Audio;
using DarkTonic.MasterAudio;
using DG.Tweening;
using TMPro;
using UnityEngine.Rendering;
using Peltelix.Core;

public partial class GameUI : View
{
    public static bool IsPaused = false;
    private static bool _hideUI = false;
    /// <summary>
    /// The setter acts only when the value really changes, and it then calls
    /// Instance.OnHideUIChanged, so an instance must exist whenever the value is changed.
    /// </summary>
    public static bool HideUI {
        get {
            return _hideUI;
        } set {
            if ( _hideUI != value ) {
                _hideUI = value;
                Instance.OnHideUIChanged();
            }
        }
    }
    public static bool ShowVignette = true;

    public static bool ShowDebugText = true;

    /// <summary>
    /// Starts as an empty lambda so UpdateLogo can raise it with no null check even when nobody has
    /// subscribed.
    /// </summary>
    public static event System.Action OnSplashSceneLoaded = () => { };

    public delegate void OnBlurChangedDelegate( bool showing );
    /// <summary>
    /// Raised by OnShowScreenBlur with the combined state of all blur requests, not with the
    /// argument of the single call.
    /// </summary>
    public static OnBlurChangedDelegate OnBlurChanged;
    /// <summary>
    /// Raised once the screen is fully covered, by DoSceneLoad and by both fade-up-and-down
    /// coroutines.
    /// </summary>
    public static System.Action OnFadeUpFinished;
    /// <summary>
    /// Raised only by DoSceneLoad, straight after OnFadeUpFinished and before the sky for the new
    /// scene starts loading.
    /// </summary>
    public static System.Action OnBeginSceneLoad;

    private static GameUI _instance;
    /// <summary>
    /// Collects debug lines added while no instance exists; OnEnable shows them and then empties
    /// this.
    /// </summary>
    public static string QueuedDebugText = "";
    public static bool IsIPhoneX = false;
    public static bool IsLoadingScene { get { return _isLoadingScene; } }
    /// <summary>
    /// True from the start of DoSceneLoad to its last step; both LoadScene methods ignore new
    /// requests while it is set, so only one load runs at a time.
    /// </summary>
    private static bool _isLoadingScene = false;
    /// <summary>
    /// OnEnable overwrites this each time it runs, while AssignInstance sets it only when it is
    /// still empty.
    /// </summary>
    public static GameUI Instance { get { return _instance; } }

    /// <summary>
    /// Chooses which branch of DoSceneLoad covers and uncovers the screen: ColouredFade tints the
    /// ColouredFade image, Default fades FadeOverlay and its tooltip, and the other three play
    /// animator states on LevelLoadContainer filled in by SetLoadingLogo.
    /// </summary>
    public enum ELoadScreenType
    {
        Default,
        ColouredFade,
        LevelName,
        FromSide,
        FromBottom
    }

    /// <summary>
    /// SetUI instantiates a prefab for most values; Logo has no prefab branch, and InGame clears
    /// the current view so InGameUI reads from the first viewport instead.
    /// </summary>
    public enum UIType
    {
        None,
        Logo,
        MainMenu,
        MapSelector,
        InGame,
        OnlineRoomList,
        Lobby,
        HotSeatSetup,
        SplitScreenSetup,
        Overworld,
        EndCredits,
    }

    /// <summary>
    /// Holds one viewport per player camera, with Id set to the player index; the first one sits
    /// under UIHolder until a second one is added.
    /// </summary>
    private List<Viewport> _viewports = new List<Viewport>();
    public float CanvasHeightScale4Players = 2; // used to make sure the splith screen UI can show up on huge phone screens

    public InGameView InGameUIPrefab;
    public MapSelectorView MapSelectorUIPrefab;
    public SplashScreenUI SplashScreenUIPrefab;
    public MainMenuView MainMenuUIPrefab;
    public OptionsUI OptionsPrefab;
    public RoomList RoomListPrefab;
    public LobbyView LobbyViewPrefab;
    public CustomizeUI CustomizePrefab;
    public HotSeatView HotSeatViewPrefab;
    public SplitScreenView SplitScreenViewPrefab;
    public OverworldUI OverworldUIPrefab;
    public CreditsUI EndCreditsUIPrefab;
    public Transform UIHolder;
    public GameObject InputMask;
    /// <summary>
    /// The active top-level view built by SetUI; set to null for InGame.
    /// </summary>
    private View _currentUI;
    /// <summary>
    /// A main menu kept alive but inactive while a split-screen, room-list or hot-seat screen is
    /// shown, so that going back to MainMenu reuses it instead of building a new one.
    /// </summary>
    private View _lastUI;
    public MapSelectorView MapSelectorUI { get { return _currentUI as MapSelectorView; } }
    /// <summary>
    /// When no top-level view is set, as in the InGame state, this falls back to the view of the
    /// first viewport, which needs at least one viewport to exist.
    /// </summary>
    public InGameView InGameUI
    {
        get {
            if ( _currentUI == null )
                return Viewports[0].CurrentView as InGameView;
            return _currentUI as InGameView; 
        }
    }
    public View CurrentUI { get { return _currentUI; } }
    public List<Viewport> Viewports {  get { return _viewports;  } }
    public int NumViewports { get { return _viewports.Count; } }

    public GameObject SplitScreenDividerHoriz;
    public GameObject SplitScreenDividerVert;
    public Canvas SplitScreenCanvas;
    public CanvasScaler CanvasScalar;
    public CanvasScaler SplitScreenCanvasScalar;
    public GameObject SplitScreen3PlayerFiller;
    public Viewport ViewportPrefab;

    public Canvas WorldSpaceCanvas;
    public GameObject WorldSpaceUI;
    public RectTransform WorldSpaceUIHolder;

    /// <summary>
    /// The three strings below name MasterAudio sound groups that the static sound helpers play.
    /// </summary>
    [SoundGroup]
    public string ButtonSound = "UI_Button";
    [SoundGroup]
    public string PageTurnShortSound = "UI_PaperTurnShort";
    [SoundGroup]
    public string ScreenSlideOnSound = "UI_ScreenSlideOn";

    public Animator LevelLoaderAnimator;

    private UIType _currentUIType = UIType.None;

    public Text FPSText;
    public TutorialUI TutorialUI;

    /// <summary>
    /// Static so it keeps its value across scene loads; InitUI shows the main menu only while this
    /// is false and a SplashCamera is in the scene.
    /// </summary>
    private static bool _doneSplash = false;
    public GameObject Logo;
    /// <summary>
    /// Set once UpdateLogo has started the load of the map scene, so that hand-off happens at most
    /// once per instance.
    /// </summary>
    private bool _loadedSplashScene = false;
    public bool LoadedSplashScene { get { return _loadedSplashScene; } }

    public void ResetSplash()
    {
        _doneSplash = false;
    }

    public GameObject CheatInUse;

    public Image WhiteFade;
    public Image ColouredFade;
    public CanvasGroup FadeOverlay;

    public RectTransform LevelLoadContainer;
    public CanvasGroup LevelLoadFade;
    public TextMeshProUGUI LevelLoadName;
    public TextMeshProUGUI WorldLoadName;
    public Image WorldLogo;
    public Image WorldWallpaper;
    public Image WorldTopBar;
    public Image WorldBottomBar;
    public RectTransform LogoHolder;

    public float VignetteAlphaLandscape = 0.92f;
    public float VignetteAlphaBehindBlur = 0.7f;

    /// <summary>
    /// Set by DoSceneLoad just before the async load starts and cleared at the end of InitUI once
    /// the new scene has its UI, which lets DoSceneLoad move on.
    /// </summary>
    private static bool _waitingForSceneLoad = false;
    public static bool WaitingForSceneLoad { get { return _waitingForSceneLoad; } }
    /// <summary>
    /// True from the async load start until every player has loaded, just before the screen is
    /// uncovered.
    /// </summary>
    public static bool WaitingForFadeUp { get; private set; }
    public Canvas Canvas;
    public RectTransform[] TouchIndicators;
    public PopupUI Popup;
    public AchievementPopupUI AchievementPopup;

    /// <summary>
    /// Terrains that reported being enabled but have not yet been created or destroyed; DoSceneLoad
    /// keeps the screen covered while any remain.
    /// </summary>
    private List<BlockyTerrain> _waitingTerrains = new List<BlockyTerrain>();

    public bool ShowingTouches { get { return _showTouches; } }

    /// <summary>
    /// How many touch indicators were shown on the last update, so indicators for lifted touches
    /// can be hidden.
    /// </summary>
    private int _numTouchesActive = 0;
    public bool _showTouches = false;
    public GameObject TooltipGroup;
    public TextMeshProUGUI TooltipText;
    public RawImage Vignette;
    public Text DebugText;

    /// <summary>
    /// The selection remembered from the last update; UpdateView restores it when the EventSystem
    /// loses its selection.
    /// </summary>
    private GameObject _lastSelectedGameObject;
    /// <summary>
    /// Count of open blur requests; each show adds one and each hide removes one, never going below
    /// zero.
    /// </summary>
    private int _showingBlurCounter = 0;

    public bool ShowScreenBlur { get { return _showingBlurCounter > 0; } }

    public SplashOverlay SplashOverlay;
    private float _lastLoadingTime;
    public float LastLoadingTime { get { return _lastLoadingTime; } }
    public CanvasGroup UIVisibilityGroup;

    /// <summary>
    /// Bit mask of the callers that want the world-space UI; it stays active while any bit is set.
    /// </summary>
    private Peltelix.Core.EWorldSpaceUIType _worldSpaceUITypes = Peltelix.Core.EWorldSpaceUIType.None;

    /// <summary>
    /// Reference height of the main canvas scaler, read on the first AddViewport; 0 means it has
    /// not been read yet.
    /// </summary>
    private int _cachedReferenceResolution = 0;

#region Init

    /// <summary>
    /// Sets the instance only if none is set and the argument is not null, so an existing instance
    /// is never replaced here.
    /// </summary>
    public static void AssignInstance( GameUI inst )
    {
        if ( inst != null && _instance == null )
        {
            _instance = inst;
        }
    }

    // Use this for initialization
    protected override void OnEnable()
    {
        base.OnEnable();

        // Shows debug text that was added before any instance existed, then empties the queue so
        // it is not shown twice.
        if ( QueuedDebugText != "" )
        {
            DebugText.gameObject.SetActive( true );
            DebugText.text = QueuedDebugText;
            QueuedDebugText = "";
        }

        _instance = this;

        // Scene events tear the viewports down before a scene change and rebuild the top-level UI
        // after it.
        GameScene.OnSceneChanging += OnSceneChanging;
        GameScene.OnSceneChanged += OnSceneChanged;

        string scene =  SceneManager.GetActiveScene().name;
        // In the Logo scene, when a Logo object is present, the logo coroutine runs instead of
        // InitUI; it later starts the map scene load itself.
        if ( Logo == null || scene != "Logo" )
        {
            InitUI();
        }
        else
        {
            StartCoroutine( UpdateLogo() );
        }

        // These events keep _waitingTerrains current for the wait in DoSceneLoad.
        BlockyTerrain.OnTerrainCreated += OnTerrainCreated;
        BlockyTerrain.OnTerrainDestroyed += OnTerrainDestroyed;
        BlockyTerrain.OnTerrainEnabled += OnTerrainEnabled;

        GameData.OnVignetteChanged += UpdateVignetteVisibility;
        UpdateVignetteVisibility();

        // The start scene has no UI of its own: the splash overlay covers it and a load starts
        // straight away, to the map scene once the tutorial is done or to the tutorial scene if
        // not.
        if ( scene == GameData.Instance.StartScene )
        {
            SplashOverlay.gameObject.SetActive( true );
            LoadSceneWithFade( GameData.CompletedTutorial ? GameData.GetMapScene() : GameData.Instance.TutorialScene, GameUI.ELoadScreenType.Default, 0 );
        }

        GameCamera.RegisterOnCameraAdded( OnCameraAdded );
        GameCamera.OnCameraRemoved += OnCameraRemoved;

		// Passes the current screen size so the world-space canvas is resized to match this view
		// from the start.
		OnViewResolutionChanged(new Vector2(Screen.width, Screen.height));

        Achievement.OnComplete += OnAchievementCompleted;
    }

    protected override void OnDisable()
    {
        // Removes every handler that OnEnable added, so a disabled instance no longer reacts to
        // scene, terrain, camera or achievement events.
        base.OnDisable();

        GameScene.OnSceneChanging -= OnSceneChanging;
        GameScene.OnSceneChanged -= OnSceneChanged;
        BlockyTerrain.OnTerrainCreated -= OnTerrainCreated;
        BlockyTerrain.OnTerrainDestroyed -= OnTerrainDestroyed;
        BlockyTerrain.OnTerrainEnabled -= OnTerrainEnabled;

        GameData.OnVignetteChanged -= UpdateVignetteVisibility;

        GameCamera.UnregisterOnCameraAdded( OnCameraAdded );
        GameCamera.OnCameraRemoved -= OnCameraRemoved;

        Achievement.OnComplete -= OnAchievementCompleted;
    }

    private void OnAchievementCompleted( Achievement achievement )
    {
        AchievementPopup.Show( achievement );
    }

    /// <summary>
    /// Each canvas group is enabled only while hiding, and then its alpha of 0 hides everything
    /// under it; while shown the group is disabled and its alpha of 1 has no effect.
    /// </summary>
    private void OnHideUIChanged()
    {
        UIVisibilityGroup.enabled = HideUI;
        UIVisibilityGroup.alpha = HideUI ? 0 : 1;
        TutorialUI.HideUICanvas.enabled = HideUI;
        TutorialUI.HideUICanvas.alpha = HideUI ? 0 : 1;
    }

    /// <summary>
    /// Keeps the world-space canvas the same size as this view, plus 5 units of width.
    /// </summary>
    protected override void OnViewResolutionChanged(Vector2 resolution)
    {
        base.OnViewResolutionChanged(resolution);

        (WorldSpaceCanvas.transform as RectTransform).sizeDelta = (transform as RectTransform).sizeDelta + new Vector2( 5, 0 );
    }

    /// <summary>
    /// Destroys the old scene's viewports before the change; new cameras add fresh ones afterwards.
    /// </summary>
    private void OnSceneChanging()
    {
        ResetViewports();
    }

    private void OnSceneChanged()
    {
        InitUI();
    }

    /// <summary>
    /// Only the first request, when no bit was set yet, refreshes the layout and activates the
    /// object. For example, Enable(A) from None shows the UI, and a later Enable(B) only adds B's
    /// bit.
    /// </summary>
    public void EnableWorldSpaceUI( Peltelix.Core.EWorldSpaceUIType type )
    {
        bool visible = _worldSpaceUITypes == Peltelix.Core.EWorldSpaceUIType.None;
        _worldSpaceUITypes |= type;
        // update layout now to make sure it's updated before being shown
        if ( visible )
        {
            OnViewResolutionChanged(Vector2.zero);
            WorldSpaceUI.SetActive(true);
        }
    }
    /// <summary>
    /// Clears the caller's bits and hides the UI only when none are left. For example, with A and B
    /// set, Disable(A) keeps it shown and a later Disable(B) hides it.
    /// </summary>
    public void DisableWorldSpaceUI( Peltelix.Core.EWorldSpaceUIType type )
    {
        if ( _worldSpaceUITypes != Peltelix.Core.EWorldSpaceUIType.None )
        {
            _worldSpaceUITypes &= ~ type;
            if ( _worldSpaceUITypes == Peltelix.Core.EWorldSpaceUIType.None && WorldSpaceUI.activeSelf )
            {
                WorldSpaceUI.SetActive( false );
            }
        }
    }

    /// <summary>
    /// An enabled terrain is still being built; it is dropped from the list on its created or
    /// destroyed event.
    /// </summary>
    private void OnTerrainEnabled(BlockyTerrain terrain)
    {
        _waitingTerrains.Add( terrain );
    }

    private void OnTerrainDestroyed( BlockyTerrain terrain )
    {
        if ( _waitingTerrains.Contains( terrain ) )
            _waitingTerrains.Remove( terrain );
    }
    private void OnTerrainCreated( BlockyTerrain terrain )
    {
        if ( _waitingTerrains.Contains( terrain ) )
            _waitingTerrains.Remove( terrain );
    }
    
    /// <summary>
    /// Ratio of canvas units to screen pixels; a canvas 1920 units wide on a 960 pixel wide screen
    /// gives 2.
    /// </summary>
    public float GetCanvasScaleHoriz()
    {
        return Canvas.GetComponent<RectTransform>().sizeDelta.x / Screen.width;
    }
    public float GetCanvasScaleVert()
    {
        return Canvas.GetComponent<RectTransform>().sizeDelta.y / Screen.height;
    }

    /// <summary>
    /// Chooses the top-level UI for the scene now active. The checks run in order: start scene,
    /// first splash, current hole, overworld scenes, then the multiplayer mode.
    /// </summary>
    public void InitUI()
    {
        HoleData hole = GameScene.CurrentHole;
        // The logo is only needed in the Logo scene, so it is destroyed once the real UI is
        // chosen.
        if ( Logo!= null )
            Destroy( Logo );
        TutorialUI.gameObject.SetActive( false );
        string scene = SceneManager.GetActiveScene().name;
        if ( scene == GameData.Instance.StartScene )
            SetUI( UIType.None );
        else if ( _doneSplash == false && FindObjectOfType<SplashCamera>() != null )
        {
            SetUI( UIType.MainMenu );
            _doneSplash = true;
        }
        else if ( hole != null )
        {
            if ( hole.IsMapLevel )
            {
                // Setting None first forces SetUI to build a fresh Overworld view even if the
                // current type is already Overworld, because SetUI skips a change to the same type
                // while a view exists.
                SetUI( UIType.None );
                SetUI( UIType.Overworld );
            }
            else
            {
				SetUI( UIType.InGame );
				// Clearing the flag in the tutorial lets the main menu show again at the next
				// splash camera; any other level marks the splash as done.
				if ( scene == GameData.Instance.TutorialScene )
                {
                    _doneSplash = false;
				}
                else
                {
   	                _doneSplash = true;
                }
            }
        }
        else if ( scene == GameData.Instance.OverworldScene || scene == GameData.Instance.DummyOverworldScene )
        {
            SetUI( UIType.Overworld );
        }
        else
        {
            // Setting None first forces a fresh setup screen to be built even when the same type
            // is already showing.
            SetUI( UIType.None );
            if ( Peltelix.Multiplayer.Multiplayer.InRoom )
            {
                SetUI( UIType.Lobby );
            }
            else if ( GameScene.IsSplitScreen )
                SetUI( UIType.SplitScreenSetup );

            else if ( GameScene.InPassAndPlay )
                SetUI( UIType.HotSeatSetup );
            else
            {
                SetUI( UIType.MapSelector );
            }
        }

		// Clearing this lets the wait loop in DoSceneLoad finish once terrains are ready and the
		// minimum time has passed.
		_waitingForSceneLoad = false;
	}

    /// <summary>
    /// Rebuilds only when the type changes or no view is set, so asking for the current type again
    /// does nothing while its view exists.
    /// </summary>
    public void SetUI( UIType newUI )
    {
        if ( newUI != _currentUIType || _currentUI == null)
        {
            bool savedLast = false;
            if ( _currentUI != null )
            {
                // The old view is deactivated before it is destroyed or hidden.
                _currentUI.Deactivate();
                // A main menu left for split-screen, room-list or hot-seat setup is hidden and
                // kept in _lastUI; leaving it for any other type destroys it.
                if ( _currentUIType == UIType.MainMenu )
                {
                    if ( newUI == UIType.SplitScreenSetup || newUI == UIType.OnlineRoomList || newUI == UIType.HotSeatSetup )
                    {
                        _lastUI = _currentUI;
                        _currentUI.gameObject.SetActive( false );
                        savedLast = true;
                    }
                    else
                        Destroy( _currentUI.gameObject );
                }
                else
                    Destroy( _currentUI.gameObject );
            }
            _currentUIType = newUI;

            // Going back to MainMenu reactivates the kept menu instead of instantiating a new one.
            // For example, MainMenu to HotSeatSetup hides the menu, and HotSeatSetup back to
            // MainMenu destroys the hot-seat view and shows the same menu again.
            if ( newUI == UIType.MainMenu && _lastUI != null )
            {
                _currentUI = _lastUI;
                _currentUI.gameObject.SetActive( true );
                _lastUI = null;
            }
            else
            {
                // Any change that did not just save the menu, such as HotSeatSetup to MapSelector,
                // destroys the kept menu so it is not held forever.
                if ( !savedLast && _lastUI != null )
                {
                    Destroy( _lastUI.gameObject );
                    _lastUI = null;
                }

                if ( _currentUIType == UIType.MainMenu )
                    _currentUI = Instantiate( MainMenuUIPrefab );
                else if ( _currentUIType == UIType.MapSelector )
                    _currentUI = Instantiate( MapSelectorUIPrefab );
                else if ( _currentUIType == UIType.InGame )
                    _currentUI = null;
                else if ( _currentUIType == UIType.OnlineRoomList )
                    _currentUI = Instantiate( RoomListPrefab );
                else if ( _currentUIType == UIType.Lobby )
                    _currentUI = Instantiate( LobbyViewPrefab );
                else if ( _currentUIType == UIType.HotSeatSetup )
                    _currentUI = Instantiate( HotSeatViewPrefab );
                else if ( _currentUIType == UIType.SplitScreenSetup )
                    _currentUI = Instantiate( SplitScreenViewPrefab );
                else if ( _currentUIType == UIType.Overworld )
                    _currentUI = Instantiate( OverworldUIPrefab );
                else if ( _currentUIType == UIType.EndCredits )
                    _currentUI = Instantiate( EndCreditsUIPrefab );
            }
            // The view is parented with worldPositionStays false and its position and scale are
            // reset, so it sits at the origin of UIHolder at unit scale before Activate runs.
            if ( _currentUI != null )
            {

                _currentUI.transform.SetParent( UIHolder, false );
                _currentUI.transform.localPosition = Vector3.zero;
                _currentUI.transform.localScale = Vector3.one;
                _currentUI.Activate();
            }
        }
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        UpdateTouchIndicators();

        EventSystem es = EventSystem.current;
        // Puts back the last remembered selection when the EventSystem has none, so keyboard or
        // controller navigation keeps a target.
        if ( es.currentSelectedGameObject == null )
        {
            if ( _lastSelectedGameObject != null )
            {
                es.SetSelectedGameObject(_lastSelectedGameObject);
            }
        }

        GameObject selected = es.currentSelectedGameObject;
        // In split screen, a button that belongs to a NavGroup is not remembered, so it is never
        // restored as the shared selection.
        if (GameScene.IsSplitScreen && selected != null)
        {
            TextButton button = selected.GetComponent<TextButton>();
            if ( button != null && button.NavGroup != null)
            {
                selected = null;
            }
        }

        _lastSelectedGameObject = selected;
    }

    /// <summary>
    /// Does nothing while touch display is off. It places one indicator per touch, up to the number
    /// of indicators; touches beyond that are ignored.
    /// </summary>
    private void UpdateTouchIndicators()
    {
        if ( _showTouches == false)
            return;
        int found = 0;
        for (int i = 0; i < Input.touchCount; i++)
        {
            if ( i < TouchIndicators.Length )
            {
                found++;
                TouchIndicators[i].gameObject.SetActive(true);

                RectTransform canvasRect = GameUI.Instance.Canvas.GetComponent<RectTransform>();
                // Maps pixels to canvas units centred on the middle. With a screen 1080 pixels
                // wide, a canvas 1920 units wide and a touch at x 270: 270 / 1080 * 1920 - 960
                // gives -480.
                Vector2 movePos = new Vector2(Input.GetTouch(i).position.x / (float)Screen.width * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
                    Input.GetTouch(i).position.y / (float)Screen.height * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f);

                TouchIndicators[i].anchoredPosition = movePos;
            }
        }
        // Hides the indicators used last update but not this one, for example when three touches
        // drop to one.
        if ( found < _numTouchesActive)
        {
            for ( int i = found; i < _numTouchesActive; i++ )
            {
                TouchIndicators[i].gameObject.SetActive( false );
            }
        }
        _numTouchesActive = found;
    }

    /// <summary>
    /// Waits while the engine splash screen shows, up to 2 seconds, then waits again before loading
    /// the map scene.
    /// </summary>
    private IEnumerator UpdateLogo()
    {
        int cnt = 0;
        float time = 0;

        Logo.gameObject.SetActive( true );
        while ( Application.isShowingSplashScreen && time < 2 )
        {
            yield return null;
            time += Time.deltaTime;
            cnt++;
        }

        // Skipped if the logo has already been destroyed or the hand-off has already happened.
        if ( Logo != null && _loadedSplashScene == false )
        {
            bool doMult = false;
            float timeMult = 1;
            // The wait ends when _activeTime reaches 1 + 5 * timeMult, which is 6 seconds by
            // default. A click or confirm press cuts timeMult to 0.2 once past the first second,
            // so the wait ends at 2 seconds instead.
            while ( _activeTime < (1f + 5f * timeMult) )
            {
                yield return null;

                if ( Input.GetMouseButtonDown( 0 ) || InputHelper.PressedConfirmButton() )
                {
                    doMult = true;
                }
                if ( _activeTime > 1 && doMult )
                {
                    timeMult = 0.2f;
                }
            }

            _loadedSplashScene = true;

            int index = UnityEngine.Random.Range(0, GameScene.Instance.GameData.SplashScenes.Length);

            LoadSceneWithFade( GameData.GetMapScene(), ELoadScreenType.Default, 0 );

            OnSplashSceneLoaded();
        }
    }

    /// <summary>
    /// Ignored while another load runs. White is passed as the colour, which only the ColouredFade
    /// branch of DoSceneLoad uses.
    /// </summary>
    public void LoadSceneWithFade( string scene, ELoadScreenType loadScreenType = ELoadScreenType.Default, float initialDelay = 0 )
    {
        if ( IsLoadingScene )
            return;

        StartCoroutine( DoSceneLoad( scene, initialDelay, loadScreenType, Color.white ) );
    }

    /// <summary>
    /// Same as LoadSceneWithFade but always uses the coloured fade with the given colour.
    /// </summary>
    public void LoadSceneWithColouredFade( string scene, Color fadeColour, float initialDelay = 0 )
    {
        if ( IsLoadingScene )
            return;

        StartCoroutine( DoSceneLoad( scene, initialDelay, ELoadScreenType.ColouredFade, fadeColour ) );
    }

    /// <summary>
    /// Fills the loading panel with level and world details for the target scene. If the scene is
    /// not a known hole, or is a map level, the current hole and course are used instead, so
    /// loading the map shows the level being left.
    /// </summary>
    private void SetLoadingLogo( string scene )
    {
        int holeIndex = 0;
        CourseData course;
        HoleData hole = GameData.Instance.GetHoleFromSceneName( scene, out course, out int courseIndex, out holeIndex);
        if ( hole == null || hole.IsMapLevel)
        {
            hole = GameScene.CurrentHole;
            courseIndex = GameScene.CourseIndex;
            course = GameScene.CurrentCourse;
        }
        
        if ( hole != null && course != null )
        {
            // The level name comes from the course that owns the hole; LoadingOverrideCourseData
            // then replaces the course only for the world name, logo and title art below.
            LevelLoadName.text = course.GetNameForHoleWithNumbers( hole, course.WorldNumber);
            if ( hole.LoadingOverrideCourseData != null )
                course = hole.LoadingOverrideCourseData;
            WorldLoadName.text = Localization.Get( course.Name, true ).ToUpperInvariant();
            WorldLogo.overrideSprite = course.Logo;
            WorldLogo.gameObject.SetActive( course.Logo != null );
            // Heights come from the course data; only the Y of each size changes, and the widths
            // stay as laid out.
            WorldLogo.rectTransform.sizeDelta = WorldLogo.rectTransform.sizeDelta.SetY( course.LogoHeight );

            WorldWallpaper.overrideSprite = course.TitleWallpaper;
            WorldBottomBar.overrideSprite = course.TitleBottomBarSprite;
            WorldTopBar.material = course.TitleTopMaterial;
            WorldTopBar.overrideSprite = course.TitleTopSprite;
            WorldTopBar.rectTransform.sizeDelta = WorldTopBar.rectTransform.sizeDelta.SetY(course.TitleTopBarHeight);
            WorldWallpaper.gameObject.SetActive( course.TitleWallpaper != null );
            WorldTopBar.gameObject.SetActive( course.TitleTopMaterial != null);
            WorldWallpaper.rectTransform.sizeDelta = WorldWallpaper.rectTransform.sizeDelta.SetY( course.TitleWallpaperHeight );
        }
        else
        {
            LevelLoadName.text = "";
            WorldLoadName.text = "";
            WorldLogo.gameObject.SetActive( false );
            WorldWallpaper.gameObject.SetActive( false );
        }
    }

    /// <summary>
    /// Runs one scene load in stages: delay, cover the screen, load the sky, start the async load,
    /// wait for the scene, terrains and online players, then uncover. Pausing is blocked for the
    /// whole run.
    /// </summary>
    private IEnumerator DoSceneLoad(string scene, float initialDelay, ELoadScreenType loadScreenType, Color fadeColor )
    {
        GameScene.CanPause = false;
        string currentScene = SceneManager.GetActiveScene().name;
        // Compared against the requested name before it may be swapped for the dummy overworld
        // scene further down.
        bool isMapScene = scene == GameData.GetMapScene();
        Debug.Log( "&&&&& Load scene " + scene );
        WhiteFade.gameObject.SetActive(false);
        bool doColouredFade = loadScreenType == ELoadScreenType.ColouredFade;
        ColouredFade.gameObject.SetActive( doColouredFade );
        ColouredFade.color = fadeColor;


        _isLoadingScene = true;
        GameScene.IsFadingOutScene = true;
        // RealTimer is used for the delays and fades here, while the minimum load wait below
        // counts Time.deltaTime.
        RealTimer timer = new RealTimer( initialDelay );
        while ( initialDelay > 0 && !timer.Expired )
        {
            yield return null;
        }

        TooltipGroup.SetActive( false );
        TooltipText.text = Localization.Get( GameScene.Instance.GameData.Tooltips.PureRandomElement(), true );
        TooltipText.color = TooltipText.color.SetAlpha( 1 );

        // When audio is off, every effect still playing on the SFX bus is stopped before the load.
        foreach ( SoundGroupVariation sound in MasterAudio.GetAllPlayingVariationsInBus( "SFX" ) )
        {
            if (GameData.AudioOn == false)
            {
                sound.Stop( false, false );
            }
        }


        float startAlpha = 0;


        // Covering starts only after texture caching ends and the splash overlay is gone.
        while ( TextureCacher.IsCachingTextures || SplashOverlay.IsActive)
        {
            yield return null;
        }


        // Default and coloured fades rise from 0 to full over 0.5 s; at 0.25 s the alpha is 0.5.
        timer = new RealTimer( 0.5f );
        if ( doColouredFade )
        {
            Color fadeCol = fadeColor;
            fadeCol.a = 0;
            ColouredFade.color = fadeCol;

            while (!timer.Expired)
            {
                yield return null;
                fadeCol.a = Mathf.Lerp(startAlpha, 1, timer.ElapsedFraction);
                ColouredFade.color = fadeCol;
            }
        }
        else if ( loadScreenType == ELoadScreenType.Default )
        {
            FadeOverlay.gameObject.SetActive(true);
            FadeOverlay.alpha = startAlpha;
            while (!timer.Expired)
            {
                yield return null;
                FadeOverlay.alpha = Mathf.Lerp(startAlpha, 1, timer.ElapsedFraction);
            }
        }
        else if ( loadScreenType == ELoadScreenType.LevelName )
        {
            PlayScreenSlideOnSound();
            LevelLoadContainer.gameObject.SetActive(true);
            LevelLoaderAnimator.Rebind();
            LevelLoaderAnimator.Play("AppearFromTop");
            // Update(0) applies the new state at once, so the state info below reports the length
            // of the appearing clip; the wait is that length plus 0.1 s.
            LevelLoaderAnimator.Update(0);

            SetLoadingLogo(scene);

            float animTime = LevelLoaderAnimator.GetCurrentAnimatorStateInfo(0).length;

            timer.Start( animTime + 0.1f );
            while ( !timer.Expired )
            {
                yield return null;
            }
		}
		else if ( loadScreenType == ELoadScreenType.FromSide )
		{
            LevelLoadContainer.gameObject.SetActive(true);
            LevelLoaderAnimator.Rebind();
            LevelLoaderAnimator.Play("AppearFromSide");
            LevelLoaderAnimator.Update(0);
            SetLoadingLogo(scene);
            PlayScreenSlideOnSound();
			float animTime = LevelLoaderAnimator.GetCurrentAnimatorStateInfo(0).length;

            timer.Start( animTime + 0.1f );
            while ( !timer.Expired )
            {
                yield return null;
            }
        }
        else if ( loadScreenType == ELoadScreenType.FromBottom)
        {
            LevelLoadContainer.gameObject.SetActive(true);
            LevelLoaderAnimator.Rebind();
            LevelLoaderAnimator.Play("AppearFromBottom");
            LevelLoaderAnimator.Update(0);
            SetLoadingLogo(scene);
            PlayScreenSlideOnSound();
			float animTime = LevelLoaderAnimator.GetCurrentAnimatorStateInfo(0).length;

            timer.Start( animTime + 0.1f );
            while ( !timer.Expired )
            {
                yield return null;
            }
        }
        if (OnFadeUpFinished != null)
        {
            OnFadeUpFinished();
        }
        if (OnBeginSceneLoad != null)
        {
            OnBeginSceneLoad();
        }
        // The splash overlay is no longer needed once the loading cover is up.
        SplashOverlay.gameObject.SetActive( false );

        GameScene.LoadSky( scene );
        yield return null;

        // An in-game UI is cleared before the new scene loads.
        if ( _currentUIType == GameUI.UIType.InGame )
        {
            SetUI( GameUI.UIType.None );
        }

        while ( GameScene.LoadingSky )
            yield return null;

        // Both flags rise together here; InitUI in the new scene clears _waitingForSceneLoad.
        WaitingForFadeUp = _waitingForSceneLoad = true;
        // When the map is loaded while the overworld root still exists, the dummy overworld scene
        // loads instead and the existing root is shown again below.
        if ( isMapScene && OverworldRoot.Instance != null )
        {
            scene = GameData.Instance.DummyOverworldScene;
        }

        GameScene.ResetHoles();
        SceneManager.LoadSceneAsync( scene, LoadSceneMode.Single );

        // Leaving the map keeps the overworld root but deactivates it, and turns on the loading
        // audio listener in its place.
        if ( !isMapScene && OverworldRoot.Instance != null )
        {
            GameScene.Instance.LoadingAudioListener.SetActive( true );
            OverworldRoot.Instance.gameObject.SetActive( false );
        }
        else if ( isMapScene && OverworldRoot.Instance != null )
        {
            GameScene.Instance.LoadingAudioListener.SetActive( false );
            OverworldRoot.Instance.gameObject.SetActive( true );
        }

        float timeWaiting = 0;
        float minTimeToWait = 0.5f;
        // Waits until InitUI has run, every enabled terrain is built or destroyed, and at least
        // 0.5 s has passed, even if the scene was ready sooner.
        while ( _waitingForSceneLoad || _waitingTerrains.Count > 0 || timeWaiting < minTimeToWait )
        {
            timeWaiting += Time.deltaTime;
            yield return null;
        }

        GameScene.Instance.LoadingAudioListener.SetActive( false );

        GameScene.CurrentPlayer.SetSceneStatus( PlayerInfo.ESceneStatus.Loaded );

        // In online play on a normal level, this waits until every player who exists online or is
        // waiting for an owner reports Loaded; other players do not block the wait. The first
        // PlayerStart that spawns players then spawns the balls.
        if ( GameScene.InOnlineGame && GameScene.CurrentHole != null && GameScene.CurrentHole.IsMapLevel == false )
        {
            bool waitedForPlayers = true;
            do
            {
                yield return null;

                waitedForPlayers = true;
                for ( int i = 0; i < GameScene.NumPlayers; ++i )
                {
                    if ( GameScene.Players[i].SceneStatus != PlayerInfo.ESceneStatus.Loaded )
                    {
                        if ( GameScene.Players[i].ExistsOnline || GameScene.Players[i].WaitingForOwner )
                        {
                            waitedForPlayers = false;
                            break;
                        }
                    }
                }
                
            } while ( waitedForPlayers == false );

            PlayerStart[] starts = GameObject.FindObjectsOfType<PlayerStart>();
            foreach ( PlayerStart start in starts )
            {
                if ( start.SpawnsPlayer )
                {
                    start.SpawnBalls();
                    break;
                }
            }
        }
        // WaitForNextSend is cleared outside this method; one more frame is waited after it
        // clears.
        if ( GameScene.InOnlineGame )
        {
            GameScene.CurrentPlayer.WaitForNextSend = true;
            while ( GameScene.CurrentPlayer.WaitForNextSend )
            {
                yield return null;
            }
            yield return null;
        }
        Debug.Log( "finishing load" );
        // Statuses are reset so the next load starts from None for every player.
        for ( int i = 0; i < GameScene.NumPlayers; ++i )
        {
            GameScene.Players[i].SceneStatus = PlayerInfo.ESceneStatus.None;
        }
        WaitingForFadeUp = false;
        timer = new RealTimer(0.5f);
        while (!timer.Expired)
        {
            yield return null;
            if ( doColouredFade )
            {
                Color fadeCol = fadeColor;
                fadeCol.a = 1.0f - timer.ElapsedFraction;
                ColouredFade.color = fadeCol;
            }
            else if ( loadScreenType == ELoadScreenType.Default )
            {
                FadeOverlay.alpha = 1.0f - timer.ElapsedFraction;
                TooltipText.color = TooltipText.color.SetAlpha(FadeOverlay.alpha);
            }
            else
            {
                LevelLoaderAnimator.Play("VanishToBottom");
                LevelLoaderAnimator.Update(0);
                PlayScreenSlideOnSound();
				float animTime = LevelLoaderAnimator.GetCurrentAnimatorStateInfo(0).length;

                timer.Start( animTime );
                while ( !timer.Expired )
                {
                    yield return null;
                }
            }
        }
        // Every cover is hidden whatever type was used, then loading ends and pausing is allowed
        // again.
        FadeOverlay.gameObject.SetActive(false);
        ColouredFade.gameObject.SetActive(false);
        LevelLoadContainer.gameObject.SetActive(false);
        _isLoadingScene = false;
        GameScene.CanPause = true;
    }

    /// <summary>
    /// Starts a fade to full cover and back that does not check IsLoadingScene. The callback runs
    /// while the screen is covered.
    /// </summary>
    public void FadeUpAndDown( System.Action OnFadeUp, float initialDelay = 0f, float waitTime = 0f, float duration = 0.5f)
    {
        StartCoroutine( DoFadeUpAndDown( OnFadeUp, initialDelay, waitTime, duration ) );
    }

    private IEnumerator DoFadeUpAndDown( System.Action OnFadeUp, float initialDelay, float waitTime, float duration = 0.5f)
    {
        GameScene.IsFadingOutScene = true;
        RealTimer timer = new RealTimer( initialDelay );
        while (initialDelay > 0 && !timer.Expired)
        {
            yield return null;
        }

        // Fades up over the given duration, but the fade down below always takes 0.5 s.
        timer = new RealTimer( duration );
        TooltipGroup.SetActive(false);
        FadeOverlay.gameObject.SetActive(true);
        while (!timer.Expired)
        {
            yield return null;
            FadeOverlay.alpha = timer.ElapsedFraction;
        }
        // One extra frame lets the full cover be drawn before the callback runs.
        yield return null;

        // Called with no null check, so a callback must be passed.
        OnFadeUp();
        if (OnFadeUpFinished != null)
        {
            OnFadeUpFinished();
        }

        // WaitForSeconds uses scaled time, unlike the RealTimer fades around it.
        yield return new WaitForSeconds( waitTime );

        timer = new RealTimer( 0.5f );
        while ( !timer.Expired )
        {
            yield return null;
            FadeOverlay.alpha = 1 - timer.ElapsedFraction;
        }
        FadeOverlay.gameObject.SetActive( false );
        GameScene.IsFadingOutScene = false;
    }

    /// <summary>
    /// Black fade using the given duration, with no delay and no hold.
    /// </summary>
    public void FadeUpAndDownWithColour(System.Action OnFadeUp, float fadeDuration)
    {
        FadeUpAndDownWithColour(OnFadeUp, fadeDuration, 0f, 0f, Color.black);
    }

    public void FadeUpAndDownWithColour(System.Action OnFadeUp, float fadeDuration, float initialDelay, float waitTime, Color color )
    {
        StartCoroutine( DoFadeUpAndDownWithColour(OnFadeUp, fadeDuration, initialDelay, waitTime, color) );
    }

    /// <summary>
    /// Like DoFadeUpAndDown but tints ColouredFade, uses fadeDuration for both directions and
    /// checks the callback for null.
    /// </summary>
    private IEnumerator DoFadeUpAndDownWithColour( System.Action OnFadeUp, float fadeDuration, float initialDelay, float waitTime, Color color )
    {
        GameScene.IsFadingOutScene = true;
        Debug.Log( "do fade up" );
        RealTimer timer = new RealTimer( initialDelay );
        while ( initialDelay > 0 && !timer.Expired )
        {
            yield return null;
        }

        timer = new RealTimer( fadeDuration );
        TooltipGroup.SetActive( false );
        ColouredFade.gameObject.SetActive( true );
        Color startColor = color;
        startColor.a = 0;
        ColouredFade.color = startColor;
        while ( !timer.Expired )
        {
            yield return null;
            // The colour is lerped from the same colour at alpha 0, so only the opacity changes
            // during the fade.
            ColouredFade.color = Color.Lerp( startColor, color, timer.ElapsedFraction );
        }
        yield return null;

        if (OnFadeUp != null)
        {
            OnFadeUp();
        }

        if (OnFadeUpFinished != null)
        {
            OnFadeUpFinished();
        }

        yield return new WaitForSeconds( waitTime );

        timer = new RealTimer( fadeDuration );
        while ( !timer.Expired )
        {
            yield return null;
            ColouredFade.color = Color.Lerp( startColor, color, 1 - timer.ElapsedFraction );
        }
        ColouredFade.gameObject.SetActive( false );
        GameScene.IsFadingOutScene = false;
    }

    public void EnableTouchIndicators()
    {
        _showTouches = true;
    }
    /// <summary>
    /// Hides the indicators shown on the last update and resets the count, so turning display back
    /// on starts clean.
    /// </summary>
    public void DisableTouchIndicators()
    {
        _showTouches = false;
        for ( int i = 0; i < _numTouchesActive; ++i )
        {
            TouchIndicators[i].gameObject.SetActive( false );
        }
        _numTouchesActive = 0;

    }

    /// <summary>
    /// Both sound helpers read the sound names from Instance, so an instance must exist.
    /// </summary>
    public static void PlayButtonSound()
    {
        MasterAudio.PlaySoundAndForget( Instance.ButtonSound );
    }

    public static void PlayShortPageTurnSound( float volumeScale = 1, float pitchScale = 1 )
    {
        MasterAudio.PlaySoundAndForget( Instance.PageTurnShortSound, volumeScale, pitchScale );
    }

    public void ShowPopupUI( string Message, string ConfirmText, string CancelText, System.Action OnConfirm, System.Action OnCancel = null, bool SelectConfirm = false )
    {
        Popup.Show( Message, ConfirmText, CancelText, OnConfirm, OnCancel, SelectConfirm );
    }
    /// <summary>
    /// Reports the popup as visible while its object is active.
    /// </summary>
    public bool PopupVisible()
    {
        return Popup.gameObject.activeSelf;
    }

    /// <summary>
    /// With no instance the line is queued for OnEnable; otherwise it is appended and the text is
    /// shown only while ShowDebugText is set.
    /// </summary>
    public static void AddDebugText( string text )
    {
        if ( Instance == null )
        {
            QueuedDebugText += text + "\n";
        }
        else
        {
            Instance.DebugText.gameObject.SetActive(ShowDebugText);
            Instance.DebugText.text += text + "\n";
        }
    }

    public static void ClearDebugText()
    {
        QueuedDebugText = "";
        if ( Instance != null )
        {
            Instance.DebugText.gameObject.SetActive( false );
            Instance.DebugText.text = "";
        }
    }

    /// <summary>
    /// The text is shown only when allowed and not empty.
    /// </summary>
    public static void SetShowDebugText( bool show )
    {
        ShowDebugText = show;
        if ( Instance != null )
        {
            Instance.DebugText.gameObject.SetActive( show && Instance.DebugText.text.Length > 0 );
        }
    }

    public void DoSecretFlash()
    {
        StartCoroutine(UpdateSecretFlash());
    }

    /// <summary>
    /// White flash: rises to 0.6 alpha over 0.2 s, holds 0.2 s, then falls to 0 over 0.2 s. The
    /// image is hidden only if its alpha ended at exactly 0.
    /// </summary>
    private IEnumerator UpdateSecretFlash()
    {
        TooltipText.text = "";
        RealTimer timer = new RealTimer( 0.2f );
        WhiteFade.gameObject.SetActive( true );
        WhiteFade.color = new Color( 1, 1, 1, 0 );
        while ( !timer.Expired )
        {
            yield return null;
            WhiteFade.color = new Color( 1, 1, 1, Mathf.Lerp( 0,0.6f, timer.ElapsedFraction ) );
        }
        timer = new RealTimer( 0.2f );
        while ( !timer.Expired )
        {
            yield return null;
        }
        timer = new RealTimer( 0.2f );
        while ( !timer.Expired )
        {
            yield return null;
            WhiteFade.color = new Color( 1, 1, 1, Mathf.Lerp( 0.6f, 0f, timer.ElapsedFraction ) );
        }
        yield return null;

        if ( WhiteFade.color.a == 0 )
        {
            WhiteFade.gameObject.SetActive( false );
        }
    }

#endregion

    /// <summary>
    /// Each show must be paired with a hide. Show, show, hide leaves the count at 1, so the blur
    /// and the darker vignette stay. Extra hides stop at zero.
    /// </summary>
    public void OnShowScreenBlur( bool showing )
    {
        if ( showing )
            _showingBlurCounter++;
        else
            _showingBlurCounter--;
        if ( _showingBlurCounter < 0 )
            _showingBlurCounter = 0;
        showing = ShowScreenBlur;
        // The vignette uses VignetteAlphaBehindBlur while any blur is requested and
        // VignetteAlphaLandscape otherwise.
        Vignette.color = Vignette.color.SetAlpha( showing ? VignetteAlphaBehindBlur : VignetteAlphaLandscape);
        if ( OnBlurChanged != null )
            OnBlurChanged( showing );
    }

    /// <summary>
    /// Gives a point in canvas units relative to the centre of the area that camera covers, scaled
    /// by its viewport rect. With vec.x 0.75, a canvas 1920 units wide and rect width 0.5: 0.75 *
    /// 1920 * 0.5 - 1920 * 0.5 * 0.5 gives 240. z keeps the depth from the camera.
    /// </summary>
    public Vector3 GetScreenPosForUI(Vector3 worldPos, Camera camera, bool keepOnScreen = false)
    {
        RectTransform rectTransform = Canvas.GetComponent<RectTransform>();
        float scale = 1;
        Vector3 vec = camera.WorldToViewportPoint( worldPos );

        if ( keepOnScreen )
        {
            // A point behind the camera is moved along the camera's forward axis by -z + 1, which
            // puts it at depth 1. For example, z of -3 moves it 4 units forward.
            if ( vec.z < 0 )
            {
                worldPos += camera.transform.forward * ( -vec.z + 1);
                vec = camera.WorldToViewportPoint(worldPos);
           }
        }

        Vector3 result = new Vector3( vec.x * rectTransform.sizeDelta.x * scale * camera.rect.width - rectTransform.sizeDelta.x  * scale * 0.5f * camera.rect.width,
                                          vec.y * rectTransform.sizeDelta.y * scale * camera.rect.height - rectTransform.sizeDelta.y * scale * 0.5f * camera.rect.height
                                , vec.z );
        return result;
    }

    public void UpdateVignetteVisibility()
    {
    }

    /// <summary>
    /// Each player camera gets a viewport keyed by its player's index.
    /// </summary>
    private void OnCameraAdded( GameCamera camera )
    {
        AddViewport( camera.PlayerCamera.Player.Index );
    }

    /// <summary>
    /// Removes and destroys only the first viewport whose Id matches the removed camera's player.
    /// </summary>
    private void OnCameraRemoved( GameCamera camera )
    {
        for ( int i = 0; i < _viewports.Count; ++i )
        {
            if ( _viewports[i].Id == camera.PlayerCamera.Player.Index )
            {
                Destroy( _viewports[i].gameObject );
                _viewports.RemoveAt( i );
                return;
            }
        }
    }

    /// <summary>
    /// Builds a viewport for a player. The first one goes under UIHolder; once a second exists, all
    /// of them live on the split-screen canvas.
    /// </summary>
    public Viewport AddViewport( int Id )
    {
        Viewport viewport = Instantiate( ViewportPrefab );

        // Stores the original reference height once, so ResetViewports can restore it.
        if ( _cachedReferenceResolution == 0 )
        {
            _cachedReferenceResolution = (int)CanvasScalar.referenceResolution.y;
        }

        // When the second viewport arrives, the first is moved onto the split-screen canvas and
        // that canvas is turned on.
        if ( _viewports.Count == 1 )
        {
            SplitScreenCanvas.gameObject.SetActive( true );
            _viewports[0].transform.SetParent( SplitScreenCanvas.transform, false );
        }

        viewport.transform.SetParent( _viewports.Count > 0 ? SplitScreenCanvas.transform : UIHolder, false );
        viewport.Id = Id;
        viewport.Setup();
        viewport.transform.localPosition = Vector3.zero;
        viewport.transform.localScale = Vector3.one;
        viewport.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
        _viewports.Add( viewport );

        if ( GameScene.IsSplitScreen )
        {
            if ( _viewports.Count > 1 )
            {
                SplitScreenDividerVert.SetActive( true );
                // Two viewports raise the split canvas reference height halfway towards
                // CanvasHeightScale4Players; three or more use the full factor. With a height of
                // 1080 and a factor of 2, that gives 1620 and then 2160.
                SplitScreenCanvasScalar.referenceResolution = new Vector2(CanvasScalar.referenceResolution.x,CanvasScalar.referenceResolution.y * Mathf.Lerp(1,CanvasHeightScale4Players,0.5f));
            }
            if ( _viewports.Count > 2 )
            {
                SplitScreenDividerHoriz.SetActive( true );
                SplitScreenCanvasScalar.referenceResolution = new Vector2(CanvasScalar.referenceResolution.x,CanvasScalar.referenceResolution.y * CanvasHeightScale4Players);
            }
        }

        // The filler object shows only when there are exactly three viewports.
        SplitScreen3PlayerFiller.SetActive( _viewports.Count == 3 );
        return viewport;
    }

    /// <summary>
    /// Returns null when no viewport has that Id.
    /// </summary>
    public Viewport GetViewport( int Id )
    {
        for ( int i = 0; i < _viewports.Count; ++i )
        {
            if ( _viewports[i].Id == Id )
                return _viewports[i];
        }
        return null;
    }


    /// <summary>
    /// Destroys every viewport, hides the dividers and filler, and puts back the main scaler's
    /// reference height if it was stored.
    /// </summary>
    public void ResetViewports()
    {
        for ( int i = 0; i < _viewports.Count; ++i )
        {
            Destroy( _viewports[i].gameObject );
        }
        _viewports.Clear();

        SplitScreenDividerVert.SetActive( false );
        SplitScreenDividerHoriz.SetActive( false );
        SplitScreen3PlayerFiller.SetActive( false );
        if ( _cachedReferenceResolution > 0 )
        {
            CanvasScalar.referenceResolution = new Vector2(CanvasScalar.referenceResolution.x, _cachedReferenceResolution);
        }
    }
}
