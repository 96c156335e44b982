/*
 * Starts the game host as a fresh process for each run, feeds it scripted commands and checks the
 * values its get commands print, covering quality levels, looks options and the debug menu.
 * Commands flattens mixed strings and string arrays into one command list, and Lines splits the
 * output for comparison. Where a test passes one save folder to several runs, the runs must go in
 * the order written, because each later run starts from the options and quality the earlier one
 * saved. Checks read values after a known marker line or from the end of the output, since log
 * lines come first.
 */
using System.Linq;
using Xunit;

/// <summary>The looks (quality levels, looks options, lights, sky, grass, water) and the developer tools, run from the start.</summary>
public class LooksTests
{
    /// <summary>
    /// Setters that mark the tutorial done and turn on every looks option; a setup run writes them,
    /// and they take effect for the later runs that share its save folder.
    /// </summary>
    static readonly string[] EveryLooksOptionOn =
    {
        "call GameData.set_CompletedTutorial true", "call GameData.set_UseGrass true", "call GameData.set_UseDOF true",
        "call GameData.set_UseSSAO true", "call GameData.set_MotionBlur 1", "call GameData.set_BloomAmount 1", "call GameData.set_UseHDR true",
        "call GameData.set_VignetteOn true", "call GameData.set_UsingFakeDecals true", "call GameData.set_UseFXAA true",
        "call GameData.set_UseScreenFX true",
    };

    // The objects the quality level and the looks options drive, read back in a hole.
    static readonly string[] ReadLooks =
    {
        "get QualitySettingData.CurrentQuality.QualityName", "get GolfBall.FakeShadow.gameObject.activeSelf",
        "get PlayerCamera.ArcLineShadowProjector.gameObject.activeSelf", "get PlayerCamera.ImpactCircle.enabled",
        "get PlayerCamera.AmbientOcclusion.enabled", "get PlayerCamera.CameraObj.allowHDR",
        "get PlayerCamera.PostProcessing.profile.vignette.enabled", "get GrassPointCloudRenderer.DoneInit",
    };

    /// <summary>
    /// Keeps a string as one command and spreads a string array in place; any other part fails the
    /// cast. For example, ("wait 1", EveryLooksOptionOn, one setter) gives 1 + 11 + 1 = 13
    /// commands.
    /// </summary>
    static string[] Commands(params object[] parts) =>
        parts.SelectMany(p => p is string s ? new[] { s } : (string[])p).ToArray();

    /// <summary>
    /// Trimming the trailing newlines keeps an empty last element out, so TakeLast returns the
    /// final printed values: "A\r\nB\r\n" gives ["A", "B"].
    /// </summary>
    static string[] Lines(string output) => output.Replace("\r", "").TrimEnd('\n').Split('\n');

    /// <summary>
    /// Loads a hole, then plays the aim and pull that holes out on GC01_Hole01 in HoleTests;
    /// callers drop the first three commands to shoot in a hole they have already loaded and read.
    /// </summary>
    static string[] PlayHole(string scene) => new[]
    {
        "wait 3", "call GameUI.LoadSceneWithFade " + scene, "wait 5", "press Shoot", "axis AimHoriz -0.45", "frames 10", "axis AimHoriz 0",
        "axis AimVert -0.88", "wait 1", "press Shoot", "axis AimVert 0", "wait 8",
    };

    [Fact]
    public void HolesMapAndMenuRunUnderTheHighestAndLowestQualityWithEveryLooksOptionOn()
    {
        string saves = GameProcess.NewSaveFolder();
        string setup = GameProcess.RunIn(saves, Commands("wait 1", EveryLooksOptionOn, "call GameData.set_QualityName Fantastic"));

        // Highest quality: hole 1 (its own lights and fog), then the map.
        string highest = GameProcess.RunIn(saves, Commands("wait 3", "call GameUI.LoadSceneWithFade GC01_Hole01", "wait 5", ReadLooks,
            "get MainLightSource.Instance.Light.intensity", "get RenderSettings.fogEndDistance",
            PlayHole("GC01_Hole01").Skip(3).ToArray(), "show", "call GameUI.LoadSceneWithFade DEV_AdventureMap", "wait 4",
            "call GameUI.LoadSceneWithFade GC02_Hole01", "wait 5", "get RenderSettings.skybox.name", "call GameData.set_QualityName Fastest"));
        // Starts at the quality name and takes ten values: the eight ReadLooks reads, then light
        // intensity and fog end. With UsingFakeDecals on, the impact circle (fourth) reads False.
        // The run's last command saves Fastest, which the next run starts under.
        Assert.Equal(new[] { "Fantastic", "True", "True", "False", "True", "True", "True", "True", "1.3", "250" },
            Lines(highest).SkipWhile(l => l != "Fantastic").Take(10));
        Assert.Contains("view: CompleteLevelUI", highest);
        Assert.Contains("\nHillsSkybox\n", highest.Replace("\r", "")); // the second course's last hole under that course's sky

        // Lowest quality: the water hole with its live lights and water reflection, under its sky, then the main menu.
        string lowest = GameProcess.RunIn(saves, Commands("wait 3", "call GameUI.LoadSceneWithFade GC01_Hole03", "wait 5", ReadLooks,
            "get MainLightSource.Instance.isActiveAndEnabled", "get BackLightSource.Instance.Light.isActiveAndEnabled",
            "get MirrorReflectionShared.Instance.isActiveAndEnabled", "get RenderSettings.skybox.name", PlayHole("GC01_Hole03").Skip(3).ToArray(),
            "call GameScene.LoadHole SplashScreen", "wait 4", "show"));
        // Twelve values: the eight ReadLooks reads, then the main and back lights, the water
        // reflection and the sky name. Under Fastest the ball's fake shadow and the arc shadow
        // projector are off, where Fantastic kept them on.
        Assert.Equal(new[] { "Fastest", "False", "False", "False", "True", "True", "True", "True", "True", "True", "True", "MeadowsSkybox" },
            Lines(lowest).SkipWhile(l => l != "Fastest").Take(12));
        Assert.Contains("Load hole SkySetupData result = Succeeded [scene = GC01_Hole03]", lowest);
        Assert.Contains("scene: SplashScreen", lowest);
        Assert.Contains("view: MapSelectorView", lowest); // back from a course, the menu opens on its course selector

        foreach (string output in new[] { setup, highest, lowest })
        {
            Assert.DoesNotContain("Error", output);
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void ToggleHUDFPSInTheDebugMenuShowsTheCounterThenHidesIt()
    {
        // Performance is second from the bottom of the debug menu; its first item is Toggle HUDFPS.
        string output = GameProcess.Run("wait 2", "axis DebugMenu1 1", "press DebugMenu2", "axis DebugMenu1 0", "wait 0.5",
            "press SelectUp", "frames 1", "press SelectUp", "frames 1", "press Confirm", "frames 1", "press Confirm", "frames 30",
            "get HUDFPS.enabled", "get DebugPrint.enabled", "press Confirm", "frames 30", "get HUDFPS.enabled");

        Assert.Equal(new[] { "True", "True", "False" }, Lines(output).TakeLast(3));
        Assert.DoesNotContain("Error", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void QualityPickedInTheOptionsWrapsFromHighestToLowestIsSavedByNameAndAppliedAfterARestart()
    {
        string saves = GameProcess.NewSaveFolder();
        string[] step = { "axis UIHorizontal 1", "frames 1", "axis UIHorizontal 0", "frames 2", "get OptionsUI.GraphicsQualityButton.SecondaryText.text" };
        string picked = GameProcess.RunIn(saves, new[] { "wait 3", "call InGameView.OnTogglePause", "call InGameView.ShowOptions", "frames 5",
            "get OptionsUI.GraphicsQualityButton.SecondaryText.text", "call EventSystem.SetSelectedGameObject GraphicsQualityButton" }
            .Concat(step).Concat(step).Append("get GolfBall.FakeShadow.gameObject.activeSelf").ToArray());
        // The label starts on High; one step right wraps it to Low and the next gives Medium,
        // under which the ball's fake shadow is on.
        Assert.Equal(new[] { "High", "Low", "Medium", "True" }, Lines(picked).TakeLast(4));

        string restarted = GameProcess.RunIn(saves, "wait 2", "get QualitySettingData.CurrentQuality.QualityName",
            "get GolfBall.FakeShadow.gameObject.activeSelf", "get PlayerCamera.ArcLineShadowProjector.gameObject.activeSelf");
        // After the restart, the quality loaded from the save is named Good rather than by its
        // Medium label, with the fake shadow on and the arc shadow projector off.
        Assert.Equal(new[] { "Good", "True", "False" }, Lines(restarted).TakeLast(3));
    }

    [Fact]
    public void LooksOptionsChangedDuringAHoleSwitchTheObjectsTheyDrive()
    {
        string output = GameProcess.Run("wait 3", "call GameData.set_UseGrass false", "call GameData.set_UseSSAO false",
            "call GameData.set_UseHDR false", "call GameData.set_VignetteOn false", "call GameData.set_UsingFakeDecals true", "frames 2",
            "get GrassPointCloudRenderer.gameObject.activeSelf", "get PlayerCamera.AmbientOcclusion.enabled", "get PlayerCamera.CameraObj.allowHDR",
            "get PlayerCamera.PostProcessing.profile.vignette.enabled", "get PlayerCamera.ImpactCircle.enabled",
            "call GameData.set_UseGrass true", "call GameData.set_UsingFakeDecals false", "frames 2",
            "get GrassPointCloudRenderer.gameObject.activeSelf", "get PlayerCamera.ImpactCircle.enabled");

        Assert.Contains("no active GrassPointCloudRenderer", output); // the tutorial's grass is hidden
        // Seven values are read, but only the last six are checked, which skips the first grass
        // read. They are ambient occlusion, HDR and vignette off; the impact circle off while fake
        // decals are on; then grass back on, and the circle on once fake decals are off.
        Assert.Equal(new[] { "False", "False", "False", "False", "True", "True" }, Lines(output).TakeLast(6));
    }
}
