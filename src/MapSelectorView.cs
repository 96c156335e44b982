/*
 * Runs the map screen, where a menu camera pans over 3D terrain while 2D labels track courses or
 * holes on the canvas. Start resets players and time scale, and runs FinalizeUI at once if the
 * camera has finished setup. FinalizeUI creates a label and a dot-menu button per qualifying rest
 * point. Each LateUpdate projects the labels onto the canvas and fades course labels by camera
 * distance. It takes a fully visible label as the current selector and fades in the course panel
 * after 0.3 s. Locked courses and holes show a short fading prompt from a coroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using DarkTonic.MasterAudio;
using Peltelix.Core;

public class MapSelectorView : View
{
    public HoleUI3D HoleUI3dPrefab;
    public CourseUI3D CourseUI3dPrefab;
    /// <summary>
    /// World-space offset added to each label's anchor point before it is projected through the
    /// menu camera.
    /// </summary>
    public Vector3 CourseUIOffset = new Vector3(4f, 2f, -6f);
    public CanvasGroup CourseUIParent;
    public Vector3 CourseUIOffsetSelected;
    public CanvasGroup CourseLockedPrompt;
    public Text CourseLockedText;
    public Text StarsText;
    public GameObject StarHolder;
    public CanvasGroup CourseCanvasGroup;
    public Button FreePlayButton;
    public GameObject FreePlayGroup;
    public TextButton BackButton;
    public Text FreePlayStarsText;
    /// <summary>
    /// Horizontal world distances from the camera over which a course label fades from full to zero
    /// alpha.
    /// </summary>
    public float TerrainUIFadeOffStartDist = 1f;
    public float TerrainUIFadeOffEndDist = 6f;
    public RectTransform CourseInfoContent;
    public Transform CourseInfoLandscapePanel;
    public Transform CourseInfoPortraitPanel;
    public RawImage CourseInfoBackgroundPanel;
    public Button CancelCourseInfoButton;
    public Text CourseInfoNumHolesText;
    public DotMenuUI DotMenu;
    public HoleSelectionView HoleSelector;

    [MasterAudio.SoundGroupAttribute]
    public string GameModeScreenAppear;
    [MasterAudio.SoundGroupAttribute]
    public string GameModeScreenClose;
    [MasterAudio.SoundGroupAttribute]
    public string PlayGameModeSound;

    private List<CourseUI3D> _courseUI = new List<CourseUI3D>();
    private List<HoleUI3D> _holeUI = new List<HoleUI3D>();
    private SceneSelection _currentSelector = null;
    private bool _inCourseSelector;
    /// <summary>
    /// Kept so that a new locked prompt can stop the one already running before it starts.
    /// </summary>
    private System.Collections.IEnumerator _courseLockedPromptCouroutine;
    private static int _desiredCourseIdx = 0;
    /// <summary>
    /// Highest course label alpha seen in the current LateUpdate pass; reset at the start of that
    /// pass.
    /// </summary>
    private float _mostVisibleHoleAlpha;
    /// <summary>
    /// Real time for which some course label has stayed at full alpha; drives the course panel
    /// fade-in.
    /// </summary>
    private float _timeMostVisibleHoleVisible;

    public float BGFadeLandscapeWidth = 510f;
    public float CourseUIYPosLandscape = -194f;
    public float CourseUIAnchoredOffsetX = 50f;

    /// <summary>
    /// Executed when this screen appears
    /// </summary>
    private void Start()
    {
        GameScene.EnterControllerState(Peltelix.Core.EControllerState.Menu);

        MenuCamera.InMainMenu = false;

        GameScene.CurrentPlayerIdx = 0;
        // Make sure we are always resetting players so they don't get stuck on ice!
        for (int i = 0; i < GameScene.Players.Count; i++)
        {
            GameScene.Players[i].Reset();
        }

        // Sets the time scale back to 1 so scaled-time movement runs at normal speed on this
        // screen.
        Time.timeScale = 1;

        int stars = GameScene.Instance.GameData.GetNumStars();
        StarsText.text = stars.ToString();
        CourseLockedPrompt.gameObject.SetActive(false);
        CourseCanvasGroup.gameObject.SetActive(false);

        // Lays out the view for the current screen size before any label is placed.
        OnViewResolutionChanged(new Vector2(Screen.width, Screen.height));

        // The event is static, so OnDestroy removes this handler again.
        MenuCamera.OnFinishedMainMenuBlend += OnFinishedMainMenuBlend;
        MenuCamera cam = MenuCamera.Instance;
        // When the camera is missing or not set up yet, labels are not built here.
        if(cam != null && cam.FinishedSetUp)
        {
            FinalizeUI();
        }
    }

    /// <summary>
    /// Gathers the terrain under each active camera rest point, resets the game flags to local
    /// play, then creates labels. A hole gets a label only if it exists and is either visible when
    /// hidden or a found secret. A course gets one unless it is hidden, and any course label
    /// switches the view into course-selector mode and hides the back button. Each label also adds
    /// a dot-menu button.
    /// </summary>
    public void FinalizeUI()
    {
        MenuCamera cam = MenuCamera.Instance;
        List<BlockyTerrain> terrain = new List<BlockyTerrain>();
        foreach (MenuCamera.RestData rt in cam.RestPoints)
        {
            if (rt.Active)
            {
                BlockyTerrain terr = rt.Trans.GetComponentInChildren<BlockyTerrain>();
                if (terr != null)
                {
                    terrain.Add(terr);
                }
            }
        }

        GameScene.GameMode = GameScene.EGameMode.Normal;

        GameScene.InOnlineGame = false;
        GameScene.InPassAndPlay = false;
        GameScene.IsSplitScreen = false;

        if (MenuCamera.InMainMenu)
        {
            CourseUIParent.gameObject.SetActive(false);
        }

        foreach (BlockyTerrain t in terrain)
        {
            SceneSelection sel = t.GetComponent<SceneSelection>();
            if (sel != null)
            {
                if (sel.Hole != null)
                {
                    if (sel.Hole.Exists && (sel.Hole.IsVisibleWhenHidden || (sel.Hole.IsSecret && sel.Hole.SecretFound)))
                    {
                        HoleUI3D holeUi = Instantiate(HoleUI3dPrefab);
                        holeUi.name = "holeUI " + sel.Hole.name;
                        _holeUI.Add(holeUi);
                        holeUi.transform.SetParent(CourseUIParent.transform, false);
                        holeUi.transform.localScale = Vector3.one;
                        holeUi.InitHole(sel);
                        UpdateHoleUIPos(holeUi);
                        DotMenu.AddButton(SelectDotMenuItem);
                    }
                }
                else if (sel.Course != null)
                {
                    if (!sel.Course.IsHidden())
                    {
                        int hiddenCalibrain = 0;
                        for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; i++)
                        {
                            CourseData course = GameScene.Instance.GameData.Courses[i];
                            if (course.IsHidden() && (sel.Course.DefaultPosition > course.DefaultPosition))
                            {
                                hiddenCalibrain++;
                            }
                        }

                        CourseUI3D courseUi = Instantiate(CourseUI3dPrefab);
                        _courseUI.Add(courseUi);
                        courseUi.name = "courseUI " + t.name;
                        courseUi.transform.SetParent(CourseUIParent.transform, false);
                        courseUi.transform.localScale = Vector3.one;
                        UpdateCourseUIPos(courseUi);
                        courseUi.InitCourse(sel);
                        BackButton.gameObject.SetActive(false);
                        _inCourseSelector = true;
                        DotMenu.AddButton(SelectDotMenuItem);
                    }
                }
            }
        }

        // On a fresh visit the camera blends into the course selector. When returning with a
        // remembered course, the labels appear straight away and the remembered course is cleared.
        if (_inCourseSelector && GameScene.LastCourse == null)
        {
            EnterCourseSelector(true);
        }

        if (GameScene.LastCourse != null)
        {
            CourseUIParent.gameObject.SetActive(true);
            GameScene.LastCourse = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MenuCamera.OnFinishedMainMenuBlend -= OnFinishedMainMenuBlend;
    }

    /// <summary>
    /// Labels stay hidden while the camera moves; OnFinishedMainMenuBlend shows them again if the
    /// camera ended outside the main menu.
    /// </summary>
    public void EnterCourseSelector(bool doBlend = true)
    {
        MenuCamera.Instance.StartCoroutine(MenuCamera.Instance.MoveCameraBetweenMainMenu(doBlend));
        CourseUIParent.gameObject.SetActive(false);
    }

    void OnFinishedMainMenuBlend()
    {
        CourseUIParent.gameObject.SetActive(!MenuCamera.InMainMenu);
    }

    /// <summary>
    /// Places a course label on the canvas. The viewport x in 0..1 becomes a centred x, so on a
    /// 1920-wide canvas 0.75 gives 0.75*1920-960 = 480, while y stays at CourseUIYPosLandscape.
    /// </summary>
    void UpdateCourseUIPos(CourseUI3D uiObj)
    {
        MenuCamera cam = MenuCamera.Instance;
        if (cam == null || MenuCamera.Instance.Camera == null)
        {
            return;
        }

        RectTransform baseRect = GameUI.Instance.Canvas.GetComponent<RectTransform>();
        float offset = CourseUIYPosLandscape;
        Vector2 newPos;

        // A label without a selector is only positioned, with no fading or focus handling.
        if (uiObj.Selector == null)
        {
            Vector3 holeTransformPosition = uiObj.Pos + CourseUIOffset;
            Vector2 viewPos = cam.Camera.WorldToViewportPoint(holeTransformPosition);
            newPos = new Vector2(viewPos.x * baseRect.sizeDelta.x - baseRect.sizeDelta.x * 0.5f, offset);
            uiObj.RectTransform.anchoredPosition = newPos;
            return;
        }

        Vector3 holeTransformPos = uiObj.Selector.transform.position + CourseUIOffset;
        Vector2 localViewPos = cam.Camera.WorldToViewportPoint(holeTransformPos);
        Vector2 localNewPos = new Vector2(localViewPos.x * baseRect.sizeDelta.x - baseRect.sizeDelta.x * 0.5f, offset);
        uiObj.RectTransform.anchoredPosition = localNewPos;

        // Fade is the horizontal distance to the camera, mapped from the start..end distance range
        // onto 1..0. The frame's highest value is kept for the panel timer.
        float fade = MathHelper.MapValueOntoRange(Mathf.Abs(holeTransformPos.x - cam.transform.position.x), TerrainUIFadeOffStartDist, TerrainUIFadeOffEndDist, 1, 0);
        _mostVisibleHoleAlpha = Mathf.Max(_mostVisibleHoleAlpha, fade);

        // Because LateUpdate clears _currentSelector first, UpdateCourseInfo runs on every frame a
        // label sits at full alpha, not only when the selector changes.
        if (fade == 1)
        {
            if (_currentSelector != uiObj.Selector)
            {
                _currentSelector = uiObj.Selector;
                UpdateCourseInfo();
            }
        }
        else if (HoleSelector.Course == uiObj.Course && HoleSelector.gameObject.activeSelf)
        {
            fade = 1;
        }

        uiObj.Group.alpha = fade;

        // Labels at zero alpha are deactivated, and SetActive is only called when that state
        // changes.
        bool active = fade > 0;
        if (active != uiObj.gameObject.activeSelf)
        {
            uiObj.gameObject.SetActive(active);
        }

        // For the camera's focused selector, the eased FocusLerp slides the label toward canvas x
        // 0. It moves the name and location text toward the right edge less
        // CourseUIAnchoredOffsetX and shifts their pivots to the right. Their alignment flips past
        // the halfway point.
        if (uiObj.Selector == cam.CurrentSelector)
        {
            float lerp = iTween.FloatInterp(0, 1, cam.FocusLerp, iTween.EaseType.easeInOutCubic);
            localNewPos.x = Mathf.Lerp(localNewPos.x, 0, lerp);
            uiObj.RectTransform.anchoredPosition = localNewPos;
            
            Vector3 namePos = (Vector3)uiObj.NameText.rectTransform.anchoredPosition;
            namePos.x = Mathf.Lerp(0, baseRect.rect.width * 0.5f - CourseUIAnchoredOffsetX, lerp);
            // Both copies of the name grow from the cached font size to the cached size times
            // FocusedFontScale, so 40 with a scale of 1.5 reaches 60 at full focus.
            uiObj.NameText.resizeTextMaxSize = uiObj.NameText2.resizeTextMaxSize = (int)Mathf.Lerp(uiObj.CachedFontSize, uiObj.CachedFontSize * uiObj.FocusedFontScale, lerp);
            uiObj.NameText.fontSize = uiObj.NameText2.fontSize = uiObj.NameText.resizeTextMaxSize;
            uiObj.NameText.rectTransform.pivot = uiObj.NameText2.rectTransform.pivot = new Vector3(Mathf.Lerp(0.5f, 1, lerp), 0.5f);
            uiObj.NameText.rectTransform.anchoredPosition = uiObj.NameText2.rectTransform.anchoredPosition = namePos;
            uiObj.NameText.alignment = uiObj.NameText2.alignment = lerp > 0.5f ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter;

            namePos = uiObj.LocationText.rectTransform.anchoredPosition;
            namePos.x = Mathf.Lerp(0, baseRect.rect.width * 0.5f - CourseUIAnchoredOffsetX, lerp);
            uiObj.LocationText.rectTransform.pivot = uiObj.LocationText2.rectTransform.pivot = new Vector3(Mathf.Lerp(0.5f, 1, lerp), 0.5f);
            uiObj.LocationText.rectTransform.anchoredPosition = uiObj.LocationText2.rectTransform.anchoredPosition = namePos;
            uiObj.LocationText.alignment = uiObj.LocationText2.alignment = lerp > 0.5f ? TextAnchor.MiddleRight : TextAnchor.MiddleCenter;

            // The dot menu fades out as focus rises and is deactivated once FocusLerp reaches 1.
            DotMenu.Group.alpha = 1 - cam.FocusLerp;
            bool dotMenuActive = cam.FocusLerp < 1;
            if(dotMenuActive != DotMenu.gameObject.activeSelf)
            {
                DotMenu.gameObject.SetActive(dotMenuActive);
            }
        }
    }

    /// <summary>
    /// Places a hole label by mapping both viewport axes to centred canvas coordinates, with no
    /// fading.
    /// </summary>
    void UpdateHoleUIPos(HoleUI3D uiObj)
    {
        if (MenuCamera.Instance == null || MenuCamera.Instance.Camera == null)
        {
            return;
        }

        RectTransform baseRect = GameUI.Instance.Canvas.GetComponent<RectTransform>();

        Vector3 holeTransformPos = uiObj.Pos + CourseUIOffset;
        Vector2 viewPos = MenuCamera.Instance.Camera.WorldToViewportPoint(holeTransformPos);
        Vector2 newPos = new Vector2(viewPos.x * baseRect.sizeDelta.x - baseRect.sizeDelta.x * 0.5f, viewPos.y * baseRect.sizeDelta.y - baseRect.sizeDelta.y * 0.5f);
        uiObj.RectTransform.anchoredPosition = newPos;
    }
    
    /// <summary>
    /// Per-frame aggregates are reset before the labels are updated, and only the label set for the
    /// current mode is processed.
    /// </summary>
    private void LateUpdate()
    {
        _mostVisibleHoleAlpha = 0;
        _currentSelector = null;
        if (_inCourseSelector)
        {
            for (int i = 0; i < _courseUI.Count; i++)
            {
                UpdateCourseUIPos(_courseUI[i]);
            }
        }
        else
        {
            for (int i = 0; i < _holeUI.Count; i++)
            {
                UpdateHoleUIPos(_holeUI[i]);
            }
        }

        // Any frame without a fully visible course label restarts the timer, which counts real
        // time.
        if (_mostVisibleHoleAlpha == 1)
        {
            _timeMostVisibleHoleVisible += RealTime.deltaTime;
        }
        else
        {
            _timeMostVisibleHoleVisible = 0;
        }

        UpdateMapUIPanel();
    }

    /// <summary>
    /// While the hole selector is open, the course panel fades out at 10 per second and is then
    /// deactivated. Otherwise, once a label has been fully visible for longer than 0.3 s, the panel
    /// is activated at alpha 0 and fades in at 5 per second. In any other case its alpha is left as
    /// it is.
    /// </summary>
    void UpdateMapUIPanel()
    {
        if (HoleSelector.gameObject.activeSelf)
        {
            CourseCanvasGroup.alpha = Mathf.MoveTowards(CourseCanvasGroup.alpha, 0, Time.unscaledDeltaTime * 10);

            if (CourseCanvasGroup.alpha <= 0)
            {
                CourseCanvasGroup.gameObject.SetActive(false);
            }
        }
        else if (_timeMostVisibleHoleVisible > 0.3f)
        {
            if (!CourseCanvasGroup.gameObject.activeSelf)
            {
                CourseCanvasGroup.gameObject.SetActive(true);
                CourseCanvasGroup.alpha = 0f;
            }

            CourseCanvasGroup.alpha = Mathf.MoveTowards(CourseCanvasGroup.alpha, 1, Time.unscaledDeltaTime * 5);
        }
    }
    
    /// <summary>
    /// Opens the hole selector for a playable course and returns true; otherwise shows the locked
    /// prompt and returns false.
    /// </summary>
    public bool SelectCourse(CourseData course)
    {
        if (course.CanPlay)
        {
            HoleSelector.Show(course);
            BackButton.gameObject.SetActive(false);
            return true;
        }
        
        StopGameCoroutine(_courseLockedPromptCouroutine);
        CourseLockedText.text = "Course locked for demo";
        _courseLockedPromptCouroutine = StartGameCoroutine(ShowCourseLockedPrompt());
        return false;
    }
    
    /// <summary>
    /// Uses the selector found by the most recent LateUpdate, which is set only while a course
    /// label is at full alpha.
    /// </summary>
    public void OnFreePlay()
    {
        if (_currentSelector != null)
        {
            MenuCamera.Instance.ClickOnTerrain(_currentSelector.transform);
        }
    }

    public void BackToMainMenu()
    {
        MenuCamera.InMainMenu = true;
        MenuCamera.Instance.StartCoroutine(MenuCamera.Instance.MoveCameraBetweenMainMenu(true));
        CourseUIParent.gameObject.SetActive(false);
        GameUI.Instance.SetUI(GameUI.UIType.MainMenu);
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        // Back leaves only from the course selector, and only when the camera is outside the main
        // menu, not blending, and no hole selector is open.
        if (InputHelper.PressedBackButton() && _inCourseSelector && !MenuCamera.InMainMenu && !MenuCamera.BlendingBetweenMainMenu && !HoleSelector.gameObject.activeSelf)
        {
            BackToMainMenu();
            return;
        }
    }

    public bool IsButtonHighlighted(Button button)
    {
        return button.gameObject.activeSelf && EventSystem.current.currentSelectedGameObject == button.gameObject;
    }

    private void SetAllowExitToHome(bool allow)
    {
    }

    public void OnCancelMapUI()
    {
        MasterAudio.PlaySoundAndForget(GameModeScreenClose, 1f, null, 0f, null, null);
        MenuCamera.Instance.RestoreControl();
    }

    /// <summary>
    /// Starts course-locked timer
    /// </summary>
    private System.Collections.IEnumerator ShowCourseLockedPrompt()
    {
        CourseLockedPrompt.gameObject.SetActive(true);
        CourseLockedPrompt.alpha = 1.0f;

        RealTimer timer = new RealTimer(1.0f);

        while (!timer.Expired) { yield return true; }

        timer.Start(0.5f);

        while (!timer.Expired)
        {
            yield return true;
            CourseLockedPrompt.alpha = 1.0f - timer.ElapsedFraction;
        }

        CourseLockedPrompt.gameObject.SetActive(false);
    }

    public bool CanShowMapUI()
    {
        return true;
    }

    /// <summary>
    /// A hole selector always shows the hole-locked prompt. A course needing more stars than owned,
    /// without the unlock cheat, shows the shortfall, so 30 required with 12 owned reports 18.
    /// Otherwise the free-play star count is shown as owned/possible, and the free-play group and
    /// back button appear only outside multiplayer.
    /// </summary>
    private void UpdateCourseInfo()
    {
        if (_currentSelector == null)
        {
            return;
        }
        int stars = GameScene.Instance.GameData.GetNumStars();

        if (_currentSelector.Hole != null)
        {
            StopGameCoroutine(_courseLockedPromptCouroutine);
            CourseLockedText.text = Localization.Get("LOC_Prompt_HoleLocked", true);
            _courseLockedPromptCouroutine = StartGameCoroutine(ShowCourseLockedPrompt());
            return;
        }

        if (stars < _currentSelector.Course.StarsRequired && !GameData.HasUnlockedAllByCheat)
        {
            StopGameCoroutine(_courseLockedPromptCouroutine);
            CourseLockedText.text = string.Format(Localization.Get("LOC_Prompt_CourseLocked", true), _currentSelector.Course.StarsRequired - stars);
            _courseLockedPromptCouroutine = StartGameCoroutine(ShowCourseLockedPrompt());
            return;
        }

        if (_currentSelector.Course != null)
        {
            FreePlayStarsText.text = string.Format("{0}/{1}", _currentSelector.Course.GetNumFreePlayStars(), _currentSelector.Course.GetPossibleFreePlayStars());
            FreePlayGroup.SetActive(!GameScene.InMultiplayerGame);
            BackButton.gameObject.SetActive(!GameScene.InMultiplayerGame);
        }
    }

    /// <summary>
    /// Clears stats, player data and game data, saves, then refreshes the star count and each
    /// course label's locked state.
    /// </summary>
    private void ResetData()
    {
        GameScene.Instance.GameData.ResetStats();
        PlayerData.EraseData(true);
        GameScene.Instance.GameData.ResetData();
        GameData.Instance.Save();

        int stars = GameScene.Instance.GameData.GetNumStars();
        StarsText.text = stars.ToString();
        for (int i = 0; i < _courseUI.Count; i++)
        {
            _courseUI[i].RefreshLockedStatus();
        }
    }

    public bool CanClickOnTerrain()
    {
        return true;
    }

    /// <summary>
    /// Dot clicks are ignored unless the camera is fully out of focus.
    /// </summary>
    private void SelectDotMenuItem(int index)
    {
        if (MenuCamera.Instance.FocusLerp == 0)
        {
            MenuCamera.Instance.SelectRestDataItem(index);
        }
    }

    public void SetSelectedDotMenuItem(int index)
    {
        DotMenu.SetSelectedIndex(index);
    }
}
