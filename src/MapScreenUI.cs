/*
 * Runs an overworld map screen as a pause menu. On enable it pauses the game and blocks player
 * movement. One frame later it places a marker, course nodes and connector lines from
 * OverworldManager.UIMapData, converting each normalized position (with y flipped) into anchored
 * units by multiplying by the marker parent's rect size. Nodes and connectors are created on the
 * first pass only; later openings just toggle their visibility. Update turns UI axis input into
 * single steps that move the selection, _targetEntry, to the nearest unlocked entry in that
 * direction, and MoveToNode sets the selection directly. OnFastTravel teleports the player to the
 * selection.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using Peltelix.Core;
using Rewired;

public class MapScreenUI : View
{
    public Animator Animator;
    public RectTransform PlayerMarker;
    public TextButton TravelButton;
    public TextMeshProUGUI LocationText;

    /// <summary>
    /// Entry whose ParentObjects is an ancestor of the player's target node; the travel button
    /// stays hidden while the selection equals it.
    /// </summary>
    private OverworldManager.UIMapNode _currentEntry;
    /// <summary>
    /// Selected entry, changed by Update or MoveToNode and used by OnFastTravel as the teleport
    /// destination.
    /// </summary>
    private OverworldManager.UIMapNode _targetEntry;

    public MapScreenNode NodePrefab;
    public RectTransform NodeHolder;

    public RectTransform ConnectorsHolder;
    public MapScreenNodeConnector ConnectorPrefab;
    /// <summary>
    /// Horizontal shift added to every connector endpoint, in anchored units.
    /// </summary>
    public float ConnectXOffset = -20f;

    public GameObject CollectiblesGroup;
    public TextMeshProUGUI StarsText, GemsText;

    /// <summary>
    /// Filled once in DoInit; a non-empty list is what stops later openings from building again.
    /// </summary>
    private List<MapScreenNode> _nodes = new List<MapScreenNode>();
    private List<MapScreenNodeConnector> _connectors = new List<MapScreenNodeConnector>();

    protected override void OnEnable()
    {
        base.OnEnable();

        GameScene.EnterControllerState(EControllerState.Menu);

        GameUI.IsPaused = true;
        OverworldPlayer.DisableMovement = true;

        // On first activation both OnEnable and Start start DoInit; the second run finds _nodes
        // already filled and skips creation.
        CalculateStartPos();

        Animator.Rebind();
        // Update transforms before building UI
        Animator.Update(0.0f);
    }
    protected override void OnDisable()
    {
        OverworldPlayer.DisableMovement = false;

        base.OnDisable();
    }
    private void Start() { CalculateStartPos(); }
    private void CalculateStartPos() { StartCoroutine(DoInit()); }

    System.Collections.IEnumerator DoInit()
    {
        // Defers all work by one frame, so the rect size and the player's target node are read
        // after that delay.
        yield return null;

        MapNode n = OverworldPlayer.Instance.TargetNode;
        OverworldManager m = OverworldManager.Instance;
        // With no target node nothing is placed or rebuilt, but the travel button is still hidden
        // below.
        if (n != null)
        {
            Vector2 s = ((RectTransform)this.PlayerMarker.parent).rect.size;

            _currentEntry = null;
            // Walks up from the target node's parent (the node itself is not compared); the null
            // check keeps the first entry in list order that matches any ancestor.
            m.UIMapData.ForEach(mapEntry =>
            {
                if (_currentEntry == null)
                {
                    Transform p = n.transform.parent;
                    while (p != null)
                    {
                        if (mapEntry.ParentObjects == p)
                        {
                            _currentEntry = mapEntry;
                        }

                        p = p.parent;
                    }
                }
            });

            if (_currentEntry != null)
            {
                // Example: Pos (0.25, 0.5) in an 800x600 parent gives (0.25, -0.5) * (800, 600) =
                // (200, -300), multiplied per component.
                this.PlayerMarker.anchoredPosition = new Vector2(_currentEntry.Pos.x, -_currentEntry.Pos.y) * s;

                // Init targeted node and UI
                _targetEntry = _currentEntry;
                LocationText.text = Localization.Get(_currentEntry.Course.Name, true).ToUpperInvariant();
                StarsText.text = $"{_currentEntry.Course.GetNumStarsInCourse()} / {_currentEntry.Course.GetNumStarsPossibleInCourse()}";
                GemsText.text = $"{_currentEntry.Course.GetNumCollectibles()} / {_currentEntry.Course.GetNumCollectiblesPossible()}";
            }

            if (_nodes.Count <= 0)
            {
                m.UIMapData.ForEach(mapEntry =>
                {
                    MapScreenNode uiNode = Instantiate(NodePrefab, NodeHolder);
                    uiNode.Init(this, mapEntry);
                    (uiNode.transform as RectTransform).anchoredPosition = new Vector2(mapEntry.Pos.x, -mapEntry.Pos.y) * s;
                    _nodes.Add(uiNode);
                });

                Vector2 connectOffset = new Vector2(ConnectXOffset, 0f);
                _nodes.ForEach(mapNode =>
                {
                    if (mapNode.MapNode.NextCourse != null)
                    {
                        MapScreenNode nextNode = _nodes.Find(otherNode => otherNode.MapNode.Course == mapNode.MapNode.NextCourse);
                        // Each link is drawn as a chain: from this node through every
                        // ExtraConnectors point, converted like node positions, to the next
                        // course's node, with one connector per segment.
                        Vector2 prevPos = mapNode.RectTrans.anchoredPosition + connectOffset;

                        for (int i = 0; i < mapNode.MapNode.ExtraConnectors.Count; i++)
                        {
                            Vector2 thisPos = new Vector2(mapNode.MapNode.ExtraConnectors[i].x, -mapNode.MapNode.ExtraConnectors[i].y) * s + connectOffset;
                            MapScreenNodeConnector conn = Instantiate(ConnectorPrefab, ConnectorsHolder);
                            conn.Node1 = mapNode;
                            conn.Node2 = nextNode;
                            RectTransform rt = conn.transform as RectTransform;
                            // Places the segment at its midpoint, rotates it along its direction
                            // and sizes it to the length minus 5. Example: (0,0) to (30,40) gives
                            // midpoint (15,20) and length 50 - 5 = 45.
                            rt.anchoredPosition = Vector2.Lerp(prevPos, thisPos, 0.5f);
                            Vector2 dir = prevPos - thisPos;
                            rt.localEulerAngles = new Vector3(0, 0, -(MathHelper.GetAngle(dir.x, dir.y) + 90.0f));
                            Vector2 sz = rt.sizeDelta;
                            sz.x = dir.magnitude - 5.0f;
                            rt.sizeDelta = sz;
                            _connectors.Add(conn);
                            prevPos = thisPos;
                        }

                        // The last segment, to the next node itself, is shortened by 20 instead of
                        // 5.
                        MapScreenNodeConnector connector = Instantiate(ConnectorPrefab, ConnectorsHolder);
                        connector.Node1 = mapNode;
                        connector.Node2 = nextNode;
                        RectTransform rectTrans = connector.transform as RectTransform;
                        Vector2 nextPos = nextNode.RectTrans.anchoredPosition + connectOffset;
                        rectTrans.anchoredPosition = Vector2.Lerp(prevPos, nextPos, 0.5f);
                        Vector2 dirToNext = prevPos - nextPos;
                        rectTrans.localEulerAngles = new Vector3(0, 0, -(MathHelper.GetAngle(dirToNext.x, dirToNext.y) + 90.0f));
                        Vector2 cSize = rectTrans.sizeDelta;
                        cSize.x = dirToNext.magnitude - 20.0f;
                        rectTrans.sizeDelta = cSize;
                        _connectors.Add(connector);
                    }
                });
            }

            _nodes.ForEach(uiNode =>
            {
                // Visibility is refreshed on every opening, so nodes unlocked since the last
                // opening appear.
                uiNode.gameObject.SetActive(uiNode.MapNode.Node.Unlocked || OverworldPlayer.AllowFreeMovement);
            });
            _connectors.ForEach(connector =>
            {
                // A connector shows only when both of its end nodes are unlocked, unless free
                // movement is allowed.
                connector.gameObject.SetActive((connector.Node1.MapNode.Node.Unlocked && connector.Node2.MapNode.Node.Unlocked) || OverworldPlayer.AllowFreeMovement);
            });
        }
 
        TravelButton.gameObject.SetActive(false);
    }

    public void OnExit()
    {
        Animator.SetTrigger("Exit");
    }
    public void OnFastTravel()
    {
        // The exit animation is only triggered here; the teleport runs right away without waiting
        // for it.
        OnExit();

        OverworldPlayer.Instance.TeleportToNode(_targetEntry.Node, true);
    }
    public void OnExitAnimFinished()
    {
        this.gameObject.SetActive(false);
        OverworldUI.Instance.OnResume();
    } 

    /// <summary>
    /// Whether an axis was dominant last frame; used to fire one step per push instead of one per
    /// frame.
    /// </summary>
    bool _wasMovingHoriz, _wasMovingVert;
    void Update()
    {
        Player p = ReInput.players.SystemPlayer;
        float h = p.GetAxis("UIHorizontal"), h2 = p.GetAxis("UIHorizontalAlt");
        float v = p.GetAxis("UIVertical"), v2 = p.GetAxis("UIVerticalAlt");
        float horiz = h + h2;
        float vert = v + v2;

        // The larger axis wins; equal magnitudes, including both zero, give no direction.
        bool hMoving = Mathf.Abs(horiz) > Mathf.Abs(vert);
        bool vMoving = Mathf.Abs(vert) > Mathf.Abs(horiz);
        bool wasMoving = _wasMovingHoriz || _wasMovingVert;

        // A step fires only if neither axis was dominant last frame. Example: horiz 0.8 for two
        // frames moves right once; the stick must return to neutral or a tie before the next step,
        // so swinging straight from right to up gives no step.
        bool vUp = vert > 0.0f && vMoving && !wasMoving;
        bool vDown = vert < 0.0f && vMoving && !wasMoving;
        bool hRight = horiz > 0.0f && hMoving && !wasMoving;
        bool hLeft = horiz < 0.0f && hMoving && !wasMoving;

        _wasMovingHoriz = hMoving;
        _wasMovingVert = vMoving;

        if (hRight)
        {
            horiz = 1.0f;
        }
        else if(hLeft)
        {
            horiz = -1.0f;
        }
        else
        {
            horiz = 0.0f;
        }
        if (vUp)
        {
            vert = 1.0f;
        }
        else if (vDown)
        {
            vert = -1.0f;
        }
        else
        {
            vert = 0.0f;
        }

        if(horiz != 0.0f || vert != 0.0f)
        {
            OverworldManager m = OverworldManager.Instance;

            OverworldManager.UIMapNode newNode = null;
            float bestDist = float.MaxValue;
            float finalDist = 0.0f;
            // Scans every entry, not only neighbours, for the closest candidate in the pressed
            // direction.
            m.UIMapData.ForEach(mapEntry =>
            {
                if (mapEntry.Node.Unlocked || OverworldPlayer.AllowFreeMovement)
                {
                    Vector2 offsetFromTarget = mapEntry.Pos - _targetEntry.Pos;
                    // Flips y so that up is positive, matching the sign of vert.
                    offsetFromTarget.y = -offsetFromTarget.y;
                    if (horiz != 0.0f)
                    {
                        // Horizontal steps take the matching-side entry with the smallest |x|
                        // offset, ignoring how far away it is vertically.
                        if (MathHelper.SignWithZero(offsetFromTarget.x) == horiz &&
                            Mathf.Abs(offsetFromTarget.x) < bestDist)
                        {
                            newNode = mapEntry;
                            bestDist = Mathf.Abs(offsetFromTarget.x);
                        }
                    }
                    else if (vert != 0.0f && 
                        MathHelper.SignWithZero(offsetFromTarget.y) == vert && 
                        Mathf.Abs(offsetFromTarget.y) > Mathf.Abs(offsetFromTarget.x))
                    {
                        // Vertical candidates must be more vertical than horizontal. A later
                        // candidate replaces the kept one if it is closer in y or closer in x than
                        // the kept one. finalDist starts at 0, so the first pick can only come
                        // from the y test.
                        if (Mathf.Abs(offsetFromTarget.y) < bestDist || Mathf.Abs(offsetFromTarget.x) < finalDist)
                        {
                            newNode = mapEntry;
                            bestDist = Mathf.Abs(offsetFromTarget.y);
                            finalDist = Mathf.Abs(offsetFromTarget.x);
                        }
                    }
                }
            });
            // With no candidate, the selection and all display text stay as they were.
            if (newNode != null)
            {
                _targetEntry = newNode;
                Vector2 s = ((RectTransform)this.PlayerMarker.parent).rect.size;
                this.PlayerMarker.anchoredPosition = new Vector2(_targetEntry.Pos.x, -_targetEntry.Pos.y) * s;

                // Shows travel only when the selection differs from where the player already is.
                TravelButton.gameObject.SetActive(_targetEntry != _currentEntry);
                LocationText.text = Localization.Get(_targetEntry.Course.Name, true).ToUpperInvariant();
                StarsText.text = $"{_targetEntry.Course.GetNumStarsInCourse()} / {_targetEntry.Course.GetNumStarsPossibleInCourse()}";
                GemsText.text = $"{_targetEntry.Course.GetNumCollectibles()} / {_targetEntry.Course.GetNumCollectiblesPossible()}";
            }
        }
    }

    /// <summary>
    /// Selects an entry directly, with the same marker and text refresh Update does after a step.
    /// It does not check that the entry is unlocked.
    /// </summary>
    public void MoveToNode(OverworldManager.UIMapNode newNode)
    {
        _targetEntry = newNode;
        Vector2 s = ((RectTransform)this.PlayerMarker.parent).rect.size;
        this.PlayerMarker.anchoredPosition = new Vector2(_targetEntry.Pos.x, -_targetEntry.Pos.y) * s;

        TravelButton.gameObject.SetActive(_targetEntry != _currentEntry);
        LocationText.text = Localization.Get(_targetEntry.Course.Name, true).ToUpperInvariant();
        StarsText.text = $"{_targetEntry.Course.GetNumStarsInCourse()} / {_targetEntry.Course.GetNumStarsPossibleInCourse()}";
        GemsText.text = $"{_targetEntry.Course.GetNumCollectibles()} / {_targetEntry.Course.GetNumCollectiblesPossible()}";
    }
}
