/*
 * Reverses AddProp: redo destroys the prop and undo recreates it from the saved prefab index,
 * transform and parent. The constructor reads the prop, so the removal must be recorded before the
 * object is destroyed.
 */
using System;
using UnityEngine;

public class RemoveProp : AddProp
{
    public RemoveProp(GameObject propObject) : base(propObject)
    {
    }

    public RemoveProp(HistoryActionForJSON actionForJson) : base(actionForJson)
    {
    }

    public override HistoryActionForJSON Convert()
    {
        var actionForJson = base.Convert();
        actionForJson.ActionType = HistoryActionType.RemoveProp;
        return actionForJson;
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        // Same as redo Add object, but names the object differently
        base.Redo(terrain, ctrler);
        PropInWorld.name += "Recreated";
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        // Destroys the live prop, looked up by id if the cached reference was lost.
        base.Undo(terrain, ctrler);
    }
}
