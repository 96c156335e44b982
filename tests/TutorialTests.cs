using Xunit;

public class TutorialTests
{
    const string Card = "get GameUI.TutorialUI.TempText";
    const string Welcome = "Welcome to the course! This short tutorial shows you how to play.";
    const string Look = "Look around with the mouse or [Look Up] [Look Left] [Look Down] [Look Right].";
    const string LookAtFlag = "Now look at the flag and hold your view on it.";

    static string[] Lines(string output) => output.Replace("\r", "").TrimEnd('\n').Split('\n');

    [Fact]
    public void FirstCardWaitsForContinueThenEachCameraStepCompletesOnItsInput()
    {
        // Shoot remapped to K in the options (pause menu), then the tutorial again: its cards show the bound key.
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(OptionsTests.OpenRemapping,
            new[] { "press UISubmit", "wait 0.5", "key K", "frames 3" })));
        string output = GameProcess.RunIn(saves,
            "wait 4", "show", "wait 3", Card,
            "press UISubmit", "wait 1.5", "show",
            "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 1.5", "show",
            "axis LookHoriz -1", "wait 0.5", "axis LookHoriz 0", "wait 3", Card,
            "axis AimVert 1", "wait 1", "axis AimVert 0", "wait 2", Card,
            "press ReturnToBall", "wait 2", Card,
            "axis Zoom 1", "wait 1", "axis Zoom 0", "wait 2", Card, "get ActionGlyphIcon.Text.text",
            "press Shoot", "wait 0.5", Card,
            "press Cancel", "wait 2", Card);

        string[] shows = output.Split("scene: ");
        Assert.Contains("text: TMPText: " + Welcome, shows[1]);
        Assert.Contains("text: TMPText: Look around with the mouse or <color=#00000000>X", shows[2]); // the keys' glyphs laid over it
        Assert.Contains("text: TMPText: " + LookAtFlag, shows[3]);
        Assert.Contains(Welcome, Lines(shows[1])[^1]); // still up after 3 more seconds without Continue
        Assert.Equal(new[]
        {
            "Move the camera with [Aim Up] [Aim Left] [Aim Down] [Aim Right].", "Press [ReturnToBall] to bring the camera back to the ball.",
            "Zoom in and out with the mouse wheel or [Zoom In] and [Zoom Out].", "Press [Shoot] to start aiming your shot.", "K",
            "Press [Cancel] to stop aiming.", "Aim again and shoot the ball into the target.",
        }, Lines(output)[^7..]);
    }

    [Fact]
    public void CameraStepsWaitForEnoughMovementAndForTheViewOnTheFlag()
    {
        string output = GameProcess.Run(
            "wait 4", "press UISubmit", "wait 1.5",
            // A nudge of a few degrees is short of the 20 the look step asks for.
            "axis LookHoriz 1", "frames 3", "axis LookHoriz 0", "wait 1", Card,
            "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 1.5",
            // Looking away from the flag, however long, does not complete the flag step.
            "wait 3", Card,
            "axis LookHoriz -1", "wait 0.5", "frames 3", "axis LookHoriz 0", "wait 3", Card);

        string[] lines = Lines(output);
        Assert.Equal(Look, lines[^3]);
        Assert.Equal(LookAtFlag, lines[^2]);
        Assert.Equal("Move the camera with [Aim Up] [Aim Left] [Aim Down] [Aim Right].", lines[^1]);
    }

    [Fact]
    public void ResettingTheHoleStartsTheTutorialAgainFromItsFirstStep()
    {
        string output = GameProcess.Run(
            "wait 4", "press UISubmit", "wait 1.5", "get TutorialManager._currentEntry",
            "call InGameView.OnReset", "wait 1", "get TutorialManager._currentEntry",
            "wait 3.5", Card, "get TutorialUI.IsTutorialActive");

        string[] lines = System.Array.FindAll(Lines(output), line => !line.StartsWith("GA: "));
        Assert.Equal(new[] { "1", "0", Welcome, "True" }, lines[^4..]);
    }

    [Fact]
    public void QuittingTheTutorialSavesItAsDoneAndTheNextStartGoesToTheMap()
    {
        string saves = GameProcess.NewSaveFolder();
        string output = GameProcess.RunIn(saves,
            "wait 4", "call InGameView.OnBackToCourseMenu", "show", "get EventSystem.currentSelectedGameObject.name",
            "call PopupUI.OnCancel", "wait 1", "get GameData.CompletedTutorial",
            "call InGameView.OnBackToCourseMenu", "call PopupUI.OnConfirm", "wait 5", "show", "get GameData.CompletedTutorial");

        Assert.Contains("text: Text: Quit the tutorial?", output);
        string[] lines = Lines(output);
        Assert.Contains("CancelButton", lines); // the popup takes the focus, on its "No"
        Assert.Contains("False", lines); // "No" keeps the tutorial going
        Assert.Contains("scene: DEV_AdventureMap", lines);
        Assert.Equal("True", lines[^1]);

        string restart = GameProcess.RunIn(saves, "wait 5", "show");
        Assert.Contains("scene: DEV_AdventureMap", restart);
        Assert.DoesNotContain("GC01_Tutorial01", restart);
    }

    /// <summary>The camera steps done as a player does them, up to the first shot step (the ball still on the tee).</summary>
    static readonly string[] ToTheShotSteps =
    {
        "wait 4", "press UISubmit", "wait 1.5",
        "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 1.5",
        "axis LookHoriz -1", "wait 0.5", "axis LookHoriz 0", "wait 3",
        "axis AimVert 1", "wait 1", "axis AimVert 0", "wait 2", "press ReturnToBall", "wait 2",
        "axis Zoom 1", "wait 1", "axis Zoom 0", "wait 2", "press Shoot", "wait 0.5", "press Cancel", "wait 2",
    };

    /// <summary>Aims with the given pull, waits, shoots and waits for the ball.</summary>
    static string[] Shot(string power, string aimFor = "1", string waitAfter = "5") =>
        new[] { "press Shoot", "axis AimVert " + power, "wait " + aimFor, "press Shoot", "axis AimVert 0", "wait " + waitAfter };

    /// <summary>
    /// From the tee: onto the target halfway to the cup, a short shot holding breath, a short one with a look behind,
    /// a risky shot turned away from the hole (out of bounds, back to its launch point), then turned back, aimed a
    /// little left at the cup and putted in.
    /// </summary>
    static string[] ThroughTheTutorial()
    {
        var commands = new System.Collections.Generic.List<string>(ToTheShotSteps);
        commands.AddRange(Shot("-0.33"));
        commands.Add(Card);
        commands.AddRange(new[] { "press Shoot", "axis AimVert -0.05", "hold HoldBreath 1", Card, "press Shoot", "axis AimVert 0", "wait 5", Card });
        commands.AddRange(new[] { "press Shoot", "axis AimVert -0.05", "wait 0.3", Card, "press LookBehind", "wait 0.5", "press Shoot", "axis AimVert 0", "wait 5", Card });
        commands.AddRange(new[] { "axis LookHoriz 1", "wait 0.45", "axis LookHoriz 0", "wait 0.5" });
        commands.AddRange(new[] { "press Shoot", "axis AimVert -0.3", "axis PowerShot 1", "wait 0.5", Card, "press Shoot", "axis AimVert 0", "axis PowerShot 0", "wait 8", Card });
        commands.AddRange(new[] { "axis LookHoriz -1", "wait 0.45", "axis LookHoriz 0", "wait 0.5", "press Shoot", "wait 0.3", "get TutorialManager._currentEntry" });
        commands.AddRange(new[] { "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0", "axis AimVert -0.25", "wait 4.2", "press Shoot", "axis AimVert 0", "wait 6" });
        return commands.ToArray();
    }

    [Fact]
    public void ShotStepsCompleteOnTheirGoalsAndWinningTheHoleSavesTheTutorialAsDone()
    {
        string saves = GameProcess.NewSaveFolder();
        var commands = new System.Collections.Generic.List<string>(ThroughTheTutorial());
        commands.AddRange(new[] { "get GameData.CompletedTutorial", "show", "call PopupUI.OnConfirm", "wait 5", "show" });
        string output = GameProcess.RunIn(saves, commands.ToArray());

        string[] lines = System.Array.FindAll(Lines(output), line => !line.StartsWith("GA: ") && !line.StartsWith("&") && !line.StartsWith("RESTORED") && line != "finishing load");
        int first = System.Array.IndexOf(lines, "Press [Shoot] to aim.");
        Assert.Equal(new[]
        {
            "Press [Shoot] to aim.", // the target reached, the hold breath step asks for an aim
            "Hold [HoldBreath] to hold your breath and steady your aim, then shoot.", "Press [Shoot] to aim.",
            "Press [LookBehind] to look behind you, then shoot.", "Hold [PowerShot] while aiming for a risky shot.",
            "Now shoot!", "Near the hole, aim gently for a putt.",
            "13", "True", // the putt step done on aiming; the cup won
        }, lines[first..(first + 9)]);
        Assert.Contains("text: Text: Tutorial complete! Continue to the course?", output);
        Assert.Contains("text: TMPText: Putt the ball into the hole!", output);
        Assert.StartsWith("DEV_AdventureMap", output.Split("scene: ")[^1]); // Continue loads the map

        Assert.Contains("scene: DEV_AdventureMap", GameProcess.RunIn(saves, "wait 5", "show"));
    }

    [Fact]
    public void ShotStepsWaitForTheirGoal()
    {
        var commands = new System.Collections.Generic.List<string>(ToTheShotSteps);
        commands.AddRange(Shot("-0.05")); // short of the target's 4 units
        commands.AddRange(new[] { "get TutorialManager._currentEntry", "get GolfBall.transform.position" });
        commands.AddRange(Shot("-0.25"));
        commands.Add("get TutorialManager._currentEntry");
        // The hold breath step's shot without holding breath: "try again", and the ball back where it was shot from.
        commands.AddRange(new[] { "get GolfBall.transform.position", "press Shoot", "axis AimVert -0.05", "wait 1", "press Shoot", "axis AimVert 0", "wait 2", Card, "wait 2",
            "get GolfBall.transform.position", "get TutorialManager._currentEntry" });
        string[] lines = System.Array.FindAll(Lines(GameProcess.Run(commands.ToArray())), line => !line.StartsWith("GA: "));

        Assert.Equal("8", lines[^7]); // still on the target step
        Assert.Equal("9", lines[^5]);
        Assert.Equal("Not quite. Try again!", lines[^3]);
        Assert.Equal(lines[^4], lines[^2]); // back at its launch point
        Assert.Equal("9", lines[^1]);
    }

    [Fact]
    public void AHoleShowsItsTitleOnTheGroundThenFadesItWithoutATutorialCard()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        string[] lines = Lines(GameProcess.RunIn(saves, "wait 3", "call GameUI.LoadSceneWithFade GC01_Hole01", "wait 2",
            "get ProjectedText.MainText.text", "get ProjectedText.Tutorial", "get TutorialHandler.Tutorial",
            "get ProjectedText.Projector.PropertiesUpdated", "wait 2", "get ProjectedText.Projector.PropertiesUpdated",
            "wait 4", "get ProjectedText", "get GameUI.TutorialUI.gameObject.activeSelf"));
        int at = System.Array.IndexOf(lines, "Hole 1");
        Assert.Equal(new[] { "Hole 1", "null", "null" }, lines[at..(at + 3)]); // the hole's name; no card for either
        Assert.True(int.Parse(lines[at + 4]) > int.Parse(lines[at + 3])); // fading
        Assert.Equal(new[] { "null", "False" }, lines[^2..]); // gone after its fade; no card shown
    }
}
