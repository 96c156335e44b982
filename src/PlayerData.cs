/*
 * Saves and restores the player's progress as delimited text in GameData.GamePrefs, and applies
 * the saved quality level on load. Save builds one string per area ("misc", "gameData", one
 * "course_N" per course, "stats"), then calls GamePrefs.Save once at the end. Each string is a
 * list of "key:value" entries joined by ';'. Load reads the same keys back through ParseCourse,
 * ParseGameData and ParseStats, and any key that is missing leaves the in-memory values as they
 * were. EraseData clears the stored prefs, and clears the settings too when asked.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Text;
using Rewired;
using Rewired.Integration.UnityUI;
using Photon.Pun;
using Photon.Realtime;
using Peltelix.Core;
using Peltelix.Multiplayer;
using static Peltelix.Core.ActionMapUtil;

[Serializable]
public class HoleSaveData
{
    public int BestScore;
    public bool SecretFound;
}

[Serializable]
public class CourseSaveData
{
    public HoleSaveData[] Holes;
    public int BestScore;
    public int BestTime;
}

[Serializable]
public class PlayerData
{
    public CourseSaveData[] Courses;
    
    public static void Save()
    {
        GameData gameData = GameScene.Instance.GameData;

        // Example result: "vers:<build>;stars:<n>". There is no ';' after the last entry.
        string MiscData = "";
        MiscData += "vers:" + gameData.BuildNumber + ";";
        MiscData += "stars:" + gameData.GetNumStars();

        GameData.GamePrefs.SetString("misc", MiscData);

        string gameDataStr = "";
        // The level is saved by asset name so that ParseGameData can find it again with
        // GetLevelFromName.
        gameDataStr += "level:"+GameData.Instance.CurrentLevel.name+";node:"+GameData.CurrentMapNode+";mapScene:"+GameData.LastMapScene;
        GameData.GamePrefs.SetString("gameData", gameDataStr);

        for (int courseIndex = 0; courseIndex < gameData.Courses.Length; ++courseIndex)
        {
            CourseData course = gameData.Courses[courseIndex];

            // A null course writes no "course_N" key, and Load skips any index whose key is
            // absent.
            if (course == null) continue;

            string courseStr = "";
            // Example output for a course with two holes:
            // "score:32;time:410;holes:3,1,1,0|4,0,1,1".
            courseStr += string.Format("score:{0};time:{1};holes:", course.BestScore, course.BestTime);

            for (int holeIndex = 0; holeIndex < course.Holes.Length; ++holeIndex)
            {
                // The '|' separator goes only between holes, so n holes produce n-1 pipes, which
                // is what ParseCourse splits on.
                if (holeIndex > 0)
                    courseStr += "|";

                HoleData hole = course.Holes[holeIndex];
                // Four comma-separated fields per hole: best score, then secret found, completed
                // and hole star, each as 1 or 0.
                courseStr += string.Format("{0},{1},{2},{3}", hole.BestScore, hole.SecretFound ? 1 : 0,hole.Completed ? 1 : 0, hole.HasHoleStar() ? 1 : 0);
            }
            // The key is the position in gameData.Courses, so the course order must stay the same
            // between Save and Load.
            string courseName = "course_"+courseIndex;
            GameData.GamePrefs.SetString(courseName,courseStr);
        }

        string statsDataStr = "";
        statsDataStr += "water:" + gameData.Stats.NumInWater+ ";";
        statsDataStr += "sand:" +gameData.Stats.NumInSand + ";";
        statsDataStr += "rough:" +gameData.Stats.NumInRough + ";";
        statsDataStr += "oob:" +gameData.Stats.NumOOB + ";";
        statsDataStr += "base:" +gameData.Stats.NumBase + ";";
        statsDataStr += "shots:" +gameData.Stats.NumShots + ";";
        statsDataStr += "power:" +gameData.Stats.NumPowerShots + ";";
        statsDataStr += "perfect:" +gameData.Stats.NumPerfectShots + ";";
        statsDataStr += "putts:" +gameData.Stats.NumPutts + ";";
        statsDataStr += "perfectPower:" +gameData.Stats.NumPerfectPowerShots + ";";
        // The time is floored to a whole number, so 125.7 is stored as "timeplayed:125" and the
        // fraction is lost when it is loaded back.
        statsDataStr += "timeplayed:" + Mathf.FloorToInt(gameData.Stats.TimePlayed) + ";";

        GameData.GamePrefs.SetString("stats", statsDataStr);
        // The four SetString calls above are written out together by this single Save.
        GameData.GamePrefs.Save();
    }

    public static void Load()
    {
        GameData gameData = GameScene.Instance.GameData;

        for (int courseIndex = 0; courseIndex < gameData.Courses.Length; ++courseIndex)
        {
            CourseData course = gameData.Courses[courseIndex];
            string courseName = "course_" + courseIndex;

            // Each course is parsed into the CourseData already at the same index. Courses with no
            // saved key keep their current values.
            if (GameData.GamePrefs.HasKey(courseName))
            {
                string courseStr = GameData.GamePrefs.GetString(courseName);
                ParseCourse(course, courseStr);
            }
        }

        if (GameData.GamePrefs.HasKey("gameData"))
        {
            string gameDataStr = GameData.GamePrefs.GetString("gameData");
            ParseGameData(gameDataStr);
        }

        if (GameData.GamePrefs.HasKey("stats"))
        {
            string statsDataStr = GameData.GamePrefs.GetString("stats");
            ParseStats(statsDataStr);
        }

        string qualityName = GameData.QualityName;
        // IndexOf returns -1 when the stored name is not among Unity's quality levels. In that
        // case no quality is applied.
        int qualityIndex = Array.IndexOf(QualitySettings.names, qualityName);

        if(qualityIndex != -1)
        {
            // The Unity level is set first, then QualitySettingData records the name and raises
            // its change event.
            QualitySettings.SetQualityLevel(qualityIndex);
            QualitySettingData.SetQuality(qualityName);
        }
    }

    public static void ParseGameData(string gameDataString)
    {
        GameData gameData = GameData.Instance;

        // A string that ends in ';' produces a trailing empty entry. Its key "" matches no case,
        // so it is ignored.
        string[] allKeys = gameDataString.Split(';');

        foreach (string key in allKeys)
        {
            string[] parts = key.Split(':');
            string keyName = parts[0];

            switch (keyName)
            {
                case "level":
                    {
                        string levelName = parts[1];
                        HoleData hole = gameData.GetLevelFromName(levelName);

                        if (hole != null)
                        {
                            // The level is restored only if it is found and ShownOnMap. Otherwise
                            // CurrentLevel keeps its current value.
                            if (hole.ShownOnMap)
                            {
                                GameData.Instance.CurrentLevel = hole;
                            }
                        }
                    } break;
                case "node":
                    {
                        GameData.CurrentMapNode = parts[1];
                    } break;
                case "mapScene":
                    {
                        GameData.LastMapScene = parts[1];
                    } break;
            }
        }
    }

    public static void ParseCourse(CourseData course, string courseDataString)
    {
        string[] allKeys = courseDataString.Split(';');

        foreach (string key in allKeys)
        {
            string[] parts = key.Split(':');
            string keyName = parts[0];

            switch (keyName)
            {
                case "score":
                    {
                        // Values are parsed with the invariant culture, so the digits read the
                        // same whatever the device locale.
                        course.BestScore = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    } break;
                case "time":
                    {
                        course.BestTime = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "holes":
                    {
                        // parts[1] holds the whole hole list, because '|' and ',' are not split by
                        // the ':' split above.
                        string[] holeStrings = parts[1].Split('|');

                        for (int i = 0; i < holeStrings.Length; ++i)
                        {
                            // Saved entries past course.Holes.Length are dropped. Holes with no
                            // saved entry are left untouched.
                            if (i < course.Holes.Length)
                            {
                                string[] subParts = holeStrings[i].Split(',');
                                course.Holes[i].SetBestScore(Convert.ToInt32(subParts[0], CultureInfo.InvariantCulture),false);
                                course.Holes[i].SecretFound = subParts[1] == "1";
                                // Entries with only two fields leave Completed and GotHoleStar at
                                // their current values.
                                if (subParts.Length > 2)
                                    course.Holes[i].Completed = subParts[2] == "1";
                                if (subParts.Length > 3)
                                   course.Holes[i].GotHoleStar = subParts[3] == "1";
                            }
                        }

                    } break;
            }
        }
    }

    public static void ParseStats(string statsDataString)
    {
        GameData gameData = GameScene.Instance.GameData;

        // The saved stats string ends in ';', so the last split entry is empty and no case matches
        // it.
        string[] allKeys = statsDataString.Split(';');

        foreach (string key in allKeys)
        {
            string[] parts = key.Split(':');
            string keyName = parts[0];

            switch (keyName)
            {
                case "water":
                    {
                        gameData.Stats.NumInWater = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "sand":
                    {
                        gameData.Stats.NumInSand = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "rough":
                    {
                        gameData.Stats.NumInRough = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "oob":
                    {
                        gameData.Stats.NumOOB = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "base":
                    {
                        gameData.Stats.NumBase = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "shots":
                    {
                        gameData.Stats.NumShots = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "power":
                    {
                        gameData.Stats.NumPowerShots = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "perfect":
                    {
                        gameData.Stats.NumPerfectShots = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "putts":
                    {
                        gameData.Stats.NumPutts = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
                case "perfectPower":
                    {
                        gameData.Stats.NumPerfectPowerShots = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    } 
                    break;
                case "timeplayed":
                    {
                        // TimePlayed comes back as the whole number written by Save.
                        gameData.Stats.TimePlayed = Convert.ToInt32(parts[1], CultureInfo.InvariantCulture);
                    }
                    break;
            }
        }
    }

    public static void EraseData(bool includeSettings)
    {
        // Both Unity's PlayerPrefs and GamePrefs are cleared. SettingsPrefs survive unless
        // includeSettings is true.
        PlayerPrefs.DeleteAll();
        GameData.GamePrefs.DeleteAll();
        GameData.GamePrefs.Save();

        if (includeSettings)
        {
            GameData.SettingsPrefs.DeleteAll();
            GameData.SettingsPrefs.Save();

            // The input bindings are reloaded from defaults because their settings were just
            // wiped.
            GameScene.Instance.LoadDefaultInputs();
        }

        Debug.Log("Erased all game data.");
    }

}
