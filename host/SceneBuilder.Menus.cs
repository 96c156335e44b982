// The host's part of loading the menu scenes, the splash and main menu and the course selector, and of the final
// hole's end of the game. Both menu scenes hold the splash camera orbiting its title terrain, the course selector's
// camera and light, and one preview terrain per course, in their order along x, each a scene root marked with its course.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;

public static partial class SceneBuilder
{
    static void BuildMenuScene(string scene, Transform root)
    {
        if (scene != GameData.MainMenuScene && scene != GameData.CourseSelectorScene)
            return;
        BuildSplashCamera();

        for (int i = 0; i < GameData.Courses.Length; i++)
        {
            GameObject terrain = MenuObject(GameData.Courses[i].name, null, typeof(BlockyTerrain), typeof(SceneSelection));
            terrain.GetComponent<SceneSelection>().Course = GameData.Courses[i];
            terrain.transform.position = new Vector3(GameData.Courses[i].DefaultPosition * SceneSelection.X_OFFSET_PER_COURSE, 0, 0);
            Preview(terrain.GetComponent<BlockyTerrain>(), GameData.Courses[i]);
            Wake(terrain);
        }

        GameObject light = MenuObject("CourseSelectorLight", null, typeof(Light));
        light.GetComponent<Light>().type = LightType.Directional;
        Wake(light);
        GameObject camera = MenuObject("MenuCamera", null, typeof(MenuCamera));
        camera.transform.position = new Vector3(0, 6, -12);
        camera.GetComponent<MenuCamera>().CourseSelectorLight = light.GetComponent<Light>();
        Wake(camera);
    }

    /// <summary>
    /// A course's preview: the terrain of its first hole that has a terrain file, as a model half the courses' spacing long,
    /// turned to run along the row from its tee on the left, so that it rests under its label.
    /// </summary>
    static void Preview(BlockyTerrain terrain, CourseData course)
    {
        string file = course.Holes.Select(hole => TerrainHelper.GetPath(hole.Scene + "_" + TerrainName)).FirstOrDefault(File.Exists);
        if (file == null)
            return;
        terrain.TerrainConfig = TerrainConfig();
        terrain.StrippedTerrainData = new TextAsset(File.ReadAllText(file));
        terrain.STRIPPED = true; // it loads itself from its data
        DevTerrainData data = JsonUtility.FromJson<DevTerrainData>(terrain.StrippedTerrainData.text);
        terrain.transform.rotation = Quaternion.Euler(0, 90, 0);
        terrain.transform.localScale = Vector3.one * SceneSelection.X_OFFSET_PER_COURSE / 2 / (data.MaxZ - data.MinZ + 1);
    }

    /// <summary>The title camera: its camera with the post effects, its anchor, and the title terrain with its light.</summary>
    static void BuildSplashCamera()
    {
        GameObject splashObject = MenuObject("SplashCamera", null, typeof(SplashCamera));
        SplashCamera splash = splashObject.GetComponent<SplashCamera>();
        GameObject holder = MenuObject("CameraHolder", splash.transform);
        holder.transform.localPosition = new Vector3(0, 8, -20);
        GameObject camera = MenuObject("Camera", splash.transform, typeof(Camera), typeof(PostProcessingBehaviour), typeof(AmplifyOcclusionEffect));
        camera.GetComponent<PostProcessingBehaviour>().profile = ScriptableObject.CreateInstance<PostProcessingProfile>();
        splash.Camera = camera.GetComponent<Camera>();
        splash.AmbientOcclusion = camera.GetComponent<AmplifyOcclusionEffect>();
        splash.CameraHolder = holder.transform;

        GameObject terrain = MenuObject("TitleTerrain", splash.transform, typeof(MainMenuTerrainAnchor));
        terrain.GetComponent<MainMenuTerrainAnchor>().BackgroundAudio = Resources.Load<BackgroundAudioData>("Audio/Splash");
        MenuObject("Light", terrain.transform, typeof(Light));
        terrain.SetActive(false); // the splash camera shows one of its terrains
        splash.Terrains = new[] { terrain.GetComponent<MainMenuTerrainAnchor>() };
        Wake(splashObject);
    }

    /// <summary>The final hole's end: its cup leaves the win to the end sequence, which it starts when the ball drops in.</summary>
    static void BuildEndOfGame()
    {
        GameObject end = MenuObject("CompleteGame", null, typeof(CompleteGame));
        Wake(end);
        GolfHole cup = UnityEngine.Object.FindObjectOfType<GolfHole>();
        cup.BypassHoleCompletion = true;
        cup.EnterEvent.AddListener(end.GetComponent<CompleteGame>().Complete);
    }

    /// <summary>An object as the scene holds it; a root waits inactive so that its references are set before it wakes.</summary>
    static GameObject MenuObject(string name, Transform parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
            go.SetActive(false);
        go.transform.SetParent(parent, false);
        foreach (Type type in components)
            go.AddComponent(type);
        return go;
    }

    static void Wake(GameObject go)
    {
        Engine.PrepareSceneObject(go);
        go.SetActive(true);
    }
}
