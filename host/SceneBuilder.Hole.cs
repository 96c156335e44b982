// The host's part of loading a hole's scene: its terrain (restored by a TerrainLoader from the hole's DevTerrainData
// file), its tee and its cup where that file puts them (PlayerTerrainData's Tee and MainHole), and the ground under
// the course that counts as out of bounds (the tutorial's own objects are in SceneBuilder.Tutorial.cs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>The terrains' name in every hole scene; with the scene's name it names the terrain file.</summary>
    const string TerrainName = "Terrain";

    /// <summary>The tile set and surfaces that every hole's terrain uses.</summary>
    const string TerrainConfigPath = "Terrain/Config";

    /// <summary>Where the terrain file puts the tee, the cup and the props, in the form PlayerTerrainData keeps them, and its bounds.</summary>
    [Serializable]
    class HolePlacement
    {
        public PropData Tee;
        public PropData MainHole;
        public PropData[] props;
        public int MinX, MinZ, MaxX, MaxZ;
    }

    /// <summary>The tile set, its blocks' and trees' prefabs complete.</summary>
    static TerrainConfig TerrainConfig()
    {
        TerrainConfig config = Resources.Load<TerrainConfig>(TerrainConfigPath);
        foreach (TerrainTile tile in config.TerrainTiles)
            if (tile.Block != null)
                Prefabs.Complete(tile.Block);
        foreach (TerrainProp tree in config.TerrainTrees)
            Prefabs.Complete(tree);
        return config;
    }

    static void BuildHole(string scene, HoleData hole, Transform root)
    {
        TerrainConfig config = TerrainConfig();
        // The scene's own objects stand at its root: the GameScene object that root belongs to hands over to the kept one.
        GameObject terrainObj = new GameObject(TerrainName);
        BlockyTerrain terrain = terrainObj.AddComponent<BlockyTerrain>();
        terrain.TerrainConfig = config;
        terrain.STRIPPED = true;
        new GameObject("TerrainLoader", typeof(TerrainLoader));

        PlayerStart start = Engine.CreateSceneObject<PlayerStart>("PlayerStart");
        start.transform.position = new Vector3(0, 1, 0);
        GolfHole cup = Engine.CreateSceneObject<GolfHole>("Hole");
        cup.HoleSuccessSound = "SFX_HoleSuccess";
        cup.transform.position = new Vector3(0, 0, 20);
        SphereCollider cupTrigger = cup.gameObject.AddComponent<SphereCollider>();
        cupTrigger.isTrigger = true;
        cupTrigger.radius = 0.5f;
        Prefabs.Complete(cup); // the cup's bottom
        string file = TerrainHelper.GetPath(scene + "_" + TerrainName);
        if (File.Exists(file))
        {
            HolePlacement placement = JsonUtility.FromJson<HolePlacement>(File.ReadAllText(file));
            placement.Tee?.To(start.transform);
            placement.MainHole?.To(cup.transform);
            BuildHoleProps(config, placement.props, hole);
            LinkHoleProps(config, terrain);
            if (UnityEngine.Object.FindObjectOfType<PlayerMoveableObject>() != null)
                BuildHoleWalls(placement);
        }

        BuildDeadGround();
        BuildLooks();
        if (scene == GameData.TutorialScene)
            BuildTutorial(root);
        else
            BuildHoleTitle(start.transform);
        if (scene == EditorScene)
            BuildEditor(hole);
    }

    /// <summary>
    /// The hole's title projected on the ground before the tee (ProjectedText with no text of its own shows the hole's
    /// name) and a TutorialHandler, each with no tutorial card of its own unless the scene gives one.
    /// </summary>
    static void BuildHoleTitle(Transform tee)
    {
        ProjectedText title = Engine.CreateSceneObject<ProjectedText>("ProjectedText");
        title.transform.position = tee.position + tee.forward * 3;
        title.Camera = Engine.CreateSceneObject<Camera>("Camera", title.transform); // the dissolve's camera (no placeholder: a singleton type)
        Engine.CreateSceneObject<TutorialHandler>("TutorialHandler");
    }

    /// <summary>
    /// The course objects that the terrain file places (its props, as PlayerTerrainData keeps them: an index into
    /// TerrainConfig.Props and a pose): each a copy of its prefab, standing in the scene where the file puts it. The
    /// prefabs' own parts left unset (particles, effects, a collectible's touch collider) are filled first, as a prefab
    /// holds them. The stars among them stand for the hole's star flags, in order.
    /// </summary>
    static void BuildHoleProps(TerrainConfig config, PropData[] props, HoleData hole)
    {
        if (GameData.Instance.StarPrefab != null)
            Prefabs.Complete(GameData.Instance.StarPrefab);
        if (props == null)
            return;
        foreach (LevelProp prefab in config.Props)
            foreach (MonoBehaviour part in prefab.GetComponents<MonoBehaviour>())
                if (part != prefab)
                {
                    Prefabs.Complete(part);
                    Engine.Prepare(part);
                }
        int stars = 0;
        Transform challenge = null, cameraPath = null;
        foreach (PropData prop in props)
        {
            prop.Load();
            LevelProp copy = UnityEngine.Object.Instantiate(config.Props[prop.propIndexInCategory], prop.localPosition, prop.localRotation);
            copy.transform.localScale = prop.localScale;
            copy.PropIndexInCategory = prop.propIndexInCategory;
            copy.PropIDInWorld = prop.PropIDInWorld;
            ParentToOwner(copy, copy.GetComponent<TimedMultiCollectTrigger>() != null || copy.GetComponent<OrbPathTrigger>() != null,
                copy.GetComponent<MultiCollectOrb>() != null || copy.GetComponent<OrbPathOrb>() != null, ref challenge);
            ParentToOwner(copy, copy.GetComponent<SplineController>() != null, copy.name.StartsWith(CameraPathNode), ref cameraPath);
            Star star = copy.GetComponent<Star>();
            if (star != null && stars < hole.StarFlags.Count)
                star.Flag = hole.StarFlags[stars++];
        }
    }

    /// <summary>The empty prop that stands for a camera path's node.</summary>
    const string CameraPathNode = "CameraPathNode";

    /// <summary>
    /// A prop that its owner's prefab would hold as a child (a challenge trigger's orbs, a camera path's nodes, in
    /// order) stands in the terrain file after its owner, each where it is placed, and goes under the last owner
    /// placed before it.
    /// </summary>
    static void ParentToOwner(LevelProp copy, bool isOwner, bool isPart, ref Transform owner)
    {
        if (isOwner)
            owner = copy.transform;
        else if (isPart && owner != null)
            copy.transform.SetParent(owner, true);
    }

    /// <summary>
    /// What a prop's prefab can't hold, set on the placed course objects before they wake: a field naming another prop's
    /// prefab (a warp hole's exit), or a list of them (a prop's own object among them), gets that prop's copy nearest to it
    /// in the scene (a list naming one prop again its next nearest), and a terrain field left unset (a surface switcher's)
    /// gets the hole's terrain. What a prop shows when it acts stands hidden until then, as the scene holds it (the objects
    /// a switch or trigger activates, the hole a shaky tree group or lava switch grows), and the triggers that a
    /// multi-trigger counts call it when passed, as the scene wires them.
    /// </summary>
    static void LinkHoleProps(TerrainConfig config, BlockyTerrain terrain)
    {
        LevelProp[] placed = UnityEngine.Object.FindObjectsOfType<LevelProp>();
        foreach (LevelProp copy in placed)
            foreach (MonoBehaviour part in copy.GetComponents<MonoBehaviour>())
                foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object value = field.GetValue(part);
                    if (value is System.Collections.IList list && !(value is Array)) // a list of props (a cheat's trigger sequence): each entry so
                    {
                        var taken = new System.Collections.Generic.List<object>();
                        for (int i = 0; i < list.Count; i++)
                            taken.Add(list[i] = NearestCopy(config, placed, copy, list[i], taken) ?? list[i]);
                    }
                    else if (value is Component target && config.Props.Contains(target.GetComponent<LevelProp>()))
                        field.SetValue(part, NearestCopy(config, placed, copy, value));
                    else if (field.FieldType == typeof(BlockyTerrain) && value == null)
                        field.SetValue(part, terrain);
                }
        foreach (LevelProp copy in placed)
        {
            var shown = new System.Collections.Generic.List<UnityEngine.Object>();
            if (copy.GetComponent<ShakyTreeGroup>() is ShakyTreeGroup group)
                shown.Add(group.Hole);
            if (copy.GetComponent<LavaSwitch>() is LavaSwitch lava)
                shown.AddRange(lava.ObjectsToActivate.Append<UnityEngine.Object>(lava.TargetHole));
            if (copy.GetComponent<Peltelix.Core.TriggerObject>() is Peltelix.Core.TriggerObject trigger)
                shown.AddRange(trigger.ObjectsToActivate);
            foreach (UnityEngine.Object hidden in shown)
                (hidden as GameObject ?? (hidden as Component)?.gameObject)?.SetActive(false);
            if (copy.GetComponent<MultiTriggerInShot>() is MultiTriggerInShot multi)
                foreach (Peltelix.Core.TriggerObject counted in multi.Triggers)
                    counted.TriggerEvent.AddPersistentListener(multi, nameof(MultiTriggerInShot.OnPassThroughTrigger), counted);
        }
    }

    /// <summary>
    /// For a part of a prop's prefab (or its object): that part of the prop's copy nearest to copy in the scene, other than
    /// those a list has taken (null when none is placed). A list's entries are loaded as their own type, apart from the
    /// config's, so they are known by the prefab's name.
    /// </summary>
    static object NearestCopy(TerrainConfig config, LevelProp[] placed, LevelProp copy, object value, System.Collections.Generic.List<object> taken = null)
    {
        Component target = value as Component ?? (value as GameObject)?.transform;
        int index = target == null ? -1 : taken != null ? config.Props.FindIndex(prop => prop.name == target.name)
            : config.Props.IndexOf(target.GetComponent<LevelProp>());
        if (index < 0)
            return null;
        return placed.Where(other => other.PropIndexInCategory == index)
            .OrderBy(other => (other.transform.position - copy.transform.position).sqrMagnitude)
            .Select(other => value is GameObject ? other.gameObject : (object)other.GetComponent(value.GetType()))
            .FirstOrDefault(part => taken == null || !taken.Contains(part));
    }

    /// <summary>
    /// The walls that bound a hole the player moves (PlayerMoveableObject slides it along them): one mesh of upright faces,
    /// on their own layer, along the terrain's edges. The ball passes them.
    /// </summary>
    static void BuildHoleWalls(HolePlacement placement)
    {
        GameObject walls = new GameObject("HoleWall");
        walls.layer = LayerMask.NameToLayer("HoleWall");
        Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Ball"), walls.layer);
        Vector3[] corners = { new Vector3(placement.MinX, 0, placement.MinZ), new Vector3(placement.MaxX + 1, 0, placement.MinZ),
            new Vector3(placement.MaxX + 1, 0, placement.MaxZ + 1), new Vector3(placement.MinX, 0, placement.MaxZ + 1) };
        var vertices = new System.Collections.Generic.List<Vector3>();
        var triangles = new System.Collections.Generic.List<int>();
        for (int i = 0; i < 4; i++)
        {
            Vector3 a = corners[i], b = corners[(i + 1) % 4];
            triangles.AddRange(new[] { vertices.Count, vertices.Count + 1, vertices.Count + 2, vertices.Count + 2, vertices.Count + 1, vertices.Count + 3 });
            vertices.AddRange(new[] { a, b, a + Vector3.up * 5, b + Vector3.up * 5 });
        }
        Mesh mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
        walls.AddComponent<MeshCollider>().sharedMesh = mesh;
    }

    /// <summary>
    /// The ground at the bottom of the level: out of bounds in normal play, death ground in battles, each a wide volume
    /// under the course on its layer.
    /// </summary>
    static void BuildDeadGround()
    {
        GameObject deadGround = new GameObject("DeadGround");
        deadGround.SetActive(false);
        DeadGround ground = deadGround.AddComponent<DeadGround>();
        ground.NormalGround = GroundVolume("NormalGround", "OutOfBounds", deadGround.transform, true);
        ground.DeathGround = GroundVolume("DeathGround", "Death", deadGround.transform, false);
        // The death ground's surface stands at its position (where its death effects play): 5 below the course, or on a
        // hole with lava where its LavaSurface prop stands, the height the lava rises to.
        LevelProp lava = UnityEngine.Object.FindObjectsOfType<LevelProp>().FirstOrDefault(prop => prop.name.StartsWith(LavaSurface));
        ground.DeathGround.transform.position = lava != null ? lava.transform.position : new Vector3(0, -5, 0);
        ground.DeathGround.GetComponent<BoxCollider>().center = new Vector3(0, -5, 0);
        Engine.PrepareSceneObject(deadGround); // its effect prefabs
        deadGround.SetActive(true);
    }

    /// <summary>The empty prop that marks the height of a hole's lava.</summary>
    const string LavaSurface = "LavaSurface";

    static GameObject GroundVolume(string name, string layer, Transform parent, bool trigger)
    {
        GameObject ground = new GameObject(name, typeof(MeshRenderer));
        Prefabs.Complete(ground.GetComponent<MeshRenderer>()); // its blank material, keyed while a shader bubble shows
        ground.layer = LayerMask.NameToLayer(layer);
        ground.transform.SetParent(parent);
        ground.transform.position = new Vector3(0, -10, 0);
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(400, 10, 400);
        box.isTrigger = trigger;
        return ground;
    }
}
