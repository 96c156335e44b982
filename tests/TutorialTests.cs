using Xunit;

public class TutorialTests
{
    const string Card = "get GameUI.TutorialUI.TempText";
    const string Welcome = "Welcome to the course! This short tutorial shows you how to play.";
    const string Look = "Look around with the mouse or the arrow keys.";
    const string LookAtFlag = "Now look at the flag and hold your view on it.";

    static string[] Lines(string output) => output.Replace("\r", "").TrimEnd('\n').Split('\n');

    [Fact]
    public void FirstCardWaitsForContinueThenEachLookStepCompletesOnItsInput()
    {
        string output = GameProcess.Run(
            "wait 4", "show", "wait 3", Card,
            "press UISubmit", "wait 1.5", "show",
            "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 1.5", "show",
            "axis LookHoriz -1", "wait 0.5", "axis LookHoriz 0", "wait 3", Card);

        string[] shows = output.Split("scene: ");
        Assert.Contains("text: TMPText: " + Welcome, shows[1]);
        Assert.Contains("text: TMPText: " + Look, shows[2]);
        Assert.Contains("text: TMPText: " + LookAtFlag, shows[3]);
        Assert.Contains(Welcome, Lines(shows[1])[^1]); // still up after 3 more seconds without Continue
        Assert.Equal("Move the camera with W A S D.", Lines(output)[^1]);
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
        Assert.Equal("Move the camera with W A S D.", lines[^1]);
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
            "wait 4", "call InGameView.OnBackToCourseMenu", "show", "call PopupUI.OnCancel", "wait 1", "get GameData.CompletedTutorial",
            "call InGameView.OnBackToCourseMenu", "call PopupUI.OnConfirm", "wait 5", "show", "get GameData.CompletedTutorial");

        Assert.Contains("text: Text: Quit the tutorial?", output);
        string[] lines = Lines(output);
        Assert.Contains("False", lines); // "No" keeps the tutorial going
        Assert.Contains("scene: DEV_AdventureMap", lines);
        Assert.Equal("True", lines[^1]);

        string restart = GameProcess.RunIn(saves, "wait 5", "show");
        Assert.Contains("scene: DEV_AdventureMap", restart);
        Assert.DoesNotContain("GC01_Tutorial01", restart);
    }

    [Fact]
    public void CameraAndShotStepsCompleteOnTheirInput()
    {
        string output = GameProcess.Run(
            "wait 4", "press UISubmit", "wait 1.5",
            "axis LookHoriz 1", "wait 0.5", "axis LookHoriz 0", "wait 1.5",
            "axis LookHoriz -1", "wait 0.5", "axis LookHoriz 0", "wait 3", Card,
            "axis AimVert 1", "wait 1", "axis AimVert 0", "wait 2", Card,
            "press ReturnToBall", "wait 2", Card,
            "axis Zoom 1", "wait 1", "axis Zoom 0", "wait 2", Card,
            "press Shoot", "wait 0.5", Card,
            "press Cancel", "wait 2", Card);

        string[] lines = Lines(output);
        Assert.Equal(new[]
        {
            "Move the camera with W A S D.", "Press R to bring the camera back to the ball.",
            "Zoom in and out with the mouse wheel or + and -.", "Press Space to start aiming your shot.",
            "Press Backspace to stop aiming.", "Aim again and shoot the ball into the target.",
        }, lines[^6..]);
    }
}
