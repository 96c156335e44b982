/*
 * Builds and tracks the overworld's node graph. Each node holds authored links to its neighbours.
 * These links are extended through spawned intermediate nodes, mirrored so each link is known from
 * both ends, and grouped into long routes between stoppable nodes. Unlock state comes from
 * depth-first walks from a start node. A walk follows a link only when its requirement flag, level
 * progress, star count or collectible count allows it, and records the node and connection ids it
 * reaches in static sets shared by all nodes. SpawnLinks turns that state into connector objects
 * and greyscale colouring. The walks and SpawnLinks read OtherConnection, OtherNode, EndNode and
 * NumNodes, which are set by SpawnIntermediateNodes, MakeBidirectional and ConnectLongRoutes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peltelix.Core;

public class MapNode : MonoBehaviour
{
    /// <summary>
    /// True for nodes that end a route: any node with a level, any node whose connection count is
    /// not exactly two (a dead end or a junction), forced ones, and teleport nodes.
    /// Connections.Count includes the reverse copies that MakeBidirectional appends to neighbours,
    /// so the result depends on that pass. A plain node with one authored link in and one authored
    /// link out ends up with two entries and counts as a pass-through.
    /// </summary>
    public bool IsStoppable
    {
        get
        {
            return Level != null
                || Connections.Count != 2
                || ForceStoppable
                || IsTeleportNode;
        }
    }

    /// <summary>
    /// Edge offset used when sizing connectors in SpawnLinks. It is zero for plain path nodes and
    /// otherwise x scale times DefaultRadius, so a node scaled 2 with the default 1.3 gives 2.6.
    /// </summary>
    public float Radius
    {
        get
        {
            if (Level == null && !IsTeleportNode)
                return 0;
            return transform.localScale.x * DefaultRadius;
        }
    }

    public HoleData Level;
    public string TargetNodeName;
    public StateFlagRef UsageStateFlag;
    /// <summary>
    /// Links to neighbouring nodes. Authored entries are marked original when MakeBidirectional
    /// first processes them, and the reverse copies it appends to a neighbour's list are not.
    /// SpawnLinks builds connectors only from original entries.
    /// </summary>
    public List<MapConnector.Connection> Connections = new List<MapConnector.Connection>();
    public bool ForceStoppable;
    public MapConnector ConnectorPrefab;
    public MapNode IntermediateMapNodePrefab;
    public MeshRenderer Renderer;
    public Material NonGolfHoleMaterial;
    public GolfHole GolfHole;
    public float DefaultRadius = 1.3f;
    public bool AlwaysHidden;
    public StateFlagRef GameLoadExtraRevealRequirement;
    public bool EndsDemo;
    public LightingAsset Lighting;
    public GameObject TeleportFX;
    public bool AlwaysColoured;
    public List<GameObject> ObjectsActiveOnlyIfPlayerStartsHere = new List<GameObject>();
    public GameObject PropsHolder;
    public Transform CollectibleHolder;
    public bool PropsVisibleAlways = true;
    public MusicEntry.ECategory MusicCategories = MusicEntry.ECategory.Generic;
    public List<GameObject> ObjectsToActivateOnReveal = new List<GameObject>();
    /// <summary>
    /// Filled at runtime. SetPropsColoured passes the reveal radius to each entry.
    /// </summary>
    [NonSerialized]
    public List<OverworldTerrain> TerrainObjects = new List<OverworldTerrain>();

    /// <summary>
    /// Star and collectible totals are read once at the start of each unlock walk, so every gate in
    /// one traversal compares against the same counts.
    /// </summary>
    static int _cachedNumStars;
    static int _cachedNumCollectibles;
    /// <summary>
    /// Groups of traversed connections, one group per outgoing link of the node that started
    /// CheckForNewlyUnlockedRoutes. The list is rebuilt on each such call.
    /// </summary>
    static List<PotentialConnectionData> _potentialConnections;

    /// <summary>
    /// Ids of nodes and connections reached by any unlock walk. They are shared by every node in
    /// the scene and kept until ResetData replaces them.
    /// </summary>
    static HashSet<int> _unlockedNodeIds = new HashSet<int>();
    static HashSet<int> _unlockedConnections = new HashSet<int>();

    public static int NumUnlockedNodes
    {
        get { return _unlockedNodeIds.Count; }
    }

    public bool Unlocked { get; private set; }

    /// <summary>
    /// Snapshot of _unlockedNodeIds taken by CacheOldUnlockedNodes. SpawnLinks gives a plain node
    /// full colour only if its id is in both this snapshot and the current set.
    /// </summary>
    static HashSet<int> _oldUnlockedNodeIds = new HashSet<int>();
    public float RevealFactor { get; private set; }
    /// <summary>
    /// True for nodes without a level, for the game's first level, and for levels flagged unlocked.
    /// SpawnLinks uses it to show or hide the golf hole.
    /// </summary>
    public bool LevelUnlocked
    {
        get
        {
            return Level == null || GameData.Instance.FirstLevel == Level || Level.Unlocked;
        }
    }

    /// <summary>
    /// When set, FindNewlyUnlockedNodes also unlocks secret levels that have not been found and
    /// marks them found.
    /// </summary>
    public static bool SetUnlockForSecrets = false;
    /// <summary>
    /// One-shot request: the next animated SetPropsColoured call on a node that has terrain objects
    /// clears it and notifies the player.
    /// </summary>
    public static bool LookForColourReveal = false;

    /// <summary>
    /// Replaces both shared id sets with empty ones. The old-node snapshot is left unchanged.
    /// </summary>
    public static void ResetData()
    {
        _unlockedNodeIds = new HashSet<int>();
        _unlockedConnections = new HashSet<int>();
    }

    /// <summary>
    /// Adds this node's id to the shared set. Returns true only the first time and false for a
    /// duplicate.
    /// </summary>
    public bool RegisterUnlockedNode()
    {
        if (!_unlockedNodeIds.Contains(GetHashId()))
        {
            _unlockedNodeIds.Add(GetHashId());
            return true;
        }
        return false;
    }

    public bool IsUnlocked()
    {
        return _unlockedNodeIds.Contains(GetHashId());
    }

    /// <summary>
    /// Works like RegisterUnlockedNode but is keyed by the connection's own id, so this set records
    /// links rather than nodes.
    /// </summary>
    public bool RegisterUnlockedConnection(MapConnector.Connection connector)
    {
        if (!_unlockedConnections.Contains(connector.GetHashId()))
        {
            _unlockedConnections.Add(connector.GetHashId());
            return true;
        }
        return false;
    }

    bool _objectsActivated { get; set; }
    bool _doneObjectsActivatePass { get; set; }
    public SpecialCollectible Collectible { get; set; }
    /// <summary>
    /// Set in pairs by MakeBidirectional when a link is a teleport, so both ends point at each
    /// other.
    /// </summary>
    public MapNode TeleportNode { get; private set; }
    public bool IsTeleportNode
    {
        get { return TeleportNode != null; }
    }

    int _hashId { get; set; }
    /// <summary>
    /// The stored id is the GameObject's instance id, which is what the shared unlock sets hold for
    /// this node.
    /// </summary>
    public void CalculateHashId(int MapSceneIndex)
    {
        _hashId = gameObject.GetInstanceID();
    }

    int GetHashId()
    {
        return _hashId;
    }

    /// <summary>
    /// Takes lighting and music from the scene hierarchy. Then, for each link flagged to unlock
    /// with a secret hole that has no valid requirement of its own, adopts the level's secret-hole
    /// flag when that flag is valid. A link that already has a valid requirement keeps it.
    /// </summary>
    public void Init()
    {
        AssignLighting(true);
        for (int i = 0; i < Connections.Count; i++)
        {
            var con = Connections[i];
            if (con.UnlocksWithSecretHole && con.UnlockRequirement.IsValid == false)
            {
                if (Level != null && Level.SecretHoleFlag.IsValid)
                {
                    con.UnlockRequirement = Level.SecretHoleFlag;
                }
            }
        }
    }

    void AssignLighting(bool canAssignMusic)
    {
        // Music only replaces the default Generic category, so a node authored with other
        // categories keeps them.
        canAssignMusic = canAssignMusic && MusicCategories == MusicEntry.ECategory.Generic;
        if (Lighting == null || canAssignMusic)
        {
            // For each lighting entry, climbs this node's parent chain looking for the entry's
            // parent object. The return leaves only the lambda, so later entries are still
            // checked. Lighting keeps the first match because of its null check, while
            // MusicCategories takes every match and ends with the last one in list order.
            OverworldManager.Instance.Lighting.ForEach(entry =>
            {
                Transform parent = transform.parent;
                while (parent != null)
                {
                    if (entry.ParentObject == parent)
                    {
                        if (Lighting == null)
                        {
                            Lighting = entry.Lighting;
                        }
                        if (canAssignMusic)
                        {
                            MusicCategories = entry.MusicCategories;
                        }
                        return;
                    }
                    parent = parent.parent;
                }
            });
        }
    }

    /// <summary>
    /// Picks lighting for a spawned path node from the ends of its route. It uses the start node's
    /// lighting when ratio is past one half and that node has lighting, and otherwise the end
    /// node's: ratio 0.75 favours the start and 0.25 the end. If that leaves none, it falls back to
    /// the parent-chain lookup without touching music. A node that already has lighting keeps it.
    /// </summary>
    void AssignLightingForConnection(MapNode startNode, MapNode endNode, float ratio)
    {
        if (Lighting == null)
        {
            Lighting = ratio > 0.5f && startNode.Lighting != null
                ? startNode.Lighting
                : endNode.Lighting;

            if (Lighting == null)
            {
                AssignLighting(false);
            }
        }
    }

    /// <summary>
    /// Replaces each authored link that lists intermediate points with a chain of spawned path
    /// nodes, and returns all the new nodes. Point positions are local to this node's transform,
    /// and the new nodes share its parent. The prefab must carry at least one connection, because
    /// each new node's first connection is rewired to the next link in the chain.
    /// </summary>
    public List<MapNode> SpawnIntermediateNodes()
    {
        List<MapNode> newNodes = new List<MapNode>();
        for (int i = 0; i < Connections.Count; i++)
        {
            var con = Connections[i];
            if (con.IntermediateNodes.Count > 0)
            {
                List<MapNode> conNodes = new List<MapNode>();

                var endNode = con.Node;
                for (int j = 0; j < con.IntermediateNodes.Count; j++)
                {
                    var intermediateNode = con.IntermediateNodes[j];
                    Vector3 nodePos = intermediateNode.Pos;
                    MapNode newNode = Instantiate(IntermediateMapNodePrefab, transform.TransformPoint(nodePos), Quaternion.identity, transform.parent);
                    newNode.name = name + "_Intermediate_" + i + "_" + j;
                    // The ratio j / count runs from 0 towards 1 along the chain, for example 0,
                    // 1/3 and 2/3 for three points.
                    newNode.AssignLightingForConnection(newNode, endNode, (float)j / (float)con.IntermediateNodes.Count);
                    newNode.MusicCategories = MusicCategories;
                    // Props authored for this point are reparented under the new node, so that
                    // node's reveal and colour logic applies to them.
                    if (intermediateNode.Props != null)
                    {
                        newNode.PropsHolder = intermediateNode.Props.gameObject;
                        newNode.PropsHolder.transform.parent = newNode.transform;
                    }

                    newNode.ObjectsToActivateOnReveal = new List<GameObject>(intermediateNode.ObjectsToActivateWhenRevealed);
                    // Stores the spawned node back on the point so code holding the point can
                    // reach it.
                    con.IntermediateNodes[j].NewNode = newNode;
                    conNodes.Add(newNode);
                }

                // Rewires the route through every new node. With points A and B between this node
                // and E, j = 0 points the original link at A, j = 1 points A's first connection at
                // B, and j = 2 points B's first connection at E.
                for (int j = 0; j < conNodes.Count + 1; j++)
                {
                    if (j == 0)
                    {
                        con.Node = conNodes[0];
                    }
                    else
                    {
                        var newCon = conNodes[j - 1].Connections[0];
                        newCon.Node = j == conNodes.Count ? endNode : conNodes[j];
                        newCon.VisibleAtStart = con.VisibleAtStart;
                        newCon.UnlockRequirement = con.UnlockRequirement;
                        // Left unprocessed so that MakeBidirectional still computes its id and
                        // pairs it with a reverse link.
                        newCon.HasBeenProcessed = false;
                        newCon.IsOriginalConnection = true;
                        // Reassigned on every pass, so after the loop it refers to the last link
                        // in the chain. It is overwritten if MakeBidirectional later pairs this
                        // connection.
                        con.OtherConnection = newCon;
                        newCon.SeenStarGateUnlockFlag = con.SeenStarGateUnlockFlag;
                        newCon.SeenCollectibleGateUnlockFlag = con.SeenCollectibleGateUnlockFlag;
                    }
                }

                newNodes.AddRange(conNodes);
            }
        }

        return newNodes;
    }

    /// <summary>
    /// This should be done to all of the nodes before processing line renderers, etc.
    /// </summary>
    public void MakeBidirectional()
    {
        // For each link to a node, makes sure the neighbour holds a link back and that the two
        // reference each other through OtherConnection. Authored links get their id and original
        // mark only once, guarded by HasBeenProcessed. If the neighbour has no link back, a
        // non-original copy with the same requirements, gate counts and flags is appended to its
        // list. The neighbour's own pass then finds that match instead of copying again.
        for (int i = 0; i < Connections.Count; i++)
        {
            var connection = Connections[i];
            if (connection != null && connection.Node != null)
            {
                var aNode = connection.Node;
                // OtherNode is the owner of the link. FindEndConnections reads it as a route's
                // start node.
                connection.OtherNode = this;

                if (connection.HasBeenProcessed == false)
                {
                    connection.CalculateHashId(GameScene.HoleIndex);
                    connection.HasBeenProcessed = true;
                    connection.IsOriginalConnection = true;
                    // A teleport link turns both nodes into teleport nodes, which changes
                    // IsStoppable, Radius and how SpawnLinks shows them.
                    if (connection.IsTeleport)
                    {
                        TeleportNode = aNode;
                        aNode.TeleportNode = this;
                    }
                }

                bool foundMatching = false;

                // Only the first link on the neighbour that points back is paired.
                for (int j = 0; j < aNode.Connections.Count; j++)
                {
                    if (aNode.Connections[j].Node == this)
                    {
                        aNode.Connections[j].OtherConnection = connection;
                        connection.OtherConnection = aNode.Connections[j];
                        foundMatching = true;
                        break;
                    }
                }

                if (!foundMatching)
                {
                    var copyCon = new MapConnector.Connection();
                    copyCon.Node = this;
                    copyCon.OtherNode = aNode;
                    copyCon.VisibleAtStart = connection.VisibleAtStart;
                    copyCon.UnlockRequirement = connection.UnlockRequirement;
                    copyCon.OtherConnection = connection;
                    copyCon.HasBeenProcessed = true;
                    copyCon.IsOriginalConnection = false;
                    connection.OtherConnection = copyCon;
                    copyCon.StarsRequired = connection.StarsRequired;
                    copyCon.SeenStarGateUnlockFlag = connection.SeenStarGateUnlockFlag;
                    copyCon.CollectiblesRequired = connection.CollectiblesRequired;
                    copyCon.SeenCollectibleGateUnlockFlag = connection.SeenCollectibleGateUnlockFlag;
                    copyCon.IsTeleport = connection.IsTeleport;
                    aNode.Connections.Add(copyCon);
                    // The copy takes its id from the authored link instead of computing its own.
                    copyCon.CopyHashId(connection);
                }
            }
        }

        // Always-hidden nodes lose their visuals here, and again in SpawnLinks.
        if (AlwaysHidden)
        {
            Renderer.gameObject.SetActive(false);
            if (GolfHole != null)
            {
                GolfHole.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Recursively finds all the nodes and lines that are currently available to use
    /// </summary>
    public void FindUnlockedNodesFromStart()
    {
        // Full recount starting from this node. The counts are cached first so that every gate in
        // the walk uses the same totals.
        _cachedNumStars = GameScene.Instance.GameData.GetNumStars();
        _cachedNumCollectibles = GameScene.Instance.GameData.GetNumCollectibles();
        HashSet<MapNode> visitedNodes = new HashSet<MapNode>();
        FindUnlockedNodes(visitedNodes, null);
    }

    bool NodeUnlockedFromHere(MapNode endNode)
    {
        // If the target has no level, the path opens once this node has no level, is completed or
        // is a map level. Otherwise the target level decides through CanPlayLevel, given this
        // node's level, which may be null.
        if (endNode.Level == null)
            return Level == null || Level.Completed || Level.IsMapLevel;
        return endNode.Level.CanPlayLevel(Level);
    }

    /// <summary>
    /// Recursively finds all the nodes and lines that are currently available to use
    /// </summary>
    void FindUnlockedNodes(HashSet<MapNode> visitedNodes, MapConnector.Connection connector)
    {
        // Depth-first walk. It marks this node reached, shows hidden props, records the node and
        // the link used to arrive, and unlocks the level unless it is a secret not yet found. Each
        // node is entered at most once per walk, through the first passing link in list order.
        visitedNodes.Add(this);
        Unlocked = true;
        if (!PropsVisibleAlways)
        {
            PropsHolder.SetActive(true);
        }
        RegisterUnlockedNode();

        if (connector != null)
        {
            RegisterUnlockedConnection(connector);
        }

        if (Level != null && Level.Unlocked == false)
        {
            if (!Level.IsSecret || Level.SecretFound)
            {
                Level.Unlocked = true;
            }
        }

        // A usage flag on this node or on the far node stands in for the NodeUnlockedFromHere
        // check on routes without a requirement flag. The level and gate checks below still apply
        // unless the cheat is on.
        var completedUsageFlag = UsageStateFlag.IsSet;

        for (int i = 0; i < Connections.Count; i++)
        {
            var connection = Connections[i];
            // EndNode is the stoppable node at the far end of the whole route, set by
            // FindEndConnections, while Node is the immediate neighbour the walk steps into. Links
            // with no EndNode are not followed.
            var endNode = connection.EndNode;
            var aNode = connection.Node;
            if (endNode != null)
            {
                if (!visitedNodes.Contains(aNode))
                {
                    // A valid requirement flag decides on its own: the route opens only when the
                    // flag is set, and no other check applies, including the cheat.
                    if (connection.UnlockRequirement.IsValid)
                    {
                        if (connection.UnlockRequirement.IsSet)
                        {
                            aNode.FindUnlockedNodes(visitedNodes, connection);
                        }
                    }
                    else if (completedUsageFlag || NodeUnlockedFromHere(endNode) || endNode.UsageStateFlag.IsSet)
                    {
                        if (GameData.HasUnlockedAllByCheat)
                        {
                            aNode.FindUnlockedNodes(visitedNodes, connection);
                        }
                        else if (Level == null || Level.Completed || Level.IsMapLevel)
                        {
                            if (connection.StarsRequired == 0 && connection.CollectiblesRequired == 0)
                            {
                                aNode.FindUnlockedNodes(visitedNodes, connection);
                            }
                            else
                            {
                                // The star gate takes priority, so a route that asks for stars is
                                // never checked for collectibles. For example, 10 stars required
                                // with 12 cached and the seen flag passing opens it, while 9
                                // cached keeps it closed.
                                if (connection.StarsRequired > 0)
                                {
                                    if (_cachedNumStars >= connection.StarsRequired && connection.SeenStarGateUnlockFlag.Passes)
                                    {
                                        aNode.FindUnlockedNodes(visitedNodes, connection);
                                    }
                                }
                                else if (connection.CollectiblesRequired > 0 && _cachedNumCollectibles >= connection.CollectiblesRequired)
                                {
                                    if (connection.SeenCollectibleGateUnlockFlag.Passes)
                                    {
                                        aNode.FindUnlockedNodes(visitedNodes, connection);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the current reached set so that later colouring can tell nodes reached before this
    /// point from nodes reached after it.
    /// </summary>
    public static void CacheOldUnlockedNodes()
    {
        _oldUnlockedNodeIds = new HashSet<int>(_unlockedNodeIds);
    }

    /// <summary>
    /// Reruns unlock discovery from this node and orders newly opened links for the reveal
    /// animation. stateFlagBeingSet counts as passing for the star and collectible seen flags.
    /// Afterwards, each reverse copy crossed beyond the first step is swapped for its authored
    /// counterpart with a reversed animation, since only authored links get connectors.
    /// </summary>
    public void CheckForNewlyUnlockedRoutes(StateFlagRef stateFlagBeingSet = null)
    {
        OverworldManager.ResetRevealAnimData();
        HashSet<MapNode> visitedNodes = new HashSet<MapNode>();
        HashSet<MapConnector.Connection> visitedConnections = new HashSet<MapConnector.Connection>();
        CacheOldUnlockedNodes();
        _cachedNumStars = GameScene.Instance.GameData.GetNumStars();
        _cachedNumCollectibles = GameScene.Instance.GameData.GetNumCollectibles();
        _potentialConnections = new List<PotentialConnectionData>();
        // Starts at reveal order 1. Each step away from this node adds one.
        FindNewlyUnlockedNodes(visitedNodes, visitedConnections, 1, stateFlagBeingSet, null);
        for (int i = 0; i < _potentialConnections.Count; i++)
        {
            var potential = _potentialConnections[i];
            var connections = potential.Connections;
            for (int j = 0; j < connections.Count; j++)
            {
                var connection = connections[j];
                // Only authored counterparts that have a spawned connector and are not yet
                // recorded are reversed and recorded. Each takes the order at which the walk
                // crossed the copy.
                if (connection.OtherConnection != null
                    && connection.OtherConnection.Connector != null
                    && !_unlockedConnections.Contains(connection.OtherConnection.GetHashId()))
                {
                    connection.OtherConnection.RevealAnimOrder = connection.RevealAnimOrder;
                    connection.OtherConnection.ReverseRevealAnim = true;
                    RegisterUnlockedConnection(connection.OtherConnection);
                }
            }
        }
    }

    /// <summary>
    /// One branch's list of reverse copies crossed by FindNewlyUnlockedNodes.
    /// </summary>
    class PotentialConnectionData
    {
        public List<MapConnector.Connection> Connections = new List<MapConnector.Connection>();
    }

    /// <summary>
    /// Recursively finds all the nodes and lines that are currently available to use
    /// </summary>
    void FindNewlyUnlockedNodes(HashSet<MapNode> visitedNodes, HashSet<MapConnector.Connection> visitedConnections, int currentRevealOrder, StateFlagRef stateFlagBeingSet, MapConnector.Connection connector)
    {
        // Variant of the unlock walk. It stamps RevealAnimOrder with the step count on each link
        // it opens and skips links whose id is already recorded, so only new routes are followed.
        // Unlike FindUnlockedNodes, it does not read usage state flags.
        visitedNodes.Add(this);

        if (connector != null)
        {
            visitedConnections.Add(connector);
        }

        // Beyond the first step, a reverse copy used to arrive here joins the current branch's
        // group instead of being recorded. The group list already has an entry by then, because
        // the top-level loop adds one per link before recursing.
        if (currentRevealOrder > 1 && connector.IsOriginalConnection == false)
        {
            _potentialConnections[_potentialConnections.Count - 1].Connections.Add(connector);
        }

        RegisterUnlockedNode();
        Unlocked = true;

        // Secret levels that have not been found stay locked unless SetUnlockForSecrets is on. In
        // that case they are marked both unlocked and found.
        if (Level != null && Level.Unlocked == false)
        {
            if (!Level.IsSecret || Level.SecretFound)
            {
                Level.Unlocked = true;
            }
            else if (SetUnlockForSecrets && Level.IsSecret)
            {
                Level.Unlocked = Level.SecretFound = true;
            }
        }

        if (connector != null)
        {
            // Only authored links are recorded here. Copies are recorded through their counterpart
            // after the walk.
            if (currentRevealOrder == 1 || connector.IsOriginalConnection)
            {
                RegisterUnlockedConnection(connector);
            }
        }

        for (int i = 0; i < Connections.Count; i++)
        {
            var connection = Connections[i];
            // At the top level, each outgoing link starts a fresh branch. Visited nodes are
            // cleared back to this node so branches may pass through the same nodes, while visited
            // links persist. The first earlier group holding this link's counterpart is dropped,
            // and a new group is opened.
            if (currentRevealOrder == 1)
            {
                visitedNodes.Clear();
                visitedNodes.Add(this);

                for (int j = 0; j < _potentialConnections.Count; j++)
                {
                    if (_potentialConnections[j].Connections.Find(con => con.OtherConnection == connection) != null)
                    {
                        _potentialConnections.RemoveAt(j);
                        break;
                    }
                }

                var potential = new PotentialConnectionData();
                _potentialConnections.Add(potential);
            }

            var endNode = connection.EndNode;
            var aNode = connection.Node;
            if (endNode != null
                && !_unlockedConnections.Contains(connection.GetHashId()))
            {
                // The step is taken if neither end node has been visited, or if neither this link
                // nor its counterpart has been crossed. The second test lets a branch reach a
                // visited node again over an unused link.
                if (!visitedNodes.Contains(aNode) && !visitedNodes.Contains(endNode)
                    || !visitedConnections.Contains(connection) && !visitedConnections.Contains(connection.OtherConnection))
                {
                    if (GameData.HasUnlockedAllByCheat)
                    {
                        // RevealAnimOrder is the step number: 1 for a link leaving the start node
                        // and 3 for one two nodes further on. A false ReverseRevealAnim plays the
                        // animation from this end.
                        connection.RevealAnimOrder = currentRevealOrder;
                        connection.ReverseRevealAnim = false;
                        aNode.FindNewlyUnlockedNodes(visitedNodes, visitedConnections, currentRevealOrder + 1, stateFlagBeingSet, connection);
                    }
                    else if (connection.UnlockRequirement.IsValid)
                    {
                        if (connection.UnlockRequirement.IsSet)
                        {
                            connection.RevealAnimOrder = currentRevealOrder;
                            connection.ReverseRevealAnim = false;
                            aNode.FindNewlyUnlockedNodes(visitedNodes, visitedConnections, currentRevealOrder + 1, stateFlagBeingSet, connection);
                        }
                    }
                    else if (NodeUnlockedFromHere(endNode))
                    {
                        if (connection.StarsRequired == 0 && connection.CollectiblesRequired == 0)
                        {
                            // Unlike the star and collectible gates below, a free route checks
                            // this node's level before stamping an order.
                            if (Level == null || Level.Completed || Level.IsMapLevel)
                            {
                                connection.RevealAnimOrder = currentRevealOrder;
                                connection.ReverseRevealAnim = false;
                                aNode.FindNewlyUnlockedNodes(visitedNodes, visitedConnections, currentRevealOrder + 1, stateFlagBeingSet, connection);
                            }
                        }
                        else
                        {
                            if (connection.StarsRequired > 0
                                && _cachedNumStars >= connection.StarsRequired)
                            {
                                // The seen-gate flag passes either because it already passes or
                                // because it is the flag being set by this call.
                                if (connection.SeenStarGateUnlockFlag.Passes
                                    || connection.SeenStarGateUnlockFlag.EqualsFlag(stateFlagBeingSet))
                                {
                                    connection.RevealAnimOrder = currentRevealOrder;
                                    connection.ReverseRevealAnim = false;
                                    // A target with an unfinished level keeps its stamped order
                                    // but is not entered, so the walk stops there. Once the star
                                    // gate opens, continue also skips the collectible check.
                                    if (aNode.Level != null && !aNode.Level.Completed && !aNode.Level.IsMapLevel)
                                        continue;
                                    aNode.FindNewlyUnlockedNodes(visitedNodes, visitedConnections, currentRevealOrder + 1, stateFlagBeingSet, connection);
                                    continue;
                                }
                            }

                            // Reached when there is no star gate or it did not open. The
                            // collectible gate enters the target only if its level is absent,
                            // completed or a map level.
                            if (connection.CollectiblesRequired > 0
                                && _cachedNumCollectibles >= connection.CollectiblesRequired)
                            {
                                if (connection.SeenCollectibleGateUnlockFlag.Passes
                                    || connection.SeenCollectibleGateUnlockFlag.EqualsFlag(stateFlagBeingSet))
                                {
                                    connection.RevealAnimOrder = currentRevealOrder;
                                    connection.ReverseRevealAnim = false;
                                    if (aNode.Level == null || aNode.Level.Completed || aNode.Level.IsMapLevel)
                                    {
                                        aNode.FindNewlyUnlockedNodes(visitedNodes, visitedConnections, currentRevealOrder + 1, stateFlagBeingSet, connection);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Recursively finds nodes that do not have a follow-up node, and connect them to the next stoppable node
    /// </summary>
    public void ConnectLongRoutes()
    {
        // Starts the route walk from this node with no run in progress.
        HashSet<MapNode> visitedNodes = new HashSet<MapNode>();
        FindEndConnections(visitedNodes, null, null);
    }

    /// <summary>
    /// Recursively finds nodes that do not have a follow-up node, and connect them to the next stoppable node
    /// </summary>
    void FindEndConnections(HashSet<MapNode> visitedNodes, MapConnector.Connection parentConnection, List<MapConnector.Connection> connectionHistory)
    {
        // Groups runs of plain nodes into routes between stoppable nodes. Passing through a plain
        // node appends the link to connectionHistory. On reaching a stoppable node, every link in
        // the run and its counterpart get the same StartNode, EndNode and NumNodes. ogCon is the
        // run's first link; when it is null, each outgoing link starts its own run.
        var ogCon = parentConnection;
        visitedNodes.Add(this);
        for (int i = 0; i < Connections.Count; i++)
        {
            var connection = Connections[i];
            if (connection.Node != null && !visitedNodes.Contains(connection.Node))
            {
                parentConnection = ogCon != null ? ogCon : connection;

                if (connection.Node.IsStoppable)
                {
                    // NumNodes counts the nodes on the route, both ends included. With stoppable
                    // S, plain P1 and P2, then stoppable T, the history is S→P1 and P1→P2, so
                    // reaching T along P2→T gives 2 + 2 = 4.
                    int numNodes = connectionHistory != null ? connectionHistory.Count + 2 : 2;
                    // A route is only rewritten when the new count is larger than the one the link
                    // already holds.
                    if (connection.NumNodes < numNodes)
                    {
                        if (connectionHistory != null)
                        {

                            for (int j = 0; j < connectionHistory.Count; j++)
                            {
                                var histCon = connectionHistory[j];
                                histCon.OtherConnection.StartNode = histCon.EndNode = connection.Node;
                                // The start is the owner of the run's first link, so both
                                // directions of every segment share the same two endpoints.
                                histCon.OtherConnection.EndNode = histCon.StartNode = parentConnection.OtherNode;
                                histCon.OtherConnection.NumNodes = histCon.NumNodes = numNodes;
                            }

                            if (connection.Node == null)
                            {
                                Debug.LogError("Missing node in connection " + i + " for node " + name);
                            }
                            if (connection.OtherConnection == null)
                            {
                                Debug.LogError("Missing connection for node " + name);
                            }
                            else
                            {
                                connection.OtherConnection.StartNode = connection.EndNode = connection.Node;
                                connection.OtherConnection.EndNode = connection.StartNode = parentConnection.OtherNode;
                                connection.OtherConnection.NumNodes = numNodes;
                            }
                            connection.NumNodes = numNodes;



                            // The whole run shares one unlock requirement. A valid requirement on
                            // the first segment wins and is copied forward, including to the last
                            // link. Otherwise, a valid requirement on the last link is copied back
                            // over the run.
                            if (connectionHistory[0].UnlockRequirement.IsValid)
                            {
                                for (int j = 1; j < connectionHistory.Count; j++)
                                {
                                    connectionHistory[j].UnlockRequirement = connectionHistory[0].UnlockRequirement;
                                }
                                connection.UnlockRequirement = connectionHistory[0].UnlockRequirement;
                            }
                            else if (connection.UnlockRequirement.IsValid)
                            {
                                for (int j = 0; j < connectionHistory.Count; j++)
                                {
                                    connectionHistory[j].UnlockRequirement = connection.UnlockRequirement;
                                }
                            }
                        }
                        else
                        {
                            // Two neighbouring stoppable nodes form a two-node route of their own.
                            if (connection.OtherConnection != null)
                            {
                                connection.OtherConnection.StartNode = connection.EndNode = connection.Node;
                                connection.OtherConnection.EndNode = connection.StartNode = connection.OtherNode;
                                connection.OtherConnection.NumNodes = numNodes;
                            }
                            connection.NumNodes = numNodes;
                        }
                    }
                }
                else
                {
                    // Plain node: extend the run and keep walking from it with the same first
                    // link.
                    if (connectionHistory == null)
                    {
                        connectionHistory = new List<MapConnector.Connection>();
                    }
                    connectionHistory.Add(connection);
                    connection.Node.FindEndConnections(visitedNodes, parentConnection, connectionHistory);
                    // At the top level the run ends with each branch, so the next outgoing link
                    // starts a new history.
                    if (ogCon == null)
                    {
                        connectionHistory = null;
                    }
                }
            }
        }
    }

    public void SetFlagMaterial()
    {
        if (Level != null)
        {
            // Star look applies when the hole's star was earned, or when the level is completed
            // but awards no stars.
            if (Level.GotHoleStar || (Level.Completed && !Level.GivesStars))
            {
                GolfHole.SetHasStar();
            }
        }
    }

    /// <summary>
    /// Uses the same condition as SetFlagMaterial and is true only while the flag lacks the star
    /// material. Returns false for nodes without a level.
    /// </summary>
    public bool FlagMaterialNeedsChanging()
    {
        if (Level != null)
        {
            if (Level.GotHoleStar || (Level.Completed && !Level.GivesStars))
            {
                return !GolfHole.FlagHasStarMaterial();
            }
        }
        return false;
    }

    public void SpawnLinks()
    {
        // Sets up this node's visuals, builds a connector for each authored link, then sets the
        // starting colour. It reads Unlocked and the shared id sets, so the earlier unlock walk
        // and snapshot decide what starts visible and coloured.
        Vector3 pos1 = transform.position;
        float innerRadius = Radius;

        if (AlwaysHidden)
        {
            Renderer.gameObject.SetActive(false);
            if (GolfHole != null)
            {
                GolfHole.gameObject.SetActive(false);
            }
        }
        else if (Level == null)
        {
            if (Renderer == null)
            {
                Debug.LogError("No renderer for " + name);
            }
            // Plain nodes show their marker only if stoppable, and non-teleport stoppable ones get
            // the non-golf material. The golf hole object is shown only on teleport nodes.
            Renderer.gameObject.SetActive(IsStoppable);
            if (IsStoppable && !IsTeleportNode)
            {
                Renderer.sharedMaterial = NonGolfHoleMaterial;
            }
            if (GolfHole != null)
            {
                GolfHole.gameObject.SetActive(IsTeleportNode);
            }
        }
        else
        {
            // Level nodes show the hole once the level is unlocked and raise the flag once it is
            // completed.
            GolfHole.gameObject.SetActive(LevelUnlocked);
            GolfHole.SetFlagActive(Level != null && Level.Completed);
            SetFlagMaterial();
        }

        if (TeleportFX != null)
        {
            // Teleport effects follow the golf hole's active state.
            TeleportFX.SetActive(IsTeleportNode && GolfHole.gameObject.activeSelf);
        }

        bool unlockedBeforeSpawn = Unlocked;
        for (int i = 0; i < Connections.Count; i++)
        {
            var connection = Connections[i];
            if (connection != null && connection.Node != null && connection.IsOriginalConnection)
            {
                var aNode = connection.Node;
                bool alreadyAdded = false;
                // If the counterpart already has a connector, the link was built from the other
                // end. It is skipped, so each pair gets one connector.
                if (connection.OtherConnection != null
                    && connection.OtherConnection.Connector != null)
                {
                    alreadyAdded = true;
                }

                if (!alreadyAdded)
                {
                    bool endUnlocked = connection.Node.Unlocked || GameData.HasUnlockedAllByCheat;
                    bool hasUnlockedFlag = connection.UnlockRequirement.IsSet ||
                        connection.SeenStarGateUnlockFlag.IsSet ||
                        connection.SeenCollectibleGateUnlockFlag.IsSet;

                    // A link with none of its three flags valid may show, one with any flag
                    // already set shows, and the cheat shows all. When no flag is set, the target
                    // must also be unlocked. So a valid but unset requirement to an unlocked node
                    // stays hidden, while the same link with its flag set shows even to a locked
                    // node.
                    bool validToShow = !(connection.UnlockRequirement.IsValid
                        || connection.SeenStarGateUnlockFlag.IsValid
                        || connection.SeenCollectibleGateUnlockFlag.IsValid)
                        || hasUnlockedFlag // Edge case for intermediate nodes
                        || GameData.HasUnlockedAllByCheat;
                    if (!hasUnlockedFlag)
                    {
                        validToShow &= endUnlocked;
                    }

                    // Passed to the connector as its start visibility.
                    bool visibleAtStart = connection.VisibleAtStart || validToShow;

                    Vector3 pos2 = aNode.transform.position;
                    Quaternion rot = Quaternion.LookRotation(pos2 - pos1, Vector3.up);
                    Vector3 dir = (pos2 - pos1).normalized;
                    // The connector starts at this node's radius along the direction to the target
                    // and is stretched on z across the gap between the two node edges. Nodes 10
                    // apart with radii 1.3 and 0 give a length of 8.7.
                    MapConnector newConnector = Instantiate(ConnectorPrefab, pos1 + dir * innerRadius, rot, transform.parent);
                    newConnector.transform.localScale = new Vector3(1, 1, (pos2 - pos1).magnitude - (innerRadius + aNode.Radius));
                    connection.Connector = newConnector;
                    // Built unlocked when both ends were unlocked, or its requirement flag is set,
                    // and it is valid to show.
                    newConnector.Init(((unlockedBeforeSpawn && endUnlocked) || connection.UnlockRequirement.IsSet) && validToShow, visibleAtStart, connection);
                }
            }
        }

        if (AlwaysColoured)
        {
            SetPropsColoured(1f);
            return;
        }

        if (Level != null)
        {
            // Level nodes start coloured when the hole is visible and the level is completed or a
            // map level. The node of the last completed level is the exception and starts grey.
            SetPropsColoured(GolfHole.gameObject.activeSelf && (Level.Completed || Level.IsMapLevel) && OverworldManager.Instance.LastCompletedLevelNode != this ? 1 : 0);
        }
        else
        {
            // Plain nodes start coloured only if reached both now and at the last snapshot, so
            // newly reached ones start grey.
            SetPropsColoured(_unlockedNodeIds.Contains(GetHashId()) ? (_oldUnlockedNodeIds.Contains(GetHashId()) ? 1 : 0) : 0);
        }
    }

    /// <summary>
    /// Applies a colour reveal of strength factor around this node, from 0 for grey to 1 for full
    /// colour. The radius is the player's size curve times the maximum radius, and at 1 or above a
    /// huge radius covers everything. During animation the factor never drops below what is already
    /// shown.
    /// </summary>
    public void SetPropsColoured(float factor, bool fromAnim = false)
    {
        if (fromAnim)
        {
            factor = Mathf.Max(factor, RevealFactor);
        }
        float radius = OverworldManager.Player.RevealShaderSizeCurve.Evaluate(factor) * OverworldManager.Player.RevealShaderMaxRadius;

        var newRadius = factor >= 1 ? 9999999f : radius;
        var newRadiusSquared = newRadius * newRadius;
        // Reveal objects are active only while inside the radius, compared as squared XZ distance
        // against the squared radius.
        ObjectsToActivateOnReveal.ForEach(obj =>
        {
            var dist = Peltelix.Core.MyExtensions.SquareDistanceXZ(obj.transform.position, transform.position);
            obj.SetActive(dist <= newRadiusSquared);
        });
        // The property block is static and shared, so each call overwrites its values before
        // applying it to every mesh under PropsHolder.
        GameScene.GreyScaleMaterialProperties.SetFloat("_GreyScaleDistance", newRadius);
        GameScene.GreyScaleMaterialProperties.SetVector("_GreyScalePosition", transform.position);

        foreach (var renderer in PropsHolder.GetComponentsInChildren<MeshRenderer>())
        {
            renderer.SetPropertyBlock(GameScene.GreyScaleMaterialProperties);
        }
        // Terrain gets the curve radius, not the huge value substituted for props.
        for (int i = 0; i < TerrainObjects.Count; i++)
        {
            TerrainObjects[i].SetColours(this, radius, -1, fromAnim);
            // The colour-reveal notice fires on the first terrain object during an animated call,
            // so it needs at least one terrain object.
            if (MapNode.LookForColourReveal && fromAnim)
            {
                MapNode.LookForColourReveal = false;
                OverworldPlayer.Instance.OnPlayingColourReveal();
            }
        }
        // Stored so the next animated call can keep the reveal from shrinking.
        RevealFactor = factor;
    }

    public void RevealProps()
    {
        // Starts the fall-in only when props should be hidden and the holder is still inactive.
        // The coroutine activates the holder, so a repeat call does nothing.
        if (!PropsVisibleAlways && !PropsHolder.activeSelf)
        {
            StartCoroutine(DoPropsReveal());
        }
    }

    public void ShowCollectible(bool withAnim)
    {
        // Creates the collectible once under CollectibleHolder at its origin. Later calls do
        // nothing while one exists.
        if (Collectible == null)
        {
            Collectible = GameObject.Instantiate(OverworldManager.Instance.CollectiblePrefab, CollectibleHolder);
            Collectible.transform.localPosition = Vector3.zero;
            Collectible.RevealInOverworld(this, withAnim);
        }
    }

    public void HideCollectible()
    {
        if (Collectible != null)
        {
            Destroy(Collectible.gameObject);
        }
    }

    /// <summary>
    /// Per-child fall state: start and end heights, a start delay in seconds, and the child to
    /// move.
    /// </summary>
    struct PropFallData
    {
        public float StartY;
        public float EndY;
        public float StartDelay;
        public Transform Transform;
    }

    IEnumerator DoPropsReveal()
    {
        // Activates the props and drops each direct child from 50 units above its resting height.
        PropsHolder.SetActive(true);

        List<PropFallData> fallData = new List<PropFallData>();

        foreach (Transform child in PropsHolder.transform)
        {
            PropFallData data;
            data.Transform = child;
            data.EndY = child.position.y;
            data.StartY = child.position.y + 50;
            child.position += new Vector3(0, 50, 0);
            // Delay is 0, 0.2, 0.4, 0.6 or 0.8 seconds, since the integer Range excludes 5. With a
            // one-second fall, the latest child lands at 1.8, inside the two-second timer.
            data.StartDelay = UnityEngine.Random.Range(0, 5) / 5f;
            fallData.Add(data);
        }

        float fallDuration = 1f;
        GameTimer fallTimer = new GameTimer(1f + fallDuration);
        while (!fallTimer.Expired)
        {
            yield return null;
            fallData.ForEach(data =>
            {
                if (fallTimer.Elapsed >= data.StartDelay)
                {
                    // Fraction of this child's fall: a delay of 0.4 at elapsed 0.9 gives 0.5. The
                    // quartic ease-in makes the fall accelerate towards the ground.
                    float time = MathHelper.InverseLerp(data.StartDelay, data.StartDelay + fallDuration, fallTimer.Elapsed);
                    data.Transform.position = data.Transform.position.SetY(iTween.FloatInterp(data.StartY, data.EndY, time, iTween.EaseType.easeInQuart));
                }
            });
        }
    }

    void DrawGizmoPathBetweenPoints(Vector3 start, Vector3 end, bool selected)
    {
        // Draws one path segment as a box. The gizmo matrix looks from start to end, and the cube
        // is centred halfway along forward with depth equal to the distance. Selected paths are
        // wider.
        Vector3 between = end - start;
        Gizmos.matrix = Matrix4x4.LookAt(start, end, Vector3.up);
        Vector3 scale = new Vector3(selected ? 0.8f : 0.3f, 0.2f, between.magnitude);
        Gizmos.DrawCube(Vector3.forward * (scale.z * 0.5f), scale);
    }

    void DrawGizmos(bool selected)
    {
        // Preview of authored links, drawn only outside play mode. The colour is the first match
        // of teleport (grey), requirement flag (cyan), star or collectible gate (magenta), visible
        // at start (yellow), otherwise red.
        if (Application.isPlaying == false)
        {
            Vector3 pos1 = transform.position;

            for (int i = 0; i < Connections.Count; i++)
            {
                var connection = Connections[i];
                if (connection != null && connection.Node != null)
                {
                    Vector3 pos2 = connection.Node.transform.position;
                    if (connection.IsTeleport)
                    {
                        Gizmos.color = Color.grey;
                    }
                    else if (connection.UnlockRequirement.IsValid)
                    {
                        Gizmos.color = Color.cyan;
                    }
                    else if (connection.StarsRequired > 0 || connection.CollectiblesRequired > 0)
                    {
                        Gizmos.color = Color.magenta;
                    }
                    else if (connection.VisibleAtStart)
                    {
                        Gizmos.color = Color.yellow;
                    }
                    else
                    {
                        Gizmos.color = Color.red;
                    }

                    // Links with intermediate points are drawn through each point, converted from
                    // this node's local space, before ending at the target.
                    if (connection.IntermediateNodes.Count > 0)
                    {
                        Vector3 oldPos = pos1;
                        for (int j = 0; j < connection.IntermediateNodes.Count; j++)
                        {
                            Vector3 intPos = connection.IntermediateNodes[j].Pos;
                            intPos = transform.TransformPoint(intPos);
                            DrawGizmoPathBetweenPoints(oldPos, intPos, selected);
                            oldPos = intPos;
                        }

                        DrawGizmoPathBetweenPoints(oldPos, pos2, selected);
                    }
                    else
                    {
                        DrawGizmoPathBetweenPoints(pos1, pos2, selected);
                    }
                }
            }
        }
    }

    void OnDrawGizmos()
    {
        DrawGizmos(false);
    }

    void OnDrawGizmosSelected()
    {
        DrawGizmos(true);
    }
}
