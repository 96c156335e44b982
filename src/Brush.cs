/*
 * Snaps an editor brush and its mask markers onto the blocks of a BlockyTerrain and paints those
 * blocks on request. Each Update finds the block under the brush through a grid lookup
 * (blockLocs), which is rebuilt from the terrain's TerrainBlock children. It then moves and
 * rotates the ToAdjust transform onto that block and finds a block for every MaskMarker under
 * ToAdjust. Painting runs when the paint flag is set, clears the flag, and drops the cached block
 * list so the next refresh rebuilds it. Awake disables the component, so nothing runs until
 * something enables it.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Brush : MonoBehaviour
{
    public enum CardinalDirection
    {
        North, East, South, West
    };

    public float zoffset = 1;
    public GameObject TileMarkerPrefab;
    public GameObject SplitTileMarkerPrefab;
    public List<MaskMarker> markersCreated = new List<MaskMarker>();
    public CardinalDirection Direction;
    public Transform ToAdjust;

    public TerrainBlock LastValidAssigned;
    public TerrainBlock Assigned;
    private TerrainBlock[] blocks = null;
    public TerrainTile.ETileType Texture = TerrainTile.ETileType.LongGrass;

    public bool paint = false;

    public BlockyTerrain terrain;
    TerrainEditorController ctrler;
    private enum RoundMode { Floor, Nearest };

    /// <summary>
    /// Added to one tile to give the distance, in both x and z, that the brush must move away from
    /// LastValidAssigned before it snaps to another block.
    /// </summary>
    [Range(0, 0.5f)] public float safety = 0.1f;

    void Start()
    {
        blocks = null;
        markersCreated = new List<MaskMarker>(ToAdjust.GetComponentsInChildren<MaskMarker>());
    }
    void Awake()
    {
        ctrler = FindObjectOfType<TerrainEditorController>();
        // Starts disabled, so Update (and OnEnable in subclasses) only runs once another component
        // enables the brush.
        enabled = false;
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    protected virtual void Update()
    {
        if (ToAdjust == null)
        {
            return;
        }
        // Rebuilds blocks and blockLocs when they are missing or a block was destroyed, so the
        // lookup below sees the current terrain.
        RefreshBlock(false);

        PosInTerrain = terrain.transform.InverseTransformPoint(transform.position);
        TerrainBlock oldAss = Assigned;
        // Returns null while the brush is still within 1 + safety tiles of LastValidAssigned, so
        // small moves keep the current snap instead of jumping between neighbouring blocks.
        Assigned = FindNearest(terrain, transform.position, RoundMode.Nearest, false, 0, true);
        bool wasDiff = Assigned != oldAss;

        if (Assigned != null)
        {
            LastValidAssigned = Assigned;
        }

        // North gives 0 degrees about y, and each following direction adds another quarter turn.
        float yrot = 0;
        switch (Direction)
        {
            case CardinalDirection.East:
                yrot = 90;
                break;
            case CardinalDirection.South:
                yrot = 180;
                break;
            case CardinalDirection.West:
                yrot = 270;
                break;
        }
        ToAdjust.transform.rotation = Quaternion.Euler(0, yrot, 0);
        if (ToAdjust != null)
        {
            // ToAdjust moves only when the block changes, so it stays on the last block while
            // FindNearest returns null.
            if (wasDiff && Assigned != null)
            {
                ToAdjust.parent = null;
                ToAdjust.position = Assigned.transform.position + zoffset * Vector3.up;
            }
            // With no block found, ToAdjust moves only when the rounded coordinates fall outside
            // the tile grid; it is then placed at those coordinates, zoffset above the terrain.
            if (Assigned == null)
            {
                Vector2 coords = GetCoordinates(terrain, transform.position, RoundMode.Nearest);
                bool outBounds =
                coords.x < 0 ||
                coords.x > terrain.TileWidth ||
                coords.y < 0 ||
                coords.y > terrain.TileHeight;
                if (outBounds)
                {
                    Vector3 outOfBoundsSnapped = terrain.transform.TransformPoint(new Vector3(coords.x, 0, coords.y)) + zoffset * Vector3.up;
                    ToAdjust.position = outOfBoundsSnapped;
                    Debug.Log("Couldn't find nearest " + coords.ToString() + " - outside boundaries: " + outBounds);
                }
            }
        }
        UpdateSecondPart();
    }

    private void RefreshBlock(bool force = false)
    {
        // Rebuilds when forced, never built, empty, or holding a destroyed block; a destroyed
        // Unity object compares equal to null.
        if (force || blocks == null || blocks.Length == 0 || AnyNullBlocks())
        {
            blocks = terrain.GetComponentsInChildren<TerrainBlock>();
            blockLocs = terrain.BuildBlockLocs(blocks);
        }
    }

    private bool AnyNullBlocks()
    {
        foreach (var b in blocks)
        {
            if (b == null)
            {
                return true;
            }
        }
        return false;
    }

    private void UpdateSecondPart()
    {
        RefreshBlock(false);

        UpdateMarkersBlock();

        if (paint)
        {
            Paint((int)Texture);
        }
    }

    public void UpdateMarkersBlock()
    {
        // Falls back to the MaskMarker components under ToAdjust when no markers are recorded.
        if (markersCreated == null || markersCreated.Count == 0)
        {
            markersCreated = new List<MaskMarker>(ToAdjust.GetComponentsInChildren<MaskMarker>());
        }

        for (int i = 0; i < markersCreated.Count; i++)
        {
            MaskMarker mk = markersCreated[i];
            if (mk == null)
            {
                continue;
            }
            TerrainBlock found = null;

            MaskMarkerSplit mkSplit = mk as MaskMarkerSplit;

            if (mkSplit != null)
            {
                // Split markers ask for the half of a split block whose upper corner matches their
                // corner for the current Direction.
                found = FindNearest(terrain, mk.transform.position, RoundMode.Floor, true, mkSplit.GetCornerVal(Direction), false);
            }
            else
            {
                found = FindNearest(terrain, mk.transform.position, RoundMode.Floor, false, 0, false);
            }
            mk.FoundBlock = found;

            if (mk.FoundBlock != null)
            {
                // Compares only with earlier markers, so each clash of two markers on one block is
                // logged once.
                for (int j = 0; j < i; j++)
                {
                    if (markersCreated[j].FoundBlock == mk.FoundBlock)
                    {
                        Debug.LogError(mk.FoundBlock.name + " targetted by " + markersCreated[j].name + " and " + mk.name);
                    }
                }
            }

        }
    }

    public virtual void ChangeSize(float delta)
    {

    }

    public virtual void SetSize(float delta)
    {

    }

    public void Paint(int index)
    {
        UpdateMarkersBlock();
        // Clearing the flag makes one request paint once, not on every Update.
        paint = false;
        foreach (var mark in markersCreated)
        {
            mark.PaintBlock(index, terrain, Direction, null);
        }
        // Forces the next RefreshBlock to rescan the terrain's blocks and rebuild blockLocs.
        blocks = null;
    }

    /// <summary>
    /// Maps a world position to integer tile coordinates from its terrain-space x and z; for a
    /// local x of 3.6, Floor gives 3 and Nearest gives 4.
    /// </summary>
    private Vector2 GetCoordinates(BlockyTerrain terrain, Vector3 pos, RoundMode mode)
    {
        Vector3 localizedPos = terrain.transform.InverseTransformPoint(pos);

        int x = 0;
        int y = 0;
        if (mode == RoundMode.Floor)
        {
            x = Mathf.FloorToInt(localizedPos.x);
            y = Mathf.FloorToInt(localizedPos.z);
        }
        else
        { //round
            x = Mathf.RoundToInt(localizedPos.x);
            y = Mathf.RoundToInt(localizedPos.z);
        }
        return new Vector2(x, y);
    }

    public float diffX;
    public float diffY;
    public Vector3 PosInTerrain;
    Dictionary<IntPoint, TerrainBlock> blockLocs;

    private TerrainBlock FindNearest(BlockyTerrain terrain, Vector3 pos, RoundMode mode, bool TryFindSplit, int cornerVal, bool safeAroundBorder)
    {
        Vector3 localizedPos = terrain.transform.InverseTransformPoint(pos);

        // Example with safety 0.1 and z within range: with the last block at local x 5, a brush at
        // 5.9 gives diffX 0.9 < 1.1 and returns null. At 6.2, diffX is 1.2, so the lookup proceeds
        // and rounds to tile 6.
        if (safeAroundBorder)
        {
            if (LastValidAssigned != null)
            {
                Vector3 diff = LastValidAssigned.transform.localPosition - localizedPos;
                diffX = Mathf.Abs(diff.x);
                diffY = Mathf.Abs(diff.z);
                float brushSafetyDist = 1 + safety;//safety causes more blocks to jump to find the "nearest" instead of being the last corner brush
                if (diffX < brushSafetyDist && diffY < brushSafetyDist)
                {
                    return null;
                }
            }
        }



        Vector2 coords = GetCoordinates(terrain, pos, mode);

        IntPoint pt = new IntPoint((int)coords.x, (int)coords.y);
        TerrainBlock val = null;
        // Null until RefreshBlock has built the lookup.
        if (blockLocs == null)
        {
            return null;
        }
        blockLocs.TryGetValue(pt, out val);

        // For a split tile, swaps to the partner half when only the partner's SplitUpperCorner
        // equals cornerVal; otherwise the block found at the point is returned.
        if (val != null && TryFindSplit && val.IsSplit && val.SplitUpperCorner != cornerVal && val.OtherSplitBlock.SplitUpperCorner == cornerVal)
        {
            val = val.OtherSplitBlock;
        }
        return val;
    }
}
