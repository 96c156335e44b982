/*
 * Records a move, scale, rotation or reparent of an existing prop. The base class snapshots the
 * prop's current local transform and parent tile at creation, and that snapshot is treated as the
 * new state, so the action must be built after the change is applied. This class stores the old
 * world position, local scale, world rotation and old parent tile passed in by the caller. Redo
 * restores the snapshot through the base helpers. Undo reparents to the old tile or to the terrain
 * root, then applies the old values.
 */
using System;
using UnityEngine;

public class ChangeProp : PropInGameEditorAction
{
    /// <summary>
    /// Previous position and rotation are in world space, unlike the base's local snapshot, and
    /// Undo assigns them through transform.position and transform.rotation.
    /// </summary>
    protected Vector3 PrevPos, PrevLocalScale;

    protected Quaternion PrevRotation;
    protected bool PrevHadParent;
    /// <summary>
    /// These are meaningful only when PrevHadParent is true; otherwise they stay 0.
    /// </summary>
    protected int PrevTileX, PrevTileZ;

    public ChangeProp(HistoryActionForJSON actionForJson) : base(actionForJson)
    {
        PrevPos = actionForJson.PrevPos;
        PrevLocalScale = actionForJson.PrevLocalScale;
        PrevRotation = actionForJson.PrevRotation;
        PrevHadParent = actionForJson.PrevHadParent;
        PrevTileX = actionForJson.PrevTileX;
        PrevTileZ = actionForJson.PrevTileZ;
    }

    public override HistoryActionForJSON Convert()
    {
        var actionForJson = base.Convert();
        actionForJson.ActionType = HistoryActionType.ChangeProp;
        actionForJson.PrevPos = PrevPos;
        actionForJson.PrevLocalScale = PrevLocalScale;
        actionForJson.PrevRotation = PrevRotation;
        actionForJson.PrevHadParent = PrevHadParent;
        actionForJson.PrevTileX = PrevTileX;
        actionForJson.PrevTileZ = PrevTileZ;
        return actionForJson;
    }

    public ChangeProp(GameObject prop, Vector3 prevPos, Vector3 prevLocalScale, Quaternion prevRotation, TerrainBlock prevParentBlock) : base(prop)
    {
        PrevPos = prevPos;
        PrevLocalScale = prevLocalScale;
        PrevRotation = prevRotation;

        // A null previous block means the prop had no parent tile, and Undo then parents it
        // directly to the terrain.
        PrevHadParent = prevParentBlock != null;
        if (PrevHadParent)
        {
            PrevTileX = prevParentBlock.BlockX;
            PrevTileZ = prevParentBlock.BlockZ;
        }
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshInWorldObject();
        RestoreParent(terrain);
        RestoreTransform();
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        RefreshInWorldObject();
        if (PrevHadParent)
        {
            // ReparentTo acts only on props with a TerrainProp, and if no block matches the
            // coordinates the parent stays unchanged.
            ReparentTo(terrain, PrevTileX, PrevTileZ);
        }
        else
        {
            PropInWorld.transform.parent = terrain.transform;
        }

        // World position and rotation are applied after reparenting so the new parent does not
        // shift them, while the scale is local to the new parent.
        var transform = PropInWorld.transform;
        transform.position = PrevPos;
        transform.localScale = PrevLocalScale;
        transform.rotation = PrevRotation;
    }
}
