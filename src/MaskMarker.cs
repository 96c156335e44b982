/*
 * Markers that sit over a terrain block, follow its height every frame, and repaint its tile.
 * MaskMarker tracks either a block given to SetBlock or FoundBlock, repositions itself in
 * UpdatePos, and paints the whole block, merging split halves first. MaskMarkerSplit turns its
 * corner and a brush direction into a split corner index and paints one half, merging or splitting
 * as needed; the resulting block is stored back in FoundBlock.
 */
using UnityEngine;

/// <summary>
/// Update also runs in the editor, so markers follow block heights outside play mode.
/// </summary>
[ExecuteInEditMode]
public class MaskMarker : MonoBehaviour
{
    public TerrainBlock block;
    public TerrainBlock FoundBlock;

    public void SetBlock(TerrainBlock _block)
    {
        // Setting the same block again skips the reposition.
        if (block == _block)
        {
            return;
        }
        block = _block;
        UpdatePos();
    }

    public bool IsLinkedTo(TerrainBlock _block)
    {
        return block == _block;
    }

    void Update()
    {
        UpdatePos();
    }

    public void UpdatePos()
    {
        // A block set through SetBlock takes priority over FoundBlock. The rotation is applied
        // even when neither is set.
        TerrainBlock useBlock = block != null ? block : FoundBlock;
        transform.localRotation = GetRotation();
        if (useBlock == null)
        {
            return;
        }
        // Only a marker without FoundBlock is reparented and placed half a tile in on X and Z;
        // with FoundBlock it keeps its place and only its height changes.
        if (FoundBlock == null)
        {
            transform.parent = useBlock.transform;
            transform.localPosition = new Vector3(1, 0f, 1) * BlockyTerrain.TILE_SIZE * 0.5f;
        }

        Vector3 pos = transform.position;
        // The height always follows the block's average height, set in world space.
        pos.y = useBlock.GetAverageHeight();
        transform.position = pos;
    }

    public virtual Quaternion GetRotation()
    {
        return Quaternion.identity;
    }

    public virtual void PaintBlock(int index, BlockyTerrain terrain, Brush.CardinalDirection direction, TerrainBlock block = null) {
        if (block == null) {
            block = FoundBlock;
        }
        if (block == null) {
            return;
        }
        if (block.IsSplit) { 
            // painting a split block as a whole merges both halves
            block = terrain.MergeBlocks(block, block.OtherSplitBlock);
            FoundBlock = block;
        }
        PaintInternal(block, index);
    }

    protected void PaintInternal(TerrainBlock block, int index) {
        block.TileIndex = index;
        block.UpdateSurface();
        // Clearing and then reassigning sharedMesh makes MeshHits take up the mesh that
        // UpdateSurface just rebuilt.
        block.MeshHits.sharedMesh = null;
        block.MeshHits.sharedMesh = block.Filter.sharedMesh;
    }

    public void OnDrawGizmos()
    {
        if (FoundBlock != null)
        {
            Gizmos.DrawLine(transform.position, FoundBlock.transform.position);
        }
        else
        {
            Gizmos.DrawSphere(transform.position, 0.5f);
        }
    }
}

public class MaskMarkerSplit : MaskMarker {
    public enum Corner {
        BottomLeft, TopLeft, TopRight, BottomRight
    } public Corner corner;
    public static bool ForceMergeIfOverlapingDiagonals = true;

    public override Quaternion GetRotation()
    {
        // BottomLeft (0) gives -90 degrees, TopLeft gives 0, TopRight 90 and BottomRight 180.
        float yVal = (int)corner * 90 - 90;
        return Quaternion.Euler(0, yVal, 0);
    }

    public int GetCornerVal(Brush.CardinalDirection direction) {
        // upper corner is side closest to the 90 degree block, because theres no 180 block from corner
        int upperCorner = 0;
        switch (corner) {
            case Corner.BottomLeft:
                upperCorner = 0;
                break;
            case Corner.TopLeft:
                upperCorner = 3;
                break;
            case Corner.TopRight:
                upperCorner = 2;
                break;
            case Corner.BottomRight:
                upperCorner = 1;
                break;
        }
        int côté = 0;
        switch (direction) {
            case Brush.CardinalDirection.North:
                côté = 0;
                break;
            case Brush.CardinalDirection.East:
                côté = 3;
                break;
            case Brush.CardinalDirection.South:
                côté = 2;
                break;
            case Brush.CardinalDirection.West:
                côté = 1;
                break;
        }
        // Adds the corner base, 3 and the direction offset, modulo 4: TopLeft facing East gives (3
        // + 3 + 3) % 4 = 1.
        upperCorner = (upperCorner + 3 + côté) % 4;
        return upperCorner;
    }

    public override void PaintBlock(int index, BlockyTerrain terrain, Brush.CardinalDirection direction, TerrainBlock block = null) 
    {
        // Works only on FoundBlock; the block argument is ignored.
        if (FoundBlock == null) {
            return;
        }
        int upperCorner = GetCornerVal(direction);
        if (FoundBlock.IsSplit) {
            TerrainBlock splitToPaint = null;
            if (FoundBlock.SplitUpperCorner == upperCorner) {
                splitToPaint = FoundBlock;
            }
            else if (FoundBlock.OtherSplitBlock.SplitUpperCorner == upperCorner) {
                splitToPaint = FoundBlock.OtherSplitBlock;
            }
            // paint the block on the split side
            if (splitToPaint != null) {
                if (splitToPaint.TileIndex == index) {
                    return;
                }
                else if (splitToPaint.OtherSplitBlock.TileIndex == index) {
                    // base.PaintBlock gets no block here, so it falls back to FoundBlock, merges
                    // it with its other half and repaints the whole tile.
                    base.PaintBlock(index, terrain, direction); // just merge in this case
                    // since we are painting the opposite color that is
                    return;
                }
                // Only the targeted half, splitToPaint, is repainted here.
                PaintInternal(splitToPaint, index);
                return; // done
            }
            else {
                // the diagonals overlap, so merge the split block first
                FoundBlock = terrain.MergeBlocks(FoundBlock, FoundBlock.OtherSplitBlock);
                // With the flag off, the merged block falls through and is split again at the new
                // corner below.
                if (MaskMarkerSplit.ForceMergeIfOverlapingDiagonals) {
                    PaintInternal(FoundBlock, index);
                    return;
                }
            }
        }
        if (FoundBlock.TileIndex == index) { // no-op case
            return;
        }
        // The new half gets pattern -1, and the returned block becomes FoundBlock.
        FoundBlock = BlockyTerrain.CreateSplitBlock(FoundBlock, upperCorner, terrain, index, splitPatternIndex: -1, autoMergeWeights: true);
    }
}
