/*
 * Drives the results screen shown when a hole ends. Show activates the view and starts the
 * ShowWinUI coroutine, which waits, slides a panel in and records the hole or course result into
 * game data. It then fills in content for the current mode (multiplayer scoreboards, championship
 * totals, timed results, secret or cheat notices, or free-play score) before animating earned
 * stars, a new-best badge and any newly unlocked course. _winUIActive and _finishedWinUI are
 * shared by the coroutine, Show, GetFadeUpDelay and the reset and disable paths. Button handlers
 * either call back into the InGameView given to Show or load the map scene.
 */
using Peltelix.Multiplayer;
using Rewired;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Results view that extends View's OnEnable and OnDisable with its own subscription and
/// controller-state handling.
/// </summary>
public class EndGameView : View
{
	/// <summary>
	/// Applied to every multiplayer board whose total equals the winning score, so all tied players
	/// get it.
	/// </summary>
	public Color WinnerColor = Color.yellow;
	public GameObject WinUIContent;
	public GameObject WinUI;
	public Image VertWinPanel;
	/// <summary>
	/// The panel is placed at VertWinPanelStartY before each slide and lerped to VertWinPanelEndY
	/// over 0.8 seconds.
	/// </summary>
	public float VertWinPanelStartY;
	public float VertWinPanelEndY;
	[MasterAudio.SoundGroupAttribute]
	public string SlidingPanelSound = "UI_HoleEnd_Screen";
	public TextMeshProUGUI WinUIHeaderText;
	public TextMeshProUGUI ScoreHeaderText;
	public GameObject NewBestBlock;
	public TextMeshProUGUI ScoreDiffText;
	public GameObject ScoreInfoGroup;
	public GameObject FreePlayButtonsGroup;
	public TextButton FreePlayNextButton;
	public TextButton FreePlayRetryButton;
	public TextButton ChampionshipNextButton;
	public GameObject ChampionshipScoreboardGroup;
	/// <summary>
	/// Par boards for multiplayer stroke games, reused by player index; new ones are instantiated
	/// only when the list is shorter than the player count.
	/// </summary>
	private List<ParBoard> _winScreenParBoards = new List<ParBoard>();
	public ParBoard ChampionshipParBoard;
	public ParBoard ChampionshipParHeader;
	public GameObject ChampionshipButtonsGroup;
	public GameObject MultiplayerButtonsGroup;
	public TextButton MPNextButton;
	public TextButton MPNextPlayerButton;
	public GameObject FinishMPGroup;
	public Transform WinMultiplayerScoresHolder;
	public ParBoard WinMultiplayerScorePrefab;
	public ScoreBoard BattleScoresPrefab;
	public ScoreBoard BattleScoresHeader;
	public TextMeshProUGUI WinPlayerTurnText;
	/// <summary>
	/// Battle-mode scoreboards, reused by player index in the same way as _winScreenParBoards.
	/// </summary>
	private List<ScoreBoard> _winScreenScoreBoards = new List<ScoreBoard>();
	public GameObject TimedWinUI;
	public Text TimedCurrentTimeText;
	public Text TimedTargetTimeText;
	public GameObject SecretFoundUI;
	public GameObject CheatUnlockedUI;
	public Button CheatUnlockedNextButton;
	public Sprite IncompleteStarSource;
	public Sprite CompleteStarSource;
	public Sprite PreviouslyCompleteStarSource;
	public GameObject StarsGroup;
	/// <summary>
	/// Stars are filled by index up to numStars, so the array needs at least as many entries as the
	/// stars a mode can award (three in the timed and championship branches).
	/// </summary>
	public Image [] Stars;
	public float StarAnimStartDelay = 0.6f;
	public float StarAnimDelay = 0.6f;
	[MasterAudio.SoundGroupAttribute]
	public string BallOOBSound = "UI_BallOOB";
	[MasterAudio.SoundGroupAttribute]
	public string StarSound;
	[MasterAudio.SoundGroupAttribute]
	public string NewBestSound;
	[MasterAudio.SoundGroupAttribute]
	public string NewCourseSound;

	private HoleData _secretHole;
	/// <summary>
	/// Set by Show; OnNextHole, ResetHole, OnFadeUpFinished and the star animation all call into
	/// it, so they rely on Show having run first.
	/// </summary>
	private InGameView _inGameView;
	
	/// <summary>
	/// Subscribes to fade-up completion and enters the menu controller state; OnDisable undoes
	/// both, so the two must stay balanced.
	/// </summary>
	protected override void OnEnable ()
	{
		base.OnEnable ();
		GameUI.OnFadeUpFinished += OnFadeUpFinished;
		GameScene.EnterControllerState(EControllerState.Menu);
	}

	protected override void OnDisable ()
	{
		base.OnDisable ();
		// Unity stops this object's coroutines when it is deactivated, so both flags are cleared
		// here to let the next Show start a fresh sequence.
		_winUIActive = false;
		_finishedWinUI = false;
		GameUI.OnFadeUpFinished -= OnFadeUpFinished;
		GameScene.ExitControllerState(EControllerState.Menu);
	}

	public Transform UIHolder;
	private bool _winUIActive = false;

	public GameObject CourseUnlockedGroup;
	public Text CourseUnlockedNameText;
	public Image CourseUnlockedImage;
	public GameObject ChampionshipUnlockedGroup;
	public GameObject ExtraChampionshipUnlockedGroup;
	public TextMeshProUGUI TotalStars;
	public GameObject TotalStarsGroup;

	public HoleSelectorWidget HoleSelector;
	
	/// <summary>
	/// The view is activated before StartCoroutine, since a coroutine cannot start on an inactive
	/// object; while a sequence is active the call only updates _inGameView.
	/// </summary>
	public void Show(PlayerInfo player, InGameView inGameView, GolfHole hole, HoleData secretHole)
	{
		_inGameView = inGameView;
		gameObject.SetActive(true);

		if (_winUIActive == false)
		{
			StartCoroutine(ShowWinUI(player, hole, secretHole ));
		}
	}

	private bool _finishedWinUI = false;
	/// <summary>
	/// Runs the whole results sequence across frames; later steps read locals such as currentStars,
	/// numStars and hasNewBest that earlier steps set.
	/// </summary>
	IEnumerator ShowWinUI(PlayerInfo playerInfo, GolfHole hole, HoleData secretHole)
	{
		// Every optional section is hidden first so content from a previous display does not show
		// during the opening delay; ScoreInfoGroup is hidden only in adventure games.
		WinUI.SetActive(false);
		ChampionshipScoreboardGroup.SetActive(false);
		WinPlayerTurnText.gameObject.SetActive(false);
		TimedWinUI.SetActive(false);
		WinUIContent.SetActive(false);
		VertWinPanel.gameObject.SetActive(false);
		HoleSelector.gameObject.SetActive(false);
		BattleScoresHeader.gameObject.SetActive(false);
		MultiplayerButtonsGroup.SetActive(false);
		ScoreInfoGroup.SetActive(!GameScene.InAdventureGame);
		ScoreTooLowText.gameObject.SetActive(false);

		// A secret counts as found if one is passed in or if the finished hole links to one; in
		// the second case that linked hole is the one marked found.
		bool secretFound = secretHole != null;
		if (secretHole != null)
		{
			secretFound = true;
		}
		else if (hole != null && hole.SecretHole != null)
		{
			secretFound = true;
			secretHole = hole.SecretHole;
		}

		// This runs before the first yield, so the flag is already true when StartCoroutine
		// returns to Show.
		_winUIActive = true;
		_finishedWinUI = false;

		GameRealTimer timer = new GameRealTimer(0.8f);
		while (!timer.Expired)
		{
			yield return null;
		}
		
		FinishMPGroup.SetActive(false);
		CourseUnlockedGroup.SetActive(false);
		VertWinPanel.gameObject.SetActive(true);
		VertWinPanel.rectTransform.localPosition = new Vector3(0f, VertWinPanelStartY, 0f);
		NewBestBlock.gameObject.SetActive(false);
		bool hasNewBest = false;

		bool beatHoleScore = false;
		// Star total from before this result is recorded; it is kept as oldTotalStars to find
		// which course thresholds were crossed.
		int totalStars = GameScene.Instance.GameData.GetNumStars ();
		TotalStars.text = totalStars.ToString ();
		int currentStars = 0;

		bool championshipModeWasUnlocked = false;

		ScoreDiffText.gameObject.SetActive(true);
		ScoreHeaderText.gameObject.SetActive(true);

		GameObject buttonsGroup = null;
		
		// A found secret is marked and saved without recording a score, while the cheat hole and a
		// null hole or CurrentHole skip recording entirely.
		if (secretFound)
		{
			secretHole.SecretFound = true;
			_secretHole = secretHole;
			GameData.Instance.Save ();
		}
		else if (GameScene.CurrentHole != null && hole != null && !hole.UnlocksAllHolesCheat)
		{
			// A stored BestScore of 0 means no previous score, so the first finish always counts
			// as beating it.
			bool firstTime = GameScene.CurrentHole.BestScore == 0;
			if (!GameScene.InMultiplayerGame)
			{
				championshipModeWasUnlocked = GameScene.CurrentCourse.IsChampionshipUnlocked();

				if (!GameScene.InTimedMode && !GameScene.InChampionshipMode)
				{
					// currentStars is the star count held before FinishHole; it draws previously
					// earned stars and gives the gain passed on after FinishHole.
					currentStars = GameScene.CurrentHole.GetNumStars(false);
					if (firstTime)
					{
						beatHoleScore = true;
					}
					else if (playerInfo.NumShotsThisHole < GameScene.CurrentHole.BestScore)
					{
						beatHoleScore = true;
					}
				}
				else if (GameScene.InTimedMode)
				{
					currentStars = GameScene.CurrentCourse.GetNumTimedModeStars();
				}
				else if (GameScene.InChampionshipMode)
				{
					currentStars = GameScene.CurrentCourse.GetNumChampionshipStars();
				}
			}
			
			// UpdateScoreDisplayAndGetPossibleStars reads ScoreThisRound, so it must be written
			// before that call.
			GameScene.CurrentHole.ScoreThisRound = playerInfo.NumShotsThisHole;

			if (!GameScene.InMultiplayerGame)
			{
				GameScene.Instance.GameData.FinishHole ();
				GA.FinishHole(beatHoleScore, firstTime, GameScene.CurrentHole.GetNumStars(false) - currentStars);
			}
		}

		// Championship and timed runs last nine holes. Otherwise the hole is last when no later
		// hole in the course both exists and is not secret. For example, at index 3 of 9 with
		// holes 4 to 8 all secret or missing, it is last. A secret current hole, or one GetIndex
		// cannot find (-1), stays last.
		bool isLastHole = true;

		if (GameScene.InChampionshipMode || GameScene.InTimedMode)
		{
			isLastHole = playerInfo.NumHolesPlayed == 9;
		}
		else if (!GameScene.CurrentHole.IsSecret)
		{
			int index = GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole);
			if (index != -1)
			{
				for (int i = index + 1; i < GameScene.CurrentCourse.Holes.Length; ++i)
				{
					if (!GameScene.CurrentCourse.Holes[i].IsSecret && GameScene.CurrentCourse.Holes[i].Exists)
					{
						isLastHole = false;
						break;
					}
				}
			}
		}
		
		MasterAudio.PlaySoundAndForget(SlidingPanelSound);
		
		// Position follows the timer's elapsed fraction and is updated after each yielded frame.
		timer = new GameRealTimer(0.8f);
		while (!timer.Expired)
		{
			yield return null;
			VertWinPanel.rectTransform.localPosition = new Vector3(0f, Mathf.Lerp(VertWinPanelStartY, VertWinPanelEndY, timer.ElapsedFraction), 0f);
		}

		WinUIContent.SetActive(true);

		int numStars = 0;

		if (GameScene.InMultiplayerGame)
		{
			FinishMPGroup.SetActive(true);

			if (GameScene.GameMode == GameScene.EGameMode.Battle)
			{
				BattleScoresHeader.gameObject.SetActive(true);

				// Highlighting of the current player is skipped in split screen; every board is
				// refreshed from that player's data.
				for (int i = 0; i < GameScene.NumPlayers; ++i)
				{
					var more = i < _winScreenScoreBoards.Count;
					var scoreBoard = more ? _winScreenScoreBoards [i] : null;
					if (scoreBoard == null) {
						scoreBoard = Instantiate (BattleScoresPrefab);
						// Reparenting through transform.parent keeps world placement, so local
						// position and scale are reset to sit the board at the holder's origin at
						// unit scale.
						scoreBoard.transform.parent = WinMultiplayerScoresHolder;
						scoreBoard.transform.localPosition = Vector3.zero;
						scoreBoard.transform.localScale = Vector3.one;
						_winScreenScoreBoards.Add (scoreBoard);
					}
					scoreBoard.ShowTotalScores = true;
					if (!GameScene.IsSplitScreen)
					{
						scoreBoard.HighlightPlayer(GameScene.CurrentPlayerIdx == i);
					}
					scoreBoard.UpdateForPlayer(GameScene.Players [i]);
				}
			}
			else
			{
				for (int i = 0; i < GameScene.NumPlayers; ++i)
				{
					var more = i < _winScreenParBoards.Count;
					var parBoard = more ? _winScreenParBoards [i] : null;
					if (parBoard == null) {
						parBoard = Instantiate (WinMultiplayerScorePrefab);
						parBoard.transform.parent = WinMultiplayerScoresHolder;
						parBoard.transform.localPosition = Vector3.zero;
						parBoard.transform.localScale = Vector3.one;
						_winScreenParBoards.Add (parBoard);
					}
					if (!GameScene.IsSplitScreen)
					{
						parBoard.HighlightPlayer(GameScene.CurrentPlayerIdx == i);
					}
					parBoard.UpdateForPlayer(GameScene.Players [i]);
				}
			}

			if (isLastHole)
			{
				// On the last hole, GA.FinishMultiplayer runs for online games on every client,
				// and in pass-and-play only on the final player's turn.
				if (GameScene.InOnlineGame || GameScene.CurrentPlayerIdx >= GameScene.NumPlayers - 1)
				{
					GA.FinishMultiplayer();
				}
			}
			
			if (isLastHole)
			{
				if (GameScene.InPassAndPlay && GameScene.CurrentPlayerIdx >= GameScene.NumPlayers - 1
					|| GameScene.InOnlineGame)
				{
					FinishMPGroup.SetActive(true);
					PlayerInfo winningPlayer = null;
					// The default mode wins on the lowest total (starting at 9999) and Battle on
					// the highest (starting at 0). For example, default totals 30, 28, 28: 30
					// leads, then 28 takes over and clears tied, and the next 28 sets tied. With
					// totals 30, 30, 28, the later 28 clears the earlier tie.
					int winningScore = GameScene.GameMode == default(GameScene.EGameMode) ? 9999 : 0;
					bool tied = false;
					for (int i = 0; i < GameScene.NumPlayers; ++i)
					{
						Debug.Log("total score for " + i + " = " + GameScene.Players [i].TotalScore);
						if (GameScene.GameMode == default(GameScene.EGameMode) && GameScene.Players [i].TotalScore < winningScore
						    || GameScene.GameMode == GameScene.EGameMode.Battle && GameScene.Players [i].TotalScore > winningScore) {
							winningScore = GameScene.Players [i].TotalScore;
							winningPlayer = GameScene.Players [i];
							tied = false;
						} else if (GameScene.Players [i].TotalScore == winningScore) {
							tied = true;
						}
					}

					// Every player matching winningScore is highlighted, using the board list
					// filled above for the same mode.
					for (int i = 0; i < GameScene.NumPlayers; ++i)
					{
						if (GameScene.Players[i].TotalScore == winningScore)
						{
							if (GameScene.GameMode == GameScene.EGameMode.Battle)
								_winScreenScoreBoards[i].SetColorHighlight(WinnerColor);
							else
								_winScreenParBoards[i].SetColorHighlight(WinnerColor);
						}
					}

					WinPlayerTurnText.gameObject.SetActive(true);
					if (tied)
					{
						WinPlayerTurnText.text = Localization.Get("LOC_MultiplayerWinTied");
					}
					else
					{
						WinPlayerTurnText.text = string.Format(Localization.Get("LOC_MultiplayerWinningPlayer"), winningPlayer.PlayerName);
					}
				}
			}
		}

		int totalScore = playerInfo.TotalScore;
		if (GameScene.InMultiplayerGame)
		{
			TotalStarsGroup.SetActive(false);

			MultiplayerButtonsGroup.SetActive(true);
			ChampionshipButtonsGroup.SetActive(false);

			// ready means the last pass-and-play player has finished this hole; online games stay
			// ready.
			bool ready = true;
			if (GameScene.InPassAndPlay)
			{
				ready = GameScene.CurrentPlayerIdx >= GameScene.NumPlayers - 1;
				
				MPNextPlayerButton.gameObject.SetActive(!ready);
				MPNextButton.gameObject.SetActive(ready);

				if (ready)
				{
					MPNextButton.Text.text = isLastHole ? "Finish" : "Next Hole";
				}
			}
			else
			{
				MPNextPlayerButton.gameObject.SetActive(false);
				MPNextButton.gameObject.SetActive(true);
			}
			
			// The selector shows only when a multiplayer start hole was chosen (index above -1),
			// fewer than nine holes have been played and everyone has finished. Its current
			// indices are set before OnNextHole is called on it. Online clients that are not the
			// server get it read-only, and each change is copied by OnNextHoleChanged.
			if (GameScene.MultiplayerStartHoleIndex > -1 &&
			    playerInfo.NumHolesPlayed < 9 && ready)
			{
				HoleSelector.gameObject.SetActive(true);
				HoleSelector.AutoSelectHole = true;
				HoleSelector.CurrentCourseIndex = GameScene.CourseIndex;
				HoleSelector.CurrentHoleIndex = GameScene.HoleIndex;
				HoleSelector.OnNextHole();
				HoleSelector.ReadOnly = GameScene.InOnlineGame && !Multiplayer.IsServer;
				HoleSelector.OnHoleChanged = OnNextHoleChanged;
			}
		}

		if (GameScene.InChampionshipMode)
		{
			ChampionshipScoreboardGroup.SetActive(true);
			
			ChampionshipNextButton.Text.text = isLastHole ? "Finish" : "Next Hole";
			
			int totalPar = playerInfo.GetTotalParForChampionship ();
			ChampionshipParHeader.ShowPars (playerInfo, GameScene.CurrentCourse);
			if (GameScene.InMultiplayerGame)
			{
				ChampionshipParBoard.gameObject.SetActive(false);
			}
			else
			{
				ChampionshipParBoard.gameObject.SetActive (true);
				ChampionshipParBoard.UpdateForPlayer (playerInfo);
				ChampionshipParBoard.HighlightPlayer (false);
			}
			
			if (!GameScene.InMultiplayerGame)
			{
				buttonsGroup = ChampionshipButtonsGroup;
				buttonsGroup.SetActive(false);
			}

			// Sets the per-hole header and diff texts; its star count is not used here, and the
			// final-hole block below may overwrite those texts with course totals.
			UpdateScoreDisplayAndGetPossibleStars(playerInfo);
			
			// Under total par earns 3 stars, exactly par earns 2, one over earns 1, and more than
			// one over earns none, keeping the header set earlier. Example: par 36 and total 37
			// give 1 star and "(37)+1"; total 34 gives "(34)-2", since the negative difference
			// carries its own sign.
			if (isLastHole && !GameScene.InPassAndPlay)
			{
				if (totalScore < totalPar)
				{
					ScoreDiffText.text = string.Format ("({0}){1}", totalScore, totalScore -totalPar);
					ScoreHeaderText.text = Localization.Get(isLastHole ? "LOC_Game_FinalUnderPar" : "LOC_Game_CurrentUnderPar");
					
					numStars = 3;
				}
				else
				{
					if (totalScore == totalPar)
					{
						ScoreHeaderText.text = Localization.Get(isLastHole ? "LOC_Game_FinalPar" : "LOC_Game_CurrentPar");
						numStars = 2;
					}
					else if (totalScore <= totalPar + 1)
					{
						ScoreHeaderText.text = Localization.Get(isLastHole ? "LOC_Game_FinalOverPar" : "LOC_Game_CurrentOverPar");
						numStars = 1;
					}
					
					ScoreDiffText.text = string.Format("({0})+{1}", totalScore, totalScore - totalPar);
				}
			}

			if (isLastHole && ! GameScene.InMultiplayerGame)
			{
				bool beatChampScore = false;

				// A total equal to the stored best also counts as a new best. With BestScore 0 the
				// first test fails for any positive total, so the firstTime branch records it.
				bool firstTime = GameScene.CurrentCourse.BestScore == 0;

				if (totalScore <= GameScene.CurrentCourse.BestScore)
				{
					beatChampScore = true;
					GameScene.CurrentCourse.BestScore = totalScore;
					GameData.Instance.Save ();
				}
				else if (firstTime)
				{
					beatChampScore = true;
					GameScene.CurrentCourse.BestScore = totalScore;
					GameData.Instance.Save ();
				}
				
				hasNewBest = beatChampScore;
				
				GameScene.Instance.GameData.FinishChampMode ();

				// The star gain is the course's championship stars after FinishChampMode minus
				// currentStars, which was read before it.
				GA.FinishChampionship(beatChampScore, firstTime, totalPar, GameScene.CurrentCourse.GetNumChampionshipStars() - currentStars);

				SocialConfig.ReportScore(GameScene.CurrentCourse, totalScore);

				if (GameScene.OnCompletedCourse != null)
				{
					GameScene.OnCompletedCourse();
				}
				
				WinUIHeaderText.text = Localization.Get("LOC_Game_CourseCompleted");
			}
			else
			{
				StarsGroup.gameObject.SetActive(false);
				// The mid-run header counts holes played by the current player, unlike timed mode,
				// which uses the hole's course index plus one.
				WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentPlayer.NumHolesPlayed);
			}
		}
		else if (GameScene.InTimedMode)
		{
			ChampionshipNextButton.Text.text = isLastHole ? "Finish" : "Next Hole";
			
			ScoreDiffText.gameObject.SetActive(false);
			ScoreHeaderText.gameObject.SetActive(false);
			
			TimedWinUI.SetActive(true);
			
			if (!GameScene.InMultiplayerGame)
			{
				buttonsGroup = ChampionshipButtonsGroup;
				buttonsGroup.SetActive(false);
			}

			CourseData courseData = GameScene.CurrentCourse;
			
			if (isLastHole && !GameScene.InMultiplayerGame)
			{
				bool beatTimedScore = false;

				bool firstTime = courseData.BestTime == 0;

				// The best time is stored as floored whole seconds; for example, 95.7 s is saved
				// as 95.
				int totalTime = Mathf.FloorToInt(playerInfo.TotalCourseTime);
				if (playerInfo.TotalCourseTime <= courseData.BestTime)
				{
					beatTimedScore = true;
					courseData.BestTime = totalTime;
					GameData.Instance.Save ();
				}
				
				//Scores are low times, see if we beat the best score
				else if (firstTime)
				{
					beatTimedScore = true;
					courseData.BestTime = totalTime;
					GameData.Instance.Save ();
				}
				
				hasNewBest = beatTimedScore;
				
				GameScene.Instance.GameData.FinishTimedMode ();
				
				GA.FinishTimedMode(beatTimedScore, firstTime, GameScene.CurrentCourse.GetNumTimedModeStars() - currentStars);
				SocialConfig.ReportScore(GameScene.CurrentCourse, totalScore);
				SocialConfig.ReportTime(GameScene.CurrentCourse, totalTime);

				if (GameScene.OnCompletedCourse != null)
				{
					GameScene.OnCompletedCourse();
				}
				
				WinUIHeaderText.text = Localization.Get("LOC_Game_CourseCompleted");
			}
			else
			{
				StarsGroup.gameObject.SetActive(false);
				WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole) + 1);
			}

			// Formats as mm:ss; for example, 125.4 s gives 2 minutes and 125 - 120 = 5 seconds,
			// shown as 02:05.
			int mins = Mathf.FloorToInt(playerInfo.TotalCourseTime / 60.0f);
			int secs = Mathf.FloorToInt(playerInfo.TotalCourseTime) - mins * 60;
			TimedCurrentTimeText.text = string.Format("{0:00}:{1:00}", mins, secs);

			// Bands are checked fastest first, so the shown target is the best tier reached: gold
			// gives 3 stars, silver 2 and bronze 1. Slower than bronze still shows the bronze
			// target but awards no stars.
			if (playerInfo.TotalCourseTime <= courseData.TargetTimeGold)
			{
				mins = Mathf.FloorToInt(courseData.TargetTimeGold / 60.0f);
				secs = Mathf.FloorToInt(courseData.TargetTimeGold) - mins * 60;
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeGold") + " {0:00}:{1:00}", mins, secs);
				numStars = 3;
			}
			else if (playerInfo.TotalCourseTime <= courseData.TargetTimeSilver)
			{
				mins = Mathf.FloorToInt(courseData.TargetTimeSilver / 60.0f);
				secs = Mathf.FloorToInt(courseData.TargetTimeSilver) - mins * 60;
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeSilver") + " {0:00}:{1:00}", mins, secs);
				numStars = 2;
			}
			else
			{
				mins = Mathf.FloorToInt(courseData.TargetTimeBronze / 60.0f);
				secs = Mathf.FloorToInt(courseData.TargetTimeBronze) - mins * 60;
				TimedTargetTimeText.text = string.Format(Localization.Get("LOC_TargetTimeBronze") + " {0:00}:{1:00}", mins, secs);

				if (playerInfo.TotalCourseTime <= courseData.TargetTimeBronze)
				{
					numStars = 1;
				}
			}
		}
		else
		{
			if (secretFound)
			{
				ScoreHeaderText.gameObject.SetActive(false);
				WinUIHeaderText.gameObject.SetActive(false);
				ScoreDiffText.gameObject.SetActive(false);
				StarsGroup.gameObject.SetActive(false);
				
				SecretFoundUI.SetActive(true);
			}
			else if (hole != null && hole.UnlocksAllHolesCheat)
			{
				GameData.HasUnlockedAllByCheat = true;
				
				ScoreHeaderText.gameObject.SetActive(false);
				WinUIHeaderText.gameObject.SetActive(false);
				ScoreDiffText.gameObject.SetActive(false);
				StarsGroup.gameObject.SetActive(false);
				
				CheatUnlockedUI.SetActive(true);
				
				// With a gamepad, the continue button is selected so it can be pressed without a
				// pointer.
				if (InputHelper.IsUsingGamepad)
				{
					CheatUnlockedNextButton.Select();
				}
			}
			else
			{
				//Free play
				TotalStarsGroup.SetActive(false);

				buttonsGroup = FreePlayButtonsGroup;
				buttonsGroup.SetActive(false);

				bool showNextButton = true;
				if (!GameScene.InMultiplayerGame)
				{
					GameData.Instance.Save();
				}

				WinUI.SetActive(true);
				WinUIHeaderText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(GameScene.CurrentHole) + 1);
				hasNewBest = beatHoleScore;
				numStars = UpdateScoreDisplayAndGetPossibleStars(playerInfo);
				FreePlayNextButton.gameObject.SetActive(showNextButton);
			}
		}

		// Stars animate only when StarsGroup is still active; the secret and cheat branches and
		// mid-run championship or timed holes hide it.
		if (StarsGroup.gameObject.activeSelf)
		{
			int i;
			for (i = 0; i < Stars.Length; ++i)
			{
				// Previously earned stars are drawn first; for example, currentStars 1 shows star
				// 0 as previously complete and the rest as incomplete.
				Stars[i].sprite = currentStars > i
					? PreviouslyCompleteStarSource
					: IncompleteStarSource;
			}

			// Read after the result was recorded; compared with oldTotalStars below to find
			// unlocked courses.
			int newNumStars = GameScene.Instance.GameData.GetNumStars ();
			int numPossbileStars = GameScene.CurrentHole.GetNumStarsPossible();
			// Outside championship mode, star slots beyond what the current hole can award are
			// hidden.
			if (!GameScene.InChampionshipMode)
			{
				for (i = 0; i < Stars.Length; ++i)
				{
					Stars[i].gameObject.SetActive(i < numPossbileStars);
				}
			}
			
			int oldTotalStars = totalStars;
			
			// After StarAnimStartDelay, stars fill one per StarAnimDelay; a UISubmit press from
			// the system player or this player, or a scene fade-out, ends each wait early. Only
			// stars beyond those already held raise the total. For example, currentStars 1 and
			// numStars 3 turn all three gold but add 2 to TotalStars.
			if (numStars > 0)
			{
				timer.Start(StarAnimStartDelay);
				while (!timer.Expired && !GameScene.IsFadingOutScene)
				{
					yield return null;
				}

				int starsCounted = 0;
				while (starsCounted < numStars)
				{
					timer.Start(StarAnimDelay);
					while (!timer.Expired && !GameScene.IsFadingOutScene && !ReInput.players.GetSystemPlayer().GetButtonDown("UISubmit") && !playerInfo.PlayerInput.GetButtonDown("UISubmit"))
					{
						yield return null;
					}

					Stars [starsCounted].sprite = CompleteStarSource;
					++starsCounted;
					
					MasterAudio.PlaySoundAndForget (StarSound);
					
					if (starsCounted > currentStars)
					{
						++currentStars;
						
						++totalStars;
						TotalStars.text = totalStars.ToString ();
					}
				}
				
				_inGameView.IncreaseStars();
			}
			
			if (hasNewBest)
			{
				// The pause before the new-best badge is skipped if submit is pressed on this
				// frame.
				if (!ReInput.players.GetSystemPlayer().GetButtonDown("UISubmit") && !playerInfo.PlayerInput.GetButtonDown("UISubmit"))
				{
					timer.Start(StarAnimDelay);
					while (!timer.Expired && !GameScene.IsFadingOutScene)
					{
						yield return null;
					}
				}

				NewBestBlock.gameObject.SetActive(true);
				MasterAudio.PlaySoundAndForget(NewBestSound);
			}

			// Shown only when championship play was locked before this result and is unlocked now;
			// championshipModeWasUnlocked stays false in multiplayer and secret or cheat paths.
			if (ExtraChampionshipUnlockedGroup != null)
			{
				ExtraChampionshipUnlockedGroup.SetActive (!championshipModeWasUnlocked && GameScene.CurrentCourse.CanPlayChampionship && GameScene.CurrentCourse.IsChampionshipUnlocked ());
			}

			// Courses are scanned in order and at most one is announced: the first non-hidden
			// course whose StarsRequired is above oldTotalStars and at most newNumStars. For
			// example, going from 14 to 16 stars announces a course needing 15 or 16 but not one
			// needing 14.
			CourseData[] courses = GameScene.Instance.GameData.Courses;
			int starsCounted2 = 0;
			while (starsCounted2 < courses.Length)
			{
				if (courses [starsCounted2].StarsRequired > oldTotalStars && courses [starsCounted2].StarsRequired <= newNumStars &&
				    !courses[starsCounted2].IsHidden())
				{
					timer.Start(StarAnimDelay);
					while (!timer.Expired && !GameScene.IsFadingOutScene && !ReInput.players.GetSystemPlayer ().GetButtonDown ("UISubmit") &&
					       !playerInfo.PlayerInput.GetButtonDown ("UISubmit"))
					{
						yield return null;
					}

					CourseUnlockedGroup.SetActive (true);
					CourseUnlockedNameText.text = Localization.Get(courses [starsCounted2].Name);
					CourseUnlockedImage.sprite = courses [starsCounted2].IconSource;

					MasterAudio.PlaySoundAndForget (NewCourseSound);
					break;
				}
				++starsCounted2;
			}
		}

		// The mode's button group was hidden earlier and is shown only now, after the star and
		// unlock animations.
		if (buttonsGroup != null)
		{
			buttonsGroup.SetActive(true);
		}

		// Online without the hole selector, clients hide their Next button; if a next course
		// exists (not -1), the server calls OnNextHole itself after 10 seconds.
		if (GameScene.InOnlineGame)
		{
			if (!HoleSelector.gameObject.activeSelf)
			{
				int nextHoleIndex;
				int nextCourseIndex = GameScene.GetNextHoleInSeries(out nextHoleIndex);
				if (!Multiplayer.IsServer)
				{
					MPNextButton.gameObject.SetActive(false); //no need to continually send requests to server.
				}
				if (nextCourseIndex != -1)
				{
					timer.Start(10.0f); //10 seconds
					while (!timer.Expired)
					{
						yield return null;
					}
					if (Multiplayer.IsServer)
					{
						OnNextHole();
					}
				}
			}
		}
		
		// Set only at the very end, so GetFadeUpDelay returns 0 from this point on.
		_finishedWinUI = true;
	}

	/// <summary>
	/// The header comes from the ScoreText term whose DiffFromPar equals shots minus par; a later
	/// match overrides an earlier one, and the generic par or over-par key is used when none
	/// matches. The diff text compares ScoreThisRound with par, and the result is the hole's
	/// GetNumStars(false) on every path. Example: par 4 and 3 shots give -1; with no matching term,
	/// the header is left unchanged and the diff uses the under-par key with 1.
	/// </summary>
	private int UpdateScoreDisplayAndGetPossibleStars(PlayerInfo playerInfo)
	{
		int par = GameScene.CurrentHole.Par;
		int numShotsFromPar = playerInfo.NumShotsThisHole - par;
		bool foundTerms = false;

		var terms = GameScene.Instance.GameData.ScoreText;
		for (int i = 0; i < terms.Length; ++i)
		{
			if (terms[i].DiffFromPar == numShotsFromPar)
			{
				ScoreHeaderText.text = Localization.Get(terms[i].Text);
				foundTerms = true;
			}
		}
		
		int numStars = GameScene.CurrentHole.GetNumStars(false);
		
		if (GameScene.CurrentHole.ScoreThisRound >= par)
		{
			if (GameScene.CurrentHole.ScoreThisRound == par)
			{
				if (!foundTerms)
				{
					ScoreHeaderText.text = Localization.Get("LOC_Game_GotPar");
				}
			}
			else
			{
				if (!foundTerms)
				{
					ScoreHeaderText.text = Localization.Get("LOC_Game_GotOverPar");
				}
			}
		}
		
		if (GameScene.CurrentHole.ScoreThisRound <= par)
		{
			if (GameScene.CurrentHole.ScoreThisRound < par)
			{
				ScoreDiffText.text = string.Format(Localization.Get("LOC_Game_ScoredUnderPar"), Mathf.Abs(numShotsFromPar));
			}
			else
			{
				ScoreDiffText.text = Localization.Get("LOC_Game_ScoredPar");
			}

			return numStars;
		}
		
		ScoreDiffText.text = string.Format(Localization.Get("LOC_Game_ScoredOverPar"), Mathf.Abs(numShotsFromPar));

		return numStars;
	}

    /// <summary>
    /// Online players with a score above zero are asked to retire, other online and pass-and-play
    /// players are asked to quit, and single-player games return to the menu without a prompt.
    /// </summary>
    public void OnQuit()
    {
	    if (GameScene.InOnlineGame)
	    {
		    if (GameScene.CurrentScore > 0)
		    {
			    GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerRetireFromMatch"), "LOC_ButtonYes", "LOC_ButtonNo",
				    OnRetire, null, false);
		    }
		    else
		    {
			    GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo",
				    OnBackToMenu, null, false );
		    }
	    }
	    else if (GameScene.InPassAndPlay)
	    {
			GameUI.Instance.ShowPopupUI(Localization.Get("LOC_MultiplayerQuitMatch"), "LOC_ButtonYes", "LOC_ButtonNo",
				OnBackToMenu, null, false );
	    }
	    else
	    {
		    OnBackToMenu();
	    }
    }

    private void OnRetire()
    {
    }
	
	/// <summary>
	/// Normal time scale is restored and the game unpaused before leaving the room and
	/// disconnecting; championship and timed flags are then cleared so the map scene opens in
	/// normal play.
	/// </summary>
	public void OnBackToMenu()
	{
		Time.timeScale = 1f;
		TimeHelper.Paused = false;
		Multiplayer.LeaveRoom();
		Multiplayer.Disconnect();
		if (GameScene.InChampionshipMode || GameScene.InTimedMode)
		{
			GameScene.InChampionshipMode = false;
			GameScene.InTimedMode = false;
		}
		GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), GameUI.ELoadScreenType.Default, GetFadeUpDelay());
	}

	public void OnReset()
	{
		// ResetHole runs between the fade up and fade down, using the delay from GetFadeUpDelay.
		GameUI.Instance.FadeUpAndDown(ResetHole, GetFadeUpDelay());
	}

	public void OnNextHole()
	{
		_inGameView.OnNextHole();
	}

	/// <summary>
	/// A 0.5 s delay is added only while a single-player sequence has started but not finished;
	/// otherwise the delay is 0.
	/// </summary>
	public float GetFadeUpDelay()
	{
		if (!_winUIActive || _finishedWinUI || GameScene.InMultiplayerGame)
		{
			return 0f;
		}
		return 0.5f;
	}

	public void OnBackToCourseMenu()
	{
		Time.timeScale = 1f;
		TimeHelper.Paused = false;
		GameScene.InChampionshipMode = false;
		GameScene.InTimedMode = false;
		GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), GameUI.ELoadScreenType.Default, GetFadeUpDelay());
	}

	/// <summary>
	/// Resets the hole, hides the panels, restores time and clears both flags before deactivating,
	/// so the next Show starts a fresh sequence.
	/// </summary>
	void ResetHole ()
	{
		_inGameView.ResetHole();
		VertWinPanel.gameObject.SetActive(false);
		WinUI.gameObject.SetActive(false);
		WinUIContent.SetActive(false);
		Time.timeScale = 1f;
		TimeHelper.Paused = false;
		_winUIActive = false;
		_finishedWinUI = false;
		gameObject.SetActive (false);
	}

	public void GoToSecretHole()
	{
		GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), GameUI.ELoadScreenType.Default, GetFadeUpDelay());
	}

	public void ViewLeaderboard() {
		if (GameScene.InTimedMode) {
			SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.TimesLeaderboardID);
		} else if (GameScene.InChampionshipMode) {
			SocialConfig.ShowLeaderboardByName(GameScene.CurrentCourse.ScoresLeaderboardID);
		}
	}

	/// <summary>
	/// Subscribed only while this view is enabled; reinitialises the in-game view and hides this
	/// one.
	/// </summary>
	private void OnFadeUpFinished()
	{
		_inGameView.ReInit();
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Copies the selector's choice into GameScene's next course and hole indices for the following
	/// hole.
	/// </summary>
	private void OnNextHoleChanged()
	{
		GameScene.NextCourseIndex = HoleSelector.CurrentCourseIndex;
		GameScene.NextHoleIndex = HoleSelector.CurrentHoleIndex;

	}

	/// <summary>
	/// Hidden at the start of each sequence; ShowWinUI never shows it again.
	/// </summary>
	public TextMeshProUGUI ScoreTooLowText;
}
