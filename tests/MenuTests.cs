/*
 * Plays the menus through the host process: ToMainMenu loads the SplashScreen scene, and
 * ToHoleList goes on through New Game and a submit to a course's hole list. Checks read show dumps
 * (scene:, view: and text: lines) and the values that get commands print. Where one output holds
 * several shows, splitting on "scene: " gives a leading piece and then one piece per show, so
 * shows[^1] is the last. Tests that share a save folder run in order, each later run starting from
 * what the earlier one saved.
 */
using System.Linq;
using Xunit;

public class MenuTests
{
    // The main menu and course selector are reached through the developer menu's "Load scene" entry, which calls
    // GameScene.LoadHole with the scene's name.
    static readonly string[] ToMainMenu = { "wait 2", "call GameScene.LoadHole SplashScreen", "wait 3" };
    /// <summary>
    /// After New Game, UISubmit opens the hole list of the course the selector starts on; in that
    /// list item 0 loads the tutorial and item 1 loads the first hole.
    /// </summary>
    static readonly string[] ToHoleList = ToMainMenu.Concat(new[] { "call MainMenuView.OnNewGame", "wait 2", "press UISubmit", "wait 1" }).ToArray();

    /// <summary>
    /// Unlike LooksTests.Lines it keeps a trailing empty line, so checks of the last value skip
    /// empty lines or compare the whole ending.
    /// </summary>
    static string[] Lines(string output) => output.Replace("\r", "").Split('\n');

    /// <summary>The output without the game's load log lines, which can fall between the values read.</summary>
    static string Values(string output) => string.Join("\n", Lines(output).Where(l =>
        !l.StartsWith("&&&&&") && !l.StartsWith("GA: ") && !l.StartsWith("RESTORED ") && !l.StartsWith("Load hole SkySetupData") && l != "finishing load"));

    [Fact]
    public void MainMenuOpensInSplashSceneAndNewGameIsSavedSoContinueReplacesIt()
    {
        // The second run starts from this folder after New Game has saved game data.
        string saves = GameProcess.NewSaveFolder();
        string output = GameProcess.RunIn(saves, ToMainMenu.Concat(new[] { "show",
            "get MainMenuView.NewGameButton.gameObject.activeSelf", "get MainMenuView.ContinueButton.gameObject.activeSelf",
            "call MainMenuView.OnNewGame", "wait 1", "show", "get GameData.HasGameData" }).ToArray());

        Assert.Contains("scene: SplashScreen", output);
        Assert.Contains("view: MainMenuView", output);
        // On a fresh save New Game is shown and Continue is hidden.
        Assert.Contains("True\nFalse\n", output.Replace("\r", ""));
        Assert.Contains("view: MapSelectorView", output);
        Assert.Equal("True", Lines(output).Last(l => l != ""));

        string again = GameProcess.RunIn(saves, ToMainMenu.Concat(new[] {
            "get MainMenuView.NewGameButton.gameObject.activeSelf", "get MainMenuView.ContinueButton.gameObject.activeSelf" }).ToArray());
        // With saved data the two buttons swap.
        Assert.EndsWith("False\nTrue\n", again.Replace("\r", ""));
    }

    [Fact]
    public void OptionsCustomiseAndCreditsPanelsHideTheMenuAndGiveItBackWhenClosed()
    {
        string output = GameProcess.Run(ToMainMenu.Concat(new[] {
            "call MainMenuView.OnOptions", "wait 0.5", "get OptionsUI.gameObject.activeSelf", "get MainMenuView.MenuButtonsGroup.activeSelf",
            "call OptionsUI.OnBack", "wait 0.5", "get MainMenuView.MenuButtonsGroup.activeSelf",
            "call MainMenuView.OnCustomize", "wait 0.5", "show", "get MainMenuView.MenuButtonsGroup.activeSelf",
            "call CustomizeUI.OnBack", "wait 0.5", "get MainMenuView.MenuButtonsGroup.activeSelf",
            "call MainMenuView.OnCredits", "wait 0.5", "show", "call CreditsUI.OnBack", "wait 0.5", "get MainMenuView.MenuButtonsGroup.activeSelf" }).ToArray());

        // The options panel is on and the menu buttons off, then the buttons come back after
        // OnBack.
        Assert.Contains("True\nFalse\nTrue\n", output.Replace("\r", ""));
        Assert.Contains("view: CustomizeUI", output);
        // The same hide and return happens for the customise panel.
        Assert.Contains("False\nTrue\n", output.Replace("\r", ""));
        Assert.Contains("view: CreditsUI", output);
        Assert.Contains("text: Text: CREDITS", output);
        Assert.EndsWith("True\n", output.Replace("\r", ""));
    }

    [Fact]
    public void TutorialButtonLoadsTutorialAndQuitEndsTheGame()
    {
        string tutorial = GameProcess.Run(ToMainMenu.Concat(new[] { "call MainMenuView.PlayTutorial", "wait 3", "show" }).ToArray());
        Assert.Contains("scene: GC01_Tutorial01", tutorial);

        string quit = GameProcess.Run(ToMainMenu.Concat(new[] { "call MainMenuView.OnQuit", "show" }).ToArray());
        // No earlier show ran in this run, so the absence of a scene line means the show after
        // OnQuit was not answered.
        Assert.DoesNotContain("scene:", quit);
    }

    [Fact]
    public void ChosenCourseListsItsHolesAndTheFirstLoadsInFreePlay()
    {
        string output = GameProcess.Run(ToHoleList.Concat(new[] { "show", "call HoleSelectionItem[0].SelectHole", "wait 3",
            "get GameScene.CurrentHole.Scene", "get GameScene.InChampionshipMode", "get GameScene.InTimedMode" }).ToArray());

        Assert.Contains("view: HoleSelectionView", output);
        Assert.Contains("text: NameText: Hole 3", output);
        // Item 0 is the tutorial, and it loads with both the championship and timed flags off.
        Assert.EndsWith("GC01_Tutorial01\nFalse\nFalse\n", output.Replace("\r", ""));
    }

    [Fact]
    public void HoleStaysLockedUntilThePreviousHoleIsCompleted()
    {
        string saves = GameProcess.NewSaveFolder();
        string locked = GameProcess.RunIn(saves, ToHoleList.Concat(new[] {
            "call HoleSelectionItem[2].SelectHole", "call HoleSelectionItem[1].SelectHole", "wait 3", "show" }).ToArray());
        // On a fresh save both items are locked: the popup appears and the scene stays
        // SplashScreen.
        Assert.Contains("text: LockedPopupText: Get a star in all previous holes of this course to play this hole", locked);
        Assert.Contains("scene: SplashScreen", locked);

        // Leaving the tutorial from its pause menu completes it, which opens the course's first hole.
        GameProcess.RunIn(saves, "wait 3", "call InGameView.OnBackToCourseMenu", "call PopupUI.OnConfirm", "wait 3");
        // The run above saved the tutorial's completion, so item 1 now loads GC01_Hole01.
        string open = GameProcess.RunIn(saves, ToHoleList.Concat(new[] { "call HoleSelectionItem[1].SelectHole", "wait 3",
            "get GameScene.CurrentHole.Scene" }).ToArray());
        Assert.EndsWith("GC01_Hole01\n", open.Replace("\r", ""));
    }

    [Fact]
    public void NewGameMovesTheCameraToTheFirstCourseShowingItsLabelAndInfo()
    {
        string output = GameProcess.Run(ToMainMenu.Concat(new[] { "call MainMenuView.OnNewGame", "wait 2", "show",
            "get MenuCamera.Camera.transform.parent.name", "get MapSelectorView._inCourseSelector" }).ToArray());

        Assert.Contains("text: NameText: Green Meadows", output);
        Assert.Contains("text: FreePlayStarsText: 0/25", output);
        // The menu camera's parent is named MenuCamera, and the selector reports being in its
        // course selector.
        Assert.EndsWith("MenuCamera\nTrue\n", output.Replace("\r", ""));
    }

    [Fact]
    public void CourseNeedingMoreStarsShowsItsPromptAndDoesNotOpenWhileTheFreeOneDoes()
    {
        string output = GameProcess.Run(ToMainMenu.Concat(new[] { "call MainMenuView.OnNewGame", "wait 2",
            "axis UIHorizontal 1", "frames 2", "axis UIHorizontal 0", "wait 1", "show", "press UISubmit", "wait 1", "show",
            "axis UIHorizontal -1", "frames 2", "axis UIHorizontal 0", "wait 1", "press UISubmit", "wait 1", "show" }).ToArray());

        // Three shows: after moving right to the next course, after submitting on it, and after
        // moving back and submitting on the free course.
        string[] shows = output.Split("scene: ");
        Assert.Contains("text: CourseLockedText: Collect 3 more stars to unlock this course", shows[^3]);
        Assert.DoesNotContain("view: HoleSelectionView", shows[^2]);
        Assert.Contains("view: HoleSelectionView", shows[^1]);
    }

    [Fact]
    public void ChampionshipAndTimedModesLoadTheFirstHoleWithTheirFlag()
    {
        // Values drops load log lines that can fall between the reads after the hole loads; the
        // first value read is the championship button's _interactible.
        string champ = GameProcess.Run(ToHoleList.Concat(new[] { "get HoleSelectionView.ChampionshipButton._interactible",
            "call HoleSelectionView.OnChampionship", "wait 3",
            "get GameScene.CurrentHole.Scene", "get GameScene.InChampionshipMode", "get GameScene.InTimedMode" }).ToArray());
        // Unplayed holes have no best score, so the championship is shown locked.
        Assert.EndsWith("False\nGC01_Tutorial01\nTrue\nFalse\n", Values(champ));

        string timed = GameProcess.Run(ToHoleList.Concat(new[] { "call HoleSelectionView.OnTimedMode", "wait 3",
            "get GameScene.CurrentHole.Scene", "get GameScene.InChampionshipMode", "get GameScene.InTimedMode" }).ToArray());
        Assert.EndsWith("GC01_Tutorial01\nFalse\nTrue\n", timed.Replace("\r", ""));
    }

    [Fact]
    public void ChosenSkinIsSavedAndKeptAfterRestart()
    {
        string saves = GameProcess.NewSaveFolder();
        string output = GameProcess.RunIn(saves, ToMainMenu.Concat(new[] { "call MainMenuView.OnCustomize", "wait 0.5",
            "call SkinEntry[1].SelectedSkin", "get GameData.BallSkinIndex" }).ToArray());
        // Skin entry 1 sets index 1, and the next run reads it back as the skin named Gold.
        Assert.EndsWith("1\n", output.Replace("\r", ""));

        string again = GameProcess.RunIn(saves, "wait 1", "get GameData.BallSkin.name");
        Assert.EndsWith("Gold\n", again.Replace("\r", ""));
    }

    [Fact]
    public void SavedSkinIndexOutOfRangeIsClampedAtStart()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_BallSkinIndex 7");
        string output = GameProcess.RunIn(saves, "wait 1", "get GameData.BallSkinIndex");
        // An index of 7 saved by the first run comes back as 1 at the next start.
        Assert.EndsWith("1\n", Values(output));
    }

    [Fact]
    public void FinalHoleHoledByAShotStartsTheEndSequenceThenCreditsThenTheWin()
    {
        // The final hole is laid out as hole 1: its hole-in-one shot holes out there too.
        string output = GameProcess.Run(new[] { "wait 2", "call GameScene.LoadHole GC02_Hole01", "wait 4" }
            .Concat(MultiplayerTests.HoleInOne).Concat(new[] { "show", "get GameScene.CanPause", "wait 3", "show", "wait 8", "show", "get MasterAudio.History" }).ToArray());

        // The credits roll on past their first wrap (about 3.5 s in): they end only once their skip shows, after 5 s.
        string[] shows = output.Split("scene: ");
        // shows[^3] comes right after holing out, with pausing off. shows[^2], three seconds
        // later, still has the credits and no win view. shows[^1], eight seconds on, has the win
        // view and the ending music in the audio history read after it.
        Assert.Contains("view: CreditsUI", shows[^3]);
        Assert.Contains("view: CreditsUI", shows[^2]);
        Assert.Contains("False\n", shows[^3].Replace("\r", ""));
        Assert.DoesNotContain("view: CompleteLevelUI", shows[^2]);
        Assert.Contains("view: CompleteLevelUI", shows[^1]);
        Assert.Contains("PlaySound(MUS_Ending", shows[^1]);
    }

    /// <summary>
    /// One run that marks the tutorial done, so that later runs on this folder start on
    /// DEV_AdventureMap.
    /// </summary>
    static string SavesOnTheMap()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    [Fact]
    public void LeavingTheMapForTheMenuSceneOpensTheTitleAndItsCourseSelectorGoesBackToIt()
    {
        string output = GameProcess.RunIn(SavesOnTheMap(), "wait 4", "call GameUI.LoadSceneWithFade SplashScreen", "wait 4", "show",
            "call MainMenuView.OnNewGame", "wait 3", "show", "call MapSelectorView.BackToMainMenu", "wait 3", "show");

        // shows[0] is the text before the first show, so shows[1] to shows[3] follow the title,
        // the selector opened by New Game, and the return to the title.
        string[] shows = output.Split("scene: ");
        Assert.StartsWith("SplashScreen", shows[1]);
        Assert.Contains("view: MainMenuView", shows[1]);
        Assert.Contains("view: MapSelectorView", shows[2]);
        Assert.Contains("view: MainMenuView", shows[3]);
        Assert.DoesNotContain("Error", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void AfterAHoleFromTheMapTheMenuSceneSkipsTheTitleForTheCourseSelector()
    {
        string output = GameProcess.RunIn(SavesOnTheMap(), "wait 4", "call OverworldUI.PlayLevel", "wait 4",
            "call InGameView.OnBackToMenu false", "wait 5", "call GameScene.LoadHole SplashScreen", "wait 5", "show",
            "get MenuCamera.InMainMenu");

        // After a hole played from the map, the menu scene opens on the course selector, and the
        // menu camera reports not being in the main menu.
        Assert.Contains("view: MapSelectorView", output);
        Assert.DoesNotContain("view: MainMenuView", output);
        Assert.EndsWith("False\n", output.Replace("\r", ""));
        Assert.DoesNotContain("Error", output);
    }

    [Fact]
    public void MapPauseMenuCreditsRollUntilBackAndReturnToThePauseMenu()
    {
        string output = GameProcess.RunIn(SavesOnTheMap(), "wait 4", "press Pause", "frames 3", "call OverworldUI.OnShowCredits",
            "wait 8", "show", "call CreditsUI.OnBack", "frames 2", "get OverworldUI.MenuContents.activeSelf", "show");

        // shows[1] is taken during the credits after eight seconds; shows[2] comes after
        // CreditsUI.OnBack, still on the map with the pause menu contents shown.
        string[] shows = output.Split("scene: ");
        Assert.Contains("view: CreditsUI", shows[1]);
        Assert.DoesNotContain("view: CreditsUI", shows[2]);
        Assert.StartsWith("DEV_AdventureMap", shows[2]);
        Assert.Contains("True\n", output.Replace("\r", ""));
        Assert.DoesNotContain("Error", output);
    }
}
