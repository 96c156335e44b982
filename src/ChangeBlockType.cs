/*
 * Records a tile change on one block as a previous and a new tile index. The new index is read
 * from the block at creation, so the action must be built after the block's TileIndex has been
 * updated. Undo and redo set the matching index and refresh the surface, and do nothing if no
 * block has the stored coordinates.
 */
using System;
using UnityEngine;

public class ChangeBlockType : BlockAction
{
    protected int PrevTileIndex, NewTileIndex;

    public ChangeBlockType(TerrainBlock block, int prevTileIndex) : base(block)
    {
        PrevTileIndex = prevTileIndex;
        NewTileIndex = block.TileIndex;
    }

    public ChangeBlockType(HistoryActionForJSON actionJson) : base(actionJson)
    {
        PrevTileIndex = actionJson.PrevTileIndex;
        NewTileIndex = actionJson.NewTileIndex;
    }

    public override HistoryActionForJSON Convert()
    {
        var actionJson = base.Convert();
        actionJson.ActionType = HistoryActionType.ChangeBlockType;
        actionJson.PrevTileIndex = PrevTileIndex;
        actionJson.NewTileIndex = NewTileIndex;
        return actionJson;
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        if (cachedBlock == null)
            return;

        cachedBlock.TileIndex = NewTileIndex;
        // UpdateSurface runs after TileIndex is set so the block's surface reflects the new index.
        cachedBlock.UpdateSurface();
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshCachedBlock(terrain);
        if (cachedBlock == null)
            return;
        
        cachedBlock.TileIndex = PrevTileIndex;
        cachedBlock.UpdateSurface();
    }
}
