/*
 * Tests that ConsolePlayerPrefs values survive a save and reload by a second instance on the same
 * file, and that writing a key under a new type replaces its old value.
 */
using Xunit;

public class ConsolePlayerPrefsTests
{
    [Fact]
    public void SettingSurvivesReloadFromFile()
    {
        var prefs = new ConsolePlayerPrefs("settings\\test.sav", "test");
        prefs.SetInt("Volume", 7);
        prefs.SetFloat("Fov", 62.5f);
        prefs.SetString("Name", "Ace");
        prefs.Save();

        // A new instance on the same path and name must read what Save wrote to the file.
        var reloaded = new ConsolePlayerPrefs("settings\\test.sav", "test");
        Assert.Equal(7, reloaded.GetInt("Volume", 0));
        Assert.Equal(62.5f, reloaded.GetFloat("Fov", 0f));
        Assert.Equal("Ace", reloaded.GetString("Name"));
        Assert.False(reloaded.HasKey("Missing"));
    }

    [Fact]
    public void KeyHoldsOneTypeAtATime()
    {
        var prefs = new ConsolePlayerPrefs("settings\\types.sav", "types");
        prefs.SetInt("Key", 3);
        prefs.SetString("Key", "three");
        prefs.Save();

        var reloaded = new ConsolePlayerPrefs("settings\\types.sav", "types");
        // SetString replaced the int, so GetInt falls back to the given default of -1.
        Assert.Equal(-1, reloaded.GetInt("Key", -1));
        Assert.Equal("three", reloaded.GetString("Key"));
    }
}
