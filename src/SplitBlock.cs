/*
 * Records splitting one block into two, storing the block's coordinates, its SplitUpperCorner and
 * the tile index of the clone the split produced. Redo splits the block again through
 * TerrainHelper.TryToSplitBlock, building the controller's block location table first if it is
 * missing, then refreshes both halves. Undo merges the block with its other half and gives the
 * result the stored clone tile index. Both directions register the touched blocks with the
 * controller in PaintTexture mode.
 */
using System;
using UnityEngine;

public class SplitBlock : BlockAction
{
    /// <summary>
    /// SplitTileType is the clone's tile index at recording time, and Undo applies it to the merged
    /// block.
    /// </summary>
    protected int SplitUpperCorner, SplitTileType;

    public SplitBlock(TerrainBlock oldBlock, TerrainBlock cloneBlock) : base(oldBlock)
    {
        SplitUpperCorner = oldBlock.SplitUpperCorner;
        SplitTileType = cloneBlock.TileIndex;
    }

    public SplitBlock(HistoryActionForJSON actionJson) : base(actionJson)
    {
        SplitUpperCorner = actionJson.SplitUpperCorner;
        SplitTileType = actionJson.SplitTileType;
    }

    public override HistoryActionForJSON Convert()
    {
        var actionJson = base.Convert();
        actionJson.ActionType = HistoryActionType.SplitBlock;
        actionJson.SplitUpperCorner = SplitUpperCorner;
        actionJson.SplitTileType = SplitTileType;
        return actionJson;
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        if (cachedBlock == null)
            return;

        // The location table is built from the valid blocks only when absent and then reused, and
        // TryToSplitBlock receives it by ref so it can replace it.
        if (ctrler._blockLocs == null)
            ctrler._blockLocs = terrain.BuildBlockLocs(TerrainHelper.GetValidBlocks(terrain, true));

        var cloneBlock = TerrainHelper.TryToSplitBlock(cachedBlock, terrain, ref ctrler._blockLocs, false);
        cachedBlock.UpdateSurface();
        cloneBlock.UpdateSurface();
        
        ctrler.AddEditedBlock(cachedBlock, EEditMode.PaintTexture);
        ctrler.AddEditedBlock(cloneBlock, EEditMode.PaintTexture);
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        if (cachedBlock == null)
            return;

        // The cache is pointed at the merged block so a following redo starts from it, since
        // RefreshCachedBlock keeps the cache while its coordinates still match.
        var merged = terrain.MergeBlocks(cachedBlock, cachedBlock.OtherSplitBlock);
        cachedBlock = merged;
        merged.TileIndex = SplitTileType;
        merged.UpdateSurface();

        ctrler.AddEditedBlock(merged, EEditMode.PaintTexture);
    }
}
