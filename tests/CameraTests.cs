using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The ball's camera on a hole: look, zoom, pan and return to the ball, the aim preview.</summary>
public class CameraTests
{
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static readonly string[] LoadHole = { "wait 3", "call GameUI.LoadSceneWithFade GC01_Hole01", "wait 5" };

    /// <summary>The values that the `get` commands printed, in order.</summary>
    static string[] Values(string output) => output.Replace("\r", "").Split('\n')
        .Where(line => Regex.IsMatch(line, @"^(\[.*\]|\(.*\)|-?[\d.]+|True|False)$")).ToArray();

    static float[] Vector(string value) =>
        value.Trim('(', ')').Split(", ").Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();

    [Fact]
    public void CameraFollowsLookAndZoomAndThePreviewShowsWhereTheShotLands()
    {
        var commands = new List<string>(LoadHole)
        {
            "get PlayerCamera.transform.eulerAngles", "get PlayerCamera.CurrentHeight",
            "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 0.5", "get PlayerCamera.transform.eulerAngles",
            "axis LookHoriz -1", "wait 0.5", "frames 3", "axis LookHoriz 0", "wait 0.5",
            "axis Zoom -1", "wait 1", "axis Zoom 0", "get PlayerCamera.CurrentHeight",
            // A straight shot, taken as the aim's sway swings back through the centre (half of its 9 s cycle).
            "press Shoot", "axis AimVert -0.5", "wait 4.5", "get PlayerCamera.AimImpactPos", "press Shoot", "axis AimVert 0",
        };
        for (int i = 0; i < 30; i++)
            commands.AddRange(new[] { "frames 3", "get GolfBall.transform.position" });
        string[] values = Values(GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray()));

        Assert.Equal(new[] { "(45.0, 0.0, 0.0)", "45" }, values[..2]);
        Assert.True(Vector(values[2])[1] > 20, values[2]); // looked right (then back to the hole)
        Assert.Equal(25, float.Parse(values[3], CultureInfo.InvariantCulture), 0.01f); // zoomed in by ZoomSpeed 20 per second
        float[] preview = Vector(values[4]);
        // The ball's first touch on the ground (y 1, the ball's radius 0.3 above it) after its flight.
        float[] flight = values[5..].Select(Vector).SkipWhile(p => p[1] < 1.5f).First(p => p[1] < 1.4f);
        Assert.Equal(preview[0], flight[0], 0.2f);
        // The game draws its preview a little strong (PredictionArcStrengthScalar 1.05), so the ball lands a little short.
        Assert.InRange(flight[2], preview[2] - 1.5f, preview[2] + 0.3f);
    }

    [Fact]
    public void LowerLookSensitivityTurnsLessAndInvertedLookPitchesTheOtherWay()
    {
        string[] look = { "get PlayerCamera.transform.eulerAngles", "axis LookHoriz 1", "axis LookVert 1", "wait 0.3",
            "axis LookHoriz 0", "axis LookVert 0", "wait 0.5", "get PlayerCamera.transform.eulerAngles" };
        string[] plain = Values(GameProcess.RunIn(SavesAfterTutorial(), LoadHole.Concat(look).ToArray()));
        string saves = SavesAfterTutorial();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_InvertMouseLookY true", "call GameData.set_MouseLookSensitivityX 50");
        string[] changed = Values(GameProcess.RunIn(saves, LoadHole.Concat(look).ToArray()));

        float[] start = Vector(plain[0]), turned = Vector(plain[1]), turnedLess = Vector(changed[1]);
        Assert.Equal(plain[0], changed[0]);
        Assert.True(turnedLess[1] > 0 && turnedLess[1] < turned[1] / 2, plain[1] + " " + changed[1]);
        Assert.True(turned[0] < start[0] && turnedLess[0] > start[0], plain[1] + " " + changed[1]);
    }

    [Fact]
    public void ZoomStaysWithinItsLimitsAndReturnToBallEndsAPan()
    {
        var commands = new List<string>(LoadHole)
        {
            // Zoomed out past the far limit: held 5 over it while zooming, then eased back to it.
            "axis Zoom 1", "wait 3", "axis Zoom 0", "get PlayerCamera.CurrentHeight", "wait 2", "get PlayerCamera.CurrentHeight",
            "axis Zoom -1", "wait 5", "axis Zoom 0", "get PlayerCamera.CurrentHeight", "wait 2", "get PlayerCamera.CurrentHeight",
            // Moving the camera takes the look point off the ball; Return to ball brings it back.
            "axis AimVert 1", "wait 1", "axis AimVert 0", "get PlayerCamera.LookTarget.position",
            "press ReturnToBall", "wait 1.5", "get PlayerCamera.LookTarget.position", "get GolfBall.transform.position",
        };
        string[] values = Values(GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray()));

        Assert.Equal(new[] { "65", "60", "10", "15" }, values[..4]);
        Assert.True(Vector(values[4])[2] > 3, values[4]);
        Assert.Equal(values[6], values[5]);
    }

    [Fact]
    public void BouncePreviewShowsOnlyWithAssistModeAndFollowsTheFlightOn()
    {
        var commands = new List<string>(LoadHole)
        {
            "call GameData.set_ShowBouncesRaw true", "press Shoot", "axis AimVert -0.5", "wait 1",
            "get PlayerCamera.BounceArc.gameObject.activeSelf",
            "call GameData.set_AssistModeOn true", "wait 0.5", "get PlayerCamera.BounceArc.gameObject.activeSelf",
            "get PlayerCamera.AimImpactPos", "get PlayerCamera.BounceArc.Pos",
        };
        string[] values = Values(GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray()));

        Assert.Equal(new[] { "False", "True" }, values[..2]);
        float[] impact = Vector(values[2]);
        string[] bounces = Regex.Matches(values[3], @"\([^)]*\)").Select(m => m.Value).ToArray();
        Assert.Equal(10, bounces.Length);
        Assert.Equal(impact[2], Vector(bounces[0])[2], 0.2f); // starts where the flight meets the ground
        Assert.True(Vector(bounces[^1])[2] > impact[2] + 0.3f, values[3]); // and rolls on from there
    }

    [Fact]
    public void AfterHolingOutInSplitScreenTheSecondPlayerSpectatesTheFirstsBallStillInPlay()
    {
        string[] lines = GameProcess.Run(BattleTests.SplitScreenOnHole1(false).Concat(BattleTests.HoleInOne(1)).Concat(new[]
        {
            "get GolfBall[1].Camera.SpectatingPlayer", "get GolfBall[1].Camera.LookTarget.position",
            "press SpectateNext 1", "frames 2", "get GolfBall[1].Camera.SpectatingPlayer.Index", "get GolfBall[1].Camera.LookTarget.position", "show",
            // With one other player still playing, the previous one is the same player.
            "press SpectatePrev 1", "frames 2", "get GolfBall[1].Camera.SpectatingPlayer.Index",
        }).ToArray()).Split('\n').Select(l => l.Trim()).ToArray();
        int at = System.Array.IndexOf(lines, "null");
        Assert.Equal(new[] { "null", "(0.5, 0.7, 21.5)", "0", "(0.5, 1.3, 0.5)" }, lines.Skip(at).Take(4)); // from the cup to the tee
        Assert.Contains("text: SpectatorText: Player 1", lines);
        Assert.Equal("0", lines[lines.Length - 2]);
    }
    [Fact]
    public void CompletingTheMultiCollectCutsToItsCameraAndBlendsBackToTheBall()
    {
        // Hole GC01_Challenge2: the multi-collect pad's completion camera is the cut camera prop at (0.9, 7.3, 3.5); its
        // cut blends in over 1 s, rests 2 s, blends out over 1 s.
        var commands = new List<string> { "wait 3", "call GameUI.LoadSceneWithFade GC01_Challenge2", "wait 5" };
        foreach (string power in new[] { "-0.35", "-0.3" }) // onto the pad, then through its orbs
            commands.AddRange(new[] { "press Shoot", "axis AimVert " + power, "wait 1", "press Shoot", "axis AimVert 0", "wait 2" });
        commands.AddRange(new[] { "get PlayerCamera.CameraHolder.position", "get PlayerCamera.CameraHolder.parent.name",
            "wait 2.5", "get PlayerCamera.CameraHolder.parent.name", "get PlayerCamera.CameraHolder.position" });
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray());
        string[] lines = output.Replace("\r", "").Split('\n');

        int at = System.Array.IndexOf(lines, "(0.9, 7.3, 3.5)");
        // Resting at the cut camera, the holder let go of the rig; then back on the rig, away from the cut camera.
        Assert.Equal(new[] { "null", "PlayerCamera" }, lines[(at + 1)..(at + 3)]);
        Assert.NotEqual("(0.9, 7.3, 3.5)", Values(output)[^1]);
    }
    [Fact]
    public void TheHolesIntroPathFliesFromItsFirstNodeToThePlayViewThenHandsOverToTheBall()
    {
        // Hole 9's camera path (a CameraTarget with its spline over 2 s): nodes at z 26 and z 12 over the fairway, then the
        // view of the ball on the tee, where the last node is moved.
        var commands = new List<string> { "wait 3", "call GameUI.LoadSceneWithFade GC01_Hole09", "wait 0.6" };
        foreach (string wait in new[] { "wait 0.5", "wait 0.5", "wait 0.5", "wait 1.5", "wait 0" })
            commands.AddRange(new[] { "get PlayerCamera.CameraHolder.position", "get PlayerCamera.IntroCameraFinished", wait });
        commands.AddRange(new[] { "get PlayerCamera.CameraHolder.parent.name", "get PlayerCamera.LookTarget.position" });
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray());
        string[] values = Values(output);

        float[][] path = Enumerable.Range(0, 5).Select(i => Vector(values[2 * i])).ToArray();
        Assert.True(path[0][2] > 20 && path[0][1] < 13, values[0]); // near the first node, behind the cup
        Assert.True(path.Zip(path.Skip(1), (a, b) => b[2] <= a[2]).All(on => on), string.Join(" ", values)); // flying back to the tee
        Assert.Equal(new[] { "False", "True" }, new[] { values[1], values[^2] });
        Assert.True(path[4][2] < -25 && path[4][1] > 30, values[8]); // at the play view, above and behind the ball
        Assert.Contains("PlayerCamera\n(0.5, 1.3, 0.5)", output.Replace("\r", "")); // the holder back on the rig, which looks at the ball
    }
}
