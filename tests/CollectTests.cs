using System.Collections.Generic;
using Xunit;

/// <summary>Stars, gems and secrets in a hole: collected by the ball, their flags saved, their counts shown.</summary>
public class CollectTests
{
    /// <summary>Saves past the tutorial, so that the game starts on the map and a hole can be loaded.</summary>
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static List<string> LoadHole(string scene) => new List<string> { "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5" };

    /// <summary>Hole 2's straight shot: it lands and stops on the star that the hole's terrain file places (z 9.5).</summary>
    static readonly string[] ShotOverStar = { "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 3" };

    [Fact]
    public void StarTouchedByBallIsCollectedSavedAndCountedOnHud()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole02");
        commands.Add("show");
        commands.AddRange(ShotOverStar);
        commands.Add("get Star.Flag.IsSet");
        string first = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("text: StarsText: 0\n", first);
        Assert.Contains("\nTrue\n", first);

        // After a restart: the map counts it among all the stars, the hole's HUD shows it.
        commands = LoadHole("GC01_Hole02");
        commands.Insert(1, "show");
        commands.Add("show");
        string second = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("text: StarText: 1/", second);
        Assert.Contains("text: StarsText: 1\n", second);
    }

    [Fact]
    public void CollectedStarStaysGoneAfterRestartAndCountsOnce()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole02");
        commands.AddRange(ShotOverStar);
        GameProcess.RunIn(saves, commands.ToArray());

        // The same shot again: no star stands there, and the count stays at one.
        commands = LoadHole("GC01_Hole02");
        commands.Add("get Star.Flag.IsSet");
        commands.AddRange(ShotOverStar);
        commands.Add("wait 6");
        commands.Add("show");
        string output = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("no active Star", output);
        Assert.Contains("text: StarsText: 1\n", output);
    }
}
