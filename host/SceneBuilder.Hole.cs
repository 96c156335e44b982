// The host's part of loading a hole's scene: its terrain (restored by a TerrainLoader from the hole's DevTerrainData
// file), its tee and its cup where that file puts them (PlayerTerrainData's Tee and MainHole), and the ground under
// the course that counts as out of bounds (the tutorial's own objects are in SceneBuilder.Tutorial.cs).
using System;
using System.IO;
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>The terrains' name in every hole scene; with the scene's name it names the terrain file.</summary>
    const string TerrainName = "Terrain";

    /// <summary>The tile set and surfaces that every hole's terrain uses.</summary>
    const string TerrainConfigPath = "Terrain/Config";

    /// <summary>Where the terrain file puts the tee and the cup, in the form PlayerTerrainData keeps them.</summary>
    [Serializable]
    class HolePlacement
    {
        public PropData Tee;
        public PropData MainHole;
        public PropData[] props;
    }

    static void BuildHole(string scene, HoleData hole, Transform root)
    {
        TerrainConfig config = Resources.Load<TerrainConfig>(TerrainConfigPath);
        foreach (TerrainTile tile in config.TerrainTiles)
            if (tile.Block != null)
                Prefabs.Complete(tile.Block);
        foreach (TerrainProp tree in config.TerrainTrees)
            Prefabs.Complete(tree);
        // The scene's own objects stand at its root: the GameScene object that root belongs to hands over to the kept one.
        GameObject terrainObj = new GameObject(TerrainName);
        BlockyTerrain terrain = terrainObj.AddComponent<BlockyTerrain>();
        terrain.TerrainConfig = config;
        terrain.STRIPPED = true;
        new GameObject("TerrainLoader", typeof(TerrainLoader));

        PlayerStart start = Engine.CreateSceneObject<PlayerStart>("PlayerStart");
        start.transform.position = new Vector3(0, 1, 0);
        GolfHole cup = Engine.CreateSceneObject<GolfHole>("Hole");
        cup.transform.position = new Vector3(0, 0, 20);
        SphereCollider cupTrigger = cup.gameObject.AddComponent<SphereCollider>();
        cupTrigger.isTrigger = true;
        cupTrigger.radius = 0.5f;
        string file = TerrainHelper.GetPath(scene + "_" + TerrainName);
        if (File.Exists(file))
        {
            HolePlacement placement = JsonUtility.FromJson<HolePlacement>(File.ReadAllText(file));
            placement.Tee?.To(start.transform);
            placement.MainHole?.To(cup.transform);
            BuildHoleProps(config, placement.props, hole);
        }

        BuildDeadGround();
        if (scene == GameData.TutorialScene)
            BuildTutorial(root);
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
        foreach (PropData prop in props)
        {
            prop.Load();
            LevelProp copy = UnityEngine.Object.Instantiate(config.Props[prop.propIndexInCategory], prop.localPosition, prop.localRotation);
            copy.transform.localScale = prop.localScale;
            copy.PropIndexInCategory = prop.propIndexInCategory;
            copy.PropIDInWorld = prop.PropIDInWorld;
            Star star = copy.GetComponent<Star>();
            if (star != null && stars < hole.StarFlags.Count)
                star.Flag = hole.StarFlags[stars++];
        }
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
        Engine.PrepareSceneObject(deadGround); // its effect prefabs
        deadGround.SetActive(true);
    }

    static GameObject GroundVolume(string name, string layer, Transform parent, bool trigger)
    {
        GameObject ground = new GameObject(name, typeof(MeshRenderer));
        ground.layer = LayerMask.NameToLayer(layer);
        ground.transform.SetParent(parent);
        ground.transform.position = new Vector3(0, -10, 0);
        BoxCollider box = ground.AddComponent<BoxCollider>();
        box.size = new Vector3(400, 10, 400);
        box.isTrigger = trigger;
        return ground;
    }
}
