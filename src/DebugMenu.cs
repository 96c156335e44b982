/*
 * Builds the in-game debug console. RegisterMenuItems creates a tree of SmartConsole menu items
 * and one command, and binds each to a static handler in this class that receives the console and
 * the clicked item. Handlers read their input back from the item they were registered with: a
 * scene name in StringParam, an achievement or player in ObjectParam, or the edited number from
 * GetFloatValue or GetIntValue. Most toggles flip a static flag elsewhere in the game, rebuild the
 * item's label with <ON> or <OFF> from the new value, then call RefreshMenuText so the console
 * redraws it. Performance handlers change Unity quality settings, screen resolution, lights,
 * projectors and camera post-processing directly.
 */
using UnityEngine.PostProcessing;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Rewired;
using Peltelix.Multiplayer;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class DebugMenu
{
    /// <summary>
    /// Display names for connection regions. It has the same 13 entries as MultiplayerRegionCodes,
    /// and the two arrays match by position: index 10 is "Seoul" here and "kr" there. Any edit has
    /// to be made to both arrays at the same index to keep the pairs aligned.
    /// </summary>
    static string[] MultiplayerRegions = new string[]
    {
        "Asia",
        "Australia",
        "Canada East",
        "Canada",
        "Europe",
        "India",
        "Japan",
        "Russia",
        "Russia East",
        "Sao Paulo",
        "Seoul",
        "USA East",
        "USA West",
    };
    
    /// <summary>
    /// Region codes paired by index with MultiplayerRegions, so both arrays must stay the same
    /// length.
    /// </summary>
    static string[] MultiplayerRegionCodes = new string[]
    {
        "asia",
        "au",
        "cae",
        "cn",
        "eu",
        "in",
        "jp",
        "ru",
        "rue",
        "sa",
        "kr",
        "us",
        "usw",
    };
    
    /// <summary>
    /// Builds the whole debug menu tree. Items registered with a parent go into that submenu, and
    /// items without one go to the top level. It reads GameData.Instance for courses, achievements
    /// and state flags, so game data must be loaded before this runs.
    /// </summary>
    public static void RegisterMenuItems()
    {
        GameData data = GameScene.Instance.GameData;

        // The "Gameplay" submenu. Its item is also used further down as the parent of the
        // challenge-respawn toggle.
        SmartConsole.SmartMenuItem parent = SmartConsole.RegisterMenuItem("Gameplay");
        SmartConsole.RegisterMenuItem("Complete Hole", CompleteHole, "", null, parent);
        SmartConsole.RegisterMenuItem("Complete Secrets", CompleteSecrets, "", null, parent);
        SmartConsole.RegisterMenuItem("Unlock All", OnUnlockAll, "", null, parent);
        // Initial labels are fixed text and are not read from the flags. A handler rebuilds the
        // label from the real flag value only after the first click.
        SmartConsole.RegisterMenuItem("Allow Free Map Movement <OFF>", OnToggleFreeMovement, "", null, parent);
        SmartConsole.RegisterMenuItem("Complete All Levels", CompleteAll, "", null,parent);

        // The current _retakeShotDelay is handed over when the item is built. The static
        // initializer has already set it to 1.0, and later edits come back through
        // OnRetakeShotDelayChanged.
        SmartConsole.RegisterMenuItemNumber("Retake Shot Delay", _retakeShotDelay, 0.0f, 30f, 0.5f, 1, OnRetakeShotDelayChanged, parent);
        SmartConsole.RegisterMenuItem("Retake Shot", RetakeShot, "", null, parent);
        SmartConsole.RegisterMenuItem("Reset Shot", ResetShot, "", null, parent);

        // This item has no parent, so it appears at the top level rather than under Gameplay.
        SmartConsole.RegisterMenuItem("Saving <ON>", OnToggleSaving);

        SmartConsole.SmartMenuItem rumbleParent = SmartConsole.RegisterMenuItem("Rumble");
        SmartConsole.RegisterMenuItem("Override <OFF>", OverrideRumble, "", null, rumbleParent);
        // Each rumble number item starts from the current CameraShakeEffect override value. Its
        // change handler writes the edited value straight back to the same field.
        SmartConsole.RegisterMenuItemNumber("Duration", CameraShakeEffect.RumbleDurationOverride, 0.05f, 1f, 0.05f, 2, OnRumbleDurationChanged, rumbleParent);
        SmartConsole.RegisterMenuItemNumber("Strength Low", CameraShakeEffect.RumbleStrengthOverride1, 0.05f, 1f, 0.05f, 2, OnRumbleStrength1Changed, rumbleParent);
        SmartConsole.RegisterMenuItemNumber("Strength High", CameraShakeEffect.RumbleStrengthOverride2, 0.05f, 1f, 0.05f, 2, OnRumbleStrength2Changed, rumbleParent);
        
        // This is a typed command rather than a menu item, and its handler receives the parameter
        // string.
        SmartConsole.RegisterCommand("PlayerInfo", PrintPlayerInfo);

        SmartConsole.SmartMenuItem levelLoad = SmartConsole.RegisterMenuItem("Load scene");
        // Maps a course name to its submenu, so every scene of one course shares a single node
        // under "Load scene". The first scene seen for a course creates that node, and courses
        // with the same name share it.
        Dictionary<string, SmartConsole.SmartMenuItem> parents = new Dictionary<string, SmartConsole.SmartMenuItem>();
        
        // Walks every scene in the build settings by build index.
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            // Reduces a build path to the bare scene name: "Assets/Scenes/Hole01.unity" gives
            // "Hole01". That name serves as both the label and the load key.
            string sceneName = Path.GetFileNameWithoutExtension(scenePath);

            // Skips scenes that cannot be loaded by name, so they never get a menu entry.
            if(!Application.CanStreamedLevelBeLoaded(sceneName))
                continue;
            
            int courseIndex, holeIndex;
            // Scenes that match no course return null and are grouped under "Misc".
            CourseData course = GameData.Instance.GetCourseFromHoleSceneName(sceneName, out courseIndex, out holeIndex);
            string courseName = course != null ? course.name : "Misc";
            SmartConsole.SmartMenuItem courseParent = null;

            if (!parents.TryGetValue(courseName, out courseParent))
            {
                courseParent = SmartConsole.RegisterMenuItem(courseName, null, "", null, levelLoad);
                parents[courseName] = courseParent;
            }
            
            // The scene name is stored as the item's string parameter, which OnDebugLoadLevel
            // reads back to load the hole.
            SmartConsole.RegisterMenuItem(sceneName, OnDebugLoadLevel, sceneName, "", courseParent);
        }                

        SmartConsole.RegisterMenuItem("Inspect Player...", OnOpenInspectPlayer);
        SmartConsole.RegisterMenuItem("Clean Mode <OFF>", OnToggleCleanMode);
        SmartConsole.RegisterMenuItem("UI <ON>", OnToggleUI);
        SmartConsole.RegisterMenuItem("Flag Stays Active <OFF>", OnToggleFlagHide);
        SmartConsole.RegisterMenuItem("Move Ball <OFF>", OnToggleMoveBall);
        
        SmartConsole.SmartMenuItem splineMenu = SmartConsole.RegisterMenuItem("Spline Camera");
        SmartConsole.RegisterMenuItem("Edit Spline <OFF>", OnToggleEditSplines, "", null, splineMenu);
        SmartConsole.RegisterMenuItem("Play Spline", OnPlaySpline, "", null, splineMenu);
        SmartConsole.RegisterMenuItemInt("Spline Duration", 6, 1, 30, OnSplineDurationChanged, splineMenu);

        // The bare block only groups the platform items, and achievementParent is visible inside
        // it alone.
        SmartConsole.SmartMenuItem storePlatform = SmartConsole.RegisterMenuItem("Platform");
        {
            SmartConsole.RegisterMenuItem("Reset All Achievements", OnResetAchievements, parent: storePlatform);
            SmartConsole.SmartMenuItem achievementParent = SmartConsole.RegisterMenuItem("Set Achievements", parent: storePlatform);
            
            // Adds one toggle per achievement. Null slots in the array are skipped and get no
            // entry.
            for (int i = 0; i < GameData.Instance.Achievements.Achievements.Length; i++)
            {
                Achievement achievement = GameData.Instance.Achievements.Achievements[i];
                if (achievement == null)
                {
                    continue;
                }
                // The label uses the same name-plus-state format that OnToggleAchievement rebuilds
                // after a click. The achievement itself travels with the item as its object
                // parameter.
                SmartConsole.RegisterMenuItem(achievement.name + (achievement.Completed ? " <COMPLETE>" : " <incomplete>"), OnToggleAchievement, "", achievement, achievementParent);
            }
        }

        SmartConsole.RegisterMenuItem("Dark World <OFF>", OnToggleDarkWorld);
        SmartConsole.RegisterMasterStates(GameData.Instance.States, "State Flags");
        // Registered late, but attached to the Gameplay submenu through parent.
        SmartConsole.RegisterMenuItem("Challenges Always Respawn <OFF>", OnToggleChallengeRespawn, "", null, parent);

        SmartConsole.RegisterMenuItem("Erase Data", OnEraseData);
        SmartConsole.RegisterMenuItem("Save To File ", OnSaveToFile);
        SmartConsole.RegisterMenuItem("Load From File ", OnLoadFromFile);

        SmartConsole.SmartMenuItem perfCat = SmartConsole.RegisterMenuItem("Performance");

        // These items pass their label text as the string parameter, and none of the performance
        // handlers here read it.
        SmartConsole.RegisterMenuItem("Toggle HUDFPS", ToggleHUDFPS, "Toggle HUDFPS", "", perfCat);
        SmartConsole.RegisterMenuItem("Run Level Analysis", RunLevelAnalysis, "Run Perf Analysis", "", perfCat);
        SmartConsole.RegisterMenuItem("Clear Perf Analysis", ClearPerfAnalysis, "Clear Perf Analysis", "", perfCat);
        SmartConsole.RegisterMenuItem("Run Perf Analysis", RunPerfAnalysis, "Run Perf Analysis", "", perfCat);
        SmartConsole.RegisterMenuItem("Run Overworld Analysis", RunOverworldAnalysis, "Run Overworld Analysis", "", perfCat);
        SmartConsole.RegisterMenuItem("Run Loading Analysis", RunLoadingAnalysis, "Run Loading Analysis", "", perfCat);
        SmartConsole.RegisterMenuItem("Cycle Shadow Distance", CycleShadowDistance, "Cycle Shadow Distance", "", perfCat);
        SmartConsole.RegisterMenuItem("Cycle Shadows", CycleShadows, "Cycle Shadows", "", perfCat);
        SmartConsole.RegisterMenuItem("Cycle Shadow Resolution", CycleShadowResolution, "Cycle Shadow Resolution", "", perfCat);
        SmartConsole.RegisterMenuItem("Increase Resolution", IncreaseResolution, "Increase Resolution", "", perfCat);
        SmartConsole.RegisterMenuItem("Decrease Resolution", DecreaseResolution, "Decrease Resolution", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Projectors", ToggleProjectors, "Toggle Projectors", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Chromatic Aberration", ToggleChromaticAberration, "Toggle Chromatic Aberration", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Bloom", ToggleBloom, "Toggle Bloom", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle PP Fog", ToggleFog, "Toggle PP Fog", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Color Grading", ToggleColorGrading, "Toggle Color Grading", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Amplify Occlusion", ToggleAmplifyOcclusion, "Toggle Amplify Occlusion", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle Anti Aliasing", ToggleAA, "Toggle Anti Aliasing", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle PP1", TogglePP1, "Toggle PP1", "", perfCat);
        SmartConsole.RegisterMenuItem("Toggle PP2", TogglePP2, "Toggle PP2", "", perfCat);
        SmartConsole.RegisterMenuItem("Cycle Directional Light Importance", CycleDirectionalLightImportance, "Cycle Directional Light Importance", "", perfCat);
    }
    
    /// <summary>
    /// Console command handler that ignores its parameters string. It prints one block per player
    /// for indexes 0 to NumPlayers - 1 of GameScene.Players, so Players must hold at least
    /// NumPlayers entries.
    /// </summary>
    static void PrintPlayerInfo(string parameters)
    {
        SmartConsole.WriteLine(GameScene.NumPlayers + " players:");

        for (int i = 0; i < GameScene.NumPlayers; ++i)
        {
            PlayerInfo aPlayer = GameScene.Players[i];
            SmartConsole.WriteLine("   " + i + " index = " + aPlayer.Index + " = " + aPlayer.PlayerName);
            SmartConsole.WriteLine("      status = " + aPlayer.SceneStatus);
            SmartConsole.WriteLine("      exists = " + aPlayer.Exists + ". Dead = " + aPlayer.Dead);
            SmartConsole.WriteLine("      " + aPlayer.NumShotsThisHole + " shots");

            SmartConsole.WriteLine("      " + aPlayer.TotalScore + " total");
        }
    }

    /// <summary>
    /// Delay passed to RetakeLastShot, set from the "Retake Shot Delay" number item.
    /// </summary>
    static float _retakeShotDelay = 1.0f;
    /// <summary>
    /// Shadow distance used by CycleShadowDistance. It starts at 300, but the cycle never returns
    /// to 300.
    /// </summary>
    static float _shadowDistance = 300.0f;
    
    static void SaveGame(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }

    static void OnEraseData(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        PlayerData.EraseData(true);
    }

    /// <summary>
    /// The scene name comes from the string parameter set for this item in RegisterMenuItems.
    /// </summary>
    static void OnDebugLoadLevel(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        string levelName = menuItem.StringParam;
        GameScene.Instance.LoadHole(levelName);
    }

    static void ToggleLag(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if (OnlineGameManager.Instance != null)
        {
            
        }
    }

    static void SetMultiplayerRegion(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Passes the item's string parameter straight to the multiplayer layer as the connection
        // region.
        Multiplayer.SetConnectionRegion(menuItem.StringParam);
    }

    /// <summary>
    /// Follows the pattern shared by the toggles below: flip the static flag, rebuild the label
    /// from its new value, then refresh so the console shows the change.
    /// </summary>
    static void OnToggleMoveBall(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GolfBall.DebugMoveBall = !GolfBall.DebugMoveBall;
        menuItem.Text = "Move Ball " + (GolfBall.DebugMoveBall ? "<ON>" : "<OFF>");
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleFlagHide(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GolfHole.KeepFlagPoleInPlaceOnGreen = !GolfHole.KeepFlagPoleInPlaceOnGreen;
        menuItem.Text = "Flag Stays Active " + (GolfHole.KeepFlagPoleInPlaceOnGreen ? "<ON>" : "<OFF>");
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleDarkWorld(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameScene.IsDarkWorld = !GameScene.IsDarkWorld;
        menuItem.Text = "Dark World " + (GameScene.IsDarkWorld ? "<ON>" : "<OFF>");
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleUI(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameUI.HideUI = !GameUI.HideUI;
        menuItem.Text = !GameUI.HideUI ? "UI <ON>" : "UI <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleCleanMode(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Clean mode hides game info and turns debug text off in the same step; switching it back
        // shows the debug text again.
        InGameView.HideGameInfo = !InGameView.HideGameInfo;
        menuItem.Text = InGameView.HideGameInfo ? "Clean Mode <ON>" : "Clean Mode <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
        GameUI.SetShowDebugText(!InGameView.HideGameInfo);
    }

    static void OnToggleVignette(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameUI.ShowVignette = !GameUI.ShowVignette;
        // The visibility update runs after the flag flips, so it works from the new value.
        GameUI.Instance.UpdateVignetteVisibility();
        menuItem.Text = GameUI.ShowVignette ? "Vignette <ON>" : "Vignette <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleSaving(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameData.SavingAllowed = !GameData.SavingAllowed;
        menuItem.Text = GameData.SavingAllowed ? "Saving <ON>" : "Saving <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleChallengeRespawn(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameData.ChallengesAlwaysRespawn = !GameData.ChallengesAlwaysRespawn;
        menuItem.Text = GameData.ChallengesAlwaysRespawn ? "Challenges Always Respawn <ON>" : "Challenges Always Respawn <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleEditSplines(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        PlayerCamera.EditingSplineCamera = !PlayerCamera.EditingSplineCamera;
        menuItem.Text = PlayerCamera.EditingSplineCamera ? "Edit Spline <ON>" : "Edit Spline <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnPlaySpline(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        PlayerCamera.Instance.PlayCameraPath();
    }

    static void OnSplineDurationChanged(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Runs on each edit of the Spline Duration item and copies its integer into the camera's
        // static setting.
        PlayerCamera.SplineDuration = menuItem.GetIntValue();
    }

    static void OverrideRumble(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        CameraShakeEffect.OverrideRumble = !CameraShakeEffect.OverrideRumble;
        menuItem.Text = CameraShakeEffect.OverrideRumble ? "Override <ON>" : "Override <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnRumbleDurationChanged(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        CameraShakeEffect.RumbleDurationOverride = menuItem.GetFloatValue();
    }

    static void OnRumbleStrength1Changed(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        CameraShakeEffect.RumbleStrengthOverride1 = menuItem.GetFloatValue();
    }

    static void OnRumbleStrength2Changed(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        CameraShakeEffect.RumbleStrengthOverride2 = menuItem.GetFloatValue();
    }
    
    /// <summary>
    /// Rebuilds the submenu every time it opens. Clearing first stops entries from earlier openings
    /// piling up, then one item per current player is added with that PlayerInfo as its object
    /// parameter. UpdateMenus is called before ShowSubMenu displays the rebuilt list.
    /// </summary>
    static void OnOpenInspectPlayer(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        menuItem.SubMenu.Clear();

        for (int i = 0; i < GameScene.NumPlayers; ++i)
        {
            PlayerInfo aPlayer = GameScene.Players[i];
            SmartConsole.RegisterMenuItem("Player " + i, OnInspectPlayerChosen, "", aPlayer, menuItem);
        }
        SmartConsole.UpdateMenus();
        SmartConsole.ShowSubMenu(menuItem);
    }

    static void OnInspectPlayerChosen(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        
    }

    static void OnResetAchievements(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameData.Instance.Achievements.ResetAchievements(true);
    }

    static void OnToggleAchievement(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Relies on the achievement stored as the object parameter at registration.
        Achievement achievement = menuItem.ObjectParam as Achievement;

        // A completed achievement is fully reset and any other is completed. The label is rebuilt
        // from Completed after the call, so it shows the state the achievement actually ended in.
        if (achievement.Completed)
        {
            achievement.ResetFully();
        }
        else
        {
            achievement.Complete();
        }
        
        menuItem.Text = achievement.name + (achievement.Completed ? " <COMPLETE>" : " <incomplete>");
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleFreeMovement(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        OverworldPlayer.AllowFreeMovement = !OverworldPlayer.AllowFreeMovement;
        menuItem.Text = "Allow Free Map Movement " + (OverworldPlayer.AllowFreeMovement ? "<ON>" : "<OFF>");
        SmartConsole.RefreshMenuText(menuItem);
    }
    
    static void CompleteFreePlay(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameScene.Instance.GameData.CompleteAllFreePlay();
    }
    
    static void CompleteAll(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameScene.Instance.GameData.CompleteAllLevels();
    }
    
    static void CompleteChampionships(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameScene.Instance.GameData.CompleteAllChampionships();
    }

    /// <summary>
    /// Takes one of two paths. In the overworld, it completes the current map node and fires the
    /// star-collected event. On a hole, it drops the current ball into the hole and then asks the
    /// scene to complete the hole for the current player. In the overworld it does nothing when no
    /// OverworldPlayer exists.
    /// </summary>
    static void CompleteHole(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if (GameScene.InOverworld)
        {
            OverworldPlayer overworldPlayer = OverworldPlayer.Instance;

            if (overworldPlayer != null)
            {
                overworldPlayer.CompleteCurrentNode(true);
                
                // The null check covers the case with no subscribers, where invoking the delegate
                // would throw.
                if (Star.OnStarCollected != null)
                {
                    Star.OnStarCollected.Invoke();
                }
            }
        }
        else
        {
            PlayerCamera.Instance.Ball.EnterHole(null, true);
            GameScene.Instance.TryToCompleteHole(GameScene.CurrentPlayer, null);
        }
    }

    /// <summary>
    /// Acts only in the overworld; on a hole this item does nothing.
    /// </summary>
    static void CompleteSecrets(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if (GameScene.InOverworld)
        {
            OverworldPlayer overworldPlayer = OverworldPlayer.Instance;

            if (overworldPlayer != null)
            {
                overworldPlayer.CompleteCurrentNodeSecrets();
            }
        }
    }
    
    /// <summary>
    /// Sets the cheat flag, marks every hole of every course as completed, and then, only in the
    /// overworld, reveals all map nodes at once. Courses and their Holes arrays must not contain
    /// null entries, since each one is dereferenced.
    /// </summary>
    static void OnUnlockAll(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameData.HasUnlockedAllByCheat = true;
        
        for (int i = 0; i < GameData.Instance.Courses.Length; ++i)
        {
            CourseData aCourse = GameData.Instance.Courses[i];

            for (int a = 0; a < aCourse.Holes.Length; ++a)
            {
                aCourse.Holes[a].Completed = true;
            }
        }
        
        if (GameScene.InOverworld)
        {
            OverworldPlayer overworldPlayer = OverworldPlayer.Instance;

            if (overworldPlayer != null)
            {
                overworldPlayer.InstantlyRevealAllNodes();
            }
        }            
    }
    
    static void OnRetakeShotDelayChanged(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        _retakeShotDelay = menuItem.GetFloatValue();
    }
    
    static void RetakeShot(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Uses the delay from the menu item, which is 1.0 until it is changed.
        PlayerCamera.Instance.Ball.RetakeLastShot(true, _retakeShotDelay);
    }
    
    static void ResetShot(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        PlayerCamera.Instance.Ball.ResetBallToLaunchPos(false);
    }

    static void EnableTimer(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        if ((GameUI.Instance.InGameUI != null))
        {
            GameUI.Instance.InGameUI.EnableTimer();
        }
    }

    static void OnToggleMotionBlur(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // The flag flips only when a PlayerCamera exists, and the label then shows the profile's
        // motion blur state.
        if (PlayerCamera.Instance != null)
        {
            PlayerCamera.Instance.PostProcessing.profile.motionBlur.enabled = !PlayerCamera.Instance.PostProcessing.profile.motionBlur.enabled;            
        }

        menuItem.Text = PlayerCamera.Instance.PostProcessing.profile.motionBlur.enabled ? "Motion Blur <ON>" : "Motion Blur <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    static void OnToggleCameraRestore(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // The flag is static but is flipped only while a PlayerCamera exists. The label is rebuilt
        // from the flag either way.
        if (PlayerCamera.Instance != null)
        {
            PlayerCamera.CameraRestoreTimerEnabled = !PlayerCamera.CameraRestoreTimerEnabled;
        }

        menuItem.Text = PlayerCamera.CameraRestoreTimerEnabled ? "Camera Restore Timer <ON>" : "Camera Restore Timer <OFF>";
        SmartConsole.RefreshMenuText(menuItem);
    }

    /// <summary>
    /// Makes sure DebugPrint and FrameTimings objects exist, then shows or hides the FPS display.
    /// The first press with no HUDFPS in the scene creates one and returns, leaving it enabled;
    /// later presses flip its enabled flag.
    /// </summary>
    static void ToggleHUDFPS(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // The bool cast uses Unity's object conversion, which is false for a destroyed object as
        // well as for null.
        if (!(bool) UnityEngine.Object.FindObjectOfType<DebugPrint>())
        {
            new GameObject("Debug Print").AddComponent<DebugPrint>();
        }
        
        if (!(bool) UnityEngine.Object.FindObjectOfType<FrameTimings>())
        {
            new GameObject("FrameTimings").AddComponent<FrameTimings>();
        }
        
        HUDFPS hudFPS = UnityEngine.Object.FindObjectOfType<HUDFPS>();
        
        if (!(bool) hudFPS)
        {
            hudFPS = new GameObject("HUD FPS").AddComponent<HUDFPS>();

            return;
        }

        hudFPS.enabled = !hudFPS.enabled;
    }
        
    static void RunLevelAnalysis(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }

    static void RunPerfAnalysis(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }
    
    static void RunOverworldAnalysis(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }
    
    static void RunLoadingAnalysis(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }

    static void ClearPerfAnalysis(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
    }

    static void CycleShadowDistance(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Steps by 10 and wraps with modulo 300. From the starting 300, the first press gives 310
        // % 300 = 10, then 20 and so on up to 290, and 290 + 10 gives 0. The value lives in
        // _shadowDistance and is not read back from QualitySettings.
        _shadowDistance = (_shadowDistance + 10.0f) % 300f;
        QualitySettings.shadowDistance = _shadowDistance;
    }
    
    static void CycleShadows(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Moves to the next enum value and wraps to 0 after the last, which assumes the values run
        // from 0 to count - 1. With three names, value 2 goes to 0.
        QualitySettings.shadows = (ShadowQuality)(((int)QualitySettings.shadows + 1) % Enum.GetNames(typeof(ShadowQuality)).Length);
    }
    
    static void CycleShadowResolution(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Uses the same wrap as CycleShadows, counting the names of ShadowResolution.
        QualitySettings.shadowResolution = (ShadowResolution)(((int)QualitySettings.shadowResolution + 1) % Enum.GetNames(typeof(ShadowResolution)).Length);
    }

    static void IncreaseResolution(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Steps by 16 by 9 pixels and keeps the current full-screen mode: 1920x1080 becomes
        // 1936x1089.
        int w = Screen.width + 16;
        int h = Screen.height + 9;
        Screen.SetResolution(w, h, Screen.fullScreen);
    }

    static void DecreaseResolution(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Steps down by the same amount: 1920x1080 becomes 1904x1071.
        int w = Screen.width - 16;
        int h = Screen.height - 9;
        Screen.SetResolution(w, h, Screen.fullScreen);
    }

    static void ToggleProjectors(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Uses the first projector's state as the reference and sets every projector to the
        // opposite, so a mixed set becomes uniform. With the first on and the second off, both end
        // off. Nothing happens when the scene has no projectors.
        Projector[] projectors = Object.FindObjectsOfType<Projector>();

        if (projectors.Length > 0)
        {
            bool enabled = projectors[0].enabled;

            foreach (Projector proj in projectors)
            {
                proj.enabled = !enabled;
            }
        }
    }
    
    static void ToggleChromaticAberration(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // This and the next three toggles take one effect setting from the hole camera's
        // post-processing profile and invert its enabled flag, so they need a PlayerCamera to
        // exist.
        var chromaticAberration = PlayerCamera.Instance.PostProcessing.profile.chromaticAberration;
        chromaticAberration.enabled = !chromaticAberration.enabled;
    }
    
    static void ToggleBloom(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        var bloom = PlayerCamera.Instance.PostProcessing.profile.bloom;
        bloom.enabled = !bloom.enabled;
    }
    
    static void ToggleFog(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        var fog = PlayerCamera.Instance.PostProcessing.profile.fog;
        fog.enabled = !fog.enabled;
    }
    static void ToggleColorGrading(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        var grading = PlayerCamera.Instance.PostProcessing.profile.colorGrading;
        grading.enabled = !grading.enabled;
    }
    
    static void ToggleAmplifyOcclusion(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Prefers the hole camera's ambient occlusion. With no PlayerCamera it falls back to the
        // AmplifyOcclusionEffect component on the overworld camera.
        Behaviour ambientOcc = PlayerCamera.Instance != null ? PlayerCamera.Instance.AmbientOcclusion :
            OverworldPlayer.Instance.CameraObj.GetComponent<AmplifyOcclusionEffect>();

        ambientOcc.enabled = !ambientOcc.enabled;
    }

    static void ToggleAA(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // On a hole this switches the post-process layer between no antialiasing and FXAA, so any
        // other mode, such as temporal, goes to None. Without a PlayerCamera it flips the
        // antialiasing setting of the overworld profile instead.
        if (PlayerCamera.Instance != null)
        {
            var aa = PlayerCamera.Instance.PostProcessLayer;
            aa.antialiasingMode = aa.antialiasingMode == PostProcessLayer.Antialiasing.None ?
                PostProcessLayer.Antialiasing.FastApproximateAntialiasing : PostProcessLayer.Antialiasing.None;
        }
        else
        {
            OverworldPlayer.Instance.PostProcessing.profile.antialiasing.enabled =
                !OverworldPlayer.Instance.PostProcessing.profile.antialiasing.enabled;
        }
    }

    static void TogglePP1(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // PP1 turns the hole camera's whole post-processing component on or off, and PP2 does the
        // same for its post-process layer. Both need a PlayerCamera.
        var aa = PlayerCamera.Instance.PostProcessing;
        aa.enabled = !aa.enabled;
    }

    static void TogglePP2(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        var aa = PlayerCamera.Instance.PostProcessLayer;
        aa.enabled = !aa.enabled;
    }

    static void CycleDirectionalLightImportance(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Advances every directional light in the scene to its next render mode, wrapping after
        // the last by counting values with GetValues. Other light types are left alone.
        var lights = Object.FindObjectsOfType<Light>();

        foreach (Light light in lights)
        {
            if (light.type == LightType.Directional)
            {
                light.renderMode = (LightRenderMode)(((int)light.renderMode + 1) % Enum.GetValues(typeof(LightRenderMode)).Length);
            }
        }
    }

    static void OnSaveToFile(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        // Saving and loading both go through the GameData singleton.
        GameData.Instance.SaveToFile();
    }

    static void OnLoadFromFile(SmartConsole consoleWindow, SmartConsole.SmartMenuItem menuItem)
    {
        GameData.Instance.LoadFromFile();
    }
}
