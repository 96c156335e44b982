using System.Linq;
using Xunit;

/// <summary>Battle (KO) mode in split-screen: the death ground, deaths and the rank points when the hole ends.</summary>
public class BattleTests
{
    /// <summary>
    /// Two split-screen players on hole 1, KO mode picked on the setup screen when battle. The pad is plugged in after the
    /// boot, so the keyboard stays player 0's; a key press in the hole makes the keyboard the game's last active
    /// controller, so both players aim with the pull straight from their stick, as with a mouse.
    /// </summary>
    internal static string[] SplitScreenOnHole1(bool battle) => new[]
    {
        "wait 2", "call ReInput.HostAttachJoystick -1", "frames 2", "call GameUI.SetUI MainMenu", "call MainMenuView.OnSplitScreen",
        "call ReInput.HostPressJoystickButton 0 A", "frames 3", "press UISubmit 0", "press UISubmit 1", "wait 4.5",
        "call HoleSelectorWidget.OnNextHole", "call HoleSelectorWidget.OnNextHole",
    }.Concat(battle ? new[] { "call EventSystem.SetSelectedGameObject GameModeButton", "axis UIHorizontal 1", "frames 3", "axis UIHorizontal 0" }
        : new string[0]).Concat(new[] { "call SplitScreenView.Play", "wait 5", "key LeftShift", "frames 2" }).ToArray();

    /// <summary>A player holes in one (as on a single-player hole 1).</summary>
    internal static string[] HoleInOne(int player) =>
        MultiplayerTests.HoleInOne.Select(c => c.StartsWith("press") || c.StartsWith("axis") ? c + " " + player : c).ToArray();

    /// <summary>Player 1 turns its aim to the right and shoots hard, off the side of the course.</summary>
    static readonly string[] Player1OffTheSide =
    {
        "press Shoot 1", "axis AimHoriz 1 1", "frames 30", "axis AimHoriz 0 1", "axis AimVert -0.9 1", "wait 1",
        "press Shoot 1", "axis AimVert 0 1", "wait 6",
    };

    static string[] Lines(string output) => output.Split('\n').Select(l => l.Trim()).ToArray();

    [Fact]
    public void Battle_APlayerOffTheCourseDiesAndTheHoledPlayerTakesTheFirstRankPoints()
    {
        string[] lines = Lines(GameProcess.Run(SplitScreenOnHole1(true).Concat(new[]
        {
            "get GameScene.GameMode", "get DeadGround.DeathGround.activeSelf", "get DeadGround.NormalGround.activeSelf",
        }).Concat(Player1OffTheSide).Concat(new[]
        {
            "get GolfBall[1].Dead", "get GolfBall[1].transform.position", "get GolfBall[1].Player.NumShotsThisHole", "get GolfBall[1].NumKills",
        }).Concat(HoleInOne(0)).Concat(new[]
        {
            "get GolfBall[0].Player.ChampionshipScores", "get GolfBall[1].Player.ChampionshipScores", "show",
        }).ToArray()));
        int at = System.Array.IndexOf(lines, "Battle");
        // Death ground shown instead of the out-of-bounds ground; the dead ball back on the tee, its first stroke not
        // counted, no kill for anyone.
        Assert.Equal(new[] { "Battle", "True", "False" }, lines.Skip(at).Take(3));
        int dead = System.Array.IndexOf(lines, "True", at + 2);
        Assert.Equal(new[] { "True", "(0.5, 1.3, 0.5)", "0", "0" }, lines.Skip(dead).Take(4));
        // The hole ends once every player has holed out or died: the holed player ranks first (10 points), the dead
        // one beyond the table (none).
        Assert.Equal(new[] { "added to score 10", "added to score 0" }, lines.Where(l => l.StartsWith("added to score")));
        Assert.Contains("[10, 0, 0, 0, 0, 0, 0, 0, 0]", lines);
        // The end screen's battle rows: rank, strokes, rank points, kills, total.
        Assert.Contains("view: EndGameView", lines);
        Assert.Equal(new[] { "text: RankText: 1", "text: PlayerNameText: Player 1", "text: NumShots: 1", "text: PointsAdded: +10",
            "text: KillPoints: 0", "text: TotalScoreText: 10" }, lines.SkipWhile(l => !l.StartsWith("text: RankText")).Take(6));
    }

    [Fact]
    public void Normal_APlayerOffTheCourseIsOutOfBoundsNotDeadAndTheHoleWaitsForIt()
    {
        string[] lines = Lines(GameProcess.Run(SplitScreenOnHole1(false).Concat(new[]
        {
            "get GameScene.GameMode", "get DeadGround.DeathGround.activeSelf", "get DeadGround.NormalGround.activeSelf",
        }).Concat(Player1OffTheSide).Concat(new[] { "get GolfBall[1].Dead", "get GolfBall[1].Player.NumShotsThisHole" })
            .Concat(HoleInOne(0)).Concat(new[] { "show" }).ToArray()));
        int at = System.Array.IndexOf(lines, "Normal");
        // No death: the out-of-bounds rule (its first stroke not counted).
        Assert.Equal(new[] { "Normal", "False", "True", "False", "0" }, lines.Skip(at).Where(l => !l.StartsWith("GA:")).Take(5));
        Assert.Contains("GA: OOB water=False terrain=False", lines);
        // Player 1 is still to hole out: no score yet, player 0's view waits on it.
        Assert.DoesNotContain(lines, l => l.StartsWith("added to score"));
        Assert.DoesNotContain("view: EndGameView", lines);
    }
}
