/*
 * Runs the main menu. It shows Continue or New Game depending on whether save data exists, plays
 * an intro where the logo transitions in and then the buttons fade in, and hands off to other
 * screens. The static _startedGame flag outlives this view, so the intro is skipped once it has
 * finished or whenever the camera is blending. OnFinishedMainMenuBlend snaps the logo and buttons
 * to fully shown. Options, Customize and Credits hide the menu buttons and logo and show a
 * sub-screen, and a coroutine waits for that screen to deactivate before restoring them.
 */
using Coffee.UIExtensions;
using Peltelix.Core;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class MainMenuView : View
{
	public TextButton ContinueButton;

	public TextButton NewGameButton;

	public GameObject MenuButtonsGroup;

	private OptionsUI _optionsUI;

	private CustomizeUI _customizeUI;

	public Transform UIHolder;

	public GameObject MainUI;

	public Image Logo;

	public CanvasGroup ButtonsGroup;

	private static bool _startedGame = false;

	public TextButton WishlistButton;

	public CreditsUI CreditsScreen;

	private void Start()
	{
		GameScene.EnterControllerState(EControllerState.Menu);
		ContinueButton.gameObject.SetActive(GameData.HasGameData);
		NewGameButton.gameObject.SetActive(!GameData.HasGameData);
		if (GameData.HasGameData)
		{
			ContinueButton.ForceSelection();
		}
		else
		{
			NewGameButton.ForceSelection();
		}
		MenuCamera.OnFinishedMainMenuBlend += OnFinishedMainMenuBlend;
		// Hidden while the camera blends; OnFinishedMainMenuBlend shows it afterwards.
		MainUI.SetActive(MenuCamera.InMainMenu && !MenuCamera.BlendingBetweenMainMenu);
		if (!_startedGame && !MenuCamera.BlendingBetweenMainMenu)
		{
			StartCoroutine(DoIntroAnim());
		}
		else
		{
			ButtonsGroup.gameObject.SetActive(value: true);
			ButtonsGroup.alpha = 1f;
			_startedGame = true;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		MenuCamera.OnFinishedMainMenuBlend -= OnFinishedMainMenuBlend;
	}

	/// <summary>
	/// The buttons stay hidden for one scaled-time second. The logo transition then plays, and the
	/// buttons fade in over a further second measured by a RealTimer.
	/// </summary>
	private IEnumerator DoIntroAnim()
	{
		UITransitionEffect transition = Logo.GetComponent<UITransitionEffect>();
		if (transition != null)
		{
			transition.effectFactor = 0f;
		}
		ButtonsGroup.gameObject.SetActive(value: false);
		ButtonsGroup.alpha = 0f;
		yield return new WaitForSeconds(1f);
		if (transition != null)
		{
			transition.Show(true);
		}
		// Skipped entirely when the logo has no transition effect.
		while (transition != null && transition.effectFactor < 0.99f)
		{
			yield return null;
		}
		ButtonsGroup.gameObject.SetActive(value: true);
		RealTimer t = new RealTimer(1f);
		while (!t.Expired)
		{
			yield return null;
			ButtonsGroup.alpha = t.ElapsedFraction;
		}
		_startedGame = true;
	}

	private void OnFinishedMainMenuBlend()
	{
		MainUI.SetActive(MenuCamera.InMainMenu);
		UITransitionEffect transition = Logo.GetComponent<UITransitionEffect>();
		// Unlike DoIntroAnim, this assumes the logo has a UITransitionEffect. Forcing effectFactor
		// to 1 finishes the logo even if the intro was mid-play.
		transition.Stop(false);
		transition.effectFactor = 1f;
		ButtonsGroup.gameObject.SetActive(value: true);
		ButtonsGroup.alpha = 1f;
	}

	public void OnCredits()
	{
		MenuButtonsGroup.SetActive(value: false);
		Logo.gameObject.SetActive(value: false);
		CreditsScreen.gameObject.SetActive(value: true);
		StartCoroutine(WaitForMainMenuControl(CreditsScreen.gameObject));
	}

	public void OnContinue()
	{
		GameUI.Instance.SetUI(GameUI.UIType.MapSelector);
	}

	public void OnNewGame()
	{
		GameUI.Instance.SetUI(GameUI.UIType.MapSelector);
		// Once this is set, a later Start shows Continue instead of New Game.
		GameData.HasGameData = true;
	}

	public void OnOnline()
	{
		GameUI.Instance.SetUI(GameUI.UIType.OnlineRoomList);
	}

	public void OnHotSeat()
	{
		GameUI.Instance.SetUI(GameUI.UIType.HotSeatSetup);
	}

	public void OnSplitScreen()
	{
		GameUI.Instance.SetUI(GameUI.UIType.SplitScreenSetup);
	}

	public void OnOptions()
	{
		MenuButtonsGroup.SetActive(value: false);
		// Instantiated once on the first visit and reused afterwards.
		if (_optionsUI == null)
		{
			_optionsUI = Object.Instantiate(GameUI.Instance.OptionsPrefab, UIHolder);
		}
		Logo.gameObject.SetActive(value: false);
		_optionsUI.gameObject.SetActive(value: true);
		StartCoroutine(WaitForMainMenuControl(_optionsUI.gameObject));
	}

	public void OnCustomize()
	{
		MenuButtonsGroup.SetActive(value: false);
		if (_customizeUI == null)
		{
			_customizeUI = Object.Instantiate(GameUI.Instance.CustomizePrefab, UIHolder);
		}
		Logo.gameObject.SetActive(value: false);
		_customizeUI.gameObject.SetActive(value: true);
		StartCoroutine(WaitForMainMenuControl(_customizeUI.gameObject));
	}

	public void OnQuit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Polls every frame. The sub-screen must deactivate its own GameObject to give control back to
	/// the menu.
	/// </summary>
	private IEnumerator WaitForMainMenuControl(GameObject group)
	{
		while (group.activeSelf)
		{
			yield return null;
		}
		OnBackToMainMenu();
	}

	public void OnBackToMainMenu()
	{
		MenuButtonsGroup.SetActive(value: true);
		Logo.gameObject.SetActive(value: true);
	}

	public void PlayTutorial()
	{
		GameUI.Instance.LoadSceneWithFade(GameData.Instance.TutorialScene, GameUI.ELoadScreenType.Default, 0f);
	}

	public void WishlistGame()
	{
	}
}
