using System.Linq;
using Xunit;

public class OverworldTests
{
    // The map's debug completion of the node the ball stands on, then time for its reveal to play.
    static readonly string[] CompleteNode = { "call OverworldPlayer.CompleteCurrentNode true", "wait 4" };

    /// <summary>The stick pushed along one axis for a moment, then time for the ball to roll to the next stop.</summary>
    static string[] Push(string axis, int value, string player = "") =>
        new[] { $"axis {axis} {value} {player}", "wait 0.2", $"axis {axis} 0 {player}", "wait 2" };

    /// <summary>A save folder whose game has done the tutorial, so the start goes to the map.</summary>
    static string SavesOnMap()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static string[] Lines(string output) => output.Replace("\r", "").Split('\n');

    static string[] Run(string saves, params object[] commands)
    {
        string output = GameProcess.RunIn(saves, commands.SelectMany(c => c as string[] ?? new[] { (string)c }).ToArray());
        Assert.DoesNotContain("Exception", output);
        return Lines(output);
    }

    [Fact]
    public void BallMovesToUnlockedNodeAndItsHoleLoadsFromThere()
    {
        string[] output = Run(SavesOnMap(), "wait 2", "show",
            Push("MoveHoriz", 1), "get OverworldPlayer.CurrentNode.name",
            CompleteNode,
            Push("MoveHoriz", 1), "get OverworldPlayer.CurrentNode.name", "get OverworldPlayer.transform.position",
            "call OverworldUI.PlayLevel", "wait 4", "get GameScene.CurrentHole.Scene", "show");

        Assert.Contains("view: OverworldUI", output);
        Assert.Contains("text: LevelName: 1-2 Hole 1", output);
        // Hole 2's route opens only once hole 1 is complete.
        Assert.Equal(new[] { "GC01_Hole01", "GC01_Hole02", "(10.0, 0.0, 0.0)", "GC01_Hole02" },
            output.Where(line => line.StartsWith("GC01_") || line.StartsWith("(")));
        Assert.Contains("scene: GC01_Hole02", output);
        Assert.Contains("view: InGameView", output);
    }

    [Fact]
    public void RoutesOpenOnlyPastCompletedHolesAndStayOpenAfterHoleAndRestart()
    {
        string saves = SavesOnMap();
        string[] first = Run(saves, "wait 2", CompleteNode, Push("MoveHoriz", 1),
            // Hole 2 is not complete: the way on to hole 3 stays shut.
            Push("MoveVert", 1), "get OverworldPlayer.CurrentNode.name",
            // Playing hole 2 saves the map's state; leaving the hole shows the kept map again, the ball on its node.
            "call OverworldUI.PlayLevel", "wait 4", "call InGameView.OnBackToMenu false", "wait 5", "show",
            "get OverworldPlayer.CurrentNode.name", "get GameScene.CurrentHole.IsMapLevel");

        Assert.Equal(new[] { "GC01_Hole02", "GC01_Hole02", "True" },
            first.Where(line => line.StartsWith("GC01_") || line == "True" || line == "False"));
        Assert.Contains("scene: OverworldDummy", first);
        Assert.Contains("view: OverworldUI", first);

        // After a restart the ball starts on the hole last played, the route back is open and the one on is not.
        string[] second = Run(saves, "wait 2", "get OverworldPlayer.CurrentNode.name", "get GameData.Instance.CurrentLevel.Completed",
            Push("MoveVert", 1), "get OverworldPlayer.CurrentNode.name",
            Push("MoveHoriz", -1), "get OverworldPlayer.CurrentNode.name", "get OverworldPlayer.CurrentNode.Level.Completed");

        Assert.Equal(new[] { "GC01_Hole02", "False", "GC01_Hole02", "GC01_Hole01", "True" },
            second.Where(line => line.StartsWith("GC01_") || line == "True" || line == "False"));
    }

    [Fact]
    public void TeleportAndFastTravelReachOnlyUnlockedWorlds()
    {
        string saves = SavesOnMap();
        string[] output = Run(saves, "wait 2",
            // With one world unlocked the map screen offers nowhere else to go.
            "call OverworldUI.OnShowMapScreen", "wait 1", Push("UIHorizontal", 1, "-1"), "get MapScreenUI.TravelButton.gameObject.activeSelf",
            "call MapScreenUI.OnExit", "wait 1", "get OverworldPlayer.DisableMovement",
            // Hole 2 is the course's boss hole: after its reveal the camera tours the holes whose gems it unlocks.
            CompleteNode, Push("MoveHoriz", 1), CompleteNode, "wait 5", Push("MoveVert", 1), CompleteNode, Push("MoveHoriz", 1),
            "get OverworldPlayer.CurrentNode.name",
            // The warp's hole takes the ball to the other world, and the map screen's fast travel brings it back.
            "call OverworldUI.PlayLevel", "wait 4", "get OverworldPlayer.CurrentNode.name", "get GameScene.CurrentHole.IsMapLevel",
            "call OverworldUI.OnShowMapScreen", "wait 1", Push("UIHorizontal", -1, "-1"), "get MapScreenUI.TravelButton.gameObject.activeSelf",
            "call MapScreenUI.OnFastTravel", "wait 1", "get OverworldPlayer.CurrentNode.name", "get OverworldPlayer.DisableMovement");

        Assert.Equal(new[] { "False", "False", "GC01_Warp", "Adventure_Warp", "True", "True", "GC01_Hole01", "False" },
            output.Where(line => line.StartsWith("GC01_") || line.StartsWith("Adventure_") || line == "True" || line == "False"));
    }

    [Fact]
    public void PeekingFarFromTheBallRefusesPlayUntilTheCameraReturns()
    {
        string[] output = Run(SavesOnMap(), "wait 2",
            "axis PeekHoriz 1", "wait 10", "axis PeekHoriz 0", "get OverworldPlayer.CameraHolder.localPosition",
            "get OverworldUI.PlayLevelButton.gameObject.activeSelf", "call OverworldUI.PlayLevel", "wait 3", "get GameScene.CurrentHole.Scene",
            "press ReturnToBall", "wait 1.5", "get OverworldPlayer.CameraHolder.localPosition",
            "get OverworldUI.PlayLevelButton.gameObject.activeSelf");

        Assert.Equal(new[] { "(50.0, 0.0, 0.0)", "False", "DEV_AdventureMap", "(0.0, 0.0, 0.0)", "True" },
            output.Where(line => line.StartsWith("(") || line.StartsWith("DEV_") || line == "True" || line == "False"));
    }
}
