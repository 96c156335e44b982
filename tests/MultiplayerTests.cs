using System.Linq;
using Xunit;

public class MultiplayerTests
{
    // The setup screens open from the main menu; hole 1 is picked (the course's first entry is the tutorial).
    static readonly string[] HotSeatSetup =
    {
        "wait 2", "call GameUI.SetUI MainMenu", "call MainMenuView.OnHotSeat",
    };
    static readonly string[] PickHole1 = { "call HoleSelectorWidget.OnNextHole", "call HoleSelectorWidget.OnNextHole" };

    // Player 0 has the keyboard; a pad plugged in before the lobby is taken from player 0 and joins the next slot.
    static readonly string[] SplitScreenJoinTwo =
    {
        "call ReInput.HostAttachJoystick -1", "wait 2", "call GameUI.SetUI MainMenu", "call MainMenuView.OnSplitScreen",
        "call ReInput.HostPressJoystickButton 0 A", "frames 3",
    };

    static string[] Lines(string output) => output.Split('\n').Select(l => l.Trim()).ToArray();

    /// <summary>Hole 1 in one stroke: aimed a little left, pulled back hard.</summary>
    internal static readonly string[] HoleInOne =
    {
        "press Shoot", "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0", "axis AimVert -0.88", "wait 1",
        "press Shoot", "axis AimVert 0", "wait 8",
    };

    /// <summary>Hole 1 in two strokes: short along the same line, then a little right into the cup.</summary>
    static readonly string[] TwoStrokes =
    {
        "press Shoot", "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0", "axis AimVert -0.6", "wait 1",
        "press Shoot", "axis AimVert 0", "wait 8",
        "press Shoot", "axis AimHoriz 0.3", "frames 10", "axis AimHoriz 0", "axis AimVert -0.47", "wait 1",
        "press Shoot", "axis AimVert 0", "wait 8",
    };

    static readonly string[] TwoPlayersOnHole1 = HotSeatSetup
        .Concat(new[] { "call HotSeatView.AddNewPlayerWithDefaultController" }).Concat(PickHole1)
        .Concat(new[] { "call HotSeatView.Play", "wait 4" }).ToArray();

    /// <summary>Each player's score row on the end screen: its texts from the player's name on.</summary>
    static string[] Board(string[] lines, int from) =>
        lines.Skip(from).SkipWhile(l => !l.StartsWith("text: PlayerNameText")).TakeWhile(l => !l.StartsWith("text: TooltipText")).ToArray();

    [Fact]
    public void PassAndPlay_PlayersTakeTurnsOnTheHole()
    {
        string output = GameProcess.Run(HotSeatSetup.Concat(new[]
        {
            "call HotSeatView.AddNewPlayerWithDefaultController", "call HotSeatView.AddNewPlayerWithDefaultController",
        }).Concat(PickHole1).Concat(new[]
        {
            "call HotSeatView.Play", "wait 4", "show",
            // The hole's Next button: the next player replays the hole; after the last one the round moves on.
            "call InGameView.OnNextHole", "wait 1", "show", "get GameScene.CurrentPlayer.PlayerName",
            "call InGameView.OnNextHole", "wait 1", "get GameScene.CurrentPlayer.PlayerName",
            "call InGameView.OnNextHole", "wait 4", "get GameScene.CurrentPlayerIdx", "get GameScene.CurrentHole.Scene",
        }).ToArray());
        string[] lines = Lines(output);
        Assert.DoesNotContain("error", output, System.StringComparison.OrdinalIgnoreCase);
        Assert.Contains("text: PlayerTurnText: Player 1", lines);
        Assert.Contains("text: PlayerTurnText: Player 2", lines);
        Assert.Contains("Player 2", lines);
        Assert.Contains("Player 3", lines);
        Assert.Equal("0", lines[lines.Length - 3]);
        Assert.Equal("GC01_Hole01", lines[lines.Length - 2]);
        Assert.Equal(2, lines.Count(l => l == "&&&&& Load scene GC01_Hole01")); // turns replay the hole in place
    }

    [Fact]
    public void PassAndPlay_AfterBothHaveHoledTheEndScreenShowsTheScoresAndItsNextHoleLoadsHole2()
    {
        string[] lines = Lines(GameProcess.Run(TwoPlayersOnHole1.Concat(TwoStrokes)
            .Concat(new[] { "get EndGameView.MPNextPlayerButton.gameObject.activeSelf", "call EndGameView.OnNextHole", "wait 2" })
            .Concat(HoleInOne).Concat(new[] { "show", "call EndGameView.OnNextHole", "wait 4", "get GameScene.CurrentPlayer.PlayerName", "show" })
            .ToArray()));
        int end = System.Array.IndexOf(lines, "view: EndGameView");
        Assert.Equal("True", lines[System.Array.IndexOf(lines, "added to score 2") + 1]); // the first player's screen passes the ball on
        // The end screen after the last player: both players' rows, each with their own strokes, the next hole chosen,
        // its Next Hole button.
        Assert.Equal(new[] { "text: PlayerNameText: Player 1", "text: TotalScoreText: 2", "text: Score1: 2",
            "text: PlayerNameText: Player 2", "text: TotalScoreText: 1", "text: Score1: 1" }, Board(lines, end));
        Assert.Contains("text: Text: Next Hole", lines.Skip(end));
        Assert.Contains("text: SecondaryText: Hole 2", lines.Skip(end));
        int next = System.Array.IndexOf(lines, "&&&&& Load scene GC01_Hole02");
        Assert.True(next > end);
        Assert.Equal("Player 1", lines.Skip(next).First(l => l.StartsWith("Player")));
        Assert.Contains("text: NewTitleText: Hole 2", lines.Skip(next));
        Assert.DoesNotContain(lines, l => l.Contains("Error") || l.Contains("Exception"));
    }

    [Fact]
    public void PassAndPlay_StrokesPastTheAdventureLimitStillCountOnTheHud()
    {
        // Nine short putts: the hole's stroke limit for adventure play (8) does not stop the score text outside it.
        var commands = TwoPlayersOnHole1.ToList();
        for (int i = 0; i < 9; i++)
            commands.AddRange(new[] { "press Shoot", "axis AimVert -0.05", "wait 1", "press Shoot", "axis AimVert 0", "wait 2" });
        commands.Add("get InGameView.ScoreText.text");
        string[] lines = Lines(GameProcess.Run(commands.ToArray()));
        Assert.Equal("9", lines[lines.Length - 2]);
    }

    [Fact]
    public void PassAndPlay_NeedsTwoPlayersAndStopsAtTheLimit()
    {
        var commands = HotSeatSetup.Concat(new[] { "get HotSeatView.StartButton.Button.interactable" }).ToList();
        for (int i = 0; i < 9; i++)
            commands.Add("call HotSeatView.AddNewPlayerWithDefaultController");
        commands.AddRange(new[] { "get HotSeatView.StartButton.Button.interactable", "get GameScene.NumPlayers", "show",
            "call HotSeatView.Exit", "get GameScene.NumPlayers" });
        string[] lines = Lines(GameProcess.Run(commands.ToArray()));
        int shown = System.Array.IndexOf(lines, "scene: GC01_Tutorial01");
        Assert.Equal(new[] { "False", "True", "8" }, lines.Take(shown).Where(l => l == "False" || l == "True" || l == "8"));
        Assert.Contains("text: Name: Player 8", lines);
        Assert.DoesNotContain("text: Name: Player 9", lines);
        Assert.Equal("1", lines[lines.Length - 2]);
    }

    [Fact]
    public void SplitScreen_PlayersJoinReadyAndGetAViewportEach()
    {
        string output = GameProcess.Run(SplitScreenJoinTwo.Concat(new[]
        {
            "press UISubmit 0", "press UISubmit 1", "wait 4.5", "get GameScene.NumPlayers", "show",
        }).Concat(PickHole1).Concat(new[]
        {
            "call SplitScreenView.Play", "wait 4", "show", "get GameUI.NumViewports", "get GameScene.IsSplitScreen",
        }).ToArray());
        string[] lines = Lines(output);
        Assert.DoesNotContain("error", output, System.StringComparison.OrdinalIgnoreCase);
        Assert.Contains("2", lines);
        Assert.Contains("text: LaunchTimer: Start in 0", lines);
        Assert.Equal("2", lines[lines.Length - 3]);
        Assert.Equal("True", lines[lines.Length - 2]);
        int hole = System.Array.IndexOf(lines, "scene: GC01_Hole01");
        Assert.Equal(2, lines.Skip(hole).Count(l => l == "view: Viewport"));
        Assert.Equal(2, lines.Skip(hole).Count(l => l == "view: InGameView"));
    }

    [Fact]
    public void SplitScreen_EachPlayerShootsTheirOwnBall()
    {
        // The pad's pull is built up while its stick is held up.
        string[] lines = Lines(GameProcess.Run(SplitScreenJoinTwo.Concat(new[] { "press UISubmit 0", "press UISubmit 1", "wait 4.5" })
            .Concat(PickHole1).Concat(new[]
            {
                "call SplitScreenView.Play", "wait 5",
                "press Shoot 1", "axis AimVert 1 1", "wait 3", "press Shoot 1", "axis AimVert 0 1", "wait 6",
                "get GolfBall[0].transform.position", "get GolfBall[0].Player.NumShotsThisHole",
                "get GolfBall[1].transform.position", "get GolfBall[1].Player.NumShotsThisHole", "get GolfBall[1].Player.Index",
                "press Shoot 0", "axis AimVert 1 0", "wait 1", "press Shoot 0", "axis AimVert 0 0", "wait 6",
                "get GolfBall[0].Player.NumShotsThisHole", "get GolfBall[1].Player.NumShotsThisHole",
            }).ToArray()));
        int at = System.Array.IndexOf(lines, "(0.5, 1.3, 0.5)"); // the first player's ball still on the tee
        Assert.Equal("0", lines[at + 1]);
        Assert.NotEqual("(0.5, 1.3, 0.5)", lines[at + 2]);
        Assert.Equal(new[] { "1", "1" }, lines.Skip(at + 3).Take(2));
        Assert.Equal(2, lines.Count(l => l.StartsWith("GA: DoShot")));
        Assert.Equal(new[] { "1", "1" }, lines.Skip(lines.Length - 3).Take(2));
    }

    [Fact]
    public void SplitScreen_LaunchWaitsForEveryJoinedPlayerToBeReady()
    {
        string[] lines = Lines(GameProcess.Run(SplitScreenJoinTwo.Concat(new[]
        {
            // One of two ready: no countdown.
            "press UISubmit 0", "wait 5", "get GameScene.NumPlayers", "show",
            // Both ready, then one takes it back inside the countdown: it stops and hides.
            "press UISubmit 1", "wait 2", "press UISubmit 1", "wait 3", "get GameScene.NumPlayers", "show",
        }).ToArray()));
        Assert.DoesNotContain(lines, l => l.StartsWith("text: LaunchTimer"));
        Assert.Equal(2, lines.Count(l => l == "1"));
        Assert.DoesNotContain("2", lines);
    }

    [Fact]
    public void Online_InProcessRoomOpensTheLobbyAndDisconnectLeavesIt()
    {
        string[] lines = Lines(GameProcess.Run(
            // The main menu shows first; after it, a menu scene opens the lobby of the room the game is in.
            "wait 2", "call GameScene.LoadHole SplashScreen", "wait 3",
            "call PhotonNetwork.ConnectUsingSettings", "frames 2", "call PhotonNetwork.CreateRoom Room1", "frames 2",
            "get Multiplayer.InRoom", "get Multiplayer.IsServer",
            "call GameUI.LoadSceneWithFade CourseSelector", "wait 3", "show",
            "call Multiplayer.Disconnect", "frames 2", "get Multiplayer.InRoom"));
        int inRoom = System.Array.IndexOf(lines, "True");
        Assert.Equal(new[] { "True", "True" }, lines.Skip(inRoom).Take(2));
        Assert.Contains("view: LobbyView", lines);
        Assert.Equal("False", lines[lines.Length - 2]);
    }
}
