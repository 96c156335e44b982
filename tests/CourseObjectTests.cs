using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Course objects that the holes' terrain files place (TerrainConfig.Props): wind, a falling block, a bouncy wall, a warp
/// hole, rain, a surface switcher, a moving wall, a snaking block, a moving hole with its exit, a tron block, a rock
/// storm and a pair of linked holes, met by the same shot that holes in one on hole 1 (holes 4 to 11 have hole 1's
/// ground, tee and cup).
/// </summary>
public class CourseObjectTests
{
    static string[] Play(string scene, params string[] after)
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        var commands = new List<string> { "wait 3" };
        commands.AddRange(Shot(scene));
        commands.AddRange(after);
        string output = GameProcess.RunIn(saves, commands.ToArray());
        Assert.Contains("GA: DoShot", output);
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(output.Replace("\r", "").Split('\n'),
            line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+|True|False)$")));
    }

    /// <summary>The scene loaded and hole 1's hole-in-one shot played on it.</summary>
    static string[] Shot(string scene) => new[]
    {
        "call GameUI.LoadSceneWithFade " + scene, "wait 5",
        "press Shoot", "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0", "axis AimVert -0.88", "wait 1", "press Shoot", "axis AimVert 0",
    };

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

    [Fact]
    public void WarpHoleSendsShotOutOfItsExit()
    {
        // Hole 6's warp hole lies where the shot lands (z 20.5), short of the cup; its exit (the nearest copy of the exit
        // prop) is at z 5.5 and launches the ball along +z, 45 degrees up.
        string[] values = Play("GC01_Hole06", "wait 8", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get GameScene.CurrentPlayer.BallInHole");

        float[] ball = Vector(values[0]);
        Assert.True(ball[2] > 9f && ball[2] < 14f && ball[1] > 1f, values[0]); // landed ahead of the exit, far from the cup
        Assert.Equal(new[] { "1", "False" }, values[1..]); // the warp neither counts a shot nor completes the hole
    }

    [Fact]
    public void RainAndSandGreensStopShotShortOfCupAndEndWithTheirHoles()
    {
        // Hole 7's rain (spawning its drops over the terrain's tiles) gives more friction on the green and less bounce,
        // hole 8 plays its green as sand; back on hole 1, its shot holes in one again.
        var commands = new List<string> { "wait 2", "get RainObject.TerrainPositions.Count", "wait 5", "get GolfBall.transform.position",
            "get GameScene.CurrentPlayer.BallInHole" };
        commands.AddRange(Shot("GC01_Hole08"));
        commands.AddRange(new[] { "wait 7", "get GolfBall.transform.position", "get GameScene.CurrentPlayer.BallInHole" });
        commands.AddRange(Shot("GC01_Hole01"));
        commands.AddRange(new[] { "wait 8", "get GolfBall.transform.position" });
        string[] values = Play("GC01_Hole07", commands.ToArray());

        Assert.True(int.Parse(values[0]) > 0);
        foreach (int i in new[] { 1, 3 })
        {
            float[] ball = Vector(values[i]);
            Assert.True(ball[2] > 19.5f && ball[2] < 21f, values[i]); // stopped where it landed, not rolled to z 21.5
            Assert.Equal("False", values[i + 1]);
        }
        float[] last = Vector(values[5]);
        Assert.True(last[1] < 1f && System.Math.Abs(last[2] - 21.5f) < 0.1f, values[5]);
    }

    [Fact]
    public void MovingWallBlocksShotAndTurnsAtPathEnd()
    {
        // Hole 9's wall goes back and forth along x (-11.5 to 12.5) at z 14.5, crossing the fairway as the shot passes.
        string[] values = Play("GC01_Hole09", "get MoveOnPath.transform.position", "frames 40", "get MoveOnPath.transform.position",
            "wait 8", "get GolfBall.transform.position", "get MoveOnPath.Reverse", "get MoveOnPath.transform.position",
            "frames 30", "get MoveOnPath.transform.position");

        Assert.True(Vector(values[1])[0] > Vector(values[0])[0]); // moving toward +x
        Assert.True(Vector(values[2])[2] < 14.3f, values[2]); // stopped at the wall
        Assert.Equal("True", values[3]); // turned at the far end
        Assert.True(Vector(values[5])[0] < Vector(values[4])[0]); // and coming back
    }

    [Fact]
    public void SnakingBlockSlidesAcrossFairwayAndStopsShot()
    {
        // Hole 10's snake runs back and forth along x (-2.5 to 3.5) at z 12.5, a block 4 high and up to 8 long.
        string[] values = Play("GC01_Hole10", "get SnakingBlock.transform.position", "frames 5", "get SnakingBlock.transform.position",
            "get SnakingBlock.transform.localScale", "wait 7", "get GolfBall.transform.position");

        Assert.NotEqual(values[0], values[1]); // moving along its path
        Assert.True(Vector(values[2])[0] > 4f, values[2]); // its head stretched along the path
        Assert.True(Vector(values[3])[2] < 10.5f, values[3]); // the ball thrown back from its face
    }

    [Fact]
    public void MovingHoleSteeredIntoExitLaunchesBallFromThere()
    {
        // Hole 11's moving hole lies where the shot lands (z 20.5); pulled back toward the tee it meets its exit at z 16.5,
        // which launches the ball forward and short; the hole then goes back to its start.
        string[] values = Play("GC01_Hole11", "wait 2", "axis AimVert -1", "wait 1", "get MoveHoleExit.Decal.transform.localEulerAngles",
            "get RockStorm.BallCollider.activeSelf", "get RockStorm.MainCollider.activeSelf",
            "wait 2", "axis AimVert 0", "wait 5", "get RockStorm.BallCollider.activeSelf", "get RockStorm.MainCollider.activeSelf",
            "get GolfBall.transform.position", "get PlayerMoveableObject.transform.position",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get GameScene.CurrentPlayer.BallInHole");

        Assert.NotEqual(0f, Vector(values[0])[1]); // the exit's mark spins while the ball is in the moving hole
        Assert.Equal(new[] { "True", "False", "False", "True" }, values[1..5]); // the storm's colliders swap while it is
        float[] ball = Vector(values[5]);
        Assert.True(ball[2] > 17f && ball[2] < 20f, values[5]); // launched from the exit, landed short of the hole's start
        Assert.Equal(new[] { "(0.5, 1.0, 20.5)", "1", "False" }, values[6..]);
    }

    [Fact]
    public void TronBlockFallsAndRisesWhileRockStormColumnComesAndGoes()
    {
        // Beside hole 11's fairway: a tron block whose slab slides down, hides, rests and comes back at the top, and a rock
        // storm whose column's collider is on and off for a second each.
        var commands = new List<string>();
        for (int i = 0; i < 16; i++)
            commands.AddRange(new[] { "frames 10", "get TronBlockObstacle.ChildObject.position",
                "get TronBlockObstacle.ChildObject.gameObject.activeSelf", "get RockStorm.ColliderObject.activeSelf" });
        string[] values = Play("GC01_Hole11", commands.ToArray());

        bool rose = false, fell = false, back = false;
        for (int i = 3; i < values.Length; i += 3)
        {
            float change = Vector(values[i])[1] - Vector(values[i - 3])[1];
            fell |= values[i + 1] == "True" && values[i - 2] == "True" && change < 0; // sliding down while shown
            rose |= change > 0.5f; // back to the top after its rest
            back |= rose && values[i + 1] == "True"; // and shown again
        }
        Assert.True(fell && rose && back, string.Join(" ", values));
        Assert.Contains("True", System.Linq.Enumerable.Where(values, (v, i) => i % 3 == 2));
        Assert.Contains("False", System.Linq.Enumerable.Where(values, (v, i) => i % 3 == 2));
        Assert.Contains("False", System.Linq.Enumerable.Where(values, (v, i) => i % 3 == 1)); // hidden below its range
    }

    [Fact]
    public void LinkedHolesTakeTurnsBeingOpen()
    {
        // Beyond hole 10's snake, a pair of holes (flipping every second) of which one is blocked while the other is open.
        string[] values = Play("GC01_Hole10", "get LinkedHolePair.Hole1.IsBlocked", "get LinkedHolePair.Hole2.IsBlocked", "wait 1.2",
            "get LinkedHolePair.Hole1.IsBlocked", "get LinkedHolePair.Hole2.IsBlocked");

        Assert.NotEqual(values[0], values[1]);
        Assert.Equal(new[] { values[1], values[0] }, values[2..]);
    }

    [Fact]
    public void BattleBombShockwaveThrowsTheOtherBallNotItsOwner()
    {
        // Two balls on hole 1's tee in a battle; once the bomb's cooldown is over, player 0's bomb goes off after its fuse.
        string output = GameProcess.Run(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(BattleTests.SplitScreenOnHole1(true),
            new[] { "wait 5", "press Bomb 0", "frames 5", "get GolfBall[0].IsExploding", "wait 2.5", "get GolfBall[0].transform.position",
                "get GolfBall[1].transform.position", "get Shockwave.transform.localScale" })));
        string[] values = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.TakeLast(output.Replace("\r", "").Split('\n'), 5));

        Assert.Equal("True", values[0]); // the fuse burning
        Assert.Equal("(0.5, 1.3, 0.5)", values[1]);
        Assert.True(Vector(values[2])[1] > 2f, values[2]); // the other ball thrown up
        Assert.True(Vector(values[3])[0] > 2f, values[3]); // the wave growing past its start radius
    }
}
