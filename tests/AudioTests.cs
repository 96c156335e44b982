using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class AudioTests
{
    /// <summary>One call the game made to Master Audio, as the stand-in's History prints it.</summary>
    record Call(string Kind, string Group, float Volume, float Time);

    static readonly string[] GenericTracks = { "MUS_Meadows", "MUS_BreezeIntro" };

    /// <summary>The calls in the last History printed in the output.</summary>
    static List<Call> History(string output)
    {
        string line = output.Replace("\r", "").Split('\n').Last(l => l.StartsWith("[") && l.Contains(") @"));
        return Regex.Matches(line, @"(\w+)\(([^,]*), ([^)]*)\) @([^,\]]+)")
            .Select(m => new Call(m.Groups[1].Value, m.Groups[2].Value,
                float.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[4].Value, CultureInfo.InvariantCulture)))
            .ToList();
    }

    static int IndexOf(List<Call> calls, string kind, string group, int from = 0) =>
        calls.FindIndex(from, c => c.Kind == kind && c.Group == group);

    [Fact]
    public void BootSetsVolumesStartsMusicAndHoleAmbienceAndLeavingTheHoleFadesIt()
    {
        string output = GameProcess.Run("wait 3", "call GameUI.LoadSceneWithFade DEV_AdventureMap LevelName", "wait 3",
            "show", "get MasterAudio.History");
        List<Call> calls = History(output);

        Assert.Contains("scene: DEV_AdventureMap", output);
        // Boot: the buses get the volumes from the settings, then a generic track starts.
        Assert.Equal(new[] { "MUS", "AMB", "SFX", "UI", "3D" }, calls.Take(5).Select(c => c.Group));
        Assert.Equal(0.13f, calls[0].Volume, 3);
        int music = calls.FindIndex(c => c.Kind == "PlaySound" && c.Group.StartsWith("MUS_"));
        Assert.Contains(calls[music].Group, GenericTracks);
        // The tutorial hole's ambience starts with the hole; both of its channels start at once.
        // The first channel picks birds or crickets at random (by weight).
        int birds = calls.FindIndex(c => c.Kind == "PlaySound" && (c.Group == "AMB_Birds" || c.Group == "AMB_Crickets"));
        int wind = IndexOf(calls, "PlaySound", "AMB_Wind");
        Assert.True(birds > music && wind > music);
        Assert.InRange(calls[birds].Time, 0.3f, 1f);
        // Leaving for the map: the loading card slides on, the hole's ambience fades and no more plays on the map.
        int slide = IndexOf(calls, "PlaySoundAndForget", "UI_ScreenSlideOn");
        int fadeBirds = IndexOf(calls, "FadeOutAllOfSound", calls[birds].Group, slide);
        int fadeWind = IndexOf(calls, "FadeOutAllOfSound", "AMB_Wind", slide);
        Assert.True(slide > birds && fadeBirds > slide && fadeWind > slide);
        Assert.DoesNotContain(calls.Skip(fadeBirds), c => c.Group.StartsWith("AMB_") && c.Kind == "PlaySound");
        Assert.DoesNotContain(calls, c => c.Group == "MUS_Ending");
    }

    [Fact]
    public void MusicKeepsPlayingForASharedCategoryAndFadesToATrackOfANewOne()
    {
        // At 0.8 s the first track (1 s long on the stand-in) still plays in the tutorial hole.
        string output = GameProcess.Run("frames 48", "get MasterAudio.History.Count",
            "call GameScene.StartMusicForCategory Generic", "call GameScene.StartMusicForCategory EndGame",
            "get MasterAudio.History");
        int before = int.Parse(output.Replace("\r", "").Split('\n').First(l => Regex.IsMatch(l, @"^\d+$")));
        List<Call> calls = History(output);
        string playing = calls.Take(before).Last(c => c.Kind == "PlaySound" && c.Group.StartsWith("MUS_")).Group;
        List<Call> after = calls.Skip(before).Where(c => c.Kind != "SetBusVolumeByName").ToList();

        Assert.Contains(playing, GenericTracks);
        Assert.Equal(new[] { "FadeOutAllOfSound " + playing, "PlaySound MUS_Ending" }, after.Select(c => c.Kind + " " + c.Group));
    }

    [Fact]
    public void OverFiveMinutesMusicNeverRepeatsAndAmbiencePicksEntriesByWeight()
    {
        // Seeded after the boot: the tutorial's grass seeds the shared random numbers with its own scatter seed as it grows.
        string output = GameProcess.Run("wait 1", "call UnityEngine.Random.InitState 1", "wait 299", "get MasterAudio.History");
        List<Call> calls = History(output);

        // After the boot, each track follows the last one's end after the 20 s gap, never the same one twice running;
        // the intro is followed by its loop at once.
        List<Call> tracks = calls.Where(c => c.Kind == "PlaySound" && c.Group.StartsWith("MUS_") && c.Time > 2f).ToList();
        List<Call> picks = tracks.Where(c => c.Group != "MUS_BreezeLoop").ToList();
        Assert.True(picks.Count >= 8);
        Assert.All(picks, c => Assert.Contains(c.Group, GenericTracks));
        for (int i = 1; i < picks.Count; i++)
            Assert.NotEqual(picks[i - 1].Group, picks[i].Group);
        for (int i = 0; i < tracks.Count - 1; i++)
        {
            float gap = tracks[i + 1].Time - tracks[i].Time;
            if (tracks[i].Group == "MUS_BreezeIntro")
                Assert.Equal(("MUS_BreezeLoop", 1f), (tracks[i + 1].Group, (float)System.Math.Round(gap, 1)));
            else
                Assert.InRange(gap, 21f, 21.1f);
        }

        // Birds and crickets share channel 0, weighted 3 to 1; the wind has channel 1 to itself.
        int birds = calls.Count(c => c.Kind == "PlaySound" && c.Group == "AMB_Birds");
        int crickets = calls.Count(c => c.Kind == "PlaySound" && c.Group == "AMB_Crickets");
        int wind = calls.Count(c => c.Kind == "PlaySound" && c.Group == "AMB_Wind");
        Assert.InRange(crickets, 5, birds / 2);
        Assert.True(wind > birds + crickets);
    }

    [Fact]
    public void VolumesSetInOptionsAreAppliedToTheBusesAndAgainAfterARestart()
    {
        string saves = GameProcess.NewSaveFolder();
        string first = GameProcess.RunIn(saves, "wait 1", "get MasterAudio.History.Count",
            "call GameData.set_MusicVolume 0.5", "call GameData.set_SoundsVolume 0.25", "call GameScene.SetMusicVolumeOverride 0.5",
            "get MasterAudio.History");
        int before = int.Parse(first.Replace("\r", "").Split('\n').First(l => Regex.IsMatch(l, @"^\d+$")));
        List<Call> set = History(first).Skip(before).ToList();

        // Music is capped at 0.3 of the bus; one sounds volume drives the other four buses; the override scales music.
        Assert.Equal(new[] { "MUS", "AMB", "SFX", "UI", "3D", "MUS", "AMB", "SFX", "UI", "3D", "MUS" }, set.Select(c => c.Group));
        Assert.Equal(new[] { 0.15f, 0.25f, 0.25f, 0.25f, 0.25f, 0.075f },
            new[] { set[0].Volume, set[6].Volume, set[7].Volume, set[8].Volume, set[9].Volume, set[10].Volume });

        List<Call> boot = History(GameProcess.RunIn(saves, "frames 1", "get MasterAudio.History"));
        Assert.Equal(new[] { 0.15f, 0.25f, 0.25f, 0.25f, 0.25f }, boot.Take(5).Select(c => c.Volume));
    }
}
