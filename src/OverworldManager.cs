/*
 * Builds the overworld map graph when the scene wakes. It gathers every MapNode into the static
 * MapNodes list, prepares and links them, and picks the node the player starts on. From a set of
 * seed nodes it searches for unlocked nodes and then spawns the visible links. After the component
 * has been disabled and the overworld loads again, OnLoadedOverworld repeats the start-node choice
 * and the unlock search for seeds not handled before, then plays the unlock animations. Instance,
 * MapNodes and Player are static and shared with other code; they are valid from Awake until
 * OnDestroy clears them.
 */
using Rewired;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class OverworldManager : MonoBehaviour
{
    private static OverworldManager _instance;
    public static OverworldManager Instance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Filled in Awake and nulled in OnDestroy, so the static reveal and animation methods below
    /// only work while a manager is alive.
    /// </summary>
    public static List<MapNode> MapNodes;
    public MapNode StartNode;
    public Material BaseFlagMaterial;
    public Material FlagWithStarMaterial;
    public float FlagEmissive = 4;
    public float FlagWithStarEmissive = 7;
    public float NoSSAOFlagEmissive = 1;
    public float NoSSAOFlagWithStarEmissive = 1;
    public static OverworldPlayer Player;

    public List<LightingGroup> Lighting = new List<LightingGroup>();
    [Serializable]
    public class UIMapNode
    {
        public MapNode Node;
        public Vector2 Pos;
        public Transform ParentObjects;
        public CourseData Course;
        public CourseData NextCourse;
        public List<Vector2> ExtraConnectors;
    }

    public List<UIMapNode> UIMapData = new List<UIMapNode>();

    /// <summary>
    /// Seed nodes already searched for unlocks; the reload path skips these so only new seeds are
    /// searched again.
    /// </summary>
    private List<MapNode> _oldStartNodes = new List<MapNode>();

    public SpecialCollectible CollectiblePrefab;

    /// <summary>
    /// Set only in OnDisable, so the first overworld load handled by Awake does not run the reload
    /// path a second time.
    /// </summary>
    private bool _lookForNewUnlocks = false;

    [Serializable]
    public class LightingGroup
    {
        public Transform ParentObject;
        public LightingAsset Lighting;
        public MusicEntry.ECategory MusicCategories = MusicEntry.ECategory.Generic;
    }

    private void OnDisable()
    {
        // Clearing the last completed level here means a later reload only reacts to levels
        // completed after this point.
        _lookForNewUnlocks = true;

        LastCompletedLevelNode = null;
        GameData.LastNewlyCompletedLevel = null;
    }

    void Awake()
    {
        _instance = this;

        Player = FindObjectOfType<OverworldPlayer>();

        MapNodes = new List<MapNode>(FindObjectsOfType<MapNode>());

        MapNode firstLevelNode = null;
        string mapNode = GameData.CurrentMapNode;
        GameData.LastMapScene = SceneManager.GetActiveScene().name;

        int currentHole = GameScene.HoleIndex;
        var usedNodes = new List<MapNode>();

        LastNewlyCompletedLevel = GameData.LastNewlyCompletedLevel;
        
        // Every scene node is initialised before any of them spawns intermediate nodes.
        for (int i = 0; i < MapNodes.Count; i++)
        {
            MapNodes[i].Init();
        }
        
        var toAdd = new List<MapNode>();
        for (int i = 0; i < MapNodes.Count; i++)
        {
            var moreNodes = MapNodes[i].SpawnIntermediateNodes();
            if (moreNodes.Count > 0) 
                toAdd.AddRange(moreNodes);
        }
        // The spawned nodes are appended after the loop so the list is not grown while it is being
        // walked; the next loop hashes and links them along with the rest.
        MapNodes.AddRange(toAdd);
        
        for (int i = 0; i < MapNodes.Count; i++)
        {
            MapNodes[i].CalculateHashId(currentHole);

            MapNodes[i].MakeBidirectional();

            // A stored node name takes priority over matching by current level; if several nodes
            // match, the last one in the list wins.
            if (!string.IsNullOrEmpty(mapNode))
			{
                if (MapNodes[i].name == mapNode)
				{
                    StartNode = MapNodes[i];
                }
			}
            else
            {
                if (GameData.Instance.CurrentLevel == MapNodes[i].Level)
				{
                    StartNode = MapNodes[i];
                }
            }

            if (GameData.Instance.FirstLevel == MapNodes[i].Level)
            {
                firstLevelNode = MapNodes[i];
            }

            if (MapNodes[i].Level != null && MapNodes[i].Level == GameData.LastNewlyCompletedLevel)
            {
                LastCompletedLevelNode = MapNodes[i];
            }

            // Nodes whose usage flag is set become seeds for the unlock search below, with no
            // duplicates.
            if (MapNodes[i].UsageStateFlag.IsSet == true && usedNodes.Contains(MapNodes[i]) == false)
                usedNodes.Add(MapNodes[i]);

            // Props of nodes not marked as always visible start hidden.
            if (!MapNodes[i].PropsVisibleAlways)
                MapNodes[i].PropsHolder.SetActive(false);
        }

        // With no match by name or level, the node holding the first level is used.
        if (StartNode == null)
		{
            StartNode = firstLevelNode;
		}

        // A start node with a valid but unset extra reveal requirement, whose level is absent or
        // already completed, is treated as the last completed node.
        if (StartNode.GameLoadExtraRevealRequirement.IsValid && !StartNode.GameLoadExtraRevealRequirement.IsSet)
        {
            if (StartNode.Level == null || StartNode.Level.Completed)
            {
                LastCompletedLevelNode = StartNode;
            }
        }
        
        for (int i = 0; i < MapNodes.Count; i++)
        {
            var node = MapNodes[i];
            for (int j = 0; j < node.ObjectsActiveOnlyIfPlayerStartsHere.Count; j++)
            {
                node.ObjectsActiveOnlyIfPlayerStartsHere[j].SetActive(StartNode == node);
            }
            // need to do this after all connections will be known or we might get unlucky and not happen to connect things that exist
            node.ConnectLongRoutes(); 
        }
        
        // The first-level node and the start node are always seeds, besides the nodes with a set
        // usage flag.
        if (usedNodes.Contains(firstLevelNode) == false)
            usedNodes.Add(firstLevelNode);
        if (!usedNodes.Contains(StartNode))
            usedNodes.Add(StartNode);
        _oldStartNodes = usedNodes;

        // Route unlocks are checked only when the start node's level is the hole last played.
        if (StartNode.Level != null && GameScene.LastHole == StartNode.Level)
        {
            StartNode.CheckForNewlyUnlockedRoutes(null);
        }

        // Read before the search: if no nodes were unlocked before it, the result is cached
        // afterwards as the baseline of old unlocked nodes.
        var unlockedNow = MapNode.NumUnlockedNodes == 0;
        usedNodes.ForEach(n =>
        {
            if (n != null)
                n.FindUnlockedNodesFromStart();
        });
        if (unlockedNow) 
            MapNode.CacheOldUnlockedNodes();

        // Links are spawned only after the unlock search, which may have changed what each node
        // reveals.
        for (int i = 0; i < MapNodes.Count; i++)
        {
            MapNodes[i].SpawnLinks();
        }
        
        if (GameData.LastNewlyCompletedLevel != null && GameData.LastNewlyCompletedLevel.IsBossLevel)
        {
            // Both out values are discarded.
            GameData.Instance.GetCourseFromHole(GameData.LastNewlyCompletedLevel, out _, out _);
        }

        for (int i = 0; i < MapNodes.Count; i++)
        {
            var node = MapNodes[i];

            // For boss levels completed before the latest completion, each follow-on level that
            // still has unfound collectibles has its node's collectible shown with false passed.
            if (node.Level != null && node.Level != GameData.LastNewlyCompletedLevel && node.Level.IsBossLevel &&
                node.Level.Completed)
            {
                node.Level.CollectibleLevelsAfterCompletion.ForEach(level =>
                {
                    if (level.GetNumCollectiblesFound() < level.CollectibleFlags.Count)
                    {
                        for (int j = 0; j < MapNodes.Count; j++)
                        {
                            var otherNode = MapNodes[j];
                            if (otherNode.Level == level)
                                otherNode.ShowCollectible(false);
                        }
                    }
                });
            }
        }

        GameScene.OnLoadedOverworld += OnLoadedOverworld;
    }

    /// <summary>
    /// Runs on each overworld load, but does work only after OnDisable set the flag. It repeats
    /// Awake's start-node choice with an extra first choice, an exit level just completed, and then
    /// name and current level as before. It searches for unlocks only from seeds not searched
    /// before, and finishes by playing unlock animations.
    /// </summary>
    private void OnLoadedOverworld()
    {
        if (_lookForNewUnlocks)
        {
            _lookForNewUnlocks = false;

            var mapNode = GameData.CurrentMapNode;
            LastNewlyCompletedLevel = GameData.LastNewlyCompletedLevel;
            
            // always look for extra rewards or we risk missing out...
            var lookForNewRewards = LastNewlyCompletedLevel != null && LastNewlyCompletedLevel.IsExitLevel ? LastNewlyCompletedLevel : null; 

            var usedNodes = new List<MapNode>();

            for (int i = 0; i < MapNodes.Count; i++)
            {
                if (lookForNewRewards != null)
                {
                    if (MapNodes[i].Level == lookForNewRewards)
                    {
                        StartNode = MapNodes[i];
                    }
                }
                else if (!string.IsNullOrEmpty(mapNode))
                {
                    if (MapNodes[i].name == mapNode)
                    {
                        StartNode = MapNodes[i];
                    }
                }
                else
                {
                    if (GameData.Instance.CurrentLevel == MapNodes[i].Level)
                    {
                        StartNode = MapNodes[i];
                    }
                }

                if (MapNodes[i].Level != null && MapNodes[i].Level == GameData.LastNewlyCompletedLevel)
                {
                    LastCompletedLevelNode = MapNodes[i];
                }

                // Seeds already in _oldStartNodes are left out, so each node starts the unlock
                // search at most once over the manager's life, apart from the start node added
                // below.
                if (MapNodes[i].UsageStateFlag.IsSet == true && 
                    usedNodes.Contains(MapNodes[i]) == false &&
                    _oldStartNodes.Contains(MapNodes[i]) == false)
                {
                    usedNodes.Add(MapNodes[i]);
                }
            }

            // for any reason the node may have been unlocked but the golf hole not visible, so do that now
            if (StartNode.GolfHole != null)
            {
                if (!StartNode.GolfHole.gameObject.activeSelf)
                {
                    StartNode.GolfHole.gameObject.SetActive(true);
                }
            }
            
            
            if (!usedNodes.Contains(StartNode))
                usedNodes.Add(StartNode);
            // Growing the list keeps later reloads from searching these seeds again.
            _oldStartNodes.AddRange(usedNodes);

            if (StartNode.Level != null && GameScene.LastHole == StartNode.Level)
            {
                StartNode.CheckForNewlyUnlockedRoutes(null);
            }

            var unlockedNow = MapNode.NumUnlockedNodes == 0;
            usedNodes.ForEach(n =>
            {
                if (n != null)
                    n.FindUnlockedNodesFromStart();
            });

            if (GameData.LastNewlyCompletedLevel != null && GameData.LastNewlyCompletedLevel.IsBossLevel)
            {
                GameData.Instance.GetCourseFromHole(GameData.LastNewlyCompletedLevel, out _, out _);
            }

            for (int i = 0; i < MapNodes.Count; i++)
            {
                var node = MapNodes[i];

                if (node.Level != null && node.Level != GameData.LastNewlyCompletedLevel 
                                       && node.Level.IsBossLevel && node.Level.Completed)
                {
                    node.Level.CollectibleLevelsAfterCompletion.ForEach(level =>
                    {
                        if (level.GetNumCollectiblesFound() < level.CollectibleFlags.Count)
                        {
                            for (int j = 0; j < MapNodes.Count; j++)
                            {
                                var otherNode = MapNodes[j];
                                if (otherNode.Level == level)
                                    otherNode.ShowCollectible(false);
                            }
                        }
                        else
                        {
                            for (int j = 0; j < MapNodes.Count; j++)
                            {
                                var otherNode = MapNodes[j];
                                if (otherNode.Level == level)
                                    otherNode.HideCollectible();
                            }
                        }
                    });
                }

                // Scene objects tied to a start node are switched so that only the current start
                // node's objects are active.
                for (int j = 0; j < node.ObjectsActiveOnlyIfPlayerStartsHere.Count; j++)
                {
                    node.ObjectsActiveOnlyIfPlayerStartsHere[j].SetActive(StartNode == node);
                }
            }
	        // Plays the animations for connections that the searches above gave a positive reveal
	        // order.
	        PlayUnlockAnims();
        }
    }

    private void OnDestroy()
    {
        _instance = null;
        MapNodes = null;
        GameScene.OnLoadedOverworld -= OnLoadedOverworld;
    }

    /// <summary>
    /// Sets the reveal order of every connection on every node back to zero, so no connector counts
    /// as pending for PlayUnlockAnims or UnlockPathsInstantly.
    /// </summary>
    public static void ResetRevealAnimData()
    {
        for (int i = 0; i < MapNodes.Count; i++)
        {
            var node = MapNodes[i];
            for (int j = 0; j < node.Connections.Count; j++)
            {
                node.Connections[j].RevealAnimOrder = 0;
            }
        }
    }

    /// <summary>
    /// Only connections with a positive reveal order and a connector object are animated; zero
    /// means nothing new to reveal.
    /// </summary>
    public static void PlayUnlockAnims()
    {
        MapNode.LookForColourReveal = true;
			
        for (int i = 0; i < MapNodes.Count; i++)
        {
            var node = MapNodes[i];
            for (int j = 0; j < node.Connections.Count; j++)
            {
                if (node.Connections[j].RevealAnimOrder > 0 &&  node.Connections[j].Connector != null)
                {
                    node.Connections[j].Connector.PlayUnlockAnim();
                }
            }
        }
    }

    /// <summary>
    /// Same selection as PlayUnlockAnims, but each connector is unlocked without its animation.
    /// </summary>
    public static void UnlockPathsInstantly()
    {
        MapNode.LookForColourReveal = true;
			
        for (int i = 0; i < MapNodes.Count; i++)
        {
            var node = MapNodes[i];
            for (int j = 0; j < node.Connections.Count; j++)
            {
                if (node.Connections[j].RevealAnimOrder > 0 &&  node.Connections[j].Connector != null)
                {
                    node.Connections[j].Connector.UnlockInstantly();
                }
            }
        }
    }

    
    public HoleData LastNewlyCompletedLevel { get; private set; }
    public MapNode LastCompletedLevelNode { get; private set; }
}
