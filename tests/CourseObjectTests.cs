using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Course objects that the holes' terrain files place (TerrainConfig.Props): wind, a falling block and a bouncy wall,
/// met by the same shot that holes in one on hole 1 (holes 4 and 5 have hole 1's ground, tee and cup).
/// </summary>
public class CourseObjectTests
{
    static string[] Play(string scene, params string[] after)
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        var commands = new List<string>
        {
            "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5",
            "press Shoot", "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0", "axis AimVert -0.88", "wait 1",
            "press Shoot", "axis AimVert 0",
        };
        commands.AddRange(after);
        string output = GameProcess.RunIn(saves, commands.ToArray());
        Assert.Contains("GA: DoShot", output);
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(output.Replace("\r", "").Split('\n'),
            line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+|True|False)$")));
    }

    static float[] Vector(string text) =>
        System.Array.ConvertAll(text.Trim('(', ')').Split(", "), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));

    [Fact]
    public void CrossWindBlowsShotPastCupAndBlockItFliesThroughFalls()
    {
        // Hole 4's wind blows along +x (the prop's pose is set before the wind fixes its force); its block hangs at
        // height 3 over z 7.5, where the shot passes at about 3.8.
        string[] values = Play("GC01_Hole04", "wait 1", "get FallWhenHit.transform.position", "wait 6",
            "get GolfBall.transform.position", "get FallWhenHit.Collider.enabled", "get FallWhenHit.Renderer.enabled",
            "get GameScene.CurrentPlayer.NumShotsThisHole");

        Assert.True(Vector(values[0])[1] <= 1f); // fallen to the fairway (height 1)
        float[] ball = Vector(values[1]);
        Assert.True(ball[0] > 2f && ball[2] > 19f, values[1]); // blown right of the cup at (0.5, 21.5), not in it
        Assert.Equal(new[] { "False", "False", "1" }, values[2..]);
    }

    [Fact]
    public void BouncyWallThrowsShotBackTowardTee()
    {
        // Hole 5's wall stands across the fairway at z 14.5; the ball meets it at about z 14 and, with the wall's
        // bounciness of 1.2, comes back past where it was at the top of its flight (z 10.5) to near the tee.
        string[] values = Play("GC01_Hole05", "wait 7", "get GolfBall.transform.position");

        float[] ball = Vector(values[0]);
        Assert.True(ball[2] < 7f, values[0]);
    }
}
