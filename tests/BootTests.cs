/*
 * Checks the two ways the game boots: a fresh save folder erases data and waits on the title until
 * Play loads the tutorial hole, while a save with the tutorial completed starts straight on the
 * adventure map.
 */
using Xunit;

public class BootTests
{
    [Fact]
    public void FirstStartWaitsOnTheTitleThenPlayLeavesStartSceneForTutorialAndOpensInGameView()
    {
        string output = GameProcess.RunFromTitle(GameProcess.NewSaveFolder(), "wait 5", "show", "call SplashOverlay.OnPlay", "wait 5", "show",
            "get GameScene.CurrentHole.Scene", "get GameUI.IsLoadingScene");

        // Element 0 is the text before the first show, so elements 1 and 2 hold the title and the
        // post-Play screens.
        string[] shows = output.Split("scene: ");
        Assert.Contains("Erased all game data.", output);
        Assert.StartsWith("StartScene", shows[1]);
        Assert.Contains("overlay: SplashOverlay", shows[1]);
        Assert.Contains("text: Text: Play", shows[1]);
        Assert.StartsWith("GC01_Tutorial01", shows[2]);
        Assert.Contains("view: InGameView", shows[2]);
        // The last two gets print the hole's scene, then False once the load has finished.
        Assert.EndsWith("GC01_Tutorial01\nFalse\n", output.Replace("\r", ""));
    }

    [Fact]
    public void StartAfterTutorialGoesToMapAndOpensOverworldView()
    {
        string saves = GameProcess.NewSaveFolder();
        // This run only saves the tutorial flag into the shared folder, which the next run reads
        // on boot.
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");

        string output = GameProcess.RunIn(saves, "wait 5", "show");

        Assert.DoesNotContain("Erased all game data.", output);
        Assert.Contains("scene: DEV_AdventureMap", output);
        Assert.Contains("view: OverworldUI", output);
    }
}
