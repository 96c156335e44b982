using System.Collections.Generic;
using Xunit;

/// <summary>Stars, gems and secrets in a hole: collected by the ball, their flags saved, their counts shown.</summary>
public class CollectTests
{
    /// <summary>Saves past the tutorial, so that the game starts on the map and a hole can be loaded.</summary>
    static string SavesAfterTutorial()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        return saves;
    }

    static List<string> LoadHole(string scene) => new List<string> { "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5" };

    /// <summary>Hole 2's straight shot: it lands and stops on the star that the hole's terrain file places (z 9.5).</summary>
    static readonly string[] ShotOverStar = { "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 3" };

    [Fact]
    public void StarTouchedByBallIsCollectedSavedAndCountedOnHud()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole02");
        commands.Add("show");
        commands.AddRange(ShotOverStar);
        commands.Add("get Star.Flag.IsSet");
        string first = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("text: StarsText: 0\n", first);
        Assert.Contains("\nTrue\n", first);

        // After a restart: the map counts it among all the stars, the hole's HUD shows it; the same shot again finds
        // no star there, and the count stays at one.
        commands = LoadHole("GC01_Hole02");
        commands.Insert(1, "show");
        commands.AddRange(new[] { "show", "get Star.Flag.IsSet" });
        commands.AddRange(ShotOverStar);
        commands.AddRange(new[] { "wait 6", "show" });
        string second = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("text: StarText: 1/", second);
        Assert.Contains("text: StarsText: 1\n", second);
        Assert.Contains("no active Star", second);
        Assert.DoesNotContain("text: StarsText: 2", second);
    }

    /// <summary>On the map: hole 1 and hole 2 (the course's boss hole) completed, time for the boss reveal's tour, then up to hole 3.</summary>
    static readonly string[] BossHoleCompletedOnMap = {
        "wait 2", "call OverworldPlayer.CompleteCurrentNode true", "wait 4",
        "axis MoveHoriz 1", "wait 0.2", "axis MoveHoriz 0", "wait 2",
        "call OverworldPlayer.CompleteCurrentNode true", "wait 9",
        "axis MoveVert 1", "wait 0.2", "axis MoveVert 0", "wait 2" };

    /// <summary>Hole 3's shot that ends on its gem (x 1.5, z 11.5).</summary>
    static readonly string[] ShotOverGem = GameProcess.Shot("0.15", 5, "-0.6", "wait 3");

    [Fact]
    public void GemShowsAfterItsBossHoleAndIsCollectedSavedAndCounted()
    {
        string saves = SavesAfterTutorial();
        // Before hole 2 is complete hole 3 has no gem to collect.
        var commands = LoadHole("GC01_Hole03");
        commands.Add("get SpecialCollectible.Flag.Name");
        string locked = GameProcess.RunIn(saves, commands.ToArray());
        Assert.Contains("no active SpecialCollectible", locked);

        // Completing the boss hole on the map shows the gem on hole 3's node; played from there, the ball collects it.
        commands = new List<string>(BossHoleCompletedOnMap) { "get OverworldPlayer.CurrentNode.Collectible", "call OverworldUI.PlayLevel", "wait 4" };
        commands.AddRange(ShotOverGem);
        commands.Add("show");
        string played = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("CollectiblePrefab(Clone) (SpecialCollectible)", played);
        Assert.Contains("view: GemFoundUI", played);
        Assert.Contains("text: CollectiblesText: 1\n", played);

        // After a restart the map counts it and the node shows no gem any more.
        string after = GameProcess.RunIn(saves, "wait 2", "get OverworldPlayer.CurrentNode.name", "get OverworldPlayer.CurrentNode.Collectible", "show").Replace("\r", "");
        Assert.Contains("GC01_Hole03\nnull\n", after);
        Assert.Contains("text: CollectibleCountText: 1/1", after);
    }

    /// <summary>Hole 3's shot to its right that rolls through both jars (at z 8.3 and 9.3).</summary>
    static readonly string[] ShotThroughJars = GameProcess.Shot("0.45", 10, "-0.5", "wait 2");

    [Fact]
    public void JarsSmashedByOneShotGiveTheirStarAndAchievementAndOnlyThePlainJarComesBack()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole03");
        commands.AddRange(ShotThroughJars);
        commands.AddRange(new[] { "get Star.name", "show", "call InGameView.ResetHole", "wait 2", "get SmashObject.name", "get SmashObject.Renderer.enabled" });
        string output = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        // The star jar spawns its star; two jars in one shot complete the achievement.
        Assert.Contains("Star(Clone)\n", output);
        Assert.Contains("text: Title: Jar Smasher", output);
        // The hole's reset brings back the plain jar only: the star jar is gone for good.
        Assert.Contains("Jar(Clone)\nTrue\n", output);
        Assert.DoesNotContain("StarJar(Clone)", output);

        string save = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(saves, "*gamesave.sav", System.IO.SearchOption.AllDirectories)[0]);
        Assert.Contains("GC01_Hole03_Jar:1", save);
        Assert.Contains("ACH_SmashJars:1", save);
        commands = LoadHole("GC01_Hole03");
        commands.AddRange(new[] { "get SmashObject.name", "show" });
        string after = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("\nJar(Clone)\n", after);
        Assert.Contains("text: StarsText: 1\n", after); // the star jar's flag is the hole's star
        Assert.DoesNotContain("StarJar(Clone)", after);
    }

    /// <summary>Hole 5's straight shot, through the star tree that its terrain file puts on a block (x 0.9, z 5.5).</summary>
    static readonly string[] ShotThroughTree = { "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 1" };

    [Fact]
    public void StarTreeHitByBallSpawnsItsStarOnce()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole05");
        commands.AddRange(ShotThroughTree);
        commands.AddRange(new[] { "get Star.name", "get TerrainProp.MainMesh.transform.rotation" });
        string first = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("GA: ClippedTree\n", first);
        Assert.Contains("\nStar(Clone)\n", first);
        Assert.DoesNotContain("(0.0, 0.0, 0.0, 0.0)", first); // its idle shake (it cannot wobble) ends on its rest pose

        // After a restart the tree's star is the hole's, counted; the tree still stands but gives no second star.
        commands = LoadHole("GC01_Hole05");
        commands.Add("show");
        commands.AddRange(ShotThroughTree);
        commands.Add("get Star.name");
        string second = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("text: StarsText: 1\n", second);
        Assert.Contains("GA: ClippedTree\n", second);
        Assert.Contains("no active Star", second);
    }

    /// <summary>Hole 3's shot through the shaky tree group's two trees (z 4.5 and 6.5), ending where the secret hole lies (z 13.4).</summary>
    static readonly string[] ShotIntoSecretHole = { "press Shoot", "axis AimVert -0.6", "wait 1", "press Shoot", "axis AimVert 0", "wait 1", "show", "wait 4" };

    [Fact]
    public void ShakyTreesHitRevealTheSecretHoleWhoseNoteOpensAndContinueGoesBackToTheMap()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole03");
        commands.Add("get GolfHole[1].name"); // the secret hole stands hidden
        commands.AddRange(ShotIntoSecretHole);
        commands.AddRange(new[] { "show", "call SecretNoteUI.OnContinue", "wait 4", "show" });
        string output = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("no active GolfHole", output);
        Assert.Contains("GA: ClippedTree\nGA: ClippedTree\n", output);
        int found = output.IndexOf("view: SecretFoundUI"); // both trees hit: the secret's found popup, before the hole is entered
        Assert.True(found >= 0 && found < output.IndexOf("added to score"));
        int note = output.IndexOf("view: SecretNoteUI");
        Assert.DoesNotContain("view: SecretFoundUI", output.Substring(note)); // the popup's clip has closed it
        Assert.Contains("text: MainTitleText: Secret hole 1\n", output);
        Assert.Contains("text: FlippedTitleText: A hidden path\n", output);
        Assert.Contains("scene: OverworldDummy", output.Substring(note)); // the note's Continue goes back to the map
        string save = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(saves, "*gamesave.sav", System.IO.SearchOption.AllDirectories)[0]);
        Assert.Contains("GC01_Hole03_Secret:1", save);
    }

    [Fact]
    public void OneShakyTreeHitLeavesTheSecretHoleHidden()
    {
        var commands = LoadHole("GC01_Hole03");
        commands.AddRange(GameProcess.Shot("0.35", 5, "-0.6", "wait 5", "get GolfBall.transform.position", "get GolfHole[1].name", "show"));
        string output = GameProcess.RunIn(SavesAfterTutorial(), commands.ToArray()).Replace("\r", "");
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, "GA: ClippedTree"));
        Assert.Contains("(2.5, 1.3, 13.4)\nerror: get GolfHole[1].name: InvalidOperationException: no active GolfHole", output); // at rest beside its spot
        Assert.DoesNotContain("view: SecretFoundUI", output);
        Assert.DoesNotContain("view: SecretNoteUI", output);
    }

    /// <summary>Hole 8's shot to its left, through the trigger that activates its level loader (x -2.5, z 8).</summary>
    [Fact]
    public void LevelLoaderMetByTheBallSavesItsSecretShowsThePopupAndItsNoteGoesBackToTheMap()
    {
        string saves = SavesAfterTutorial();
        var commands = LoadHole("GC01_Hole08");
        commands.Add("get LevelLoader.name");
        commands.AddRange(GameProcess.Shot("-0.5", 35, "-0.45", "wait 2", "show", "wait 3", "show", "call SecretNoteUI.OnContinue", "wait 4", "show"));
        string output = GameProcess.RunIn(saves, commands.ToArray()).Replace("\r", "");
        Assert.Contains("no active LevelLoader", output); // waits hidden for its trigger
        int note = output.IndexOf("view: SecretNoteUI");
        Assert.True(output.IndexOf("view: SecretFoundUI") is int found && found >= 0 && found < note);
        Assert.DoesNotContain("view: SecretFoundUI", output.Substring(note)); // closed by its clip, then the hole is won with the secret
        Assert.Contains("text: FlippedTitleText: Off the fairway\n", output);
        Assert.Contains("scene: OverworldDummy", output.Substring(note));
        string save = System.IO.File.ReadAllText(System.IO.Directory.GetFiles(saves, "*gamesave.sav", System.IO.SearchOption.AllDirectories)[0]);
        Assert.Contains("GC01_Hole08_Secret:1", save);
    }
}
