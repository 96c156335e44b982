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
            "wait 2", "call PhotonNetwork.ConnectUsingSettings", "frames 2", "call PhotonNetwork.CreateRoom Room1", "frames 2",
            "get Multiplayer.InRoom", "get Multiplayer.IsServer", "get PhotonNetwork.CurrentRoom.PlayerCount",
            // Back at a menu scene the game opens the lobby of the room it is in.
            "call GameUI.LoadSceneWithFade CourseSelector", "wait 3", "show",
            "call Multiplayer.Disconnect", "frames 2", "get Multiplayer.InRoom", "get PhotonNetwork.InProcessRooms"));
        int inRoom = System.Array.IndexOf(lines, "True");
        Assert.Equal(new[] { "True", "True", "1" }, lines.Skip(inRoom).Take(3));
        Assert.Contains("view: LobbyView", lines);
        Assert.Equal("False", lines[lines.Length - 3]);
        Assert.Equal("[]", lines[lines.Length - 2]);
    }
}
