/*
 * Drives the game through GameProcess.RunIn with scripts of text commands and checks the text it
 * returns, both the screens that `show` prints and the values that `get` prints. Commands joins
 * the shared steps (LoadHole, Shot, Pause) and single commands into one script, and Values keeps
 * only the printed values so a test can compare them in order. Tests that need a hole first run
 * the game once to mark the tutorial done, then run it again in that save folder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The in-game pause menu (InGameView) and what each of its actions does to the ball, the hole or the scene.</summary>
public class PauseTests
{
    /// <summary>
    /// The ball's position on the tee as `get GolfBall.transform.position` prints it; undo,
    /// mulligan and reset are expected to return the ball to exactly this text.
    /// </summary>
    const string Tee = "(0.5, 1.3, 0.5)";

    /// <summary>
    /// Runs the game once in a new save folder just to set CompletedTutorial, then returns that
    /// folder so the test's own run starts with the flag already saved.
    /// </summary>
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    /// <summary>
    /// Strings are kept as single commands and any other argument must be a string array, spliced
    /// in where it stands; ("a", new[] {"b", "c"}) gives {"a", "b", "c"}.
    /// </summary>
    static string[] Commands(params object[] parts) =>
        parts.SelectMany(p => p is string s ? new[] { s } : (string[])p).ToArray();

    /// <summary>
    /// The last wait has to outlast the fade; PauseWaitsForTheFade shows a pause one second into it
    /// is ignored.
    /// </summary>
    static string[] LoadHole(string scene) => new[] { "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5" };

    /// <summary>A straight shot at the given power, waited out.</summary>
    static string[] Shot(string power) =>
        new[] { "press Shoot", "axis AimVert " + power, "wait 1", "press Shoot", "axis AimVert 0", "wait 6" };

    /// <summary>
    /// The two frames let the menu open before the next command acts on it.
    /// </summary>
    static readonly string[] Pause = { "key Escape", "frames 2" };

    /// <summary>The values that the `get` commands printed, in order (the game's log lines left out).</summary>
    static string[] Values(string output) => output.Replace("\r", "").Split('\n')
        .Where(line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+|True|False)$")).ToArray();

    [Fact]
    public void PauseMenuFlipsTheCameraOpensOptionsAndAchievementsAndQuitsToTheMap()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadHole("GC01_Hole01"),
            "call GameData.set_HoldToReverseCamera false", "press Shoot", "frames 5", "call InGameView.OnFlipCamera", "frames 2",
            "get PlayerCamera.CameraFlipped", "get PlayerCamera.transform.eulerAngles", "press Cancel", "frames 5",
            Pause, "call InGameView.ShowOptions", "frames 2", "show",
            "press Pause", "frames 2", "get InGameView._paused",
            Pause, "call InGameView.OnShowAchievements", "frames 2", "show",
            "call InGameView.OnQuit", "wait 4", "show"));

        // Flipping while aiming gives a yaw of 180, and pressing Pause with the options screen up
        // still leaves the game unpaused.
        Assert.Equal(new[] { "True", "(45.0, 180.0, -0.0)", "False" }, Values(output));
        // Index 0 is the text before the first `show`, so indexes 1 to 3 are the options,
        // achievements and after-quit screens.
        string[] screens = output.Split("scene: ");
        Assert.Contains("view: OptionsUI", screens[1]);
        Assert.Contains("view: AchievementsView", screens[2]);
        Assert.Contains("text: Title: First Hole", screens[2]);
        Assert.Contains("view: OverworldUI", screens[3]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void PauseWaitsForTheFadeBlocksShotsAndResumesOnPauseOrCancel()
    {
        // The first Pause comes one second into the fade and must not take; the second stops time,
        // so the shot pressed then is never taken and the stroke count stays 0.
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(
            "wait 3", "call GameUI.LoadSceneWithFade GC01_Hole01", "wait 1", Pause, "get InGameView._paused", "wait 4",
            Pause, "get Time.timeScale", "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 2",
            "get GameScene.CurrentPlayer.NumShotsThisHole",
            "press Pause", "frames 2", "get InGameView._paused",
            // Cancel closes the options screen first, then leaves the pause menu.
            Pause, "call InGameView.ShowOptions", "press UICancel", "frames 2", "get InGameView._paused",
            "get InGameView.PauseOptions.gameObject.activeSelf", "press UICancel", "frames 2", "get InGameView._paused",
            "get Time.timeScale"));

        Assert.Equal(new[] { "False", "0", "0", "False", "True", "True", "False", "1" }, Values(output));
        Assert.DoesNotContain("GA: DoShot", output);
    }

    [Fact]
    public void UndoShotReturnsTheBallAndItsStrokeOnlyWhenUndosAreAllowed()
    {
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadHole("GC01_Hole03"),
            Shot("-0.55"), "get GolfBall.transform.position", Shot("-0.4"), "get GolfBall.transform.position",
            "call InGameView.OnUndoShot", "frames 2", "get GolfBall.transform.position",
            "call GameData.set_AssistModeOn true", "call GameData.set_AllowUndoShotRaw true",
            "call InGameView.OnUndoShot", "frames 2", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get InGameView.AdventureShotsText.text",
            "call InGameView.OnUndoShot", "frames 2", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get InGameView.UndoShotPrompt.activeSelf"));

        string[] v = Values(output); // first rest, second rest, after refused undo, after undos: ball, strokes, shots left
        Assert.Equal(v[1], v[2]);
        // With undos allowed, the first undo gives the first rest, 1 stroke and 7 shots shown; the
        // second gives the tee, 0 strokes and the prompt hidden.
        Assert.Equal(new[] { v[0], "1", "7", Tee, "0", "False" }, v[3..]);
    }

    [Fact]
    public void MulliganReplaysFromTheLaunchPointAndResetStartsTheHoleAgain()
    {
        // The second shot counts as stroke 2, so the mulligan kept the first stroke rather than
        // refunding it.
        string output = GameProcess.RunIn(SavesAfterTutorial(), Commands(LoadHole("GC01_Hole01"),
            Shot("-0.5"), Pause, "call InGameView.OnMulligan", "frames 2", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get InGameView.MulliganButton.gameObject.activeSelf",
            "get InGameView._paused", Shot("-0.3"), "get GameScene.CurrentPlayer.NumShotsThisHole",
            Pause, "call InGameView.OnReset", "wait 2", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get InGameView.PlayedMulligan", "get Time.timeScale"));

        // The mulligan keeps the stroke taken and closes the menu; the reset clears strokes and the mulligan.
        Assert.Equal(new[] { Tee, "1", "False", "False", "2", Tee, "0", "False", "1" }, Values(output));
        Assert.DoesNotContain("Exception", output); // nothing on the rests (the star groups' rest handlers)
    }
}
