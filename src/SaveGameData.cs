/*
 * Serializes the game to one JSON save file and reads it back. SaveToText gathers every state
 * list, the player and stats preference strings and one preference string per course into a
 * SaveGameData instance, and Save writes the JSON from JsonUtility to a fixed file under the
 * persistent data folder. Loading a file from disk pushes state lists, player data, stats and
 * courses back into the live game before keeping the parsed object in CachedSaveData, whose
 * non-null value is what IsLoading reports. Gzip helpers turn a save file's text into compressed
 * bytes and back.
 */
using Peltelix.Core;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

[Serializable]
public class SaveGameData {
    /// <summary>
    /// Paired scalars for storing a float as an integer in thousandths, e.g. 1.5 becomes 1500 and
    /// 1500 returns to 1.5.
    /// </summary>
    public static float FLOAT_TO_INT_SCALAR = 1000;
    public static float INT_TO_FLOAT_SCALAR = 1 / FLOAT_TO_INT_SCALAR;

    /// <summary>
    /// Set by every load, including text-asset loads; nothing in this class clears it.
    /// </summary>
    public static SaveGameData CachedSaveData;
    public static bool IsLoading => CachedSaveData != null;

    public int version = 1;

    public StateListSaveData[] StateLists;

    public string PlayerGameData;
    public string StatsData;
    public string[] CourseData;
    public string Scenario;
    public int TerrainSeed;
    public int GameSeed;
    public int Width;
    public int Height;
    public int CurrentRound;
    public int CurrentPlayer;

    public static string GetFolder() {
        return Application.persistentDataPath + "/Games";
    }

    public static string GetPath() {
        return GetFolder() + "/Game001.sav";
    }

    public static string SaveToText() {
        SaveGameData data = new SaveGameData();
        data.version = GameData.Instance.CompatibleVersion;
        // Saved in the game's list order, but loading matches lists by name.
        data.StateLists = new StateListSaveData[GameData.Instance.States.StateLists.Count];
        for (int i = 0; i < data.StateLists.Length; ++i) {
            StateListSaveData list = new StateListSaveData(GameData.Instance.States.StateLists[i]);
            data.StateLists[i] = list;
        }

        // Player and stats data are copied as their stored preference strings.
        data.PlayerGameData = GameData.GamePrefs.GetString("gameData");
        data.StatsData = GameData.GamePrefs.GetString("stats");
        GameData gameData = GameData.Instance;
        data.CourseData = new string[gameData.Courses.Length];
        // Courses with no saved key leave a null entry at their index.
        for (int i = 0; i < gameData.Courses.Length; ++i) {
            string prefKey = "course_" + i;
            if (GameData.GamePrefs.HasKey(prefKey)) {
                data.CourseData[i] = GameData.GamePrefs.GetString(prefKey);
            }
        }

        string ret = JsonUtility.ToJson(data);
        data = null;
        return ret;
    }

    /// <summary>
    /// saves the game as json to the save file
    /// </summary>
    public static void Save() {
        string saveGameData = SaveToText();

        string folder = GetFolder();
        // Created on first save, since File.WriteAllText does not create missing folders.
        if (!Directory.Exists(folder)) {
            Directory.CreateDirectory(folder);
        }
        string path = GetPath();
        // Overwrites any earlier save at the single fixed path.
        File.WriteAllText(path, saveGameData);
        Debug.Log("saved game to " + path);
    }

    public static bool CanLoad() {
        return File.Exists(GetPath());
    }

    public static void Load() {
        Load(GetPath());
    }

    public static void Load(TextAsset textAsset) {
        // Text-asset loads only parse and cache the data; live game state is left as it is.
        LoadInternal(textAsset.text, true);
    }

    public static void Load(string filePath) {
        // A missing file returns silently and leaves CachedSaveData unchanged.
        if (!File.Exists(filePath)) {
            return;
        }
        Debug.Log("loading game from " + filePath);
        LoadInternal(File.ReadAllText(filePath), false);
    }

    /// <summary>
    /// Returns null when there is no file, otherwise the file's text as gzip-compressed UTF-8.
    /// </summary>
    public static byte[] GetCompressedDataForSave(string path) {
        if (!File.Exists(path)) {
            return null;
        }
        string loadedData = File.ReadAllText(path);
        var compressedData = Compress(loadedData);
        return compressedData;
    }

    private static void LoadInternal(string json, bool internalFile) {
        var saveGameData = LoadDataOnly(json);

        if (!internalFile) {
            if (saveGameData.StateLists != null) {
                foreach (var listData in saveGameData.StateLists) {
                    // Saved lists with no live list of the same name are skipped, and live lists
                    // absent from the file keep their state.
                    var list = GameData.Instance.States.StateLists.Find(l => l.name == listData.Name);
                    if (list != null) {
                        listData.Load(list);
                    }
                }
            }
            // Empty sections are skipped, so they do not overwrite current data.
            if (!string.IsNullOrEmpty(saveGameData.PlayerGameData)) {
                PlayerData.ParseGameData(saveGameData.PlayerGameData);
            }
            if (!string.IsNullOrEmpty(saveGameData.StatsData)) {
                PlayerData.ParseStats(saveGameData.StatsData);
            }

            GameData gameData = GameData.Instance;
            for (int i = 0; i < saveGameData.CourseData.Length; ++i) {
                // Saved courses beyond the game's course count are ignored.
                if (i < gameData.Courses.Length) {
                    PlayerData.ParseCourse(gameData.Courses[i], saveGameData.CourseData[i]);
                }
            }
        }
        // Cached after the data is applied, so IsLoading turns true only once the game holds the
        // loaded state.
        CachedSaveData = saveGameData;
    }

    public static SaveGameData LoadDataOnly(string textData) {
        return JsonUtility.FromJson<SaveGameData>(textData);
    }

    private static byte[] Compress(string text) {
        // UTF-8 encoding keeps every character, and Decompress reads UTF-8 back.
        var encodedText = Encoding.UTF8.GetBytes(text);
        using (var target = new MemoryStream()) {
            // leaveOpen true keeps the MemoryStream usable after the gzip stream is disposed;
            // disposing it first writes the final compressed block before ToArray.
            using (var gzip = new GZipStream(target, CompressionMode.Compress, true)) {
                gzip.Write(encodedText, 0, encodedText.Length);
            }
            return target.ToArray();
        }
    }

    public static string Decompress(byte[] gzip) {
        using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress)) {
            const int size = 4096;
            byte[] buffer = new byte[size];
            using (MemoryStream memory = new MemoryStream()) {
                int count = 0;
                // Reads in 4096-byte chunks until Read returns 0, which marks the end of the
                // decompressed data.
                do {
                    count = stream.Read(buffer, 0, size);
                    if (count > 0) {
                        memory.Write(buffer, 0, count);
                    }
                }
                while (count > 0);
                byte[] uncompressedData = memory.ToArray();
                return Encoding.UTF8.GetString(uncompressedData);
            }
        }
    }
}
