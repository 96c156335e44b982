using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>
/// Course objects that the holes' terrain files place (TerrainConfig.Props): wind, a falling block, a bouncy wall, a warp
/// hole, rain, a surface switcher, a moving wall, a snaking block and its trail, a moving hole with its exit and walls, a
/// tron block, a rock storm, a pair of linked holes, a tron bubble, a windmill, a moving block, an out-of-bounds pad, and
/// hidden and fake tiles, met by the same shot that holes in one on hole 1 (holes 4 to 11 have hole 1's ground, tee and
/// cup) or by a shorter or later one.
/// </summary>
public class CourseObjectTests
{
    static string[] Play(string scene, params string[] after) => Play(scene, Shot("-0.45", "-0.88"), after);

    /// <summary>A shot aimed with AimHoriz for 10 frames and pulled back with AimVert, after waiting delay seconds on the tee.</summary>
    static string[] Shot(string horiz, string pull, string delay = "0") => GameProcess.Shot(horiz, 10, pull).Prepend("wait " + delay).ToArray();

    static string[] Play(string scene, string[] shot, params string[] after)
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        var commands = new List<string> { "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5" };
        commands.AddRange(shot);
        commands.AddRange(after);
        string output = GameProcess.RunIn(saves, commands.ToArray());
        Assert.Contains("GA: DoShot", output);
        return System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(output.Replace("\r", "").Split('\n'),
            line => Regex.IsMatch(line, @"^(\(.*\)|-?\d+|True|False)$")));
    }

    /// <summary>The scene loaded and hole 1's hole-in-one shot played on it.</summary>
    static string[] Shot(string scene) =>
        new[] { "call GameUI.LoadSceneWithFade " + scene, "wait 5" }.Concat(Shot("-0.45", "-0.88")).ToArray();

    internal static float[] Vector(string text) =>
        System.Array.ConvertAll(text.Trim('(', ')').Split(", "), v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture));

    [Fact]
    public void CrossWindBlowsShotPastCupAndBlockItFliesThroughFalls()
    {
        // Hole 4's wind blows along +x (the prop's pose is set before the wind fixes its force); its block hangs at
        // height 3 over z 7.5, where the shot passes at about 3.8. The green where the ball comes to rest is a hidden
        // tile: its block is not drawn, but holds the ball.
        string[] values = Play("GC01_Hole04", "wait 1", "get FallWhenHit.transform.position", "wait 6",
            "get GolfBall.transform.position", "get FallWhenHit.Collider.enabled", "get FallWhenHit.Renderer.enabled",
            "get GameScene.CurrentPlayer.NumShotsThisHole", "get GolfBall._currentBlock.IsHidden", "get GolfBall._currentBlock.Renderer.enabled");

        Assert.True(Vector(values[0])[1] <= 1f); // fallen to the fairway (height 1)
        float[] ball = Vector(values[1]);
        Assert.True(ball[0] > 2f && ball[2] > 19f && ball[1] > 1.2f, values[1]); // blown right of the cup at (0.5, 21.5), not in it
        Assert.Equal(new[] { "False", "False", "1", "True", "False" }, values[2..]);
    }

    [Fact]
    public void BouncyWallThrowsShotBackTowardTee()
    {
        // Hole 5's wall stands across the fairway at z 14.5; the ball meets it at about z 14 and, with the wall's
        // bounciness of 1.2, comes back past where it was at the top of its flight (z 10.5) to near the tee, onto a fake
        // tile (not drawn, holding the ball).
        string[] values = Play("GC01_Hole05", "wait 7", "get GolfBall.transform.position", "get GolfBall._currentBlock.IsFake",
            "get GolfBall._currentBlock.Renderer.enabled");

        float[] ball = Vector(values[0]);
        Assert.True(ball[2] < 7f && ball[1] > 1.2f, values[0]);
        Assert.Equal(new[] { "True", "False" }, values[1..]);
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
    public void PassTriggersCrossedInOneShotSetTheMultiTriggerFlagAndShowATimedSign()
    {
        // Hole 6's two pass triggers stand across the fairway (z 8 and 12); each shows the sign once its camera's delay is
        // over, for its 2 s (the warp's exit sends the ball through them again later). The adventure-only sign stands in the
        // adventure's holes.
        string[] values = Play("GC01_Hole06", "get MultiTriggerInShot.Flag.IsSet", "frames 90", "get TimeOutObject.isActiveAndEnabled",
            "get MultiTriggerInShot.Flag.IsSet", "frames 110", "get TimeOutObject.isActiveAndEnabled", "get AdventureObjectsToggle.isActiveAndEnabled");

        Assert.Equal(new[] { "False", "True", "True", "True" }, values); // the sign gone again (no active one to read)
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
        // Beyond hole 10's snake, a pair of holes (flipping every second) of which one is blocked while the other is open; a
        // shot past the snake drops into the right one while it is open and stays in its cup.
        string[] values = Play("GC01_Hole10", Shot("0.15", "-0.76", "3"), "get LinkedHolePair.Hole1.IsBlocked",
            "get LinkedHolePair.Hole2.IsBlocked", "wait 1.2", "get LinkedHolePair.Hole1.IsBlocked", "get LinkedHolePair.Hole2.IsBlocked",
            "wait 5", "get GolfBall.transform.position", "get GameScene.CurrentPlayer.BallInHole");

        Assert.NotEqual(values[0], values[1]);
        Assert.Equal(new[] { values[1], values[0] }, values[2..4]);
        Assert.Equal(new[] { "(3.5, 0.7, 18.5)", "True" }, values[4..]);
    }

    [Fact]
    public void SnakesTrailFollowsItsHeadBackAndStopsShot()
    {
        // On its way back (toward -x) hole 10's snake leaves a trail block behind its head; shot a little later, the ball
        // meets the trail across its line (x 0.2) where the head has already passed.
        string[] values = Play("GC01_Hole10", Shot("-0.45", "-0.88", "1.2"), "frames 45", "get SnakingBlock.transform.position",
            "get SnakingBlock.transform.localScale", "get SnakingBlockElement.transform.position",
            "get SnakingBlockElement.transform.localScale", "wait 5", "get GolfBall.transform.position");

        float[] head = Vector(values[0]), headSize = Vector(values[1]), trail = Vector(values[2]), trailSize = Vector(values[3]);
        Assert.True(head[0] - headSize[0] / 2 > 0.5f, string.Join(" ", values));
        Assert.True(trail[0] - trailSize[0] / 2 < 0.2f && trail[0] + trailSize[0] / 2 > 0.2f, string.Join(" ", values));
        Assert.True(Vector(values[4])[2] < 10.5f, values[4]); // thrown back from the trail's face
    }

    [Fact]
    public void OutOfBoundsPadSendsShortShotBackToTee()
    {
        // Hole 10 plays out of bounds at once (InstantOOB); a short shot lands on the pad before the tee (z 3 to 7), stops
        // there and goes back to the tee.
        string[] values = Play("GC01_Hole10", Shot("-0.45", "-0.3"), "frames 50", "get GolfBall.transform.position", "wait 5",
            "get GolfBall.transform.position");

        float[] landed = Vector(values[0]);
        Assert.True(landed[2] > 3f && landed[2] < 5f, values[0]); // it would roll on to z 4.8
        Assert.Equal("(0.5, 1.3, 0.5)", values[1]);
    }

    [Fact]
    public void MovingHoleSlidesAlongTheCoursesWall()
    {
        // Steered right, hole 11's moving hole stops at the wall along the course's edge (x 5) and slides along it.
        string[] values = Play("GC01_Hole11", "wait 2", "axis AimHoriz 1", "wait 3", "get PlayerMoveableObject.transform.position",
            "wait 2", "get PlayerMoveableObject.transform.position");

        float[] first = Vector(values[0]), then = Vector(values[1]);
        Assert.True(first[0] > 3f && first[0] < 4.5f && then[0] < 4.5f && then[2] > first[2], string.Join(" ", values));
    }

    [Fact]
    public void HoleResetWhileTheBallSitsInTheMovingHoleLeavesTheNextHolesResetWhole()
    {
        // Reset twice with the ball in hole 11's moving hole, then on to hole 1: its reset clears the short shot taken there.
        string[] reset = { "wait 4", "key Escape", "frames 2", "call InGameView.OnReset", "wait 2" };
        string[] values = Play("GC01_Hole11", reset.Concat(Shot("-0.45", "-0.88")).Concat(reset)
            .Concat(new[] { "call GameUI.LoadSceneWithFade GC01_Hole01", "wait 5" }).Concat(Shot("0", "-0.3")).Concat(reset)
            .Append("get GameScene.CurrentPlayer.NumShotsThisHole").ToArray());

        Assert.Equal("0", values[^1]);
    }

    [Fact]
    public void MovingBlockCarriesTheBallRestingOnIt()
    {
        // Hole 11's moving block slides to and fro along x at z 7.5 (its top at height 1.5); a short shot comes to rest on it
        // and rides along.
        string[] values = Play("GC01_Hole11", Shot("-0.45", "-0.45"), "wait 4", "get GolfBall.transform.position",
            "get GolfBall.transform.parent.position", "get MovingBlock.transform.position", "wait 1", "get GolfBall.transform.position",
            "get MovingBlock.transform.position");

        float[] ball = Vector(values[0]), block = Vector(values[2]), ballLater = Vector(values[3]), blockLater = Vector(values[4]);
        Assert.True(ball[1] > 1.7f, values[0]); // on top of the block
        Assert.Equal(values[1], values[2]); // under the block
        Assert.NotEqual(block[0], blockLater[0]);
        Assert.InRange(ballLater[0] - ball[0], blockLater[0] - block[0] - 0.15f, blockLater[0] - block[0] + 0.15f); // as far as it (to 0.1)
    }

    [Fact]
    public void WindmillSailStopsShortShotUnderIt()
    {
        // Hole 5's windmill turns its sail about a hub at (-0.45, 2.4, 5.4), where a short shot aimed left passes on its way
        // to z 8; the standard shot flies over it and comes back under it.
        string[] values = Play("GC01_Hole05", Shot("-0.9", "-0.45"), "get Windmill.SpinTarget.localEulerAngles", "wait 6",
            "get Windmill.SpinTarget.localEulerAngles", "get GolfBall.transform.position");

        Assert.NotEqual(values[0], values[1]);
        Assert.True(Vector(values[2])[2] < 5.2f, values[2]);
    }

    [Fact]
    public void TronBubbleShrinksAtEachRestAndWhatFollowsItGoesWithIt()
    {
        // Hole 9's tron bubble (radius 6 around z 14) halves when the first shot rests and vanishes when the second does.
        // The first shot passes a bubble-only wall at z 5, outside the bubble; a post beside the fairway stands and the
        // water is drawn just before transparent things only while there is a bubble.
        string[] values = Play("GC01_Hole09", "get ShaderBubbleObjectToggler.TargetObject.activeSelf",
            "get WaterBlockReplacement._meshMat.renderQueue", "wait 7", "get GolfBall.transform.position", "get ShaderBubble.transform.localScale",
            "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 8", "get ShaderBubble.NumBubbles",
            "get ShaderBubbleObjectToggler.TargetObject.activeSelf", "get WaterBlockReplacement._meshMat.renderQueue",
            "get WaterBlockReplacement._originalMeshMat.renderQueue");

        Assert.Equal(new[] { "True", "2999" }, values[..2]);
        Assert.True(Vector(values[2])[2] > 6f, values[2]); // through the wall
        Assert.Equal("(3.0, 3.0, 3.0)", values[3]);
        Assert.Equal(new[] { "0", "False", values[7] }, values[4..7]);
        Assert.NotEqual("2999", values[7]);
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
