using System;
using System.IO;
using System.Runtime.CompilerServices;

static class TestSetup
{
    /// <summary>Points the game's save folder at a fresh temporary folder before any test runs.</summary>
    [ModuleInitializer]
    internal static void Init()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", path);
    }
}
