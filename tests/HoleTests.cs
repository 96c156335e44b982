using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>A hole played from the start: its terrain loaded from data, the ball shot with the player's actions.</summary>
public class HoleTests
{
    /// <summary>Saves past the tutorial, so that the game starts on the map and a hole can be loaded.</summary>
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static string[] LoadHole(string scene) => new[] { "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5" };

    /// <summary>Aims (a little left, then pulled back to the given power), shoots, and waits for the ball.</summary>
    static string[] Shot(string left, string power, string waitAfter = "8") => new[]
    {
        "press Shoot", "axis AimHoriz " + left, "frames 10", "axis AimHoriz 0", "axis AimVert " + power, "wait 1",
        "get PlayerCamera.AimImpactPos", "press Shoot", "axis AimVert 0", "wait " + waitAfter,
    };

    /// <summary>The values that the `get` commands printed, in order (the game's log lines left out).</summary>
    static string[] Values(string output) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(
        output.Replace("\r", "").Split('\n'), line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+|True|False)$")));

    [Fact]
    public void TerrainOfHoleIsBuiltFromItsDataFileAndBallRestsOnIt()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), LoadHole("GC01_Hole02")[0], LoadHole("GC01_Hole02")[1],
            LoadHole("GC01_Hole02")[2], "get GolfBall.transform.position", "get GolfHole.transform.position",
            "get BlockyTerrain.MaxZ", "get GolfBall._currentBlock.SurfaceType");

        Assert.Contains("RESTORED 1 terrains on load!", output);
        // Tee and cup where the file puts them; the ball (radius 0.3) rests on the fairway at height 1.
        Assert.Contains("(0.5, 1.3, 0.5)\n(2.5, 1.0, 29.5)\n33\nGrass\n", output.Replace("\r", ""));
    }

    [Fact]
    public void ShotIntoCupCountsStrokeCompletesHoleAndSavesBestScore()
    {
        string saves = SavesAfterTutorial();
        var commands = new List<string>(LoadHole("GC01_Hole01"));
        commands.AddRange(Shot("-0.45", "-0.88"));
        commands.AddRange(new[] { "show", "get GameScene.CurrentPlayer.NumShotsThisHole", "get GameScene.CurrentHole.BestScore" });
        string output = GameProcess.RunIn(saves, commands.ToArray());

        Assert.Contains("GA: DoShot", output);
        Assert.Contains("view: CompleteLevelUI", output);
        string[] values = Values(output);
        Assert.Equal(new[] { "(-0.3, 1.1, 23.0)", "1", "1" }, values); // the previewed landing point, strokes, best score

        var again = new List<string>(LoadHole("GC01_Hole01")) { "get GameScene.CurrentHole.BestScore" };
        Assert.Equal(new[] { "1" }, Values(GameProcess.RunIn(saves, again.ToArray())));
    }

    [Fact]
    public void FirstShotOutOfBoundsShowsBannerAndTeesAgainWithoutStroke()
    {
        var commands = new List<string>(LoadHole("GC01_Hole01"));
        // Aimed far to the right, hard: the ball leaves the narrow fairway and falls onto the ground below the course.
        commands.AddRange(Shot("0.6", "-1", "2.5"));
        commands.AddRange(new[] { "get InGameView.OOBGroup.gameObject.activeSelf", "wait 4", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole" });
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray());

        Assert.Contains("GA: OOB water=False", output);
        string[] values = Values(output);
        Assert.Equal(new[] { "True", "(0.5, 1.3, 0.5)", "0" }, values[1..]);
    }

    [Fact]
    public void LaterShotIntoWaterReturnsBallToItsLaunchPointAndKeepsTheStroke()
    {
        var commands = new List<string>(LoadHole("GC01_Hole03"));
        // A first shot short of hole 3's pond (z 14 to 17), then a short one into it.
        commands.AddRange(Shot("0", "-0.55", "6"));
        commands.Add("get GolfBall.transform.position");
        commands.AddRange(Shot("0", "-0.3", "6"));
        commands.AddRange(new[] { "get GolfBall.transform.position", "get GameScene.CurrentPlayer.NumShotsThisHole" });
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray());

        Assert.Contains("GA: OOB water=True", output);
        string[] values = Values(output); // impact point, rest point, impact point, ball, strokes
        Assert.Equal(values[1], values[3]); // back where the second shot left from
        Assert.Equal("2", values[4]);
    }

    [Fact]
    public void PuttRollsAsFarAsItsPullGivesOnTheGreensFriction()
    {
        // Hole 2: a full shot and a short one rest on the green (z 27.5); a full putt aimed right of the cup, then a lighter one.
        var commands = new List<string>(LoadHole("GC01_Hole02"));
        commands.AddRange(GameProcess.Shot("0", 1, "-1", "wait 8"));
        commands.AddRange(GameProcess.Shot("0", 1, "-0.2", "wait 8", "get GolfBall.transform.position"));
        commands.AddRange(GameProcess.Shot("0.45", 10, "-1", "wait 6", "get GolfBall.transform.position"));
        commands.AddRange(GameProcess.Shot("0", 1, "-0.5", "wait 6", "get GolfBall.transform.position"));
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray());

        // Speed 5 (full) or 2 + 3 x strength, less friction cubed x 25 a second (the green's 0.3 and the ball's 0.6): about 1.9 and 1.4.
        Assert.Contains("DoShot strength=1 risky=False putt=True", output);
        var rests = System.Array.ConvertAll(Values(output), CourseObjectTests.Vector);
        float Rolled(int i) => System.MathF.Sqrt(System.MathF.Pow(rests[i + 1][0] - rests[i][0], 2) + System.MathF.Pow(rests[i + 1][2] - rests[i][2], 2));
        Assert.InRange(Rolled(0), 1.6f, 2.2f);
        Assert.InRange(Rolled(1), 1.1f, 1.6f);
    }
}
