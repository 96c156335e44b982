/*
 * Lets the player view and change game settings through cycle buttons and sliders spread over
 * tabbed pages. Awake wires each control's events to a handler once. Each enable reads the live
 * values from Screen, QualitySettings, Localization and GameData into the controls and then picks
 * the page to show. Handlers write changes back to GameData, and input sensitivity, inversion and
 * FOV changes also go to GameScene.Players[0] so they apply at once. Update routes back and
 * page-switch input and, one frame after a resolution change, checks whether a fullscreen
 * resolution took effect.
 */
using Peltelix.Core;
using Rewired;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Awake runs once and only subscribes handlers. OnEnable runs on every opening and, through
/// InitValues, refills the controls, so values changed in GameData elsewhere show up the next time
/// the view is opened.
/// </summary>
public class OptionsUI : View
{
    public GameObject ContentsGroup;
    public CycleButton ScreenResButton;
    public CycleButton FullScreenToggle;
	public CycleButton GraphicsQualityButton;
	public CycleButton LanguageButton;
	public CycleButton RumbleButton;
	public CycleButton SwitchRumbleButton;
	public CycleButton VSyncButton;
	public CycleButton VSyncCountButton;
	public CycleButton FrameRateLimitButton;
	
	public CycleButton DisplayButton;
	public CycleButton VignetteButton;
	public CycleButton ShowHUDButton;
	public CycleButton FOVButton;
	public SliderButton MotionBlurSlider;
	public SliderButton BloomSlider;
	public SliderButton DistanceFadeSlider;
	public CycleButton BallReturnButton;
	public CycleButton UseGrassButton;
	public CycleButton UseDofButton;
	public CycleButton SSAOButton;
	public CycleButton FXAAButton;

	public SliderButton MusicVolumeSlider;
	public SliderButton SoundsVolumeSlider;

	public CycleButton HighQualityDecalsButton;
	public CycleButton ToggleReverseCameraButton;
	public CycleButton UseScreenFXButton;
	public CycleButton UseScreenFXGraphicsButton;

	public CycleButton AssistModeButton;
	public CycleButton HoleSizeButton;
	public SliderButton AimingSwaySpeedSlider;
	public SliderButton AimingSwayStrengthSlider;
	public CycleButton ShowBouncesButton;
	public CycleButton ShowFullPuttButton;
	public CycleButton ShowFullAimIntersectionButton;
	public CycleButton AllowUndosButton;
	public CycleButton NoChallengeTimersButton;
	public CycleButton UnlimitedFocusButton;

	public SliderButton PadLookHorizSensitivity;
	public SliderButton PadLookVertSensitivity;
	public SliderButton PadAimHorizSensitivity;
	public SliderButton PadAimVertSensitivity;
	public SliderButton PadMoveSensitivity;
	public CycleButton PadInvertLookXButton;
	public CycleButton PadInvertLookYButton;
	public CycleButton PadInvertAimYButton;

	public SliderButton MouseLookHorizSensitivity;
	public SliderButton MouseLookVertSensitivity;
	public SliderButton MouseAimHorizSensitivity;
	public SliderButton MouseAimVertSensitivity;
	public SliderButton KeyboardMoveSensitivity;
	public CycleButton MouseInvertLookXButton;
	public CycleButton MouseInvertLookYButton;
	public CycleButton MouseInvertAimXButton;
	public CycleButton MouseInvertAimYButton;

	public InputRemappingUI ControllerRemapUI;

	public TextButton ResetDataButton;
	public TMPro.TextMeshProUGUI BuildNumberText;
	/// <summary>
	/// Language codes the language button may land on. ChangeLanguage skips every entry of
	/// Localization.knownLanguages that is not listed here, and its loop cannot end unless at least
	/// one known language is listed.
	/// </summary>
	public System.Collections.Generic.List<string> AllowedLanguages = new System.Collections.Generic.List<string>();

	/// <summary>
	/// Tabs of the menu, each a content object paired with its tab button. The order here is the
	/// order PrevPage and NextPage cycle through.
	/// </summary>
	public PageData[] Pages;
	/// <summary>
	/// Every distinct width x height the display reports, sorted by width then height; used while
	/// windowed.
	/// </summary>
	private List<Resolution> _allResolutions;
	/// <summary>
	/// The same list, used in fullscreen. Update removes an entry when fullscreen did not switch to
	/// it. Both lists are rebuilt by InitValues, so removals last only until the view is next
	/// enabled or settings are reset.
	/// </summary>
	private List<Resolution> _resolutions;
	/// <summary>
	/// Index into Pages of the page now shown; OnEnable sets it to -1 only while it chooses a page.
	/// </summary>
	private int _currentPageIndex;
	/// <summary>
	/// FOV values in the same order as FOVButton.Options, so a SelectedIndex maps straight to
	/// degrees. It is appended to on every InitValues while Options is rebuilt; the first entries
	/// always line up with Options, and only those are read.
	/// </summary>
	private List<int> _fovs = new List<int>();

	/// <summary>
	/// Time.frameCount at the last resolution change. Update checks the result on the following
	/// frame and then sets this to -1, so the check runs once per change.
	/// </summary>
	private int _frameToCheckResolution = 1;
	/// <summary>
	/// Index into the list used by ChangeResInternal of the resolution last requested; Update reads
	/// it in its check.
	/// </summary>
	private int _resolutionIndexToCheck;


	private void Awake()
	{
		// Both directions go through ChangeResInternal, with a step of -1 or +1.
		ScreenResButton.OnCycleLeft += OnCycleScreenResLeft;
		ScreenResButton.OnCycleRight += ChangeResolution;

		GraphicsQualityButton.OnCycleLeft += DecreaseQualityLevel;
		GraphicsQualityButton.OnCycleRight += IncreaseQualityLevel;

		LanguageButton.OnCycleLeft += DecreaseLanguage;
		LanguageButton.OnCycleRight += IncreaseLanguage;

		//controller
		PadInvertLookXButton.OnCycleLeft += ToggleInvertControllerLookX;
		PadInvertLookXButton.OnCycleRight += ToggleInvertControllerLookX;

		PadInvertLookYButton.OnCycleLeft += ToggleInvertControllerLookY;
		PadInvertLookYButton.OnCycleRight += ToggleInvertControllerLookY;

		PadInvertAimYButton.OnCycleLeft += ToggleInvertControllerAimY;
		PadInvertAimYButton.OnCycleRight += ToggleInvertControllerAimY;

		// Sliders report step presses through the cycle events and dragged values through
		// OnValueChanged, each with its own handler.
		PadLookHorizSensitivity.OnCycleLeft += DecreasePadLookHorizSensitivity;
		PadLookHorizSensitivity.OnCycleRight += IncreasePadLookHorizSensitivity;
		PadLookHorizSensitivity.OnValueChanged += UpdatePadLookHorizSensitivity;

		PadLookVertSensitivity.OnCycleLeft += DecreasePadLookVertSensitivity;
		PadLookVertSensitivity.OnCycleRight += IncreasePadLookVertSensitivity;
		PadLookVertSensitivity.OnValueChanged += UpdatePadLookVertSensitivity;

		PadAimHorizSensitivity.OnCycleLeft += DecreasePadAimHorizSensitivity;
		PadAimHorizSensitivity.OnCycleRight += IncreasePadAimHorizSensitivity;
		PadAimHorizSensitivity.OnValueChanged += UpdatePadAimHorizSensitivity;

		PadAimVertSensitivity.OnCycleLeft += DecreasePadAimVertSensitivity;
		PadAimVertSensitivity.OnCycleRight += IncreasePadAimVertSensitivity;
		PadAimVertSensitivity.OnValueChanged += UpdatePadAimVertSensitivity;

		PadMoveSensitivity.OnCycleLeft += DecreasePadMoveSensitivity;
		PadMoveSensitivity.OnCycleRight += IncreasePadMoveSensitivity;
		PadMoveSensitivity.OnValueChanged += UpdatePadMoveSensitivity;

		//keyboard/mouse
		MouseInvertLookXButton.OnCycleLeft += ToggleInvertMouseLookX;
		MouseInvertLookXButton.OnCycleRight += ToggleInvertMouseLookX;

		MouseInvertLookYButton.OnCycleLeft += ToggleInvertMouseLookY;
		MouseInvertLookYButton.OnCycleRight += ToggleInvertMouseLookY;

		MouseInvertAimXButton.OnCycleLeft += ToggleInvertMouseAimX;
		MouseInvertAimXButton.OnCycleRight += ToggleInvertMouseAimX;

		MouseInvertAimYButton.OnCycleLeft += ToggleInvertMouseAimY;
		MouseInvertAimYButton.OnCycleRight += ToggleInvertMouseAimY;

		MouseLookHorizSensitivity.OnCycleLeft += DecreaseMouseLookHorizSensitivity;
		MouseLookHorizSensitivity.OnCycleRight += IncreaseMouseLookHorizSensitivity;
		MouseLookHorizSensitivity.OnValueChanged += UpdateMouseLookHorizSensitivity;

		MouseLookVertSensitivity.OnCycleLeft += DecreaseMouseLookVertSensitivity;
		MouseLookVertSensitivity.OnCycleRight += IncreaseMouseLookVertSensitivity;
		MouseLookVertSensitivity.OnValueChanged += UpdateMouseLookVertSensitivity;

		MouseAimHorizSensitivity.OnCycleLeft += DecreaseMouseAimHorizSensitivity;
		MouseAimHorizSensitivity.OnCycleRight += IncreaseMouseAimHorizSensitivity;
		MouseAimHorizSensitivity.OnValueChanged += UpdateMouseAimHorizSensitivity;

		MouseAimVertSensitivity.OnCycleLeft += DecreaseMouseAimVertSensitivity;
		MouseAimVertSensitivity.OnCycleRight += IncreaseMouseAimVertSensitivity;
		MouseAimVertSensitivity.OnValueChanged += UpdateMouseAimVertSensitivity;

		KeyboardMoveSensitivity.OnCycleLeft += DecreaseKeyboardMoveSensitivity;
		KeyboardMoveSensitivity.OnCycleRight += IncreaseKeyboardMoveSensitivity;
		KeyboardMoveSensitivity.OnValueChanged += UpdateKeyboardMoveSensitivity;

		//gameplay
		SwitchRumbleButton.gameObject.SetActive(false);
		RumbleButton.OnCycleLeft += ToggleRumble;
		RumbleButton.OnCycleRight += ToggleRumble;

		ToggleReverseCameraButton.OnCycleLeft += ToggleReverseCamera;
		ToggleReverseCameraButton.OnCycleRight += ToggleReverseCamera;

		//general
		FullScreenToggle.OnCycleLeft += ChangeFullScreen;
		FullScreenToggle.OnCycleRight += ChangeFullScreen;

		// Unlike the toggles above, these handlers read the button's IsOn or SelectedIndex after
		// the change instead of flipping a stored value.
		VSyncButton.OnOptionChanged += OnVSyncOptionChanged;
		VSyncCountButton.OnOptionChanged += OnVSyncCountOptionChanged;
		FrameRateLimitButton.OnOptionChanged += OnFrameRateLimitChanged;

		VignetteButton.OnOptionChanged += OnVignetteChanged;
		ShowHUDButton.OnOptionChanged += OnShowHUDChanged;

		BallReturnButton.OnOptionChanged += OnBallReturnChanged;
		UseGrassButton.OnOptionChanged += OnGrassChanged;
		UseDofButton.OnOptionChanged += OnUseDofChanged;
		SSAOButton.OnOptionChanged += OnUseSSAOChanged;
		FXAAButton.OnOptionChanged += OnUseFXAAChanged;
		HighQualityDecalsButton.OnOptionChanged += OnHighQualityDecalsChanged;

		// The screen-FX control in use is the graphics one. The other is hidden and the field is
		// repointed, so InitValues and OnUseScreenFXChanged, which both run after Awake, refer to
		// the graphics button.
		UseScreenFXButton.gameObject.SetActive(false);
		UseScreenFXButton = UseScreenFXGraphicsButton;
		UseScreenFXButton.OnOptionChanged += OnUseScreenFXChanged;
		
		FOVButton.OnOptionChanged += OnFOVChanged;
		MotionBlurSlider.OnValueChanged += OnMotionBlurChanged;
		BloomSlider.OnValueChanged += OnBloomChanged;
		DistanceFadeSlider.OnValueChanged += OnDistanceFadeChanged;

		MusicVolumeSlider.OnValueChanged += OnMusicVolumeChanged;
		SoundsVolumeSlider.OnValueChanged += OnSoundsVolumeChanged;

		AssistModeButton.OnOptionChanged += OnAssistModeChanged;
		HoleSizeButton.OnOptionChanged += OnHoleSizeChanged;
		AimingSwaySpeedSlider.OnValueChanged += OnSwaySpeedChanged;
		AimingSwayStrengthSlider.OnValueChanged += OnSwayStrengthChanged;
		ShowBouncesButton.OnOptionChanged += OnShowBouncesChanged;
		AllowUndosButton.OnOptionChanged += OnAllowUndosChanged;
		NoChallengeTimersButton.OnOptionChanged += OnNoChallengeTimersChanged;
		UnlimitedFocusButton.OnOptionChanged += OnUnlimitedFocusChanged;
		ShowFullPuttButton.OnOptionChanged += OnShowFullPuttChanged;
		ShowFullAimIntersectionButton.OnOptionChanged += OnShowFullAimIntersectionChanged;

		BuildNumberText.text = "Build: " + GameData.Instance.BuildNumber;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		// Controls are filled before the loop below chooses a page; see the note at the end of
		// InitValues.
		InitValues();

		// Keep the first page that is already active and hide any other active one, so only one
		// page shows. Meanwhile remember the first page whose tab button is active.
		_currentPageIndex = -1;
		int firstSelectableIndex = -1;
		for (int i = 0; i < Pages.Length; ++i)
		{
			var data = Pages[i];
			//cleanup
			if (data.Page.activeSelf)
			{
				//cleanup
				if (_currentPageIndex == -1)
				{
					_currentPageIndex = i;
				}
				else
				{
					data.Page.SetActive(false);
				}
			}
			if (firstSelectableIndex == -1 && data.IsSelectable)
			{
				firstSelectableIndex = i;
			}
		}
		// No page was active, so the first selectable page is shown. This needs at least one page
		// with an active tab button; otherwise the index stays -1.
		if (_currentPageIndex == -1)
		{
			_currentPageIndex = firstSelectableIndex;
			Pages[_currentPageIndex].Page.SetActive(true);
		}
		SelectPageButton();
	}

	/// <summary>
	/// Fills every control from the current settings. It is also rerun after a settings reset to
	/// refresh what is shown.
	/// </summary>
	private void InitValues()
	{
		//Listing and sorting resolutions
		Resolution[] resolutions = Screen.resolutions;
		// Sorting by width then height puts entries of the same size next to each other, which the
		// pass below relies on.
		_resolutions = resolutions
		                .OrderBy(res => res.width)
		                .ThenBy(res => res.height)
		                .ToList();

		//Probably shouldn't do this but it does say not to rely on the refresh rate member so whatever
		for (int i = _resolutions.Count - 1; i >= 1; --i)
		{
			// Walking backwards lets RemoveAt drop entry i without shifting entries not yet
			// visited. Entries that differ only in refresh rate collapse into the earlier one; for
			// example, 1280x720@60, 1280x720@144, 1920x1080@60 becomes 1280x720, 1920x1080.
			int lastWidth = _resolutions[i].width;
			int lastHeight = _resolutions[i].height;

			if (lastWidth == _resolutions[i - 1].width)
			{
				if (lastHeight == _resolutions[i - 1].height)
				{
					_resolutions.RemoveAt(i);
				}
			}
		}

		// Copied before anything is pruned, so windowed mode keeps the full list.
		_allResolutions = new List<Resolution>(_resolutions);
		
		// Contents may still be hidden from a reset popup.
		ContentsGroup.SetActive(true);

		// Paired with the removal in OnDisable.
		Localization.onLocalize += OnLanguageChanged;
		//system
		FullScreenToggle.IsOn = Screen.fullScreen;
		// In fullscreen the display mode gives the size; when windowed, the window size does.
		int width = Screen.fullScreen ? Screen.currentResolution.width : Screen.width;
		int height = Screen.fullScreen ? Screen.currentResolution.height : Screen.height;
		UpdateResolutionText(width, height);

		UpdateGraphicsQualityText();

		UpdateLanguageText();

		//controller
		PadLookHorizSensitivity.Init(1, 200, GameData.ControllerLookSensitivityX);
		PadLookVertSensitivity.Init(1, 200, GameData.ControllerLookSensitivityY);
		PadAimHorizSensitivity.Init(1, 200, GameData.ControllerAimSensitivityX);
		PadAimVertSensitivity.Init(1, 200, GameData.ControllerAimSensitivityY);
		PadMoveSensitivity.Init(1, 200, GameData.ControllerMoveSensitivity);

		PadInvertLookXButton.IsOn = GameData.InvertControllerLookX;
		PadInvertLookYButton.IsOn = GameData.InvertControllerLookY;
		PadInvertAimYButton.IsOn = GameData.InvertControllerAimY;

		//keyboard/mouse
		MouseLookHorizSensitivity.Init(1, 200, GameData.MouseLookSensitivityX);
		MouseLookVertSensitivity.Init(1, 200, GameData.MouseLookSensitivityY);
		MouseAimHorizSensitivity.Init(1, 200, GameData.MouseAimSensitivityX);
		MouseAimVertSensitivity.Init(1, 200, GameData.MouseAimSensitivityY);
		KeyboardMoveSensitivity.Init(1, 200, GameData.KeyboardMoveSensitivity);

		MouseInvertLookXButton.IsOn = GameData.InvertMouseLookX;
		MouseInvertLookYButton.IsOn = GameData.InvertMouseLookY;
		MouseInvertAimXButton.IsOn = GameData.InvertMouseAimX;
		MouseInvertAimYButton.IsOn = GameData.InvertMouseAimY;

		//gameplay
		FOVButton.Options = new List<string>();
		const int minFov = 30;
		const int maxFov = 150;
		const int fovStep = 5;
		for (int i = minFov; i < maxFov; i += fovStep)
		{
			_fovs.Add(i);
			FOVButton.Options.Add(i.ToString());
		}
		// Maps the stored FOV to an option index after MathHelper.LimitNumberToIntervals applies
		// the step. If that call returns 90, the index is (90 - 30) / 5 = 12.
		int fovIndex = (MathHelper.LimitNumberToIntervals(GameData.DefaultFov, fovStep) - minFov) / fovStep;
		FOVButton.SelectedIndex = fovIndex;
		RumbleButton.IsOn = GameData.RumbleOn;
		ToggleReverseCameraButton.IsOn = GameData.HoldToReverseCamera;

		VSyncButton.IsOn = GameData.VSyncOn;
		// The count can only be changed while VSync is on.
		VSyncCountButton.SetInteractible(VSyncButton.IsOn);
		VSyncCountButton.Options = new List<string>() { "1", "2" };
		// Stored counts 1 and 2 map to option indices 0 and 1.
		VSyncCountButton.SelectedIndex = GameData.VSyncCount - 1;
		FrameRateLimitButton.IsOn = GameData.FixedFrameRate;

		VignetteButton.IsOn = GameData.VignetteOn;
		ShowHUDButton.IsOn = GameData.ShowHUD;
		// Settings stored as fractions are shown scaled by 100. For example, a stored 0.35 shows
		// as 35, and the handlers multiply by 0.01 on the way back.
		MotionBlurSlider.Init(0, 100, GameData.MotionBlur * 100);
		BloomSlider.Init(0, 100, GameData.BloomAmount * 100);
		DistanceFadeSlider.Init(0, 100, GameData.ObjectDistFadeScalar * 100);

		BallReturnButton.IsOn = GameData.BallAutoReturn;
		UseGrassButton.IsOn = GameData.UseGrass;
		UseDofButton.IsOn = GameData.UseDOF;
		FXAAButton.IsOn = GameData.UseFXAA;
		SSAOButton.IsOn = GameData.UseSSAO;
		UseScreenFXButton.IsOn = UseScreenFXGraphicsButton.IsOn = GameData.UseScreenFX;
		
		MusicVolumeSlider.Init(0, 100, GameData.MusicVolume * 100);
		SoundsVolumeSlider.Init(0, 100, GameData.SoundsVolume * 100);

		AimingSwaySpeedSlider.Init(0, 200, GameData.AimingSwaySpeedRaw * 100f);
		AimingSwayStrengthSlider.Init(0, 100, GameData.AimingSwayStrengthRaw * 100f);
		// The option strings are localization keys. The index is stored as HoleSizeInt, so this
		// order must match the stored values.
		HoleSizeButton.Options = new List<string>() { "LOC_SettingsValue_SizeSmall", "LOC_SettingsValue_SizeNormal", "LOC_SettingsValue_SizeLarge" };
		HoleSizeButton.SelectedIndex = GameData.HoleSizeInt;

		
		// Every assist setting is greyed out unless assist mode is on; OnAssistModeChanged keeps
		// this in step later.
		AssistModeButton.IsOn = GameData.AssistModeOn;
		HoleSizeButton.SetInteractible(GameData.AssistModeOn);
		AimingSwaySpeedSlider.SetInteractible(GameData.AssistModeOn);
		AimingSwayStrengthSlider.SetInteractible(GameData.AssistModeOn);
		ShowBouncesButton.IsOn = GameData.ShowBouncesRaw;
		ShowBouncesButton.SetInteractible(GameData.AssistModeOn);
		AllowUndosButton.IsOn = GameData.AllowUndoShotRaw;
		AllowUndosButton.SetInteractible(GameData.AssistModeOn);
		NoChallengeTimersButton.IsOn = GameData.DisableChallengeTimersRaw;
		NoChallengeTimersButton.SetInteractible(GameData.AssistModeOn);
		UnlimitedFocusButton.IsOn = GameData.UnlimitedFocusModeRaw;
		UnlimitedFocusButton.SetInteractible(GameData.AssistModeOn);
		ShowFullPuttButton.IsOn = GameData.ShowFullPuttRaw;
		ShowFullPuttButton.SetInteractible(GameData.AssistModeOn);
		ShowFullAimIntersectionButton.IsOn = GameData.ShowFullAimIntersectRaw;
		ShowFullAimIntersectionButton.SetInteractible(GameData.AssistModeOn);

		// The button means high-quality decals and the stored flag means the opposite, so it is
		// inverted here and in OnHighQualityDecalsChanged.
		HighQualityDecalsButton.IsOn = !GameData.UsingFakeDecals;

		// Selects the top button on Pages[_currentPageIndex]. When called from OnEnable, that is
		// still the index from the previous opening (0 the first time), because the page is only
		// chosen afterwards.
		UpdateSelectedButtonOnPage(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Unsubscribing stops a closed menu from refreshing its text on language changes.
		Localization.onLocalize -= OnLanguageChanged;
	}

	public void Update()
	{
		// Page and back input is read from the first player only.
		var rewiredPlayer = GameScene.Players[0].PlayerInput;
		// Back has priority over page switching. Deactivating the object closes the view and runs
		// OnDisable.
		if (InputHelper.PressedBackButton())
		{
			gameObject.SetActive(false);
		}
		else if (rewiredPlayer.GetButtonDown("PrevPage"))
		{
			ChangePage(-1);
		}
		else if (rewiredPlayer.GetButtonDown("NextPage"))
		{
			ChangePage(1);
		}

		// Runs on the frame after ChangeResInternal requested a resolution, so Screen has had a
		// frame to apply it.
		if(Time.frameCount == _frameToCheckResolution + 1)
		{
			_frameToCheckResolution = -1;

			// Only in fullscreen: the entry is dropped from the fullscreen list when both its
			// width and height differ from the display's, and the label then shows the size the
			// display actually has.
			if(Screen.fullScreen)
			{
				if (Screen.currentResolution.width != _resolutions[_resolutionIndexToCheck].width && 
				Screen.currentResolution.height != _resolutions[_resolutionIndexToCheck].height)
				{
					_resolutions.RemoveAt(_resolutionIndexToCheck);
					UpdateResolutionText(Screen.currentResolution.width, Screen.currentResolution.height);
				}
			}
		}
	}

	void SelectPageButton()
	{
		for (int i = 0; i < Pages.Length; ++i)
		{
			// Only the current page's tab is marked selected.
			Pages[i].Button.SetSelected(_currentPageIndex == i);
		}
	}

	/// <summary>
	/// Steps at most once round all pages, skipping those whose tab button is inactive and wrapping
	/// at both ends. For example, with four pages at index 3 and dir +1, the index wraps to 0; if
	/// page 0 is not selectable, it goes on to 1. Nothing happens while a popup is visible.
	/// </summary>
	void ChangePage(int dir)
	{
		if (!GameUI.Instance.PopupVisible())
		{
			Pages[_currentPageIndex].Page.SetActive(false);
			for (int i = 0; i < Pages.Length; ++i)
			{
				_currentPageIndex += dir;
				//Increment or decrement
				if (_currentPageIndex >= Pages.Length)
				{
					_currentPageIndex = 0;
				}
				else if (_currentPageIndex < 0)
				{
					_currentPageIndex = Pages.Length - 1;
				}

				if (Pages[_currentPageIndex].IsSelectable)
				{
					break;
				}
			}

			Pages[_currentPageIndex].Page.SetActive(true);
			SelectPageButton();
			UpdateSelectedButtonOnPage(false);
		}
	}

	/// <summary>
	/// Clears the selection and default flags on every TextButton of the current page and selects
	/// the one highest on screen (largest world y; on a tie, the first found). The page must hold
	/// at least one TextButton, or topButton stays null. With fromInit, each button also gets
	/// DoInitIfPossible first.
	/// </summary>
	void UpdateSelectedButtonOnPage(bool fromInit)
	{
		TextButton[] buttons = Pages[_currentPageIndex].Page.transform.GetComponentsInChildren<TextButton>();
		float maxY = float.MinValue;
		TextButton topButton = null;
		for (int i = 0; i < buttons.Length; ++i)
		{
			if (fromInit)
			{
				buttons[i].DoInitIfPossible();
			}
			if (buttons[i].Selected)
			{
				buttons[i].SetSelected(false);
			}
			buttons[i].IsDefaultButton = false;

			if (buttons[i].transform.position.y > maxY)
			{
				maxY = buttons[i].transform.position.y;
				topButton = buttons[i];
			}
		}

		topButton.IsDefaultButton = true;
		topButton.SetSelected(true);
		topButton.ForceSelection();
	}

	//Called by buttons on main menu - not OnEnable() so that some buttons can go to specific pages
	public void SelectPageIndex(int index)
	{
		// The index is used as given, without the selectability check ChangePage makes, and focus
		// within the page is not moved.
		Pages[_currentPageIndex].Page.SetActive(false);
		_currentPageIndex = index;
		Pages[_currentPageIndex].Page.SetActive(true);

		SelectPageButton();
	}

	private void OnCycleScreenResLeft()
	{
		ChangeResInternal(-1);
	}
	
	public void ChangeResolution()
	{
		ChangeResInternal(1);
	}

	/// <summary>
	/// Picks the neighbour of the current size in the list for the current mode, wrapping at the
	/// ends. It then applies that size, updates the label and arms the check in Update.
	/// </summary>
	private void ChangeResInternal(int moveDir)
	{
		// Fullscreen uses the pruned list; windowed mode uses the full one.
		List<Resolution> resolutions = Screen.fullScreen ? _resolutions : _allResolutions;

		int selectedIndex = -1;
		int width = Screen.fullScreen ? Screen.currentResolution.width : Screen.width;
		int height = Screen.fullScreen ? Screen.currentResolution.height : Screen.height;
		for (int i = 0; i < resolutions.Count; ++i)
		{
			if (width == resolutions[i].width && height == resolutions[i].height)
			{
				selectedIndex = i;
				break;
			}
		}

		//if we can't find the exact resolution, find a match in width at least
		if (selectedIndex == -1)
		{
			// With no exact match, fall back to the first entry of equal width, and failing that
			// to index 0.
			for (int i = 0; i < resolutions.Count; ++i)
			{
				if (width == resolutions[i].width)
				{
					selectedIndex = i;
					break;
				}
			}

			if (selectedIndex == -1)
			{
				//still can't find it... just set to 0
				selectedIndex = 0;
			}
		}

		//Find the next resolution that's different from the current one
		bool done = false;
		// Step until a different size is reached or the list runs out. Reaching index 0 also stops
		// the loop, and 0 is then used as a valid entry.
		while (!done)
		{
			selectedIndex += moveDir;
			if (selectedIndex >= resolutions.Count || selectedIndex <= 0)
			{
				done = true;
			}
			else
			{
				if (width != resolutions[selectedIndex].width || height != resolutions[selectedIndex].height)
				{
					done = true;
				}
			}
		} 

		//Wrap
		if (selectedIndex >= resolutions.Count)
		{
			// Example with 1280x720, 1600x900 and 1920x1080: from 1920x1080 (index 2), +1 gives 3,
			// which wraps to 0 (1280x720). From 1600x900, -1 stops at 0; from 1280x720, -1 gives
			// -1, which wraps to 2.
			selectedIndex = 0;
		}
		else if (selectedIndex < 0)
		{
			selectedIndex = resolutions.Count - 1;
		}

		int newWidth = resolutions[selectedIndex].width;
		int newHeight = resolutions[selectedIndex].height;
		// Fullscreen or not follows the toggle, while Screen.fullScreen chose the list above.
		Screen.SetResolution(newWidth, newHeight, FullScreenToggle.IsOn);
		// Remembered so Update can check on the next frame whether the display accepted the size.
		_resolutionIndexToCheck = selectedIndex;
		_frameToCheckResolution = Time.frameCount;
		UpdateResolutionText(newWidth, newHeight);
	}

	public void ChangeFullScreen()
	{
		// Both cycle directions land here. The toggle's IsOn is copied, and fullscreen is always
		// set to the exclusive mode.
		Screen.fullScreen = FullScreenToggle.IsOn;
		Screen.fullScreenMode = FullScreenMode.ExclusiveFullScreen;
	}
	
	public void ToggleRumble()
	{
		// Flips the stored value rather than reading RumbleButton, so both cycle directions toggle
		// it.
		GameData.RumbleOn = !GameData.RumbleOn;
	}

	public void ToggleReverseCamera()
	{
		GameData.HoldToReverseCamera = !GameData.HoldToReverseCamera;
	}

	private void UpdateResolutionText(int width, int height)
	{
		ScreenResButton.SecondaryText.text = width + " x " + height;
	}

	private void UpdateGraphicsQualityText()
	{
		// The text is localised, so OnLanguageChanged calls this again.
		GraphicsQualityButton.SecondaryText.text = Localization.Get(QualitySettingData.CurrentQuality.LocName);
	}

	public void IncreaseQualityLevel()
	{
		ChangeQualityLevel(1);
	}

	private void DecreaseQualityLevel()
	{
		ChangeQualityLevel(-1);
	}

	/// <summary>
	/// Cycles through QualitySettings.names with wrapping; with six levels, +1 from level 5 gives
	/// 0. With only one level, the new level equals the current one and nothing is applied.
	/// </summary>
	private void ChangeQualityLevel(int dir)
	{
		int currentLevel = QualitySettings.GetQualityLevel();
		int newQuality = currentLevel + dir;

		if (newQuality >= QualitySettings.names.Length)
		{
			newQuality = 0;
		}
		else if (newQuality < 0)
		{
			newQuality = QualitySettings.names.Length - 1;
		}

		if (newQuality != currentLevel)
		{
			QualitySettings.SetQualityLevel(newQuality);
			// Stored by name. QualitySettingData gets the same name so that its CurrentQuality
			// label matches.
			GameData.QualityName = QualitySettings.names[newQuality];

			QualitySettingData.SetQuality(QualitySettings.names[newQuality]);

			UpdateGraphicsQualityText();
		}
	}

	private void DecreaseLanguage()
	{
		ChangeLanguage(-1);
	}

	public void IncreaseLanguage()
	{
		ChangeLanguage(1);
	}

	/// <summary>
	/// Starts from the current language's index in knownLanguages and steps, wrapping, until it
	/// finds a language in AllowedLanguages. If only the current language is allowed, it comes back
	/// to itself. If the current language is not known, IndexOf gives -1, so a step of +1 starts
	/// the search at 0.
	/// </summary>
	void ChangeLanguage(int dir)
	{
		int count = Localization.knownLanguages.Length;
		int newIndex = System.Array.IndexOf(Localization.knownLanguages, Localization.language);
		do
		{
			newIndex += dir;
			if (newIndex >= count)
			{
				newIndex = 0;
			}
			else if (newIndex < 0)
			{
				newIndex = count - 1;
			}
		} while (!AllowedLanguages.Contains(Localization.knownLanguages[newIndex]));

		string newLanguage = Localization.knownLanguages[newIndex];
		// Saved to GameData and applied to Localization; the label is then looked up in the new
		// language.
		GameData.Language = newLanguage;
		Localization.language = newLanguage;
		UpdateLanguageText();
	}

	void UpdateLanguageText()
	{
		LanguageButton.SecondaryText.text = Localization.Get("LanguageSelectors");
	}

	void OnLanguageChanged()
	{
		// The language label is set by ChangeLanguage, so only the quality label needs refreshing
		// here.
		UpdateGraphicsQualityText();
	}
	
	/// <summary>
	/// Adds dir and clamps the result to 5..200. For example, 197 + 5 gives 200, and 7 - 5 gives 5.
	/// </summary>
	private int ChangeSensitivity(int sensitivity, int dir)
	{
		sensitivity += dir;
		sensitivity = Mathf.Clamp(sensitivity, 5, 200);
		return sensitivity;
	}

	//Pad
	private void DecreasePadLookHorizSensitivity()
	{
		// Each pad and mouse handler stores the new value in GameData and on the first player in
		// one chained assignment. Step presses start from the stored value, not from the slider.
		GameData.ControllerLookSensitivityX = GameScene.Players[0].ControllerLookSensitivityX = ChangeSensitivity(GameData.ControllerLookSensitivityX, -5);
	}

	public void IncreasePadLookHorizSensitivity()
	{
		GameData.ControllerLookSensitivityX = GameScene.Players[0].ControllerLookSensitivityX = ChangeSensitivity(GameData.ControllerLookSensitivityX, 5);
	}

	private void UpdatePadLookHorizSensitivity()
	{
		// The slider value is truncated to an int; for example, 57.9 becomes 57.
		GameData.ControllerLookSensitivityX = GameScene.Players[0].ControllerLookSensitivityX = (int)PadLookHorizSensitivity.Value;
	}

	private void DecreasePadLookVertSensitivity()
	{
		GameData.ControllerLookSensitivityY = GameScene.Players[0].ControllerLookSensitivityY = ChangeSensitivity(GameData.ControllerLookSensitivityY, -5);
	}

	public void IncreasePadLookVertSensitivity()
	{
		GameData.ControllerLookSensitivityY = GameScene.Players[0].ControllerLookSensitivityY = ChangeSensitivity(GameData.ControllerLookSensitivityY, 5);
	}

	private void UpdatePadLookVertSensitivity()
	{
		GameData.ControllerLookSensitivityY = GameScene.Players[0].ControllerLookSensitivityY = (int)PadLookVertSensitivity.Value;
	}

	private void DecreasePadAimHorizSensitivity()
	{
		GameData.ControllerAimSensitivityX = GameScene.Players[0].ControllerAimSensitivityX = ChangeSensitivity(GameData.ControllerAimSensitivityX, -5);
	}

	public void IncreasePadAimHorizSensitivity()
	{
		GameData.ControllerAimSensitivityX = GameScene.Players[0].ControllerAimSensitivityX = ChangeSensitivity(GameData.ControllerAimSensitivityX, 5);
	}

	private void UpdatePadAimHorizSensitivity()
	{
		GameData.ControllerAimSensitivityX = GameScene.Players[0].ControllerAimSensitivityX = (int)PadAimHorizSensitivity.Value;
	}

	private void DecreasePadAimVertSensitivity()
	{
		GameData.ControllerAimSensitivityY = GameScene.Players[0].ControllerAimSensitivityY = ChangeSensitivity(GameData.ControllerAimSensitivityY, -5);
	}

	public void IncreasePadAimVertSensitivity()
	{
		GameData.ControllerAimSensitivityY = GameScene.Players[0].ControllerAimSensitivityY = ChangeSensitivity(GameData.ControllerAimSensitivityY, 5);
	}

	private void UpdatePadAimVertSensitivity()
	{
		GameData.ControllerAimSensitivityY = GameScene.Players[0].ControllerAimSensitivityY = (int)PadAimVertSensitivity.Value;
	}

	private void DecreasePadMoveSensitivity()
	{
		GameData.ControllerMoveSensitivity = GameScene.Players[0].ControllerMoveSensitivity = ChangeSensitivity(GameData.ControllerMoveSensitivity, -5);
	}

	public void IncreasePadMoveSensitivity()
	{
		GameData.ControllerMoveSensitivity = GameScene.Players[0].ControllerMoveSensitivity = ChangeSensitivity(GameData.ControllerMoveSensitivity, 5);
	}

	private void UpdatePadMoveSensitivity()
	{
		GameData.ControllerMoveSensitivity = GameScene.Players[0].ControllerMoveSensitivity = (int)PadMoveSensitivity.Value;
	}

	public void ToggleInvertControllerLookX()
	{
		// Each inversion handler flips the stored flag, then copies it to the first player.
		GameData.InvertControllerLookX = !GameData.InvertControllerLookX;
		GameScene.Players[0].InvertControllerLookX = GameData.InvertControllerLookX;
	}

	public void ToggleInvertControllerLookY()
	{
		GameData.InvertControllerLookY = !GameData.InvertControllerLookY;
		GameScene.Players[0].InvertControllerLookY = GameData.InvertControllerLookY;
	}

	public void ToggleInvertControllerAimY()
	{
		GameData.InvertControllerAimY = !GameData.InvertControllerAimY;
		GameScene.Players[0].InvertControllerAimY = GameData.InvertControllerAimY;
	}

	//Mouse/Keyboard
	private void DecreaseMouseLookHorizSensitivity()
	{
		GameData.MouseLookSensitivityX = GameScene.Players[0].MouseLookSensitivityX = ChangeSensitivity(GameData.MouseLookSensitivityX, -5);
	}

	public void IncreaseMouseLookHorizSensitivity()
	{
		GameData.MouseLookSensitivityX = GameScene.Players[0].MouseLookSensitivityX = ChangeSensitivity(GameData.MouseLookSensitivityX, 5);
	}

	private void UpdateMouseLookHorizSensitivity()
	{
		GameData.MouseLookSensitivityX = GameScene.Players[0].MouseLookSensitivityX = (int)MouseLookHorizSensitivity.Value;
	}

	private void DecreaseMouseLookVertSensitivity()
	{
		GameData.MouseLookSensitivityY = GameScene.Players[0].MouseLookSensitivityY = ChangeSensitivity(GameData.MouseLookSensitivityY, -5);
	}

	public void IncreaseMouseLookVertSensitivity()
	{
		GameData.MouseLookSensitivityY = GameScene.Players[0].MouseLookSensitivityY = ChangeSensitivity(GameData.MouseLookSensitivityY, 5);
	}

	private void UpdateMouseLookVertSensitivity()
	{
		GameData.MouseLookSensitivityY = GameScene.Players[0].MouseLookSensitivityY = (int)MouseLookVertSensitivity.Value;
	}

	private void DecreaseMouseAimHorizSensitivity()
	{
		GameData.MouseAimSensitivityX = GameScene.Players[0].MouseAimSensitivityX = ChangeSensitivity(GameData.MouseAimSensitivityX, -5);
	}

	public void IncreaseMouseAimHorizSensitivity()
	{
		GameData.MouseAimSensitivityX = GameScene.Players[0].MouseAimSensitivityX = ChangeSensitivity(GameData.MouseAimSensitivityX, 5);
	}

	private void UpdateMouseAimHorizSensitivity()
	{
		GameData.MouseAimSensitivityX = GameScene.Players[0].MouseAimSensitivityX = (int)MouseAimHorizSensitivity.Value;
	}

	private void DecreaseMouseAimVertSensitivity()
	{
		GameData.MouseAimSensitivityY = GameScene.Players[0].MouseAimSensitivityY = ChangeSensitivity(GameData.MouseAimSensitivityY, -5);
	}

	public void IncreaseMouseAimVertSensitivity()
	{
		GameData.MouseAimSensitivityY = GameScene.Players[0].MouseAimSensitivityY = ChangeSensitivity(GameData.MouseAimSensitivityY, 5);
	}

	private void UpdateMouseAimVertSensitivity()
	{
		GameData.MouseAimSensitivityY = GameScene.Players[0].MouseAimSensitivityY = (int)MouseAimVertSensitivity.Value;
	}

	private void DecreaseKeyboardMoveSensitivity()
	{
		GameData.KeyboardMoveSensitivity = GameScene.Players[0].KeyboardMoveSensitivity = ChangeSensitivity(GameData.KeyboardMoveSensitivity, -5);
	}

	public void IncreaseKeyboardMoveSensitivity()
	{
		GameData.KeyboardMoveSensitivity = GameScene.Players[0].KeyboardMoveSensitivity = ChangeSensitivity(GameData.KeyboardMoveSensitivity, 5);
	}

	private void UpdateKeyboardMoveSensitivity()
	{
		GameData.KeyboardMoveSensitivity = GameScene.Players[0].KeyboardMoveSensitivity = (int)KeyboardMoveSensitivity.Value;
	}

	public void ToggleInvertMouseLookX()
	{
		GameData.InvertMouseLookX = !GameData.InvertMouseLookX;
		GameScene.Players[0].InvertMouseLookX = GameData.InvertMouseLookX;
	}

	public void ToggleInvertMouseLookY()
	{
		GameData.InvertMouseLookY = !GameData.InvertMouseLookY;
		GameScene.Players[0].InvertMouseLookY = GameData.InvertMouseLookY;
	}

	public void ToggleInvertMouseAimX()
	{
		GameData.InvertMouseAimX = !GameData.InvertMouseAimX;
		GameScene.Players[0].InvertMouseAimX = GameData.InvertMouseAimX;
	}

	public void ToggleInvertMouseAimY()
	{
		GameData.InvertMouseAimY = !GameData.InvertMouseAimY;
		GameScene.Players[0].InvertMouseAimY = GameData.InvertMouseAimY;
	}

	public void OnBack()
	{
		gameObject.SetActive(false);
	}

	private void OnVSyncOptionChanged()
	{
		// The count is stored only when VSync is turned on, taking the count shown on its button.
		GameData.VSyncOn = VSyncButton.IsOn;

		if (VSyncButton.IsOn)
		{
			GameData.VSyncCount = VSyncCountButton.SelectedIndex + 1;
			VSyncCountButton.SetInteractible(true);
		}
		else
		{
			VSyncCountButton.SetInteractible(false);
		}
	}

	private void OnVSyncCountOptionChanged()
	{
		GameData.VSyncCount = VSyncCountButton.SelectedIndex + 1;
	}

	private void OnFrameRateLimitChanged()
	{
		GameData.FixedFrameRate = FrameRateLimitButton.IsOn;
	}

	private void OnVignetteChanged()
	{
		GameData.VignetteOn = VignetteButton.IsOn;
	}

	private void OnShowHUDChanged()
	{
		GameData.ShowHUD = ShowHUDButton.IsOn;
	}

	private void OnFOVChanged()
	{
		// Degrees come from _fovs at the chosen index. The player gets the value first, then
		// GameData, and any OnFOVChanged listeners on the player are notified.
		GameScene.Players[0].DefaultFov = _fovs[FOVButton.SelectedIndex];
		GameData.DefaultFov = GameScene.Players[0].DefaultFov;

		if (GameScene.Players[0].OnFOVChanged != null)
		{
			GameScene.Players[0].OnFOVChanged();
		}
	}

	private void OnMotionBlurChanged()
	{
		// Slider value back to a fraction; for example, 35 becomes 0.35.
		GameData.MotionBlur = MotionBlurSlider.Value * .01f;
	}

	private void OnBloomChanged()
	{
		GameData.BloomAmount = BloomSlider.Value * .01f;
	}

	private void OnDistanceFadeChanged()
	{
		GameData.ObjectDistFadeScalar = DistanceFadeSlider.Value * .01f;
	}

	private void OnMusicVolumeChanged()
	{
		GameData.MusicVolume = MusicVolumeSlider.Value * .01f;
	}

	private void OnSoundsVolumeChanged()
	{
		GameData.SoundsVolume = SoundsVolumeSlider.Value * .01f;
	}

	private void OnBallReturnChanged()
	{
		GameData.BallAutoReturn = BallReturnButton.IsOn;
	}

	private void OnGrassChanged()
	{
		GameData.UseGrass = UseGrassButton.IsOn;
	}

	private void OnUseDofChanged()
	{
		GameData.UseDOF = UseDofButton.IsOn;
	}

	private void OnUseFXAAChanged()
	{
		GameData.UseFXAA = FXAAButton.IsOn;
	}

	private void OnUseSSAOChanged()
	{
		GameData.UseSSAO = SSAOButton.IsOn;
	}

	private void OnUseScreenFXChanged()
	{
		GameData.UseScreenFX = UseScreenFXButton.IsOn;
	}

	private void OnHighQualityDecalsChanged()
	{
		// Inverted: high quality on means fake decals off.
		GameData.UsingFakeDecals = !HighQualityDecalsButton.IsOn;
	}

	private void OnAssistModeChanged()
	{
		// Stores the flag and enables or disables every assist setting to match, as InitValues
		// does.
		GameData.AssistModeOn = AssistModeButton.IsOn;
		HoleSizeButton.SetInteractible(GameData.AssistModeOn);
		AimingSwaySpeedSlider.SetInteractible(GameData.AssistModeOn);
		AimingSwayStrengthSlider.SetInteractible(GameData.AssistModeOn);
		ShowBouncesButton.SetInteractible(GameData.AssistModeOn);
		AllowUndosButton.SetInteractible(GameData.AssistModeOn);
		NoChallengeTimersButton.SetInteractible(GameData.AssistModeOn);
		ShowFullPuttButton.SetInteractible(GameData.AssistModeOn);
		ShowFullAimIntersectionButton.SetInteractible(GameData.AssistModeOn);
		UnlimitedFocusButton.SetInteractible(GameData.AssistModeOn);
	}

	private void OnHoleSizeChanged()
	{
		GameData.HoleSizeInt = HoleSizeButton.SelectedIndex;
	}

	private void OnSwaySpeedChanged()
	{
		// Scaled back by 0.01, like the other sliders.
		GameData.AimingSwaySpeedRaw = AimingSwaySpeedSlider.Value * 0.01f;
	}

	private void OnSwayStrengthChanged()
	{
		GameData.AimingSwayStrengthRaw = AimingSwayStrengthSlider.Value * 0.01f;
	}

	private void OnShowBouncesChanged()
	{
		GameData.ShowBouncesRaw = ShowBouncesButton.IsOn;
	}

	private void OnAllowUndosChanged()
	{
		GameData.AllowUndoShotRaw = AllowUndosButton.IsOn;
	}

	private void OnUnlimitedFocusChanged()
	{
		GameData.UnlimitedFocusModeRaw = UnlimitedFocusButton.IsOn;
	}

	private void OnNoChallengeTimersChanged()
	{
		GameData.DisableChallengeTimersRaw = NoChallengeTimersButton.IsOn;
	}

	private void OnShowFullPuttChanged()
	{
		GameData.ShowFullPuttRaw = ShowFullPuttButton.IsOn;
	}

	private void OnShowFullAimIntersectionChanged()
	{
		GameData.ShowFullAimIntersectRaw = ShowFullAimIntersectionButton.IsOn;
	}

	public void ResetData()
	{
		// Contents stay hidden while the popup is up, and either answer shows them again.
		ContentsGroup.SetActive(false);
		GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Prompt_ResetGame"),
		                                        "LOC_ButtonYes", "LOC_ButtonNo",
		                                        OnConfirmReset, OnCancelReset, false);
	}

	private void OnConfirmReset()
	{
		ContentsGroup.SetActive(true);

		// The overworld root is destroyed only if one exists.
		if (OverworldRoot.Instance != null)
		{
			Destroy(OverworldRoot.Instance.gameObject);
		}
		// The controller state returns to menu first. Player data, game data and achievements are
		// then cleared, and the first level loads with a fade.
		GameScene.EnterControllerState(EControllerState.Menu);
		PlayerData.EraseData(false);
		GameData.Instance.ResetData();
		GameData.Instance.Achievements.ResetAchievements(false);

		GameUI.Instance.LoadSceneWithFade(GameData.Instance.FirstLevel.Scene, GameUI.ELoadScreenType.Default, 0);
	}

	private void OnCancelReset()
	{
		ContentsGroup.SetActive(true);
		GameScene.EnterControllerState(EControllerState.Menu);
	}

	public void ResetSettings()
	{
		ContentsGroup.SetActive(false);
		GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Prompt_ResetSettings"),
			"LOC_ButtonYes", "LOC_ButtonNo",
			OnConfirmResetSettings, OnCancelResetSettings, false);
	}

	private void OnConfirmResetSettings()
	{
		ContentsGroup.SetActive(true);

		GameScene.EnterControllerState(EControllerState.Menu);
		// Settings and input bindings return to defaults. InitValues then refreshes every control,
		// and SelectPageButton re-highlights the current tab.
		GameData.ResetSettings();
		ControllerRemapUI.ResetToDefaults();
		InitValues();
		SelectPageButton();
	}

	private void OnCancelResetSettings()
	{
		ContentsGroup.SetActive(true);
		GameScene.EnterControllerState(EControllerState.Menu);
	}

	public void ResetInputs()
	{
	}

	/// <summary>
	/// Serializable so Unity can store the Pages array on the component.
	/// </summary>
	[System.Serializable]
	public class PageData
	{
		/// <summary>
		/// Content object shown while this tab is current.
		/// </summary>
		public GameObject Page;
		public TextButton Button;

		/// <summary>
		/// A page can be chosen only when its tab button's own active flag is set; activeSelf
		/// ignores the state of its parents.
		/// </summary>
		public bool IsSelectable
		{
			get { return Button.gameObject.activeSelf;  }
		}
	}
}
