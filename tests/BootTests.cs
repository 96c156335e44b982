using Xunit;

public class BootTests
{
    [Fact]
    public void FirstStartLeavesStartSceneForTutorialAndOpensInGameView()
    {
        string output = GameProcess.Run("wait 5", "show", "get GameScene.CurrentHole.Scene", "get GameUI.IsLoadingScene");

        Assert.Contains("Erased all game data.", output);
        Assert.Contains("scene: GC01_Tutorial01", output);
        Assert.Contains("view: InGameView", output);
        Assert.EndsWith("GC01_Tutorial01\nFalse\n", output.Replace("\r", ""));
    }

    [Fact]
    public void StartAfterTutorialGoesToMapAndOpensOverworldView()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");

        string output = GameProcess.RunIn(saves, "wait 5", "show");

        Assert.DoesNotContain("Erased all game data.", output);
        Assert.Contains("scene: DEV_AdventureMap", output);
        Assert.Contains("view: OverworldUI", output);
    }
}
