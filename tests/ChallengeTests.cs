using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Timed challenges on the challenge hole (GC01_Challenge): a timed-hole starter stands by the tee, the first shot flies
/// through it; sinking the ball within its time sets its flag and spawns a star, running out of time offers a retry.
/// </summary>
public class ChallengeTests
{
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static readonly string[] LoadChallengeHole = { "wait 3", "call GameUI.LoadSceneWithFade GC01_Challenge", "wait 5" };

    /// <summary>A shot through the starter: aimed a little left at the given power (-0.88 sinks it, -0.3 stops short).</summary>
    static string[] Shot(string left, string power) => new[]
    {
        "press Shoot", "axis AimHoriz " + left, "frames 10", "axis AimHoriz 0", "axis AimVert " + power, "wait 1",
        "press Shoot", "axis AimVert 0", "frames 20",
    };

    static string[] Commands(params IEnumerable<string>[] parts)
    {
        var list = new List<string>();
        foreach (var part in parts) list.AddRange(part);
        return list.ToArray();
    }

    static string[] Values(string output) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(
        output.Replace("\r", "").Split('\n'), line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+(\.\d+)?|True|False)$")));

    [Fact]
    public void TimedChallengeStartedByTheShotAndWonSavesItsFlagAndStar()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole, Shot("-0.45", "-0.88"),
            new[] { "get GameScene.ChallengeTimer.TimeRemaining", "wait 4", "show", "get Star.transform.position" }));

        // The starter's timer: 1 s intro, 3 s countdown and its 8 s, less the 20 frames since the touch.
        Assert.Equal("11.71", Values(output)[0]);
        Assert.Contains("view: SecretFoundUI", output);
        Assert.Contains("view: CompleteLevelUI", output);
        Assert.Equal("(1.5, 1.8, 21.5)", Values(output)[1]); // the star beside the cup

        // After a restart the challenge is done: its flag counts as a star and the starter stays hidden.
        string again = GameProcess.RunIn(saves, Commands(LoadChallengeHole, new[] { "get TimedHoleStarter.name", "show" }));
        Assert.Contains("no active TimedHoleStarter", again);
        Assert.Contains("text: StarsText: 3", again); // the challenge's star and the hole's two for a hole in one
    }

    [Fact]
    public void TimeRunningOutShowsFailScreenAndRetryPutsBallBackWhereTheChallengeStarted()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole, Shot("0", "-0.3"), new[]
        {
            "get InGameView._challengeBallPos", "wait 13", "show", "get GolfBall.transform.position",
            "call FailChallengeUI.RetryChallenge", "wait 1", "get GolfBall.transform.position", "show",
        }));

        int retry = output.IndexOf("scene: GC01_Challenge", output.IndexOf("view: FailChallengeUI"));
        Assert.Contains("view: FailChallengeUI", output.Substring(0, retry));
        string[] values = Values(output);
        Assert.NotEqual(values[0], values[1]); // the ball rested short of the cup
        // The replay clip's end hands over to the retry: the screen closes and the ball is back at the touch point.
        Assert.Equal(values[0], values[2]);
        Assert.DoesNotContain("view: FailChallengeUI", output.Substring(retry));
        Assert.DoesNotContain("GC01_Challenge_Timed:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
    }

    [Fact]
    public void PauseStopsTheChallengeTimer()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadChallengeHole, Shot("0", "-0.3"), new[]
        {
            "call InGameView.OnTogglePause", "get GameScene.ChallengeTimer.TimeRemaining", "wait 5",
            "get GameScene.ChallengeTimer.TimeRemaining", "call InGameView.OnTogglePause", "wait 2",
            "get GameScene.ChallengeTimer.TimeRemaining",
        }));

        string[] values = Values(output);
        Assert.Equal(values[0], values[1]);
        Assert.True(float.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture) < float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture) - 1.5f);
    }

    [Fact]
    public void DisabledChallengeTimersInAssistModeHideTheTimerAndNeverFail()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(
            new[] { "wait 1", "call GameData.set_AssistModeOn true", "call GameData.set_DisableChallengeTimersRaw true" },
            LoadChallengeHole, Shot("0", "-0.3"),
            new[] { "get InGameView.ChallengeTimerText.gameObject.activeSelf", "get GameScene.ChallengeTimer.Duration", "wait 14", "show" }));

        string[] values = Values(output);
        Assert.Equal(new[] { "False", "1000003" }, values); // 1 s intro, 3 s countdown and 999999 s
        Assert.DoesNotContain("view: FailChallengeUI", output);
    }
}
