using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Timed challenges on the challenge hole (GC01_Challenge): a timed-hole starter stands by the tee, the first shot flies
/// through it (after the hole's card about it); sinking the ball within its time sets its flag and spawns a star, running out
/// of time offers a retry.
/// The second challenge hole (GC01_Challenge2) holds the pad challenges (multi-collect, orb path, lava), a tron bubble
/// switch and a stroke limit whose overrun fails the level.
/// </summary>
public class ChallengeTests
{
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    // 3 s from the start (the frame that Play on the title takes is one of them): the timed shots depend on the frame.
    // The challenge hole opens on its card about the starter; its Continue answers submit.
    static readonly string[] LoadChallengeHole = { "frames 179", "call GameUI.LoadSceneWithFade GC01_Challenge", "wait 5", "press UISubmit", "frames 89" };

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
            new[] { "get GameScene.ChallengeTimer.TimeRemaining", "wait 3", "show", "get Star.transform.position" }));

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
    public void TimedChallengeWonInItsLastSecondsIsWon()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole, Shot("0", "-0.3"), new[] { "wait 6.5" },
            Shot("-0.405", "-0.72"), new[] { "wait 1.5", "get GameScene.ChallengeTimer.TimeRemaining", "wait 4", "show" }));

        float left = float.Parse(Values(output)[0], System.Globalization.CultureInfo.InvariantCulture);
        Assert.True(left > 1f && left < 3f, Values(output)[0]); // sunk within the last 3 s of its 1 + 3 + 8 s
        Assert.Contains("view: CompleteLevelUI", output);
        Assert.DoesNotContain("view: FailChallengeUI", output);
        Assert.Contains("GC01_Challenge_Timed:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
    }

    [Fact]
    public void ChallengeHoleShowsItsStarterCardOnStartAndContinueClosesIt()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), "wait 3", "call GameUI.LoadSceneWithFade GC01_Challenge", "wait 5", "show",
            "press UISubmit", "wait 1.5", "show");

        int closed = output.LastIndexOf("scene: GC01_Challenge");
        Assert.Contains("text: TMPText: Roll through the clock to start its timer", output.Substring(0, closed));
        Assert.DoesNotContain("Roll through the clock", output.Substring(closed));
    }

    [Fact]
    public void TimeRunningOutShowsFailScreenAndRetryPutsBallBackWhereTheChallengeStarted()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole, Shot("0", "-0.3"), new[]
        {
            "get InGameView._challengeBallPos", "wait 13", "show", "get GolfBall.transform.position",
            "press Shoot", "frames 5", "get PlayerCamera.IsAimingBall",
            "call FailChallengeUI.RetryChallenge", "wait 1", "get GolfBall.transform.position", "show",
        }));

        int retry = output.IndexOf("scene: GC01_Challenge", output.IndexOf("view: FailChallengeUI"));
        Assert.Contains("view: FailChallengeUI", output.Substring(0, retry));
        string[] values = Values(output);
        Assert.NotEqual(values[0], values[1]); // the ball rested short of the cup
        Assert.Equal("False", values[2]); // the fail screen holds the menu state: Shoot starts no aim behind it
        // The replay clip's end hands over to the retry: the screen closes and the ball is back at the touch point.
        Assert.Equal(values[0], values[3]);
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

    // The second challenge hole (GC01_Challenge2): along the line from the tee a tron bubble switch, then a multi-collect
    // pad with its two orbs; aside, a lava switch's pad with its hole and an orb path's pad with its two orbs; to the right the
    // switch's bubble and spinner. Its stroke limit is 1.
    static readonly string[] LoadChallengeHole2 = { "wait 3", "call GameUI.LoadSceneWithFade GC01_Challenge2", "wait 5" };

    static string[] StraightShot(string power) => new[] { "press Shoot", "axis AimVert " + power, "wait 1", "press Shoot", "axis AimVert 0", "wait 3" };

    [Fact]
    public void MultiCollectPadStopsTheBallAndCollectingAllOrbsInTimeSavesFlagAndStar()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole2, StraightShot("-0.35"),
            new[] { "get GolfBall.transform.position", "get InGameView.ChallengeTimerText.gameObject.activeSelf", "get MultiCollectOrb[1].gameObject.activeSelf" },
            StraightShot("-0.3")[..5], new[] { "wait 1.5", "show", "wait 1.5", "get Star.transform.position" }));

        string[] values = Values(output);
        Assert.Equal(new[] { "(0.9, 1.3, 6.5)", "True", "True" }, values[..3]); // the pad caught the ball at its centre
        Assert.Contains("view: SecretFoundUI", output); // the star spawned where the ball took the last orb
        Assert.Contains("GC01_Challenge2_Orbs:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
        string again = GameProcess.RunIn(saves, Commands(LoadChallengeHole2, new[] { "get TimedMultiCollectTrigger.name" }));
        Assert.Contains("no active TimedMultiCollectTrigger", again);
    }

    [Fact]
    public void MissedOrbsLetTheTimeRunOutAndRetryStartsTheCollectionAgain()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadChallengeHole2, StraightShot("-0.35"), new[]
        {
            "wait 9", "show", "call FailChallengeUI.RetryChallenge", "wait 1", "get GolfBall.transform.position",
            "get MultiCollectOrb[1].gameObject.activeSelf", "get InGameView.ChallengeTimerText.gameObject.activeSelf",
        }));

        Assert.Contains("view: FailChallengeUI", output);
        Assert.DoesNotContain("view: SecretFoundUI", output);
        Assert.Equal(new[] { "(0.9, 1.4, 6.5)", "True", "True" }, Values(output)); // back where the pad caught it, orbs out, timer running
    }

    [Fact]
    public void TronBubbleSwitchSendsItsBubbleAlongItsPathAndSpinsItsRotatorWhenTheBallRollsThrough()
    {
        string[] state = { "get TronBubbleSwitch.Rotator.enabled", "get ShaderBubble.transform.position", "get Rotate.transform.eulerAngles" };
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadChallengeHole2, state, StraightShot("-0.15"),
            state, new[] { "get GolfBall.transform.position" }));

        // The bubble (x 3) moves from z 4 along its path, the spinner turns.
        Assert.Equal(new[] { "False", "(3.0, 1.0, 4.0)", "(0.0, 0.0, 0.0)", "True", "(3.0, 1.0, 9.8)", "(0.0, 261.0, 0.0)" }, Values(output)[..6]);
        Assert.Equal("(0.7, 1.3, 3.1)", Values(output)[6]); // rolled on past it: its path was at its start, so the ball is not stopped
    }

    /// <summary>From the tee onto the lava switch's pad (x -2.5, z 8): the lava rises, its hole (x -3.3, z 9.6) and challenge start.</summary>
    static readonly string[] ShotOntoLavaPad = GameProcess.Shot("-0.5", 35, "-0.45", "wait 2");

    [Fact]
    public void LavaRisesFromBelowAndAPuttIntoItsHoleBeforeItReachesTheBallSavesFlagAndStar()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole2, new[] { "get DeadGround.DeathGround.activeSelf" }, ShotOntoLavaPad,
            new[] { "wait 1", "get GolfBall.transform.position", "get DeadGround.DeathGround.transform.position" },
            StraightShot("-0.1"), new[] { "get Star.transform.position", "show" }));

        // The lava raised to its surface's height (0.5), below the course (1); the star beside the lava's hole.
        Assert.Equal(new[] { "False", "(-2.5, 1.3, 8.1)", "(0.0, 0.5, 0.0)", "(-2.3, 1.8, 9.6)" }, Values(output));
        Assert.DoesNotContain("view: FailChallengeUI", output);
        Assert.Contains("GC01_Challenge2_Lava:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
    }

    [Fact]
    public void LavaRisingAboveTheRestingBallFailsTheChallengeWithARetry()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole2, ShotOntoLavaPad,
            new[] { "wait 9.5", "get DeadGround.DeathGround.transform.position", "get GolfBall.transform.position", "wait 3.5", "show" }));

        Assert.Contains("view: FailChallengeUI", output);
        Assert.True(float.Parse(Values(output)[0].Split(", ")[1], System.Globalization.CultureInfo.InvariantCulture) > 1.3f, Values(output)[0]);
        Assert.Equal("(-2.5, 1.3, 8.1)", Values(output)[1]); // the lava risen during the challenge past the resting ball
        Assert.DoesNotContain("GC01_Challenge2_Lava:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
    }

    [Fact]
    public void OrbPathCollectedByOneShotFromItsPadSpawnsTheStarAtItsSpotAndSavesTheFlag()
    {
        string saves = SavesAfterTutorial();
        string output = GameProcess.RunIn(saves, Commands(LoadChallengeHole2,
            new[] { "call GameplayActivator[2].Activate GolfBall_0", "wait 1", "get OrbPathOrb[1].gameObject.activeSelf" },
            StraightShot("-0.3")[..5], new[] { "wait 1", "show", "wait 2", "get Star.transform.position" }));

        Assert.Equal(new[] { "True", "(-2.5, 1.8, 13.0)" }, Values(output)); // the orbs shown by the activation; the star at the pad
        Assert.Contains("view: SecretFoundUI", output);
        Assert.Contains("GC01_Challenge2_OrbPath:1", System.IO.File.ReadAllText(System.IO.Path.Combine(saves, "saves\\gamesave.sav")));
        string again = GameProcess.RunIn(saves, Commands(LoadChallengeHole2, new[] { "get OrbPathTrigger.name" }));
        Assert.Contains("no active OrbPathTrigger", again);
    }

    [Fact]
    public void OrbPathTimesOutAfterItsFirstOrbAndOffersARetry()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadChallengeHole2,
            new[] { "call GameplayActivator[2].Activate GolfBall_0", "wait 1" }, StraightShot("-0.1"), // reaches the first orb only
            new[] { "get InGameView.ChallengeTimerText.gameObject.activeSelf", "wait 7", "show" }));

        Assert.Equal(new[] { "True" }, Values(output));
        Assert.Contains("view: FailChallengeUI", output);
        Assert.DoesNotContain("view: SecretFoundUI", output);
    }

    [Fact]
    public void SinkingOverTheStrokeLimitShowsFailLevelAndReplayFromTheTeeWinsWithinIt()
    {
        // A short shot, then hole 1's shot from there; after the replay, a shot from the tee aimed a little less left sinks.
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadChallengeHole2, StraightShot("-0.08"), Shot("-0.45", "-0.82"), new[]
        {
            "wait 4", "get InGameView._player.NumShotsThisHole", "show",
            "call FailLevelUI.OnReplay", "wait 1", "get GolfBall.transform.position", "get InGameView._player.NumShotsThisHole",
        }, Shot("-0.35", "-0.88"), new[] { "wait 4", "show" }));

        int replay = output.IndexOf("RetryHole");
        Assert.Contains("view: FailLevelUI", output.Substring(0, replay));
        Assert.DoesNotContain("view: CompleteLevelUI", output.Substring(0, replay));
        Assert.Equal(new[] { "2", "(0.5, 1.3, 0.5)", "0" }, Values(output));
        Assert.DoesNotContain("view: FailLevelUI", output.Substring(replay));
        Assert.Contains("view: CompleteLevelUI", output.Substring(replay));
    }
}
