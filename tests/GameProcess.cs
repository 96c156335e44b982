using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>Runs the start (host/) as the player does: a fresh process fed commands, its output read back.</summary>
static class GameProcess
{
    /// <summary>A fresh save folder; pass the same one to several runs to restart the game on the same saves.</summary>
    public static string NewSaveFolder()
    {
        string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A start that goes past its title: Play first, then the commands.</summary>
    public static string RunIn(string saveFolder, params string[] commands) =>
        RunFromTitle(saveFolder, commands.Prepend("call SplashOverlay.OnPlay").ToArray());

    /// <summary>A start left on its title (the overlay that every start waits on until its Play).</summary>
    public static string RunFromTitle(string saveFolder, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameHost.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveFolder;
        using var process = Process.Start(start);
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEndAsync();
        foreach (string command in commands)
            process.StandardInput.WriteLine(command);
        process.StandardInput.Close();
        if (!process.WaitForExit(120000))
        {
            process.Kill(true);
            throw new TimeoutException("the game did not finish its commands");
        }
        return output.Result + error.Result;
    }

    public static string Run(params string[] commands) => RunIn(NewSaveFolder(), commands);

    /// <summary>A shot: aimed with AimHoriz for aimFrames frames, pulled back with AimVert for a second, then released.</summary>
    public static string[] Shot(string horiz, int aimFrames, string pull, params string[] after) => new[] { "press Shoot", "axis AimHoriz " + horiz,
        "frames " + aimFrames, "axis AimHoriz 0", "axis AimVert " + pull, "wait 1", "press Shoot", "axis AimVert 0" }.Concat(after).ToArray();
}
