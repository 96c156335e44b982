/*
 * Checks achievements, saved progress, the console and the debug menu in two ways. Some tests run
 * the game through GameProcess with command scripts and then read its output and save files.
 * Others build StateList, CourseData and achievement objects in this process and call them
 * directly. Script tests often start the game several times in one save folder, so what one start
 * saves is what the next one loads. Lines reads printed values from the end of the output, so the
 * `get` under test comes last in its script.
 */
using System;
using System.IO;
using System.Linq;
using Peltelix.Core;
using UnityEngine;
using Xunit;

/// <summary>Achievements, saved progress and the debug console, run from the start as a player runs them.</summary>
public class ProgressTests
{
    /// <summary>
    /// DoShot counts a power shot when its second argument is true and a putt when its third is;
    /// each call also counts one shot (ProgressSurvivesRestart: 3 shots, 2 putts, 1 power shot).
    /// </summary>
    static readonly string PowerShot = "call GameData.DoShot 1 true false false";
    static readonly string Putt = "call GameData.DoShot 1 false true false";
    static readonly string[] ShowAchievements = { "press Pause", "call InGameView.OnShowAchievements", "show" };
    /// <summary>
    /// Holds the DebugMenu1 axis while DebugMenu2 is pressed, then lets go; the half second gives
    /// the menu time to open.
    /// </summary>
    static readonly string[] OpenDebugMenu = { "axis DebugMenu1 1", "press DebugMenu2", "axis DebugMenu1 0", "wait 0.5" };

    static string[] Commands(params object[] parts) =>
        parts.SelectMany(p => p is string s ? new[] { s } : (string[])p).ToArray();

    /// <summary>
    /// Dropping carriage returns and trailing newlines makes the last element the last printed
    /// line; "3\n2\n1\n" gives {"3", "2", "1"}.
    /// </summary>
    static string[] Lines(string output) => output.Replace("\r", "").TrimEnd('\n').Split('\n');

    [Fact]
    public void AchievementCompletesOnItsShotsIsSavedAndListed()
    {
        string saves = GameProcess.NewSaveFolder();
        // Five power shots reach the achievement's count, so its title and description are on the
        // screen shown afterwards.
        string first = GameProcess.RunIn(saves, Commands("wait 1", Enumerable.Repeat(PowerShot, 5).ToArray(), "wait 2", "show"));

        Assert.Contains("text: Title: Power Player", first);
        Assert.Contains("text: Description: Take 5 power shots.", first);
        // Single fails the test unless exactly one game save file exists anywhere under the
        // folder.
        string save = File.ReadAllText(Directory.GetFiles(saves, "*gamesave.sav", SearchOption.AllDirectories).Single());
        Assert.Contains("ACH_PowerShots:1", save);

        // A second start in the same folder, so the achievement list comes from what the first run
        // saved.
        string after = GameProcess.RunIn(saves, Commands("wait 1", ShowAchievements));
        Assert.Contains("view: AchievementsView", after);
        Assert.Contains("text: Title: First Hole", after);
        Assert.Matches("text: ProgressText: 0 / [0-9]+", after); // the stars, still open
        Assert.Contains("text: Title: Power Player", after);
        Assert.DoesNotContain("/ 5", after); // complete, so its progress is hidden
    }

    [Fact]
    public void HoleCompletedFromTheDebugMenuCompletesTheFirstHoleAchievement()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");

        // Gameplay is the first item, Complete Hole the first in it.
        string output = GameProcess.RunIn(saves, Commands("wait 3", "call GameScene.LoadHole GC01_Hole01", "wait 5", OpenDebugMenu,
            "press Confirm", "frames 1", "press Confirm", "wait 2", "show"));

        // The two Confirm presses are a frame apart, so the second counts as a new press inside
        // the Gameplay submenu.
        Assert.Contains("scene: GC01_Hole01", output);
        Assert.Contains("text: Title: First Hole", output);
        Assert.Contains("text: Description: Win any hole.", output);
        string save = File.ReadAllText(Directory.GetFiles(saves, "*gamesave.sav", SearchOption.AllDirectories).Single());
        Assert.Contains("ACH_FirstHole:1", save);
    }

    [Fact]
    public void ProgressSurvivesRestart()
    {
        string saves = GameProcess.NewSaveFolder();
        // Stats are stored by GameData.Save and read back by the next start in the same folder.
        GameProcess.RunIn(saves, "wait 1", Putt, Putt, PowerShot, "call GameData.Save");

        string output = GameProcess.RunIn(saves, "wait 1", "get GameData.Instance.Stats.NumShots", "get GameData.Instance.Stats.NumPutts",
            "get GameData.Instance.Stats.NumPowerShots");

        // ErasedProgressIsGoneOnTheNextStart shows this line on a start that wiped the data, so
        // its absence means the stats were kept.
        Assert.DoesNotContain("Erased all game data.", output);
        // The three gets print last, in order: shots, putts, power shots.
        Assert.Equal(new[] { "3", "2", "1" }, Lines(output).TakeLast(3));
    }

    [Fact]
    public void SaveFileExportedFromOneGameImportsIntoAnother()
    {
        string from = GameProcess.NewSaveFolder();
        // Five power shots and a putt make the 6 shots expected after the import.
        string exported = GameProcess.RunIn(from, Commands("wait 1", Enumerable.Repeat(PowerShot, 5).ToArray(), Putt, "call GameData.SaveToFile"));
        Assert.Contains("saved game to " + from + "/Games/Game001.sav", exported);

        string to = GameProcess.NewSaveFolder();
        // The copy goes to the same relative path, Games/Game001.sav, where LoadFromFile finds it.
        Directory.CreateDirectory(Path.Combine(to, "Games"));
        File.Copy(Path.Combine(from, "Games", "Game001.sav"), Path.Combine(to, "Games", "Game001.sav"));
        string imported = GameProcess.RunIn(to, "wait 1", "call GameData.LoadFromFile", "get GameData.Instance.Stats.NumShots");
        Assert.Contains("loading game from", imported);
        Assert.Equal("6", Lines(imported).Last());

        // The import went into the game's own saves: it is there on the next start, the achievement flag with it.
        string restarted = GameProcess.RunIn(to, Commands("wait 1", "get GameData.Instance.Stats.NumPutts", ShowAchievements));
        // The putt count must appear as a whole line, since the achievements screen is printed
        // after it.
        Assert.Contains("\n1\n", restarted.Replace("\r", ""));
        Assert.Contains("text: Title: Power Player", restarted);
        Assert.DoesNotContain("/ 5", restarted);
    }

    [Fact]
    public void LoadFromFileWithoutAFileKeepsProgress()
    {
        // LoadFromFile is expected to find no exported file, print no loading line and leave this
        // run's putt counted.
        string output = GameProcess.Run("wait 1", Putt, "call GameData.LoadFromFile", "get GameData.Instance.Stats.NumPutts");

        Assert.DoesNotContain("loading game from", output);
        Assert.Equal("1", Lines(output).Last());
    }

    [Fact]
    public void ErasedProgressIsGoneOnTheNextStart()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", Putt, "call GameData.set_CompletedTutorial true", "call GameData.Save");
        GameProcess.RunIn(saves, "wait 1", "call PlayerData.EraseData true");

        // Five seconds lets the first scene load; with the data erased, that scene is the tutorial
        // again.
        string output = GameProcess.RunIn(saves, "wait 5", "show", "get GameData.Instance.Stats.NumPutts");

        Assert.Contains("Erased all game data.", output);
        Assert.Contains("scene: GC01_Tutorial01", output);
        Assert.Equal("0", Lines(output).Last());
    }

    [Fact]
    public void ConsoleRunsCommandsAndVariablesAndRecallsHistory()
    {
        // BackQuote opens the console, Return runs each typed line, and UpArrow recalls the newest
        // history entry.
        string output = GameProcess.Run("wait 1", "key BackQuote", "wait 0.5",
            "type print hello there", "key Return", "type console.lock", "key Return", "type nosuch", "key Return",
            "key UpArrow", "show");

        Assert.Contains(">print hello there\nhello there\n", output.Replace("\r", ""));
        Assert.Contains("console.lock is set to False", output);
        Assert.Contains("Unrecognised command or variable name: nosuch", output);
        Assert.Contains("text: TextInput: >console.lock", output); // an unknown command stays out of the history
        Assert.Contains("[Debug.Log]:", output); // the game's log reaches the console
    }

    [Fact]
    public void LockedConsoleStaysOpen()
    {
        // The second BackQuote would close an unlocked console; locked, it stays open.
        string output = GameProcess.Run("wait 1", "key BackQuote", "wait 0.5", "type console.lock true", "key Return",
            "key BackQuote", "wait 0.5", "show", "get SmartConsole.ConsoleActive");

        Assert.Contains("console.lock has been set to True", output);
        Assert.Equal("True", Lines(output).Last());
    }

    [Fact]
    public void DebugMenuItemsAct()
    {
        // After the first show, one SelectDown moves from Gameplay to Saving and Confirm turns
        // saving off.
        string output = GameProcess.Run(Commands("wait 1", OpenDebugMenu, "show", "press SelectDown", "press Confirm", "show",
            "get GameData.SavingAllowed"));

        Assert.Contains("text: MenuItemPrefab(Clone): Gameplay...", output);
        Assert.Contains("text: MenuItemPrefab(Clone): Saving <OFF>", output);
        Assert.Equal("False", Lines(output).Last());
    }

    [Fact]
    public void DebugMenuEntersSubMenusAndTogglesAStateFlag()
    {
        // State Flags is the thirteenth item; its fourth list holds the achievements' flags. A press needs a frame
        // released before the next one counts.
        string[] down = { "press SelectDown", "frames 1" };
        // Twelve downs move from the first item to the thirteenth and three more to the fourth
        // list. The last Confirm toggles the flag selected there, which sets ACH_FirstHole and
        // leaves ACH_Stars at 0.
        string output = GameProcess.Run(Commands("wait 1", OpenDebugMenu, Enumerable.Repeat(down, 12).SelectMany(d => d).ToArray(),
            "press Confirm", down, down, down, "press Confirm", "frames 1", "press Confirm", "call GameData.SaveToFile"));

        string saved = File.ReadAllText(SavedFile(output));
        Assert.Contains("ACH_FirstHole:1", saved);
        Assert.Contains("ACH_Stars:0", saved);
    }

    /// <summary>
    /// Single throws, failing the test, unless SaveToFile printed exactly one path line.
    /// </summary>
    static string SavedFile(string output) =>
        Lines(output).Single(l => l.StartsWith("saved game to ")).Substring("saved game to ".Length);

    // ---- the rules underneath, in process ----

    static StateList List(string name, bool saveable, params string[] flags)
    {
        // Built in this process, not loaded from game assets; Save and Load find stored flags by
        // this name, as the save test shows by loading into a second list with the same name.
        var list = ScriptableObject.CreateInstance<StateList>();
        list.name = name;
        list.Saveable = saveable;
        foreach (string flag in flags)
            list.States.Add(new StateFlag { Name = flag });
        return list;
    }

    [Fact]
    public void StateListSaveRestoresFlagsAndLeavesUnsavedOnes()
    {
        // The random suffix keeps this list from loading flags saved under the same name by an
        // earlier run.
        string name = "Saved" + Guid.NewGuid().ToString("N");
        StateList list = List(name, true, "A", "B");
        list.SubLists.Add(List("Sub", true, "C"));
        list.SetBool("A", true);
        list.SetBool("C", true);
        list.Save();

        // A second list with the same name and sublist reads what the first saved. Its extra flag
        // New is set before Load to show that flags missing from the save keep their value.
        StateList reloaded = List(name, true, "A", "B", "New");
        reloaded.SubLists.Add(List("Sub", true, "C"));
        reloaded.SetBool("New", true);
        reloaded.Load();
        Assert.True(reloaded.GetBool("A"));
        Assert.False(reloaded.GetBool("B"));
        Assert.True(reloaded.GetBool("C"));
        Assert.True(reloaded.GetBool("New")); // not in the save, so left as it was

        string transient = "Transient" + Guid.NewGuid().ToString("N");
        StateList notSaved = List(transient, false, "T");
        notSaved.SetBool("T", true);
        // Saving a list that is not Saveable stores nothing under its name, so a saveable list
        // with that name loads T as false.
        notSaved.Save();
        StateList fresh = List(transient, true, "T");
        fresh.Load();
        Assert.False(fresh.GetBool("T"));
    }

    [Fact]
    public void ResetTransientFlagsClearsOnlyListsThatAreNotSaved()
    {
        StateList root = List("Root", true, "Kept");
        StateList transient = List("Transient", false, "Gone");
        StateList underTransient = List("UnderTransient", true, "AlsoGone");
        StateList saved = List("Saved", true, "AlsoKept");
        transient.SubLists.Add(underTransient);
        root.SubLists.Add(transient);
        root.SubLists.Add(saved);
        // SetBool on the root reaches flags at any depth, as Gone and AlsoGone show.
        foreach (string flag in new[] { "Kept", "Gone", "AlsoGone", "AlsoKept" })
            root.SetBool(flag, true);

        // Non-saveable lists are cleared together with everything under them, even a Saveable
        // sublist, while saveable lists directly under the root keep their flags.
        root.ResetTransientFlags();

        Assert.True(root.GetBool("Kept"));
        Assert.True(root.GetBool("AlsoKept"));
        Assert.False(root.GetBool("Gone"));
        Assert.False(root.GetBool("AlsoGone"));
        // Both counts cover the whole tree: 2 of its 4 flags stay set.
        Assert.Equal(2, root.CountTotalSet());
        Assert.Equal(4, root.CountTotalPossible());
    }

    [Fact]
    public void PlayerDataCourseEntriesMayOmitCompletedAndStarAndExtraHolesAreSkipped()
    {
        var course = ScriptableObject.CreateInstance<CourseData>();
        // The first hole starts completed and starred, to check that an entry which leaves those
        // fields out does not clear them.
        course.Holes = new[] { ScriptableObject.CreateInstance<HoleData>(), ScriptableObject.CreateInstance<HoleData>() };
        course.Holes[0].Completed = true;
        course.Holes[0].GotHoleStar = true;

        // Hole entries are split by "|": best score, secret found, then optionally completed and
        // star. "3,1" gives hole 0 a score of 3 with the secret found and keeps its true flags;
        // "4,0,1,1" fills hole 1; "7,0,0,0" has no hole to go to and is skipped.
        PlayerData.ParseCourse(course, "score:36;time:410;holes:3,1|4,0,1,1|7,0,0,0");

        Assert.Equal(36, course.BestScore);
        Assert.Equal(410, course.BestTime);
        Assert.Equal(3, course.Holes[0].BestScore);
        Assert.True(course.Holes[0].SecretFound);
        Assert.True(course.Holes[0].Completed);
        Assert.True(course.Holes[0].GotHoleStar);
        Assert.Equal(4, course.Holes[1].BestScore);
        Assert.False(course.Holes[1].SecretFound);
        Assert.True(course.Holes[1].Completed);
        Assert.True(course.Holes[1].GotHoleStar);
    }

    static T Achievement<T>(StateList completion) where T : Achievement
    {
        var achievement = ScriptableObject.CreateInstance<T>();
        // Each achievement built here records its completion in a flag named Done in the given
        // list.
        achievement.CompletionFlag = new StateFlagRef { Name = "Done", List = completion };
        return achievement;
    }

    [Fact]
    public void StateListAchievementCompletesAtItsCountAndAnnouncesOnce()
    {
        StateList completion = List("Completion", false, "Done");
        StateList flags = List("Flags", false, "A", "B", "C");
        var achievement = Achievement<AchievementCompleteStateList>(completion);
        achievement.List = flags;
        achievement.UseCountFromList = false;
        // With UseCountFromList off, completion needs Count set flags, here 2 of the list's 3.
        achievement.Count = 2;
        int announced = 0;
        Action<Achievement> onComplete = a => announced++;
        // global:: is needed because this class's Achievement helper method hides the type name.
        // OnComplete is static, so the handler is removed in finally to keep it from counting in
        // later tests.
        global::Achievement.OnComplete += onComplete;
        try
        {
            achievement.Register();
            flags.SetBool("A", true);
            Assert.False(achievement.Completed);
            flags.SetBool("B", true);
            flags.SetBool("C", true);
            // Setting C and clearing A after completion neither announces it again nor undoes it.
            flags.SetBool("A", false);
        }
        finally
        {
            global::Achievement.OnComplete -= onComplete;
        }
        Assert.True(achievement.Completed);
        Assert.True(completion.GetBool("Done"));
        Assert.Equal(1, announced);
    }

    [Fact]
    public void ManyFlagsAchievementNeedsEveryFlagAndRegisterRestoresCompletion()
    {
        StateList flags = List("Flags", false, "A", "B", "C");
        var achievement = Achievement<AchievementCompleteManyStateFlags>(List("Completion", false, "Done"));
        achievement.Flags = new[] { "A", "B", "C" }.Select(n => new StateFlagRef { Name = n, List = flags }).ToList();
        // Set to 1 only to show that Register replaces it with the flag count, 3.
        achievement.Count = 1;
        achievement.Register();

        Assert.Equal(3, achievement.Count);
        flags.SetBool("A", true);
        flags.SetBool("C", true);
        Assert.False(achievement.Completed);
        Assert.Equal(2, achievement.GetProgress());
        flags.SetBool("B", true);
        Assert.True(achievement.Completed);

        StateList done = List("Completion", false, "Done");
        // Done is set before Register while the achievement's own flag stays unset, so Completed
        // can come only from the stored completion flag.
        done.SetBool("Done", true);
        var restored = Achievement<AchievementCompleteStateFlag>(done);
        restored.Flag = new StateFlagRef { Name = "Unset", List = flags };
        restored.Register();
        Assert.True(restored.Completed);
    }

    /// <summary>
    /// Hole 7's straight shot passes its cheat's two triggers in order (z 3, then 6) and stops past its trigger object (z 8.5):
    /// the cheat asks to toggle the UI (set when confirmed), the trigger object sets and saves its flag.
    /// </summary>
    [Fact]
    public void CheatSequenceAndTriggerObjectActOnTheBallPassingThem()
    {
        string saves = GameProcess.NewSaveFolder();
        GameProcess.RunIn(saves, "wait 1", "call GameData.set_CompletedTutorial true");
        string output = GameProcess.RunIn(saves, "wait 3", "call GameUI.LoadSceneWithFade GC01_Hole07", "wait 5",
            "press Shoot", "axis AimVert -0.5", "wait 1", "press Shoot", "axis AimVert 0", "wait 3",
            "get GameData.ToggleUIModeActivated", "get PopupUI.Text.text", "call PopupUI.OnConfirm", "get GameData.ToggleUIModeActivated");
        Assert.Equal(new[] { "False", "Hide the UI with this key?", "True" }, Lines(output).TakeLast(3));
        // The trigger object stored its flag in this save during the run.
        string save = File.ReadAllText(Directory.GetFiles(saves, "*gamesave.sav", SearchOption.AllDirectories)[0]);
        Assert.Contains("GC01_Hole07_Trigger:1", save);
    }
}
