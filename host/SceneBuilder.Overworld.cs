// The host's part of loading the overworld map's scene: the map root that stays loaded while holes are played (its
// manager, lights, water reflection, one node per place on the map linked by routes, and the player's ball with its
// camera), laid out from the map's data file (Resources/Maps/<scene>). The dummy map scene holds nothing of its own:
// the game loads it to show the root it kept.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.PostProcessing;

public static partial class SceneBuilder
{
    static void BuildOverworld(string scene, Transform root)
    {
        OverworldMapData map = Resources.Load<OverworldMapData>("Maps/" + scene);
        if (map == null || OverworldRoot.Instance != null)
            return;
        GameObject world = new GameObject("OverworldRoot");
        world.SetActive(false);
        world.AddComponent<OverworldRoot>();
        OverworldManager manager = new GameObject("OverworldManager", typeof(OverworldManager)).GetComponent<OverworldManager>();
        manager.transform.SetParent(world.transform);
        manager.BaseFlagMaterial = new Material((Shader)null) { name = "Flag" };
        manager.FlagWithStarMaterial = new Material((Shader)null) { name = "FlagWithStar" };
        Sun("MainLight", typeof(MainLightSource)).transform.SetParent(world.transform);
        Sun("BackLight", typeof(BackLightSource)).transform.SetParent(world.transform);
        new GameObject("WaterReflection", typeof(MirrorReflectionShared)).transform.SetParent(world.transform);
        if (RenderSettings.skybox == null)
            RenderSettings.skybox = new Material((Shader)null) { name = "Skybox" };

        // The places, then their routes: a link names the place it leads to.
        var nodes = new Dictionary<string, MapNode>();
        var places = map.Worlds.SelectMany(group => group.Nodes).ToList();
        var teleports = new HashSet<string>(places.SelectMany(place => place.Links.Where(link => link.IsTeleport)
            .SelectMany(link => new[] { place.Name, link.Node })));
        foreach (OverworldMapData.World group in map.Worlds)
        {
            Transform groupObject = new GameObject(group.Name, typeof(OverworldWorldGroup)).transform;
            groupObject.SetParent(world.transform);
            groupObject.GetComponent<OverworldWorldGroup>().LinesMaterial = new Material((Shader)null) { name = "Lines" };
            foreach (OverworldMapData.Place place in group.Nodes)
            {
                MapNode node = new GameObject(place.Name, typeof(MapNode)).GetComponent<MapNode>();
                node.transform.SetParent(groupObject);
                node.transform.position = place.Position;
                node.Level = place.Level;
                node.PropsVisibleAlways = true;
                if (place.Level != null || teleports.Contains(place.Name))
                    {
                    node.GolfHole = new GameObject("GolfHole", typeof(SphereCollider), typeof(GolfHole)).GetComponent<GolfHole>();
                    node.GolfHole.GetComponent<SphereCollider>().isTrigger = true;
                    node.GolfHole.transform.SetParent(node.transform, false);
                }
                nodes[place.Name] = node;
            }
            manager.UIMapData.Add(new OverworldManager.UIMapNode
            {
                Node = nodes[group.Node], Pos = group.Pos, ParentObjects = groupObject, Course = group.Course,
                NextCourse = group.NextCourse, ExtraConnectors = new List<Vector2>(),
            });
        }
        foreach (OverworldMapData.Place place in places)
            foreach (OverworldMapData.Link link in place.Links)
                nodes[place.Name].Connections.Add(new MapConnector.Connection
                {
                    Node = nodes[link.Node], IsTeleport = link.IsTeleport, StarsRequired = link.StarsRequired,
                    CollectiblesRequired = link.CollectiblesRequired,
                });
        manager.StartNode = nodes.Values.FirstOrDefault(node => node.Level != null && node.Level == GameData.FirstLevel);

        BuildOverworldPlayer(world.transform);
        Engine.PrepareSceneObject(world);
        // The map's worlds grow no grass of their own.
        foreach (OverworldWorldGroup group in world.GetComponentsInChildren<OverworldWorldGroup>(true))
            group.GrassPrefab = null;
        world.SetActive(true);
    }

    /// <summary>The map's ball: the ball and its mesh, the camera on its holder, and the animator that drops it into a hole.</summary>
    static void BuildOverworldPlayer(Transform world)
    {
        GameObject playerObject = new GameObject("OverworldPlayer", typeof(Animator), typeof(OverworldPlayer));
        playerObject.transform.SetParent(world);
        OverworldPlayer player = playerObject.GetComponent<OverworldPlayer>();
        player.Animator = playerObject.GetComponent<Animator>();
        // The enter-hole clip: its sound partway, then the call that lets the hole's scene load.
        player.Animator.runtimeAnimatorController = AnimatorController("EnterHole", 1f, (0.3f, "PlayEnterHoleSound"), (0.8f, "BeginLevelLoad"));

        player.Ball = new GameObject("Ball");
        player.Ball.transform.SetParent(playerObject.transform);
        player.Ball.transform.localPosition = new Vector3(0, 0.5f, 0);
        player.BallMesh = new GameObject("BallMesh", typeof(MeshRenderer));
        player.BallMesh.transform.SetParent(player.Ball.transform);

        player.CameraHolder = new GameObject("CameraHolder").transform;
        player.CameraHolder.SetParent(playerObject.transform);
        GameObject cameraObject = new GameObject("Camera", typeof(Camera), typeof(AudioListener), typeof(PostProcessingBehaviour), typeof(AmplifyOcclusionEffect));
        cameraObject.transform.SetParent(player.CameraHolder);
        cameraObject.transform.localPosition = new Vector3(0, 30, -25);
        cameraObject.transform.localEulerAngles = new Vector3(50, 0, 0);
        player.CameraObj = cameraObject.GetComponent<Camera>();
        player.PostProcessing = cameraObject.GetComponent<PostProcessingBehaviour>();
        Prefabs.Complete(player.PostProcessing);
        player.AmbientOcclusion = cameraObject.GetComponent<AmplifyOcclusionEffect>();
        player.RevealShaderSizeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        player.RevealEffectSizeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        player.RevealEffectAlphaCurve = AnimationCurve.Linear(0, 1, 1, 0);
        player.SecretHolePositionCurve = AnimationCurve.Linear(0, 0, 1, -1);
    }

    static bool _animatorTransitions;

    /// <summary>
    /// A one-state animator controller whose clip sends the given animation events. The map's ball's controller
    /// goes to its EnterHole state when its EnterHole bool is raised, as the scene's controller does.
    /// </summary>
    internal static RuntimeAnimatorController AnimatorController(string state, float length, params (float time, string function)[] events)
    {
        if (!_animatorTransitions)
        {
            _animatorTransitions = true;
            Animator.ParameterSet += (animator, name, value) =>
            {
                if (name == "EnterHole" && value is true && animator.GetComponent<OverworldPlayer>() != null)
                    animator.Play("EnterHole");
            };
        }
        var clip = new AnimationClip { name = state };
        clip.SetTiming(length, false);
        foreach (var (time, function) in events)
            clip.AddEvent(new AnimationEvent { time = time, functionName = function });
        return new RuntimeAnimatorController { name = state, animationClips = new[] { clip } };
    }
}

/// <summary>The layout of an overworld map scene, as its data file holds it: worlds of places linked by routes.</summary>
public class OverworldMapData : ScriptableObject
{
    [Serializable]
    public class Link
    {
        public string Node;
        public bool IsTeleport;
        public int StarsRequired;
        public int CollectiblesRequired;
    }

    [Serializable]
    public class Place
    {
        public string Name;
        public HoleData Level;
        public Vector3 Position;
        public List<Link> Links = new List<Link>();
    }

    /// <summary>A world group: its course, its place on the map screen, the place fast travel goes to, and its places.</summary>
    [Serializable]
    public class World
    {
        public string Name;
        public CourseData Course;
        public CourseData NextCourse;
        public Vector2 Pos;
        public string Node;
        public List<Place> Nodes = new List<Place>();
    }

    public List<World> Worlds = new List<World>();
}
