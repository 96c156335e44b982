// The host's part of loading a scene: it makes the objects that the named scene holds, from the game's data.
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class SceneBuilder
{
    /// <summary>The game's data asset, which the start scene's GameScene object carries.</summary>
    public static GameData GameData => _gameData ?? (_gameData = Resources.Load<GameData>("GameData"));
    static GameData _gameData;

    /// <summary>The scenes in build order; the first is the one the game starts in.</summary>
    public static List<string> SceneNames
    {
        get
        {
            var names = new List<string> { GameData.StartScene, GameData.MainMenuScene, GameData.CourseSelectorScene,
                GameData.TutorialScene, GameData.OverworldScene, GameData.DummyOverworldScene };
            foreach (CourseData course in GameData.Courses)
                names.AddRange(course.Holes.Select(hole => hole.Scene).Prepend(course.Scene));
            names.AddRange(GameData.SplashScenes.Select(hole => hole.Scene));
            return names.Where(name => !string.IsNullOrEmpty(name)).Distinct().ToList();
        }
    }

    public static void Build(string scene)
    {
        if (scene == GameData.StartScene)
        {
            BuildStartScene();
            return;
        }
        // Every other scene holds a GameScene too; it hands the scene over to the one kept from the start.
        GameObject root = new GameObject("GameScene");
        root.SetActive(false);
        root.AddComponent<GameScene>().GameData = GameData;
        HoleData hole = GameData.GetHoleFromSceneName(scene, out _, out _, out _);
        if (hole != null && !hole.IsMapLevel)
            BuildHole(scene, hole, root.transform);
        else if (hole != null || scene == GameData.OverworldScene || scene == GameData.DummyOverworldScene)
            BuildOverworld(scene, root.transform);
        else
            BuildMenuScene(scene, root.transform);
        Engine.PrepareSceneObject(root);
        root.SetActive(true);
    }

    /// <summary>The boot object: GameScene with its data, its GameUI, the input modules and the input store.</summary>
    static void BuildStartScene()
    {
        GameObject root = new GameObject("GameScene");
        root.SetActive(false);
        GameScene gameScene = root.AddComponent<GameScene>();
        gameScene.GameData = GameData;
        gameScene.MasterAudioPrefab = Prefabs.MasterAudio();
        // The audio mixer's snapshots: normal play, and focused while the player holds their breath.
        gameScene.NormalAudioMixerSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Normal" };
        gameScene.FocusedAudioMixerSnapshot = new UnityEngine.Audio.AudioMixerSnapshot { name = "Focused" };
        if (GameData.BallPrefab == null)
            GameData.BallPrefab = Prefabs.Ball();

        GameObject input = new GameObject("InputModuleHolder", typeof(EventSystem));
        input.transform.SetParent(root.transform);
        for (int player = 0; player < GameScene.MAX_PLAYERS; player++)
            input.AddComponent<RewiredStandaloneInputModule>().RewiredPlayerIds = new[] { player };
        gameScene.InputModuleHolder = input;

        new GameObject("UserDataStore", typeof(Rewired.Data.UserDataStore_PlayerPrefs)).transform.SetParent(root.transform);
        new GameObject("GameUI", typeof(RectTransform), typeof(GameUI)).transform.SetParent(root.transform);

        Engine.PrepareAsset(GameData);
        Engine.PrepareSceneObject(root);
        root.SetActive(true);
    }
}
