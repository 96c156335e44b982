/*
 * Scripts the game through GameProcess to check the options screen: values changed in its menus
 * reach both GameData and the player, are written to a settings file, come back in a later run,
 * and can be reset. Each test starts from OpenOptions or OpenRemapping, appends its own steps with
 * Then, and compares the last printed values using Tail. Tests that check what survives a restart
 * reuse one NewSaveFolder path across several RunIn calls, so each run reads what the one before
 * it saved.
 */
using System.IO;
using System.Linq;
using Xunit;

public class OptionsTests
{
    // The pause menu's Options button: the options screen opens over the hole.
    static readonly string[] OpenOptions = { "wait 3", "call InGameView.OnTogglePause", "call InGameView.ShowOptions", "frames 5" };
    // Its Controls page holds the key remapping list (Shoot is its first row).
    internal static readonly string[] OpenRemapping = OpenOptions.Concat(new[] { "call OptionsUI.SelectPageIndex 7", "frames 3" }).ToArray();

    /// <summary>
    /// Builds a new array from the prefix and the extra commands, so the shared static prefixes are
    /// never changed.
    /// </summary>
    static string[] Then(string[] first, params string[] commands) => first.Concat(commands).ToArray();
    /// <summary>
    /// Removes carriage returns before splitting, so expected strings joined with plain \n match
    /// either line ending.
    /// </summary>
    static string[] Lines(string output) => output.Replace("\r", "").Split('\n');
    /// <summary>
    /// Drops the last element, which is empty when the output ends in a newline, then keeps the
    /// count lines before it in their order. For example, "a\nb\nc\n" splits to a, b, c and an
    /// empty entry, and a count of 2 gives "b\nc".
    /// </summary>
    static string Tail(string output, int count) => string.Join("\n", Lines(output).Reverse().Skip(1).Take(count).Reverse());

    [Fact]
    public void OptionsSetInTheMenuAreAppliedSavedAndShownAfterRestart()
    {
        // One folder for both runs, so the second start loads the settings the first run saved.
        string saves = GameProcess.NewSaveFolder();
        string first = GameProcess.RunIn(saves, Then(OpenOptions,
            "call EventSystem.SetSelectedGameObject ScreenResButton", "axis UIHorizontal -1", "frames 1", "axis UIHorizontal 0", "frames 2",
            "call OptionsUI.SelectPageIndex 1",
            "call EventSystem.SetSelectedGameObject VignetteButton", "press UISubmit",
            "call EventSystem.SetSelectedGameObject FOVButton", "axis UIHorizontal 1", "frames 1", "axis UIHorizontal 0", "frames 2",
            "call OptionsUI.IncreaseLanguage", "get OptionsUI.ScreenResButton.SecondaryText.text", "get OptionsUI.GraphicsQualityButton.SecondaryText.text"));
        // These are the two get results, read after the language was changed.
        Assert.Equal("1680 x 1050\nHaute", Tail(first, 2)); // the labels that set their own text, in the new language

        // After the first run, the saved settings file must name the vignette option and the
        // chosen language.
        string settings = File.ReadAllText(Path.Combine(saves, "settings\\playerprefs.sav"));
        Assert.Contains("Vignette", settings);
        Assert.Contains("French", settings);

        // The second run only reads values back, both from GameData and from the options widgets
        // and player built on it.
        string output = GameProcess.RunIn(saves, Then(OpenOptions,
            "get GameData.VignetteOn", "get OptionsUI.VignetteButton.IsOn",
            "get OptionsUI.FOVButton.SecondaryText.text", "get InGameView._player.DefaultFov",
            "get OptionsUI.LanguageButton.SecondaryText.text", "get Screen.width", "get OptionsUI.ScreenResButton.SecondaryText.text"));

        // Vignette is False in both data and button, FOV is 75 in both label and player, and the
        // resolution picked earlier is both the screen width and the label.
        Assert.Equal("False\nFalse\n75\n75\nFrançais\n1680\n1680 x 1050", Tail(output, 7));
    }

    [Fact]
    public void SplitScreenOptionsChangeOnlyTheirPlayer()
    {
        string output = GameProcess.Run("wait 3", "call GameUI.SetUI SplitScreenSetup", "frames 5", "call SplitScreenView.Play", "wait 6",
            "call InGameView.OnTogglePause",
            "get SplitScreenOptionsUI.SensitivityButton.Value",
            "call SplitScreenOptionsUI.IncreaseSensitivity", "call SplitScreenOptionsUI.ToggleInvertLook",
            "get InGameView._player.ControllerLookSensitivityX", "get InGameView._player.InvertControllerLookX",
            "get GameData.ControllerLookSensitivityX", "get GameData.InvertControllerLookX");

        // The split-screen option moves only the player (sensitivity 100 to 105, invert True);
        // GameData keeps 100 and False.
        Assert.Equal("100\n105\nTrue\n100\nFalse", Tail(output, 5));
    }

    [Fact]
    public void KeyRemappedInTheMenuIsKeptAfterRestartUntilDefaultsAreRestored()
    {
        // The first run only performs the remap; later runs in the same folder check that it
        // persisted.
        string saves = GameProcess.NewSaveFolder();
        // Submit on the Shoot row, then the new key once it listens.
        GameProcess.RunIn(saves, Then(OpenRemapping, "get ActionGlyphIcon.TextMesh.text", "press UISubmit", "wait 0.5", "key F", "frames 3"));

        // The Shoot row must still show F after the restart; the show after ResetToDefaults then
        // captures the restored row.
        string output = GameProcess.RunIn(saves, Then(OpenRemapping,
            "get ActionGlyphIcon.Action", "get ActionGlyphIcon.TextMesh.text",
            "call InputRemappingUI.ResetToDefaults", "show"));
        Assert.Contains("Shoot\nF\n", output.Replace("\r", ""));
        // Only the text after the last scene dump is checked, which is the show that ran after the
        // reset.
        string afterReset = output.Substring(output.LastIndexOf("scene:"));
        Assert.Contains("text: TextMesh: SPACE", afterReset);
        Assert.DoesNotContain("text: TextMesh: F", afterReset);

        // A third start confirms that the reset itself was saved.
        output = GameProcess.RunIn(saves, Then(OpenRemapping, "get ActionGlyphIcon.TextMesh.text"));
        Assert.Equal("SPACE", Tail(output, 1));
    }

    [Fact]
    public void UIVerticalReachesALowerRemapRowThatSubmitRemaps()
    {
        // One step down; doing it twice reaches the third row, below Shoot and the row after it.
        string[] down = { "axis UIVertical -1", "frames 2", "axis UIVertical 0", "frames 2" };
        string output = GameProcess.Run(Then(OpenRemapping, down.Concat(down).Concat(new[] { "press UISubmit", "wait 0.5", "key F", "frames 3", "show" }).ToArray()));
        Assert.Contains("text: TextMesh: SPACE\ntext: Text: Shoot\n", output.Replace("\r", ""));
        Assert.Contains("text: TextMesh: F\ntext: Text: Hold breath\n", output.Replace("\r", "")); // the third row
    }

    [Fact]
    public void SensitivityStaysInItsRangeAndInvertFlipsSettingAndPlayerTogether()
    {
        // Twenty-five increases leave the horizontal value at 200 in both GameData and the player,
        // while the vertical value stays at 100.
        string[] steps = Enumerable.Repeat("call OptionsUI.IncreasePadLookHorizSensitivity", 25).ToArray();
        string output = GameProcess.Run(Then(OpenOptions, steps).Concat(new[]
        {
            "get GameData.ControllerLookSensitivityX", "get InGameView._player.ControllerLookSensitivityX",
            "get GameData.ControllerLookSensitivityY",
            "call OptionsUI.ToggleInvertControllerLookY", "get GameData.InvertControllerLookY", "get InGameView._player.InvertControllerLookY",
            "get GameData.InvertMouseLookY",
            "call OptionsUI.ToggleInvertControllerLookY", "get GameData.InvertControllerLookY", "get InGameView._player.InvertControllerLookY",
            // A slider step is 5% of its range, shown in percent and kept as a fraction: 43.3 - 5 = 38.3.
            "call OptionsUI.SelectPageIndex 2", "call EventSystem.SetSelectedGameObject MusicVolumeSlider",
            "axis UIHorizontal -1", "frames 1", "axis UIHorizontal 0", "frames 2", "get GameData.MusicVolume",
        }).ToArray());

        // Each toggle sets data and player together (True, True, then False, False), and mouse
        // invert stays False. The music slider moves from 43.3% to 38.3%, which is stored as
        // 0.38333333.
        Assert.Equal("200\n200\n100\nTrue\nTrue\nFalse\nFalse\nFalse\n0.38333333", Tail(output, 9));
    }

    [Fact]
    public void ResetSettingsKeepsProgressAndResetDataKeepsSettings()
    {
        // Settings are changed and progress is marked, so the reset must undo only the first.
        string saves = GameProcess.NewSaveFolder();
        string output = GameProcess.RunIn(saves, Then(OpenOptions,
            "call OptionsUI.ToggleInvertMouseLookY", "call OptionsUI.IncreasePadLookHorizSensitivity", "call GameData.set_CompletedTutorial true",
            "call OptionsUI.ResetSettings", "get PopupUI.Text.text", "call PopupUI.OnConfirm",
            "get GameData.InvertMouseLookY", "get GameData.ControllerLookSensitivityX", "get OptionsUI.PadLookHorizSensitivity.Value",
            "get GameData.CompletedTutorial"));
        // The popup asks for confirmation, the settings return to False and 100 in both data and
        // slider, and the tutorial flag stays True.
        Assert.Equal("Reset all settings?\nFalse\n100\n100\nTrue", Tail(output, 5));
        // A restart in the same folder confirms the reset values and the progress were saved.
        output = GameProcess.RunIn(saves, "wait 1", "get GameData.InvertMouseLookY", "get GameData.ControllerLookSensitivityX", "get GameData.CompletedTutorial");
        Assert.Equal("False\n100\nTrue", Tail(output, 3));

        // A fresh folder keeps the data-reset check separate from the settings reset above.
        saves = GameProcess.NewSaveFolder();
        output = GameProcess.RunIn(saves, Then(OpenOptions,
            "call OptionsUI.ToggleInvertMouseLookY", "call GameData.set_CompletedTutorial true",
            "call OptionsUI.ResetData", "get PopupUI.Text.text", "call PopupUI.OnConfirm", "wait 3",
            "get GameData.InvertMouseLookY", "get GameData.CompletedTutorial", "show"));
        Assert.Contains("Erase all progress?\nErased all game data.\n", output.Replace("\r", ""));
        // Invert stays True, progress is cleared, and the game then shows hole 1.
        Assert.Contains("True\nFalse\nscene: GC01_Hole01", output.Replace("\r", ""));

        // Both results persist after a restart.
        output = GameProcess.RunIn(saves, "wait 1", "get GameData.InvertMouseLookY", "get GameData.CompletedTutorial");
        Assert.Equal("True\nFalse", Tail(output, 2));
    }

    [Fact]
    public void GlyphShowsKeyTextForKeyboardAndPadGlyphForGamepad()
    {
        // With the second argument false the glyph is the Key sprite with the key's text; with
        // true it is a pad sprite and its text is empty.
        string output = GameProcess.Run(Then(OpenRemapping,
            "call ActionGlyphIcon.UpdateSprite true false", "get ActionGlyphIcon.Icon.overrideSprite.name", "get ActionGlyphIcon.TextMesh.text",
            "call ActionGlyphIcon.UpdateSprite true true", "get ActionGlyphIcon.Icon.overrideSprite.name", "get ActionGlyphIcon.TextMesh.text",
            "show"));

        // The empty line after PadA is the cleared text label.
        Assert.Contains("Key\nSPACE\nPadA\n\n", output.Replace("\r", ""));
        // A key with display text in the button mapper shows it (PowerShot on left shift), the others their own name.
        Assert.Contains("text: TextMesh: SHIFT L", output);
        // Left control has no display text in the mapper, so its row shows the key's own name.
        Assert.Contains("text: TextMesh: LEFTCONTROL", output);
    }
}
