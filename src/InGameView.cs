/*
 * Runs the in-game heads-up display for one player on a hole: the title banner, par and shot
 * counters, adventure star targets, timers, the pause menu, and the end-of-hole, fail and secret
 * screens. OnEnable binds the view to a player (by viewport in split screen, otherwise the current
 * player), resets every widget and subscribes to game, ball, collectible and settings events;
 * OnDisable removes the same handlers. UpdateView runs each frame to advance course and hole time,
 * read pause input and refresh the battle and spectator widgets. Ball, death and hole events go
 * through OnHoleWon and TryToShowWinUI, which hold the win screen back until every relevant player
 * is finished. Timed challenges run as a coroutine that saves the ball's state so a retry can
 * restore it, and shared flags such as _winUIActive, _paused and _showingRetryPopup decide which
 * input, timing and popups are allowed.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using iTween=Peltelix.Core.iTween;
using UnityEngine.UI;
using Peltelix.Core;
using System;
using System.Collections.Generic;
using Coffee.UIExtensions;
using DarkTonic.MasterAudio;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using Peltelix.Multiplayer;

public class InGameView : View
{
	[SoundGroup]
	public string TitleBannerSound = "UI_HoleStart_Screen";
	[SoundGroup]
	public string BallOOBSound = "UI_BallOOB";
	public string ChallengeCountdownSound = "UI_ChallengeCountdown";

	public static bool HideGameInfo = false;

	public GameObject GameInfoGroup;
	public TextMeshProUGUI ParText;

	public TextMeshProUGUI ScoreText;
	public TextMeshProUGUI IncomingScoreText;

	public GameObject AdventureScoreGroup;
	public StarGroup AdventureStarGroupPrefab;
	public RectTransform AdventureStarGroupHolder;
	public TextMeshProUGUI AdventureShotsText;
	public TextMeshProUGUI AdventureShotsIncomingText;
	public TextMeshProUGUI AdventureStarShotsText;
	public TextMeshProUGUI AdventureStarShotsIncomingText;
	public Image AdventureStarUnderline;

	public CanvasGroup AdventureStarGroupOld;
	public Image AdventureStar;
	public Transform AdventureStarDeathPos;
	/// <summary>
	/// Set once FadeOutStar has recorded the star's resting height in _adventureStarY; until then
	/// OnResetMap has no stored position to put the star back to.
	/// </summary>
	bool _doneAdventureStarInit;
	float _adventureStarY;
	/// <summary>
	/// Handle to the running FadeOutStar coroutine, kept so OnResetMap can stop a fade partway
	/// through.
	/// </summary>
	Coroutine _fadeOutStarCoroutine;
	/// <summary>
	/// One StarGroup per entry in the hole's StrokeStars. OnEnable destroys and rebuilds the list
	/// each time, so it never carries groups over from an earlier hole.
	/// </summary>
	List<StarGroup> _starGroups = new List<StarGroup>();

	public CanvasGroup StarGroup;
	public TextMeshProUGUI StarsText;
	public GameObject StrokeGroup;
	public TextMeshProUGUI SecondsText;
	public TextMeshProUGUI MinutesText;
	public GameObject TotalTimeBlock;
	public TextMeshProUGUI NewTitleText;
	public UIDissolve TitleTextDissolve;
	public TextMeshProUGUI BasicTitleText;
	public CanvasGroup BasicTitleGroup;
	public Button RestartButton;
    public TextButton RestartChallengeButton;
    public Text HoleName;
	public Button MulliganButton;

	/// <summary>
	/// Languages whose hole title uses the plain text with an alpha fade instead of the dissolve
	/// effect; both OnLanguageChanged and UpdateTitleText check Localization.language against this
	/// list.
	/// </summary>
	public List<string> LanguagesForBasicTitleFade = new List<string>();

	/// <summary>
	/// Pause state of this view only. In split screen it does not set TimeHelper.Paused, so one
	/// player's pause menu does not stop the shared clock.
	/// </summary>
	bool _paused = false;
	public RectTransform PauseOptions;
	public SplitScreenOptionsUI PauseOptionsSplitScreen;
	[NonSerialized]
	List<ParBoard> _parBoards = new List<ParBoard>();

	/// <summary>
	/// Set by OnMulligan and cleared again by ResetHole.
	/// </summary>
	public bool PlayedMulligan { get; private set; } = false;


	public EndGameView EndGameUI;

	public CompleteLevelUI CompleteLevelUI;
	public SecretNoteWrapperUI SecretNoteUI;
	public SecretFoundUI SecretFoundUI;
	public GemFoundUI GemFoundUI;
	public FailChallengeUI FailChallengeUI;
	public FailLevelUI FailLevelUI;

	OptionsUI _optionsUI;

	int _par;

	HoleData _secretHole;

	public CanvasGroup OOBGroup;

	public CanvasGroup DeathGroup;

	public Transform UIHolder;

	public GameObject CancelShot;

	/// <summary>
	/// True from ShowWinUI until a reset, next hole or disable. While set, UpdateView stops adding
	/// time and ignores pause input, TryToShowWinUI will not show a second screen, undo is refused,
	/// and GetFadeUpDelay returns its longer delay.
	/// </summary>
	bool _winUIActive;

	public Text PausedPlayerTurnText;
	public GameObject MPPausedGroup;
	public Transform ParBoardsHolder;
	public ParBoard WinMultiplayerScorePrefab;

	public GameObject SecretsGroup;
	public Image SecretImage;
	public Text SecretsFoundText;

	public Button FlipCameraButton;
	public CanvasGroup FlipCameraGroup;

	/// <summary>
	/// Hole kept while the win screen waits for other players, so OnPlayerDisconnected can finish
	/// the hole with it once the last player still playing leaves.
	/// </summary>
	GolfHole _lastHoleWon;

	public Image BombCooldown;
	public Image DashIcon;

	public GameObject SpectatingGroup;
	public Text SpectatorText;

	bool _doneInit;
	/// <summary>
	/// True when the active scene is the tutorial scene; it stops the win screen from appearing and
	/// keeps GameInfoGroup hidden.
	/// </summary>
	bool _inTutorial;

	public TextButton QuitButton;
	public CanvasGroup PlayerTurnGroup;
	public Text PlayerTurnText;

	/// <summary>
	/// The player this view belongs to. In pass-and-play OnNextHoleLoadType swaps it to the next
	/// player while the view stays alive.
	/// </summary>
	PlayerInfo _player;

	public CanvasGroup CollectiblesGroup;
	public TextMeshProUGUI CollectiblesText;

	public GameObject PerLevelStarsGroup;
	public Image[] Stars;
	public Sprite CompletedStarSprite;
	public Sprite IncompleteStarSprite;

	public TextMeshProUGUI ChallengeTimerText;
	public TextMeshProUGUI ChallengeCountdownText;

	public TextButton WishlistButton;

	public GameObject Reticle;
	public GameObject LookAtReticle;
	public AchievementsView AchievementsScreen;
	public GameObject UndoShotPrompt;
	public TextButton ResumeButton;

	protected override void OnEnable()
	{
		base.OnEnable();

		var scene = SceneManager.GetActiveScene().name;
		// Compares the active scene's name, so the tutorial check only works if TutorialScene
		// holds a scene name.
		_inTutorial = scene == GameData.Instance.TutorialScene;

        StrokeGroup.SetActive(GameScene.InMultiplayerGame || GameScene.InChampionshipMode);
        SecretsGroup.SetActive(false);
        WishlistButton.gameObject.SetActive(false);

        if (!_doneInit)
        {
            _doneInit = true;
        }


		HoleData holeData = null;
		// In split screen each viewport has its own InGameView, so the player comes from the
		// parent Viewport's Id; otherwise the view follows whichever player is current.
		if (GameScene.IsSplitScreen)
		{
			var idx = GetComponentInParent<Viewport>().Id;
			_player = GameScene.Players[idx];
		}
		else
        {
			_player = GameScene.Players[GameScene.CurrentPlayerIdx];
		}

		Localization.onLocalize += OnLanguageChanged;
		// Clears time scale and pause here so a view enabled after a paused or stopped session
		// starts with the clock running.
		Time.timeScale = 1;
		TimeHelper.Paused = false;

		holeData = GameScene.CurrentHole;
		if (holeData != null)
		{
			_par = holeData.Par;
			// In an adventure game where the hole has a star stroke requirement, the label shows
			// the adventure stroke requirement instead of the hole's par; _par still stores the
			// real par.
			int parToShow = GameScene.InAdventureGame && holeData.StarStrokeRequirement > 0 ? holeData.StrokeRequirementForAdventure : holeData.Par;
			ParText.text = string.Format(Localization.Get("LOC_Game_Par"), parToShow);
		}
		// Only a named hole gets the banner here. An unnamed hole hides both title texts, even
		// though OnLanguageChanged can build a course-and-number title for it.
		if (holeData != null && !string.IsNullOrEmpty(holeData.Name))
		{
			OnLanguageChanged();

			StartCoroutine(UpdateTitleText());
		}
		else
		{

			NewTitleText.gameObject.SetActive(false);
			BasicTitleText.gameObject.SetActive(false);
		}
		

		if (HoleName != null)
		{
            HoleName.gameObject.SetActive(false);
		}

		ScoreText.text = "0";
		ScoreText.rectTransform.anchoredPosition = new Vector2(0, 0);

		if(GameScene.GameMode == GameScene.EGameMode.Battle)
		{
			BombCooldown.gameObject.SetActive(true);
			DashIcon.gameObject.SetActive(true);


        }
		else
		{
			BombCooldown.gameObject.SetActive(false);
			DashIcon.gameObject.SetActive(false);
		}

		// Every subscription from here down has a matching removal in OnDisable. Adding one
		// without its removal leaves a disabled or destroyed view receiving static events.
		GameScene.OnScoreChanged += OnScoreChanged;
		Peltelix.Multiplayer.Multiplayer.playerLeftRoom += OnPlayerDisconnected;
		GameScene.OnHoleWon += OnHoleWon;
		GameScene.OnPlayerDead += OnPlayerDead;
		
		// This handler goes on this player's camera instead of a static event, so OnDisable
		// removes it from whatever camera _player holds at that time.
		_player.PlayerCamera.OnShowCancelShotPromptChanged += OnShowCancelShotPromptChanged;

		GolfBall.OnOutOfBounds += OnOutOfBounds;
		GolfBall.OnDeath += OnDeath;

		GolfBall.OnAnyBallRest += OnBallRest;
		GolfBall.OnBeginEnterHole += OnBeginEnteringHole;

		GameScene.OnTimedHoleChallengeStarted += OnTimedHoleChallengeStarted;
		GameScene.OnTimedHoleChallengeFinished += OnTimedHoleChallengeFinished;
		GameScene.OnResetMap += OnResetMap;

		SpecialCollectible.OnGotGem += OnCollectibleCollected;
		Star.OnStarCollected += OnStarCollected;

		ChallengeTimerText.gameObject.SetActive(false);
		ChallengeCountdownText.gameObject.SetActive(false);
		// The challenge texts stay hidden and both result flags cleared until
		// OnTimedHoleChallengeStarted begins a challenge.
		_challengeSuccess = false;
		_challengeFail = false;

		StarsText.text = GameData.Instance.GetNumStars().ToString();
		StarGroup.alpha = 0;

		CollectiblesText.text = GameData.Instance.GetNumCollectibles().ToString();
		CollectiblesGroup.alpha = 0;

		PauseOptions.gameObject.SetActive(false);
		PauseOptionsSplitScreen.gameObject.SetActive(false);

		MPPausedGroup.SetActive(false);

		if (FlipCameraButton != null)
		{
			FlipCameraButton.gameObject.SetActive(false);
		}


        PlayerCamera.OnCameraFlipStatusChanged += OnCameraFlipStatusChanged;

		// Boards from a previous enable are destroyed before fresh ones are made, so the list
		// always has exactly NumPlayers entries, all hidden until pause.
		for (int i = 0; i < _parBoards.Count; ++i)
		{
			Destroy(_parBoards[i].gameObject);
		}
		_parBoards.Clear();
		for (int i = 0; i < GameScene.NumPlayers; ++i)
		{

			var score = Instantiate(WinMultiplayerScorePrefab);
			score.transform.SetParent(ParBoardsHolder, false);
			score.transform.localPosition = Vector3.zero;
			score.transform.localScale = Vector3.one;
			score.gameObject.SetActive(false);
			_parBoards.Add(score);
		}

		PlayerTurnGroup.gameObject.SetActive(false);
		if (GameScene.InPassAndPlay)
		{
			UpdatePlayerTurnInfo();
		}

		// Championship and timed runs hide the restart button, so a hole cannot be replayed inside
		// a scored run.
		if (GameScene.InChampionshipMode || GameScene.InTimedMode)
		{
			RestartButton.gameObject.SetActive(false);
		}

		TotalTimeBlock.gameObject.SetActive(GameScene.InTimedMode);
		if (GameScene.InTimedMode)
		{
			UpdateTime();
		}

		OOBGroup.gameObject.SetActive(false);

		CancelShot.SetActive(false);

		GA.StartHole();

		_winUIActive = false;

		SpectatingGroup.SetActive(false);

		GameData.OnShowHUDChanged += OnShowHUDChanged;
		GameData.OnAllowUndoShotChanged += OnAllowUndoShotChanged;
		GameData.OnAssistModeChanged += OnAssistModeChanged;
		// Both handlers are called once so the current settings apply at once, not only after the
		// next change event.
		OnAllowUndoShotChanged();
		OnShowHUDChanged();

		AdventureScoreGroup.SetActive(GameScene.InAdventureGame && GameScene.CurrentHole.GivesStars);
		for (int i = 0; i < _starGroups.Count; ++i)
		{
			Destroy(_starGroups[i].gameObject);
		}
		_starGroups.Clear();
		// This loop reads holeData, which was taken from CurrentHole, so an adventure game is
		// expected to have a current hole by this point.
		if (GameScene.InAdventureGame)
		{
			// Builds the groups from the last StrokeStars entry down to the first. Each group gets
			// the MaxShots of the entry after it as its lower bound, and the last gets 0. For
			// MaxShots of 3, 5 and 8 the groups are built as 8 with 0, then 5 with 8, then 3 with
			// 5.
			for (int i = holeData.StrokeStars.Count - 1; i >= 0; --i)
			{
				var starGroup = Instantiate(AdventureStarGroupPrefab, AdventureStarGroupHolder);
				int prevStars = i == holeData.StrokeStars.Count - 1 ? 0 : holeData.StrokeStars[i + 1].MaxShots;
				starGroup.Init(holeData.StrokeStars[i].MaxShots, holeData.StrokeStars[i].NumStarsRewarded, prevStars, _player);
				_starGroups.Add(starGroup);
			}
		}

		CheckForTimedLevelChallenge();

	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Localization.onLocalize -= OnLanguageChanged;
		GameScene.OnScoreChanged -= OnScoreChanged;
		GameScene.OnHoleWon -= OnHoleWon;
		GameScene.OnPlayerDead -= OnPlayerDead;
		GameScene.OnTimedHoleChallengeStarted -= OnTimedHoleChallengeStarted;
		GameScene.OnTimedHoleChallengeFinished -= OnTimedHoleChallengeFinished;
		GameScene.OnResetMap -= OnResetMap;
		Multiplayer.playerLeftRoom -= OnPlayerDisconnected;
		GolfBall.OnOutOfBounds -= OnOutOfBounds;
		GolfBall.OnDeath -= OnDeath;
		GolfBall.OnAnyBallRest -= OnBallRest;
		GolfBall.OnBeginEnterHole -= OnBeginEnteringHole;
		_player.PlayerCamera.OnShowCancelShotPromptChanged -= OnShowCancelShotPromptChanged;
		PlayerCamera.OnCameraFlipStatusChanged -= OnCameraFlipStatusChanged;

		GameData.OnShowHUDChanged -= OnShowHUDChanged;
		GameData.OnAllowUndoShotChanged -= OnAllowUndoShotChanged;
		GameData.OnAssistModeChanged -= OnAssistModeChanged;

		SpecialCollectible.OnGotGem -= OnCollectibleCollected;
		Star.OnStarCollected -= OnStarCollected;

		_winUIActive = false;

		// Clears the global pause flag so a view disabled while its menu was open does not leave
		// the game marked as paused.
		GameUI.IsPaused = false;
	}

	public void ReInit()
	{
		_winUIActive = false;
	}

	void OnPlayerDisconnected(Player player)
	{
		// Returns as soon as any other player still exists online with a ball not in the hole.
		// Only when none is left does the hole finish, using the hole remembered in _lastHoleWon
		// and allowing the adventure fail check.
		for (int i = 0; i < GameScene.NumPlayers; ++i)
		{
			var p = GameScene.Players[i];
			if (p != null && p.Owner != player && p.ExistsOnline && !p.BallInHole)
			{
				return;
			}
		}

		OnHoleWon(GameScene.CurrentPlayer.Ball, _lastHoleWon, null, null, true);
	}
	
	protected override void OnViewResolutionChanged(Vector2 resolution)
	{
		base.OnViewResolutionChanged(resolution);
	}

	public void EnableTimer()
	{
		// _isTiming is static, so once any view calls this, every InGameView keeps updating its
		// time display in UpdateView even outside timed mode.
		_isTiming = true;
		TotalTimeBlock.gameObject.SetActive(true);
	}

	void UpdateAdventureStarUnderline()
	{
		// Starting from the extreme values means the first valid group always replaces them.
		float minX = float.MaxValue;
		float maxX = float.MinValue;

		for (int i = 0; i < _starGroups.Count; ++i)
		{
			if (_starGroups[i].IsValid)
			{
				var rect = _starGroups[i].Rect;
				// Each group is measured from anchoredPosition.x minus its width up to
				// anchoredPosition.x, so the span runs from the left edge of the leftmost group to
				// the anchor of the rightmost.
				minX = Mathf.Min(minX, rect.anchoredPosition.x - rect.sizeDelta.x);
				maxX = Mathf.Max(maxX, rect.anchoredPosition.x);
			}
		}

		var sizeDelta = AdventureStarUnderline.rectTransform.sizeDelta;
		float widthToReach = maxX - minX;
		// Shrinking is gradual, at 75% of the holder's width per second, while growth is instant.
		// With a holder 400 wide the underline shrinks by 300 units per second but jumps straight
		// to any larger width.
		if (widthToReach < sizeDelta.x)
		{
			sizeDelta.x = Mathf.MoveTowards(sizeDelta.x, widthToReach, Time.deltaTime * AdventureStarGroupHolder.sizeDelta.x * 0.75f);
			AdventureStarUnderline.rectTransform.sizeDelta = sizeDelta;
		}
		else if (widthToReach > sizeDelta.x)
		{
			sizeDelta.x = widthToReach;
			AdventureStarUnderline.rectTransform.sizeDelta = sizeDelta;
		}
	}

	protected override void UpdateView()
	{
		base.UpdateView();

		// Time is added only after the intro camera finishes, while the game is not paused through
		// time scale, and before the win screen. Course time is kept per player; hole time is one
		// shared value.
		if (PlayerCamera.IntroCameraFinished && Time.timeScale > 0 && !_winUIActive)
		{
			GameScene.Players[_player.Index].TotalCourseTime += Time.deltaTime;

			GameScene.CurrentHoleTime += Time.deltaTime;

			if (GameScene.InTimedMode || _isTiming)
			{
				UpdateTime();
			}
		}
		UpdateAdventureStarUnderline();

		if (!_winUIActive)
		{
			// The pause button toggles pause. If the options panel is open it is closed first and
			// the HUD restored, so pressing pause from options returns to play.
			if (_player.PlayerInput.GetButtonDown("Pause"))
			{
				if (_optionsUI != null)
				{
					_optionsUI.gameObject.SetActive(false);
					OnShowHUDChanged();
				}
				OnTogglePause();
			}
			else if (_paused)
			{
				// While paused, cancel first closes an open options panel. Otherwise it unpauses,
				// unless a popup or the achievements screen is open, since those handle their own
				// cancel.
				if (_player.PlayerInput.GetButtonDown("UICancel") && !GameUI.Instance.PopupVisible())
				{
					if (_optionsUI != null && _optionsUI.gameObject.activeSelf)
					{
						_optionsUI.gameObject.SetActive(false);
						OnShowHUDChanged();
					}
					else if (!AchievementsScreen.gameObject.activeSelf)
					{
						OnTogglePause();
					}
				}
			}
		}

		if(GameScene.GameMode == GameScene.EGameMode.Battle)
        {
			var ball = _player.Ball;
			if(ball != null)
            {
				// The cooldown image fills with elapsed time and is half transparent until the
				// timer expires. The dash icon drops to 0.4 alpha whenever the ball cannot dash.
				BombCooldown.fillAmount = ball.BombCooldownTimer.ElapsedFraction;
				Color c = BombCooldown.color;
				c.a = ball.BombCooldownTimer.Expired ? 1 : 0.5f;
				BombCooldown.color = c;

				DashIcon.color = DashIcon.color.SetAlpha(ball.CanDash() ? 1 : 0.4f);
			}
        }

		if (GameScene.NumPlayers > 1 && SpectatingGroup.activeSelf)
		{
			// Shows the name of the player this ball's camera is spectating, or an empty string
			// when it is not following anyone.
			var spectating = _player.Ball.Camera.SpectatingPlayer;
			if (spectating != null)
			{
				SpectatorText.text = spectating.PlayerName;
			}
			else
			{
				SpectatorText.text = "";
			}
		}
    }

	private void UpdateTime()
	{
		// Splits total course seconds into minutes and a two-digit remainder. For 125.7 seconds,
		// mins is 2 and secs is 125 - 120 = 5, shown as "2:" and "05".
		float f = GameScene.Players[_player.Index].TotalCourseTime;
		int mins = (int)Mathf.Floor(f / 60f);
		MinutesText.text = string.Format("{0}:", mins);
		int secs = (int)Mathf.Floor(f) - (mins * 60);
		SecondsText.text = string.Format("{0:00}", secs);
	}

	void OnLanguageChanged()
	{
		var holeData = GameScene.CurrentHole;
		// Multiplayer titles are the hole number from NumHolesPlayed + 1; an unnamed single-player
		// hole uses the course name and its 1-based index in the course; any other hole uses its
		// localized name.
		if (GameScene.InMultiplayerGame)
		{
			NewTitleText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentPlayer.NumHolesPlayed + 1);
		}
		else if (string.IsNullOrEmpty(holeData.Name))
		{
			NewTitleText.text = string.Format(
				Localization.Get("LOC_Game_HoleTitle"),
				Localization.Get(GameScene.CurrentCourse.Name),
				GameScene.CurrentCourse.GetIndex(holeData) + 1);
		}
		else
		{
			NewTitleText.text = Localization.Get(holeData.Name);
		}
		// The same text is copied into both title styles and HoleName, so a later style switch
		// never shows a stale language.
		BasicTitleText.text = NewTitleText.text;
		if (HoleName != null)
		{
			HoleName.text = NewTitleText.text;			
		}

		if (NewTitleText.gameObject.activeSelf || BasicTitleText.gameObject.activeSelf)
		{
			bool showBasicText = LanguagesForBasicTitleFade.Contains(Localization.language);
			
			// If a title is on screen and the current language now needs the other style, both are
			// hidden instead of switching styles mid-display. The check holds when basic is wanted
			// but the dissolve text shows, and the other way round.
			if (showBasicText == NewTitleText.gameObject.activeSelf)
			{
                NewTitleText.gameObject.SetActive(false);
                BasicTitleText.gameObject.SetActive(false);
            }
		}
	}

	IEnumerator UpdateTitleText()
	{
		// Picks the title style from the current language, then resets both effects to fully
		// visible before waiting.
		if (LanguagesForBasicTitleFade.Contains(Localization.language))
		{
			NewTitleText.gameObject.SetActive(false);
			BasicTitleText.gameObject.SetActive(true);
		}
		else
		{
			NewTitleText.gameObject.SetActive(true);
			BasicTitleText.gameObject.SetActive(false);
		}
		
		TitleTextDissolve.effectFactor = 0;
		BasicTitleGroup.alpha = 1;
		// Waits for the screen fade-up to finish, then holds the title for 1.75 seconds before it
		// starts to leave.
		while (GameUI.WaitingForFadeUp)
		{
			yield return null;
		}
		
		GameTimer timer = new GameTimer(1.75f);
		while (!timer.Expired)
		{
			yield return null;
		}

		// The dissolve is always started. When its object is active the coroutine just waits out
		// its duration; otherwise the basic title's group alpha fades from 1 to 0 over that same
		// duration.
		TitleTextDissolve.Play(true);
		if (TitleTextDissolve.gameObject.activeSelf)
		{
			yield return new WaitForSeconds(TitleTextDissolve.duration);
		}
		else
		{
			timer = new GameTimer(TitleTextDissolve.duration);
			while (!timer.Expired)
			{
				yield return null;

				BasicTitleGroup.alpha = 1 - timer.ElapsedFraction;
			}
		}
	}

    private void OnScoreChanged(PlayerInfo player, int newScore)
	{
		// Only this view's player changes the score text, but the undo prompt is refreshed for any
		// player's change.
		if(player == _player)
        {
			// Only an increase animates, and in an adventure game only while there were shots left
			// under its requirement. A decrease or reset snaps the text to the new value.
			if (newScore > _cachedScore)
            {
                // _cachedScore is the previous score. With an adventure requirement of 4 and a
                // cached score of 4, the difference is 0, so a rise to 5 neither animates nor
                // updates the text.
                if (!GameScene.InAdventureGame || GameScene.CurrentHole.StrokeRequirementForAdventure - _cachedScore > 0)
                {
					StartGameCoroutine(UpdateScore(newScore));
				}
			}
            else
            {
				if (GameScene.InAdventureGame)
				{
					// Remaining shots are clamped at 0, so with a requirement of 5 and a score of
					// 7 the text shows "0".
					AdventureShotsText.text = AdventureShotsIncomingText.text = Mathf.Max(0, (GameScene.CurrentHole.StrokeRequirementForAdventure - newScore)).ToString();
					AdventureStarShotsText.text = AdventureStarShotsIncomingText.text = Mathf.Max(0, (GameScene.CurrentHole.StarStrokeRequirement - newScore)).ToString();
				}
				else
				{
					ScoreText.text = IncomingScoreText.text = newScore.ToString();
					ScoreText.rectTransform.anchoredPosition = new Vector2(0, 0);
				}
			}
			
			// Stored after the branch so that the comparison above always sees the previous score.
			_cachedScore = newScore;
		}

		OnAllowUndoShotChanged();
	}

	/// <summary>
	/// Writes the new value into the incoming text, then slides the visible text by the negated Y
	/// offset of the incoming text over 0.5 seconds with easeInOutQuad. It then copies the new
	/// value into the visible text and snaps it back to the origin.
	/// </summary>
	IEnumerator UpdateScore(int newScore)
	{
		if (GameScene.InAdventureGame)
		{
			AdventureStarShotsIncomingText.text = Mathf.Max(0, (GameScene.CurrentHole.StarStrokeRequirement - newScore)).ToString();
			AdventureShotsIncomingText.text = Mathf.Max(0, (GameScene.CurrentHole.StrokeRequirementForAdventure - newScore)).ToString();
			
			// With the incoming text at y = -40, the visible text moves up to +40 by the end of
			// the slide.
			float starTargetY = -AdventureStarShotsIncomingText.rectTransform.anchoredPosition.y;
			float targetY = -AdventureShotsIncomingText.rectTransform.anchoredPosition.y;
			
			var timer = new GameTimer(0.5f);
			while (!timer.Expired)
			{
				yield return null;
				float fFraction = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
				AdventureStarShotsText.rectTransform.anchoredPosition = new Vector2(0, fFraction * starTargetY);
				AdventureShotsText.rectTransform.anchoredPosition = new Vector2(0, fFraction * targetY);
            }
			
			AdventureStarShotsText.text = AdventureStarShotsIncomingText.text;
			AdventureStarShotsText.rectTransform.anchoredPosition = new Vector2(0, 0);
			
			AdventureShotsText.text = AdventureShotsIncomingText.text;
			AdventureShotsText.rectTransform.anchoredPosition = new Vector2(0, 0);
		}
        else
		{
			IncomingScoreText.text = newScore.ToString();
			float targetY = -IncomingScoreText.rectTransform.anchoredPosition.y;
			
			var timer = new GameTimer(0.5f);
			while (!timer.Expired)
			{
				yield return null;
				float fFraction = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutQuad);
				ScoreText.rectTransform.anchoredPosition = new Vector2(0, fFraction * targetY);
			}

			ScoreText.text = IncomingScoreText.text;
			ScoreText.rectTransform.anchoredPosition = new Vector2(0, 0);
		}
	}
	
	void OnPlayerDead(PlayerInfo player)
    {
		// A death is treated as a finish with no hole. It skips the adventure fail check in
		// OnHoleWon and goes straight to the win checks.
		TryToShowWinUI(player.Ball, null, null, null);
	}

	void OnHoleWon(GolfBall ball, GolfHole hole, HoleData secretHole, StateFlagRef flagJustSet, bool allowFail)
    {
		// Because && binds tighter than ||, this is true when there is no hole, or when the hole
		// has neither a secret hole nor a warp point.
		bool doingSecret = hole == null || hole.SecretHole == null && hole.WarpPoint == null;
		// The retry popup appears only for a normal finish in an adventure game when the
		// force-game-over option is off (OnBallRest handles it when on). The requirement must be
		// positive and the shots must exceed it. With a requirement of 4, five shots fail and four
		// shots win.
		if(allowFail && doingSecret && !_showingRetryPopup && GameScene.InAdventureGame && !GameData.Instance.ForceGameOverOnStrokeLimit && GameScene.CurrentHole.StrokeRequirementForAdventure > 0 && GameScene.CurrentPlayer.NumShotsThisHole > GameScene.CurrentHole.StrokeRequirementForAdventure)
        {
			_showingRetryPopup = true;
			// When the referenced UI has no parent it is instantiated under UIHolder and the field
			// replaced by the copy. Later calls find a parent and reuse that copy; the same
			// pattern is used for every popup in this view.
			if (FailLevelUI.transform.parent == null)
			{
				FailLevelUI = Instantiate(FailLevelUI, UIHolder);
			}

			FailLevelUI.Show(this);
		}
        else
        {
			TryToShowWinUI(ball, hole, secretHole, flagJustSet);
		}
	}

	void TryToShowWinUI(GolfBall ball, GolfHole hole, HoleData secretHole, StateFlagRef flagJustSet)
    {
		// In split screen each view receives every ball's finish, so it reacts only to its own
		// player's ball.
		if(GameScene.IsSplitScreen && ball != _player.Ball)
        {
			return;
        }

		if(_showingRetryPopup)
        {
			return;
        }

		// The hole's state flag is set before any of the early returns below, so warp points and
		// secret holes still record that they were reached.
		if(hole != null && hole.StateFlag.IsValid)
        {
			hole.StateFlag.SetBool(true);
        }

		if(hole != null && hole.WarpPoint != null)
        {
			return;
        }

		// A secret hole that skips the end screen loads its scene at once with its own fade
		// colour, with no win UI and no score recorded here.
		if (secretHole != null && !secretHole.ShowEndGameUIWhenLoading)
		{
			GameUI.Instance.LoadSceneWithColouredFade(secretHole.Scene, secretHole.LevelFadeColour, 0);
            return;
        }

		if (hole != null && hole.SecretHole != null && !hole.SecretHole.ShowEndGameUIWhenLoading)
		{
			GameUI.Instance.LoadSceneWithColouredFade(hole.SecretHole.Scene, hole.SecretHole.LevelFadeColour, 0);
			return;
		}

		if (!_winUIActive && !_inTutorial)
        {
			// In an online game the win screen waits while any player online is neither in the
			// hole nor dead. The hole is stored for later, and the spectating overlay appears if
			// the local current player is already finished.
			if (GameScene.InOnlineGame)
			{
				for (int i = 0; i < GameScene.NumPlayers; ++i)
				{
					var player = GameScene.Players[i];
					if (player.ExistsOnline && !player.BallInHole && !player.Dead)
					{
						_lastHoleWon = hole;

						if (GameScene.CurrentPlayer.BallInHole || GameScene.CurrentPlayer.Dead)
							SpectatingGroup.SetActive(true);

						return;
						// exists online and not in hole, do not trigger winning
					}
				}
			}
			else if (GameScene.IsSplitScreen)
			{
				// In split screen the win screen waits until every player is in the hole or dead.
				for (int i = 0; i < GameScene.NumPlayers; ++i)
				{
					var player = GameScene.Players[i];
					if (!player.BallInHole && !player.Dead)
					{
						_lastHoleWon = hole;
						SpectatingGroup.SetActive(true);
						return;
					}
				}
			}

			// Once everyone is done in split screen, every viewport's view gets
			// ShowSplitScreenWinUI, so each player's score is recorded before the viewports are
			// reset.
			if (GameScene.IsSplitScreen)
            {
				for (int i = 0; i < GameScene.NumPlayers; ++i)
                {
					var vp = GameUI.Instance.GetViewport(i);
					if(vp != null)
                    {
						var view = vp.GetComponentInChildren<InGameView>();
						if(view != null)
                        {
							view.ShowSplitScreenWinUI(hole);
						}
					}
				}

				GameUI.Instance.ResetViewports();
			}
            else
            {
				ShowWinUI(hole, secretHole, flagJustSet);
			}

		}
	}

	public void ShowSplitScreenWinUI(GolfHole hole)
	{
		// Only player 0's view takes over the screen. The others turn off their camera and record
		// their score, since ShowWinUI, which normally records it, runs only for player 0.
		if(_player.Index != 0)
        {
			// secondary player
			_player.PlayerCamera.gameObject.SetActive(false);
			SetFinalScore();
			return;
        }

		// Re-parents this view under the main UI holder and stretches it to full anchors with zero
		// offset and size, and widens player 0's camera to the whole screen, so the win UI fills
		// the display.
		transform.SetParent(GameUI.Instance.UIHolder);
		var myRect = transform as RectTransform;
		myRect.anchorMax = Vector2.one;
		myRect.anchorMin = Vector2.zero;
		myRect.anchoredPosition = Vector2.zero;
		myRect.sizeDelta = Vector2.zero;
		myRect.localScale = Vector3.one;
		_player.PlayerCamera.CameraObj.rect = new Rect(0, 0, 1, 1);
		ShowWinUI(hole, null, null);
	}

	void OnShowCancelShotPromptChanged(bool show)
    {
		// The cancel-shot prompt appears only for non-controller input with the HUD turned on.
		CancelShot.SetActive(show && !GameData.UsingController && GameData.ShowHUD);
	}

	void SetFinalScore()
    {
		// Outside championship mode the shots taken on this hole are simply added to TotalScore.
		int gotScore = _player.NumShotsThisHole;
		if (GameScene.InChampionshipMode)
		{
			if (GameScene.GameMode == GameScene.EGameMode.Battle)
			{
				var rank = _player.GetRankForScore();
				// Battle championship points come from the rank table (first place is entry 0)
				// plus kills. A rank beyond the table gives only the kills.
				gotScore = ((rank <= GameData.Instance.PointsPerRank.Length) ? GameData.Instance.PointsPerRank[rank - 1] : 0) + _player.Ball.NumKills;
				// Example: with PointsPerRank of 10, 6 and 3, second place with one kill scores 6
				// + 1 = 7.
				_player.SetScore(_player.NumHolesPlayed, gotScore);
			}
            else
            {
				_player.SetScore(_player.NumHolesPlayed, _player.NumShotsThisHole);
			}
			// The per-hole score is stored at the current NumHolesPlayed slot before the count
			// rises, so hole slots fill in order.
			_player.NumHolesPlayed++;
		}

		_player.TotalScore += gotScore;
		Debug.Log("added to score " + _player.TotalScore);
	}

	void ShowWinUI(GolfHole hole, HoleData secretHole, StateFlagRef flagJustSet)
	{
		// Set first, so UpdateView stops the clocks and ignores pause input from this frame on.
		_winUIActive = true;
		CollectiblesGroup.alpha = StarGroup.alpha = GameScene.InAdventureGame ? 1 : 0;

		SpectatingGroup.SetActive(false);
        if (HoleName != null)
        {
            HoleName.gameObject.SetActive(false);
        }
        if (HoleName != null)
		{
			HoleName.gameObject.SetActive(false);
		}
		PauseOptions.gameObject.SetActive(false);
		PauseOptionsSplitScreen.gameObject.SetActive(false);
		SecretsGroup.SetActive(false);
		MPPausedGroup.SetActive(false);

		// Par boards opened by the pause menu are hidden, since the win screen can appear while
		// paused.
		if(_paused)
		{
			for (int i = 0; i < _parBoards.Count; ++i)
			{
				_parBoards[i].gameObject.SetActive(false);
			}
		}


		// Score is recorded before any screen is chosen, so every branch below sees the final
		// total.
		SetFinalScore();
		
		UndoShotPrompt.gameObject.SetActive(false);

		// Screens are chosen in order: a state flag set just now shows the secret note; a hole
		// leading to a secret hole with a valid flag shows the note for that hole; outside
		// adventure the end-game screen shows; in adventure the level-complete screen shows.
		if (flagJustSet != null && flagJustSet.IsValid)
		{
			if (SecretNoteUI.transform.parent == null)
			{
				SecretNoteUI = Instantiate(SecretNoteUI, UIHolder);
			}

			CollectiblesGroup.alpha = 0;
			StarGroup.alpha = 0;
			GameInfoGroup.SetActive(false);
			SecretNoteUI.Show(this, _player, flagJustSet, hole != null ? hole.SecretHole : null);

		}
		else if (hole != null && hole.SecretHole != null && hole.StateFlag.IsValid)
		{
			CollectiblesGroup.alpha = 0;
			StarGroup.alpha = 0;
			GameInfoGroup.SetActive(false);

			if (SecretNoteUI.transform.parent == null)
			{
				SecretNoteUI = Instantiate(SecretNoteUI, UIHolder);
			}
			SecretNoteUI.Show(this, _player, hole.StateFlag, hole.SecretHole);

		}
		else if (!GameScene.InAdventureGame)
		{
			EndGameUI.Show(_player, this, hole, secretHole);
		}
		else
		{
			if (CompleteLevelUI.transform.parent == null)
			{
				CompleteLevelUI = Instantiate(CompleteLevelUI, UIHolder);
			}
			CompleteLevelUI.Show(this, _player);
		}


	}

	public void OnQuit()
	{
		// Online, a player who already has a score is asked to retire from the match, and one with
		// no score is asked to quit. Pass-and-play always asks, and single player leaves at once.
		if(GameScene.InOnlineGame)
        {
			if(GameScene.CurrentScore > 0)
            {
				GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerRetireFromMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnRetire);
			}
            else
            {
				GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnBackToMenu);
			}
		}
        else if(GameScene.InPassAndPlay)
        {
			GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo", OnBackToMenu);
		}
        else
		{
			OnBackToMenu();
		}
	}

	void OnQuitTutorial()
    {
		OnBackToMenu();
	}

	void OnRetire()
	{

	}

    public void OnBackToMenu()
    {
		OnBackToMenu(false);
    }

    public void OnBackToMenu(bool doSideLoad)
	{
		// Restores time and clears the retry flag and championship or timed mode before loading
		// the map, so none of them carry over into the menu scene.
		Time.timeScale = 1;
		TimeHelper.Paused = false;
		_showingRetryPopup = false;

		if (GameScene.InChampionshipMode || GameScene.InTimedMode)
		{
			GameScene.InChampionshipMode = false;
			GameScene.InTimedMode = false;
		}

		GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), doSideLoad ? GameUI.ELoadScreenType.FromSide : GameUI.ELoadScreenType.Default, GetFadeUpDelay());
    }

	void InternalReset()
	{
		// Shared by OnReset and DoInstantReset: clears transient state flags, hides the star and
		// collectible counts and challenge texts, and refreshes the HUD.
		GameData.Instance.States.ResetTransientFlags();
		CollectiblesGroup.alpha = 0;
		StarGroup.alpha = 0;
		ChallengeTimerText.gameObject.SetActive(false);
		ChallengeCountdownText.gameObject.SetActive(false);
		_challengeSuccess = false;
		_challengeFail = false;
		OnShowHUDChanged();

		_showingRetryPopup = false;
	}

	public void OnReset()
	{

		// ResetHole is given to FadeUpAndDown to run with the fade, while InternalReset runs at
		// once. DoInstantReset runs both with no fade.
		GameUI.Instance.FadeUpAndDown(ResetHole, GetFadeUpDelay());

		InternalReset();
	}

	public void DoInstantReset()
	{
		InternalReset();
		ResetHole();
	}

	public void OnNextHole()
	{
		OnNextHoleLoadType(false, GameUI.ELoadScreenType.Default);
	}

	public void OnNextHoleLoadType(bool overrideLoadType, GameUI.ELoadScreenType loadType)
	{
		Time.timeScale = 1;

        // In split screen this view destroys itself when the fade-up finishes. The handler is
        // removed before it is added so repeated calls never register it twice.
        if (GameScene.IsSplitScreen)
        {
			GameUI.OnFadeUpFinished -= DestroyViewDuringSceneLoad;
			GameUI.OnFadeUpFinished += DestroyViewDuringSceneLoad;
        }

        if (GameScene.InPassAndPlay)
        {
            // In pass-and-play, if players remain for this hole, the next one takes over player
            // 0's ball and cameras and replays the same hole without loading a scene. After the
            // last player the index wraps to 0 and play moves to the next hole.
            if (GameScene.CurrentPlayerIdx + 1 < GameScene.NumPlayers)
            {
				var lastPlayer = GameScene.Players[0];
                GameScene.CurrentPlayerIdx++;
				GameScene.CurrentPlayer.Ball = lastPlayer.Ball;
				GameScene.CurrentPlayer.PlayerCamera = lastPlayer.PlayerCamera;
				GameScene.CurrentPlayer.GameCamera = lastPlayer.GameCamera;
				_player = GameScene.CurrentPlayer;
				_player.Ball.Player = _player;
				ResetHole();

				UpdatePlayerTurnInfo();

				CompleteLevelUI.Hide();
				EndGameUI.Hide();
				return;
			}
            else
            {
				GameScene.CurrentPlayerIdx = 0;
			}

		}

		TimeHelper.Paused = false;

		var courseData = GameScene.CurrentCourse;
		
		_winUIActive = false;

		// Online games load nothing here, since the round itself has to end.
		if (GameScene.InOnlineGame)
		{
			// no need here, we dont call LoadSceneWithFade because the round needs to end
		}
        else
        {
			if (courseData != null)
			{
				int newCourseIndex = 0;
				int newHoleIndex = GameScene.GetNextHoleInSeries(out newCourseIndex);
				// -1 means the series has no next hole. Adventure games also go back to the map
				// instead of loading the next hole.
				if (newHoleIndex != -1 && !GameScene.InAdventureGame)
				{

					_player.RecordHoleInfo(newCourseIndex, newHoleIndex);
					courseData = GameData.Instance.Courses[newCourseIndex];
					GameUI.Instance.LoadSceneWithFade(courseData.Holes[newHoleIndex].Scene, overrideLoadType ? loadType : GameUI.ELoadScreenType.Default, GetFadeUpDelay());

				}
				else
				{
					GameScene.InChampionshipMode = false;
					GameScene.InTimedMode = false;
					GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), overrideLoadType ? loadType : GameUI.ELoadScreenType.FromSide, GetFadeUpDelay());
				}
			}
			else if (GameScene.CurrentCourse != null)
			{
				OnBackToMenu();
			}

		}
	}

	void DestroyViewDuringSceneLoad()
    {
		GameUI.OnFadeUpFinished -= DestroyViewDuringSceneLoad;

		Destroy(this.gameObject);
	}

	float GetFadeUpDelay()
	{
		// Gives a 0.5 second delay before the fade when the win screen is showing, otherwise none.
		if (!_winUIActive)
        {
			return 0;
        }

		return 0.5f;
	}

	public void OnBackToCourseMenu()
	{

		PauseOptions.gameObject.SetActive(false);
		PauseOptionsSplitScreen.gameObject.SetActive(false);

		// Leaving the tutorial asks for confirmation. Yes marks the hole completed once, sets its
		// completion flag, records it as the latest newly completed level and saves; No reopens
		// the pause menu.
		if (GameScene.CurrentHole.Scene == GameData.Instance.TutorialScene)
		{
			GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Prompt_QuitTutorial"), "LOC_ButtonYes", "LOC_ButtonNo",
				delegate()
				{
					if (!GameScene.CurrentHole.Completed)
					{
						GameScene.CurrentHole.Completed = true;
						if (GameScene.CurrentHole.CompletionStateFlag.IsValid)
							GameScene.CurrentHole.CompletionStateFlag.SetBool(true);
						GameData.LastNewlyCompletedLevel = GameScene.CurrentHole;
						GameScene.Instance.GameData.Save();
					}
					BackToCourseMenu();
				},
			delegate()
             {
				 ReshowPauseMenu();
			 },
			false);
			return;
		}
		BackToCourseMenu();
	}
	void ReshowPauseMenu()
	{
		GameScene.EnterControllerState(EControllerState.Menu);
		PauseOptions.gameObject.SetActive(true);
	}
	void BackToCourseMenu()
	{
		// Leaving from the tutorial also marks the tutorial as completed.
		if (GameScene.CurrentHole.Scene == GameData.Instance.TutorialScene)
		{
			GameData.CompletedTutorial = true;
			GameScene.CurrentHole.Completed = true;

		}

		Time.timeScale = 1;
		TimeHelper.Paused = false;
		GameScene.InChampionshipMode = false;
		GameScene.InTimedMode = false;
		GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), GameUI.ELoadScreenType.FromBottom, GetFadeUpDelay());
	}

	void OnDeath()
	{
		StartCoroutine(DoDeath());
	}

	IEnumerator DoDeath()
	{
		// Shows the death overlay at full opacity for one second of scaled time, fades it over 0.5
		// seconds, then hides it. It uses the out-of-bounds sound.
		DeathGroup.gameObject.SetActive(true);
		DeathGroup.alpha = 1;
		MasterAudio.PlaySoundAndForget(BallOOBSound);
		yield return new WaitForSeconds(1);

		var timer = new GameTimer(0.5f);
		while (!timer.Expired)
		{
			DeathGroup.alpha = 1 - timer.ElapsedFraction;
			yield return null;
		}
		DeathGroup.gameObject.SetActive(false);
	}

	void OnOutOfBounds(GolfBall ball)
	{
		// Out-of-bounds is shown only for this view's own ball; the death overlay responds to any
		// death event.
		if(_player.Ball == ball)
        {
			StartCoroutine(DoOutOfBounds());
		}
	}

	IEnumerator DoOutOfBounds()
	{
		OOBGroup.gameObject.SetActive(true);
		OOBGroup.alpha = 1;
		MasterAudio.PlaySoundAndForget(BallOOBSound);
		yield return new WaitForSeconds(1);

		var timer = new GameTimer(0.5f);
		while (!timer.Expired)
		{
			OOBGroup.alpha = 1 - timer.ElapsedFraction;
			yield return null;
		}
		OOBGroup.gameObject.SetActive(false);
	}

	public void ResetHole()
	{
		AdventureScoreGroup.SetActive(GameScene.InAdventureGame && GameScene.CurrentHole.GivesStars);

		PlayedMulligan = false;

		GA.RetryHole();

		Time.timeScale = 1;
		TimeHelper.Paused = false;

		SecretsGroup.SetActive(false);
		MPPausedGroup.SetActive(false);
		if (HoleName != null)
		{
            HoleName.gameObject.SetActive(false);
        }

		// An open pause menu is closed through TogglePause so time scale, sound and controller
		// state are restored before the game resets.
		if (_paused)
		{
			TogglePause();
		}
		_winUIActive = false;
		GameScene.Instance.ResetGame();

		CheckForTimedLevelChallenge();
	}

	public void GoToSecretHole()
	{
		GameUI.Instance.LoadSceneWithFade(_secretHole.Scene, GameUI.ELoadScreenType.Default, 0);
	}

	public void OnTogglePause()
	{
		TogglePause();
	}

	void TogglePause()
	{ 
		// Entering pause needs CanPause, but leaving it is always allowed.
		if(!GameScene.CanPause && !_paused)        
        {
			return;            
        }

		_paused = !_paused;
        if (!GameScene.IsSplitScreen)
        {
			TimeHelper.Paused = _paused;
		}

		// Time scale follows the global TimeHelper flag, not _paused. In split screen one player's
		// pause menu therefore leaves the game running.
		Time.timeScale = TimeHelper.Paused ? 0 : 1;

		if(_paused)
        {
			// The countdown sound pauses with the game. The undo prompt hides while paused and is
			// recalculated on resume.
			MasterAudio.PauseSoundGroup(ChallengeCountdownSound);
			UndoShotPrompt.gameObject.SetActive(false);
		}
        else
		{
			MasterAudio.UnpauseSoundGroup(ChallengeCountdownSound);
			OnAllowUndoShotChanged();
		}

		if (GameScene.InMultiplayerGame && !GameScene.IsSplitScreen)
		{
			if (_paused)
			{
				// Each board is highlighted for the current player and filled with that player's
				// scores.
				for (int i = 0; i < _parBoards.Count; ++i)
				{
					_parBoards[i].gameObject.SetActive(true);
					_parBoards[i].HighlightPlayer(GameScene.CurrentPlayerIdx == i);
					_parBoards[i].UpdateForPlayer(GameScene.Players[i]);
				}
			}
			else
			{
				for (int i = 0; i < _parBoards.Count; ++i)
				{
					_parBoards[i].gameObject.SetActive(false);
				}
			}
		}

		if (HoleName != null)
		{
            HoleName.gameObject.SetActive(_paused);
        }

		// Puts the player's controls into menu state while paused and back out on resume.
		if (_paused)
		{
			_player.EnterControllerState(EControllerState.Menu);
		}
		else
		{
			_player.ExitControllerState(EControllerState.Menu);
		}
		
		AnimateSubOptions();
	}

    public void ViewLeaderboard()
    {
        if (GameScene.InTimedMode)
        {
            SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.TimesLeaderboardID);
        }
        else if (GameScene.InChampionshipMode)
        {
            SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.ScoresLeaderboardID);
        }
    }

    void AnimateSubOptions()
	{
		var blur = _player.PlayerCamera.Blur;

		CollectiblesGroup.alpha = (_paused ? 1 : 0);
		StarGroup.alpha = (_paused ? 1 : 0);

		// The pause panel for the current mode is enabled first so it can be set up, then set to
		// match _paused further down.
		if (GameScene.IsSplitScreen)
		{
			PauseOptionsSplitScreen.gameObject.SetActive(true);
			PauseOptionsSplitScreen.Init(_player);
		}
		else
		{
			PauseOptions.gameObject.SetActive(true);
		}

		MPPausedGroup.SetActive(GameScene.InMultiplayerGame && !GameScene.IsSplitScreen);
		PlayerTurnGroup.gameObject.SetActive(false);

		if (_paused && FlipCameraGroup != null)
		{
			FlipCameraGroup.alpha = 0;
		}

		// The camera blur is on only while paused.
		if (blur != null)
        {
			blur.enabled = _paused;	
        }

		if(!_paused && FlipCameraGroup != null)
        {
			FlipCameraGroup.alpha = 1;
        }

		if (GameScene.IsSplitScreen)
		{
			PauseOptionsSplitScreen.gameObject.SetActive(_paused);
		}
		else
		{
			PauseOptions.gameObject.SetActive(_paused);
		}
		GameUI.IsPaused = _paused;

        // The restart-challenge button appears only while a timed challenge coroutine is running.
        RestartChallengeButton.gameObject.SetActive(_timedChallengeCoroutine != null);

		if (_paused)
		{
			// The resume button is selected so a controller has a starting focus in the menu.
			ResumeButton.SetSelected(true);
			ResumeButton.ForceSelection();

		}

        CollectiblesGroup.alpha = (_paused ? 1 : 0);
        StarGroup.alpha = (_paused ? 1 : 0);
        MPPausedGroup.SetActive(GameScene.InMultiplayerGame && _paused && !GameScene.IsSplitScreen);
		QuitButton.SetInteractible(true);
	}
	
	public void ShowOptions()
	{
		PauseOptions.gameObject.SetActive(false);
		PauseOptionsSplitScreen.gameObject.SetActive(false);
		// The options panel is created once on first use and reused after that.
		if (_optionsUI == null)
		{
			_optionsUI = Instantiate(GameUI.Instance.OptionsPrefab, UIHolder);
		}
		_optionsUI.gameObject.SetActive(true);
		GameInfoGroup.SetActive(false);

		StartCoroutine(WaitForPauseMenuControl(_optionsUI.gameObject));
	}

	public void OnShowAchievements()
	{
		PauseOptions.gameObject.SetActive(false);
		PauseOptionsSplitScreen.gameObject.SetActive(false);
		AchievementsScreen.gameObject.SetActive(true);
		GameInfoGroup.SetActive(false);
		StartCoroutine(WaitForPauseMenuControl(AchievementsScreen.gameObject));
	}

	IEnumerator WaitForPauseMenuControl(GameObject group)
	{
		// Waits until the opened panel turns itself off, then puts back the pause panel matching
		// _paused and refreshes the HUD.
		while(group.activeSelf)
        {
			yield return null;
        }

		if (GameScene.IsSplitScreen)
		{
			PauseOptionsSplitScreen.gameObject.SetActive(_paused);
		}
		else
		{
			PauseOptions.gameObject.SetActive(_paused);
		}

		OnShowHUDChanged();
	}

	void UpdatePlayerTurnInfo()
    {
		PlayerTurnText.text = GameScene.Players[_player.Index].PlayerName;
		PausedPlayerTurnText.text = PlayerTurnText.text;

		StartCoroutine(AnimateNewPlayer());
	}

	IEnumerator AnimateNewPlayer()
	{
		// The turn banner waits for the intro camera and the screen fade, holds at full opacity
		// for one second, then fades over one second and hides.
		while (!PlayerCamera.IntroCameraFinished)
        {
			yield return null;
        }

		PlayerTurnGroup.gameObject.SetActive(true);
		PlayerTurnGroup.alpha = 1;
		while(GameUI.WaitingForFadeUp)
        {
			yield return null;
        }
		var timer = new GameTimer(1f);
		while (!timer.Expired)
		{
			yield return null;
		}
		timer.Start(1);
		while (!timer.Expired)
		{
			yield return null;
			PlayerTurnGroup.alpha = 1 - timer.ElapsedFraction;
		}
		PlayerTurnGroup.gameObject.SetActive(false);
	}

	public void OnMulligan()
	{
		PlayedMulligan = true;
		MulliganButton.gameObject.SetActive(false);

		// Resets the first GolfBall found in the scene to its launch position, then flips pause,
		// so when pressed from the pause menu play resumes.
		var ball = FindObjectOfType<GolfBall>();
		if(ball != null)
        {
			ball.ResetBallToLaunchPos(false);
        }

		TogglePause();
	}

	public void OnSkipReplay()
	{
		var pc = FindObjectOfType<PlayerCamera>();
		if (pc != null)
		{
			// Skip only sets a flag, and only while a replay is running.
			if (pc.ReplayActive)
			{
				pc.SkipReplay = true;
			}
		}
	}

	void OnSecretObjectFound(SecretObjectController controller, int oldTotal, int newTotal)
	{

		SecretImage.sprite = controller.InGameIcon;
		// Shows the old count first, then after 0.5 seconds of RealTimer shows the new count,
		// holds it for 2 more seconds and hides the group.
		SecretsFoundText.text = string.Format("{0}/{1}", oldTotal, controller.NumNeededToFind);
		StartGameCoroutine(UpdateSecretFoundCount(newTotal, controller.NumNeededToFind));
	}

	IEnumerator UpdateSecretFoundCount(int newTotal, int totalPossible)
	{
		SecretsGroup.SetActive(true);
		var timer = new RealTimer(0.5f);
		while (!timer.Expired)
		{
			yield return null;

		}
		SecretsFoundText.text = string.Format("{0}/{1}", newTotal, totalPossible);
		timer = new RealTimer(2f);
		while (!timer.Expired)
		{
			yield return null;
		}
		SecretsGroup.SetActive(false);
	}
	void OnCameraFlipStatusChanged(bool canFlip)
	{
		if (FlipCameraButton != null)
		{
			FlipCameraButton.gameObject.SetActive(canFlip);
		}
	}

	public void OnFlipCamera()
	{
		var camera = PlayerCamera.Instance;
		camera.SetCameraFlipped(!camera.CameraFlipped);
	}

	void OnShowHUDChanged()
	{
		// Game info shows only when the HUD setting is on, the options panel is closed, and this
		// is not the tutorial.
		GameInfoGroup.SetActive(GameData.ShowHUD && (_optionsUI == null || !_optionsUI.gameObject.activeSelf) && !_inTutorial);
	}
	void OnAllowUndoShotChanged()
	{
		// The undo prompt needs at least one shot this hole, undos allowed, and a non-tutorial
		// scene.
		UndoShotPrompt.SetActive(GameScene.CurrentPlayer.NumShotsThisHole > 0 && GameData.AllowUndos && !GameScene.InTutorialScene);
	}

	void OnAssistModeChanged()
	{
		OnAllowUndoShotChanged();
	}

	void OnBeginEnteringHole()
	{
		UndoShotPrompt.SetActive(false);
	}

	void OnStarCollected()
	{
		StartCoroutine(CollectStar());
	}
	
	public void IncreaseStars()
	{
		StarGroup.alpha = 1;
		StarsText.text = GameData.Instance.GetNumStars().ToString();
	}

	IEnumerator CollectStar()
	{
		// After half a second, the star's shot texts are hidden once the hole star is earned, and
		// the star switches to the completed sprite.
		var timer = new GameTimer(0.5f);
		while (!timer.Expired)
		{
			yield return null;
		}
		AdventureStarShotsText.gameObject.SetActive(!GameScene.CurrentHole.GotHoleStar);
		AdventureStarShotsIncomingText.gameObject.SetActive(!GameScene.CurrentHole.GotHoleStar);
		AdventureStar.overrideSprite = GameScene.CurrentHole.GotHoleStar ? CompletedStarSprite : IncompleteStarSprite;
	}

	void OnCollectibleCollected()
    {
		// Shows the gem popup, creating its instance on first use, and updates the collectible
		// count at once.
		if (GemFoundUI.transform.parent == null)
		{
			GemFoundUI = Instantiate(GemFoundUI, UIHolder);
		}
		GemFoundUI.Show(this);
		CollectiblesText.text = GameData.Instance.GetNumCollectibles().ToString();
	}
    
    public void IncreaseCollectibles()
    {
        CollectiblesGroup.alpha = 1;
        CollectiblesText.text = GameData.Instance.GetNumCollectibles().ToString();
    }

    /// <summary>
    /// Keeps the collectible count fully visible for 0.5 then 2 seconds, updates the number, holds
    /// another 2 seconds, then fades over 2 seconds.
    /// </summary>
    IEnumerator CollectCollectible()
	{
		var timer = new GameTimer(0.5f);
		while (!timer.Expired)
		{
			yield return null;
		}
        CollectiblesGroup.alpha = 1;
        timer.Start(2f);
		while (!timer.Expired)
		{
			CollectiblesGroup.alpha = 1;
			yield return null;
		}
		CollectiblesText.text = GameData.Instance.GetNumCollectibles().ToString();
		timer.Start(2f);
		while (!timer.Expired)
		{
			CollectiblesGroup.alpha = 1;
			yield return null;
		}
		timer.Start(2f);
		while (!timer.Expired)
		{
			yield return null;
			CollectiblesGroup.alpha = 1 - timer.ElapsedFraction;
		}
	}

	void CheckForTimedLevelChallenge()
	{

	}

	void OnTimedHoleChallengeStarted(int duration, float warmUpTime, GolfHole targetHole, bool showTimer, bool showCountdown, Action onRetryChallenge)
	{
		// Only one challenge runs at a time. A running one is stopped and GameScene is told it was
		// interrupted before the new one starts.
		if(_timedChallengeCoroutine != null)
		{
			StopCoroutine(_timedChallengeCoroutine);
			GameScene.InterruptTimedHoleChallenge();
		}

		_timedChallengeCoroutine = StartCoroutine(UpdateTimedHoleChallenge(duration, warmUpTime, targetHole, showTimer, showCountdown, onRetryChallenge));
	}

	void OnTimedHoleChallengeFinished(bool success)
	{
		// These flags end the waiting loops in UpdateTimedHoleChallenge. Success also shows the
		// secret-found screen.
		_challengeSuccess = success;
		_challengeFail = !success;

		_showingRetryPopup = false;

		if (success)
		{
			ShowSecretFoundUI();
		}
	}

	public void ShowSecretFoundUI()
    {
		if (SecretFoundUI.transform.parent == null)
		{
			SecretFoundUI = Instantiate(SecretFoundUI, UIHolder);
		}

		SecretFoundUI.gameObject.SetActive(true);
	}


	void OnResetMap()
	{
		GameUI.IsPaused = false;

		// A map reset ends any running challenge and its retry state.
		if (_timedChallengeCoroutine != null)
		{
			StopCoroutine(_timedChallengeCoroutine);
			_timedChallengeCoroutine = null;

			_showingRetryPopup = false;
		}

		if (GameScene.InAdventureGame)
		{
			// In adventure games the star is shown again with the sprite for its current state. If
			// it had started falling, its recorded height, rotation and group alpha are restored.
			AdventureStar.gameObject.SetActive(true);
			AdventureStar.overrideSprite = GameScene.CurrentHole.GotHoleStar ? CompletedStarSprite : IncompleteStarSprite;
			if (_doneAdventureStarInit)
			{
				AdventureStar.transform.localPosition = AdventureStar.transform.localPosition.SetY(_adventureStarY);
				AdventureStar.transform.localRotation = Quaternion.identity;
				AdventureStarGroupOld.alpha = 1;
			}
			AdventureStarShotsText.gameObject.SetActive(!GameScene.CurrentHole.GotHoleStar);
			AdventureStarShotsIncomingText.gameObject.SetActive(!GameScene.CurrentHole.GotHoleStar);

			if (_fadeOutStarCoroutine != null)
			{
				StopCoroutine(_fadeOutStarCoroutine);
				_fadeOutStarCoroutine = null;
			}
		}
		OnAllowUndoShotChanged();
	}

	/// <summary>
	/// Snapshot of the ball, its terrain block, surface and physics settings taken when a challenge
	/// starts; both the fail popup's retry and OnResetChallenge restore it.
	/// </summary>
	Action _onRestartChallenge;
	Vector3 _challengeBallPos;
	TerrainBlock _challengeBlock;
	SurfaceData _challengeSurface;
	bool _challengeBallWasKinematic;
	bool _challengeBallHadGravity;

	public void OnResetChallenge()
    {
		// Stops the challenge, restores the ball snapshot and camera, trims launch history to one
		// entry, and zeroes the shot count before calling the retry callback.
		if (_timedChallengeCoroutine != null)
		{
			StopCoroutine(_timedChallengeCoroutine);
			_timedChallengeCoroutine = null;
		}

		AdventureScoreGroup.SetActive(true);
		ChallengeTimerText.gameObject.SetActive(false);
		ChallengeCountdownText.gameObject.SetActive(false);
		_showingRetryPopup = false;

		PlayerCamera.Instance.Ball.ResetBallToPos(_challengeBallPos, _challengeBlock, _challengeSurface);
		PlayerCamera.Instance.Ball.RigidBody.isKinematic = _challengeBallWasKinematic;
		PlayerCamera.Instance.Ball.RigidBody.useGravity = _challengeBallHadGravity;

		PlayerCamera.Instance.ResetCamera();

		PlayerCamera.Instance.Ball.PruneLaunchHistory(1);
		GameScene.CurrentPlayer.NumShotsThisHole = 0;
		OnAllowUndoShotChanged();

		if (_onRestartChallenge != null)
        {
			_onRestartChallenge();
        }

		// Reached from the pause menu, where this button shows only while a challenge runs, so
		// flipping pause resumes play.
		TogglePause();
	}

    bool _inTimedLevelChallenge;

	bool _showingRetryPopup = false;
	bool _challengeSuccess = false;
	bool _challengeFail = false;
	int _numStarsGot = 0;

	Coroutine _timedChallengeCoroutine;
	/// <summary>
	/// Static, so it is shared by every InGameView and is not reset in OnEnable.
	/// </summary>
	static bool _isTiming = false;
	/// <summary>
	/// Last score seen for this view's player, used by OnScoreChanged to tell a rise from a drop or
	/// reset.
	/// </summary>
	int _cachedScore = 0;

	IEnumerator UpdateTimedHoleChallenge(int duration, float warmUpTime, GolfHole targetHole, bool showTimer, bool showCountdown, Action onRetryChallenge)
	{
        _onRestartChallenge = onRetryChallenge;

		var ball = PlayerCamera.Instance.Ball;
		_challengeBallPos = ball.transform.position;
		_challengeBlock = ball.CurrentBlock;
		_challengeSurface = ball.CurrentSurface;
		_challengeBallWasKinematic = ball.RigidBody.isKinematic;
		_challengeBallHadGravity = ball.RigidBody.useGravity;

		// The launch history is cut back to the last shot and the shot count zeroed, so only shots
		// taken during the challenge count.
		var startHistory = PlayerCamera.Instance.Ball.LaunchPosHistoryCount;
		PlayerCamera.Instance.Ball.ResetLaunchHistoryToLastShot();
		GameScene.CurrentPlayer.NumShotsThisHole = 0;
		OnAllowUndoShotChanged();

		AdventureScoreGroup.SetActive(false);

		// Turning timers off also blocks the fail popup at the end, since that popup needs
		// showTimer.
		if(GameData.DisableChallengeTimers)
        {
			showTimer = false;
        }

		_challengeSuccess = false;
		_challengeFail = false;
		ChallengeTimerText.gameObject.SetActive(showTimer);

		RectTransform parentTransform = ChallengeTimerText.rectTransform.parent as RectTransform;
		// With no target hole the timer sits at 40% of the parent's height above centre; with a
		// target it starts at centre and moves to the hole.
		if(targetHole == null)
        {
			ChallengeTimerText.rectTransform.anchoredPosition = new Vector2(0, parentTransform.rect.height * 0.4f);
        }
        else
        {
			ChallengeTimerText.rectTransform.anchoredPosition = new Vector2(0, 0);
        }

		ChallengeTimerText.text = duration.ToString();
		ChallengeCountdownText.gameObject.SetActive(GameScene.ChallengeIntroTimer.Expired && showCountdown);
		var warmUpTimer = GameScene.ChallengeIntroTimer;
		// Warm-up follows ChallengeIntroTimer. A target hole's screen position, one unit above the
		// hole and clamped to 45% of the parent's size, is eased toward over the warm-up. The loop
		// ends early if the challenge succeeds or fails.
		while(!warmUpTimer.Expired && !_challengeSuccess && !_challengeFail)
        {
			yield return null;
			if(targetHole != null)
			{
				Vector2 newPos = (Vector2)GameUI.Instance.GetScreenPosForUI(targetHole.transform.position + new Vector3(0f, 1f, 0f), _player.PlayerCamera.CameraObj, true);
				newPos.x = Mathf.Clamp(newPos.x, -parentTransform.rect.width * 0.45f, parentTransform.rect.width * 0.45f);
				newPos.y = Mathf.Clamp(newPos.y, -parentTransform.rect.height * 0.45f, parentTransform.rect.height * 0.45f);
				ChallengeTimerText.rectTransform.anchoredPosition = Vector2.Lerp(new Vector2(0, 0), newPos, iTween.FloatInterp(0, 1, warmUpTimer.ElapsedFraction, iTween.EaseType.easeInOutQuad));
				// Countdown values round up, so 2.3 seconds remaining shows "3".
				ChallengeCountdownText.text = Mathf.CeilToInt(GameScene.ChallengeCountdownTimer.TimeRemaining).ToString();
			}

			if(GameScene.ChallengeIntroTimer.Expired)
            {
				ChallengeCountdownText.gameObject.SetActive(showCountdown);
				ChallengeCountdownText.text = Mathf.CeilToInt(GameScene.ChallengeCountdownTimer.TimeRemaining).ToString();
			}

        }

		ChallengeCountdownText.gameObject.SetActive(showCountdown);
		if(showCountdown)
        {
			MasterAudio.PlaySoundAndForget(ChallengeCountdownSound);
		}


		while (!GameScene.ChallengeCountdownTimer.Expired)
		{
			ChallengeCountdownText.text = Mathf.CeilToInt(GameScene.ChallengeCountdownTimer.TimeRemaining).ToString();
			yield return null;
		}
		ChallengeCountdownText.gameObject.SetActive(false);

		GameTimer timer = GameScene.ChallengeTimer;
		// The main timer runs until it expires or a result arrives, and the text keeps tracking
		// the target hole.
		while (!timer.Expired && !_challengeSuccess && !_challengeFail)
		{
			yield return null;
			ChallengeTimerText.text = Mathf.CeilToInt(timer.TimeRemaining).ToString();
            if (targetHole != null)
            {
                Vector2 newPos = (Vector2)GameUI.Instance.GetScreenPosForUI(targetHole.transform.position + new Vector3(0f, 1f, 0f), _player.PlayerCamera.CameraObj, true);
                newPos.x = Mathf.Clamp(newPos.x, -parentTransform.rect.width * 0.45f, parentTransform.rect.width * 0.45f);
                newPos.y = Mathf.Clamp(newPos.y, -parentTransform.rect.height * 0.45f, parentTransform.rect.height * 0.45f);
                ChallengeTimerText.rectTransform.anchoredPosition = newPos;
            }
		}

		// A one-second pause before the timer is hidden and the outcome is handled.
		timer = new GameTimer(1);
		while (!timer.Expired)
		{
			yield return null;

		}


		ChallengeTimerText.gameObject.SetActive(false);
		// Cleared before the popup so the pause menu's restart-challenge button is hidden.
		_timedChallengeCoroutine = null;
		// The fail popup appears only when no other retry popup is up, the timer was shown, and
		// the challenge did not succeed.
		if (!_showingRetryPopup && showTimer && !_challengeSuccess)
        {
			_showingRetryPopup = true;
			if (FailChallengeUI.transform.parent == null)
			{
				FailChallengeUI = Instantiate(FailChallengeUI, UIHolder);
			}

			// Retry restores the ball snapshot and runs the challenge's retry callback; the other
			// choice resets the whole hole through OnReset.
			FailChallengeUI.Show(this, () => 
			{ 
				_showingRetryPopup = false;				
				ball.ResetBallToPos(_challengeBallPos, _challengeBlock, _challengeSurface);
				ball.RigidBody.isKinematic = _challengeBallWasKinematic;
				ball.RigidBody.useGravity = _challengeBallHadGravity;
				if (onRetryChallenge != null)
				{
					onRetryChallenge();
				}
			}, () => 
			{ 
				_showingRetryPopup = false;
				OnReset();
			});
		}
	}

	void OnBallRest(GolfBall ball)
	{
		// The star falls away once shots reach the star requirement while it is still shown and
		// not yet earned.
		if(!GameScene.CurrentHole.GotHoleStar && _player.NumShotsThisHole >= GameScene.CurrentHole.StarStrokeRequirement && AdventureStar.gameObject.activeSelf)
        {
			_fadeOutStarCoroutine = StartCoroutine(FadeOutStar());
        }

		if (GameScene.InAdventureGame && GameScene.CurrentPlayer.NumShotsThisHole >= GameScene.CurrentHole.StrokeRequirementForAdventure)
		{
			AdventureShotsText.text = "";
		}

		// With force-game-over on, reaching the requirement when the ball rests is enough to fail.
		// OnHoleWon, by contrast, fails only when shots exceed it. With a requirement of 4, the
		// popup appears here when the fourth shot stops.
		if (!_showingRetryPopup && GameScene.InAdventureGame && GameData.Instance.ForceGameOverOnStrokeLimit && GameScene.CurrentHole.StrokeRequirementForAdventure > 0 && GameScene.CurrentPlayer.NumShotsThisHole >= GameScene.CurrentHole.StrokeRequirementForAdventure)
		{
			_showingRetryPopup = true;
			if (FailLevelUI.transform.parent == null)
			{
				FailLevelUI = Instantiate(FailLevelUI, UIHolder);
			}

			FailLevelUI.Show(this);
		}
	}

	IEnumerator FadeOutStar()
	{
		var timer = new GameTimer(1);
		// The start height is recorded here so OnResetMap can put the star back after a reset.
		_adventureStarY = AdventureStar.transform.localPosition.y;
		_doneAdventureStarInit = true;
		while(!timer.Expired)
        {
			yield return null;
			// Over one second with easeInCubic the star moves to the death marker's height and
			// rotation, while the old group's alpha is mapped from the second half of the timer.
			float fFraction = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInCubic);
			float newY = Mathf.Lerp(_adventureStarY, AdventureStarDeathPos.localPosition.y, fFraction);
			AdventureStar.transform.localPosition = AdventureStar.transform.localPosition.SetY(newY);
			AdventureStar.transform.localRotation = Quaternion.Lerp(Quaternion.identity, AdventureStarDeathPos.localRotation, fFraction);
			AdventureStarGroupOld.alpha = MathHelper.MapValueOntoRange(timer.ElapsedFraction, 0.5f, 1, 1, 0);
		}
		AdventureStar.gameObject.SetActive(false);
		_fadeOutStarCoroutine = null;
	}

	public void OnWishList()
    {
    }

    public void OnUndoShot()
    {
        // Undo is allowed only when the setting permits it and the win screen is not up. The ball
        // returns to its launch position, the shot count is resynced, and the camera goes back to
        // the ball.
        if (GameData.AllowUndos && !_winUIActive)
        {
            GameScene.CurrentPlayer.Ball.ResetBallToLaunchPos(true);
            GameScene.ResyncShotCount();
            GameScene.CurrentPlayer.PlayerCamera.ForceReturnToBall();
		}
    }
}
