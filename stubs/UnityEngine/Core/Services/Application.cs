// Stand-in for UnityEngine's Application and SystemLanguage, written from the game's callers.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Hungarian = 18, Hugarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22,
        Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29,
        Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36,
        Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        // Answers CanStreamedLevelBeLoaded; the scene loader or host sets it. Unset, every name is taken as loadable.
        public static Func<string, bool> SceneExists;

        static string s_created;

        /// <summary>
        /// This is fixed at true; Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isShowingSplashScreen => false;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This is settable here, with a fixed default; in Unity it is read-only and comes from the
        /// player settings.
        /// </summary>
        public static string version { get; set; } = "1.0";

        public static string persistentDataPath
        {
            // The path comes from an environment variable or the local application data folder
            // here, not from the company and product names as in Unity, and the folder is created
            // on the first read.
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                {
                    string baseDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(baseDir)) baseDir = Path.GetTempPath();
                    p = Path.Combine(baseDir, "UnityGame");
                }
                if (p != s_created) { Directory.CreateDirectory(p); s_created = p; }
                return Slashes(p);
            }
        }

        // The player's data folder: UNITY_DATA_PATH if set, else the folder of the running program.
        public static string dataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = AppContext.BaseDirectory;
                return Slashes(p);
            }
        }

        public static string streamingAssetsPath => dataPath + "/StreamingAssets";

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                if (c.Name.StartsWith("zh", StringComparison.Ordinal))
                    return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                string word = c.EnglishName.Split(' ', '(')[0];
                return Enum.TryParse(word, out SystemLanguage l) ? l : SystemLanguage.English;
            }
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => SceneExists == null || SceneExists(levelName);

        public static void Quit() => Engine.RequestQuit();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        static string Slashes(string p)
        {
            p = p.Replace('\\', '/');
            return p.Length > 1 && p.EndsWith("/") ? p.Substring(0, p.Length - 1) : p;
        }
    }
}
