/*
 * Defines the contract every editor history step follows and the flat record used to save steps. A
 * step can undo and redo itself against the terrain and controller, convert itself to a
 * HistoryActionForJSON, and optionally finalize once its edit is complete. The record has one set
 * of fields shared by all step kinds, and each kind fills only the fields it uses. GetActionFrom
 * reads ActionType to rebuild the matching step class.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CI.QuickSave;
using Object = System.Object;

[Serializable]
public abstract class InGameEditorAction
{
    public abstract void Undo(BlockyTerrain terrain, TerrainEditorController ctrler);
    public abstract void Redo(BlockyTerrain terrain, TerrainEditorController ctrler);
    /// <summary>
    /// Returns a flat record, and implementations must set ActionType or GetActionFrom cannot
    /// rebuild the step.
    /// </summary>
    public abstract HistoryActionForJSON Convert();
    /// <summary>
    /// Hook for steps that read their after-state once the edit finishes, such as mesh heights; it
    /// does nothing by default.
    /// </summary>
    public virtual void FinalizeAction() { }
}

[Serializable]
public class HistoryActionForJSON
{
    public HistoryActionType ActionType;
    
    /// <summary>
    /// XCoordinate and ZCoordinate are shared: block steps store the block position in them, and
    /// prop steps store the parent tile.
    /// </summary>
    public PropType PropType;
    public int XCoordinate;
    public int ZCoordinate;
    public int PropIndexInCategory;
    public int PropIDInWorld;

    /// <summary>
    /// Geometry steps store 16 height strings in each array.
    /// </summary>
    public string[] CachedHeightsStr;
    public string[] PrevCachedHeightsStr;
    public int FormerTileType;
    
    public Vector3 LocalPosition;
    public Vector3 LocalScale;
    public Quaternion LocalRotation;

    public bool HasParentTile;
    /// <summary>
    /// Child records of a grouped step, nested recursively.
    /// </summary>
    public List<HistoryActionForJSON> SubActions;

    public int PrevTileIndex, NewTileIndex;

    public Vector3 PrevPos, PrevLocalScale;
    public Quaternion PrevRotation;
    public bool PrevHadParent;
    public int PrevTileX, PrevTileZ;

    public int SplitUpperCorner, SplitTileType;

    /// <summary>
    /// Unknown and unmapped kinds log an error and return null.
    /// </summary>
    public static InGameEditorAction GetActionFrom(HistoryActionForJSON actionForJson)
    {
        InGameEditorAction action = null;
        switch (actionForJson.ActionType)
        {
            case HistoryActionType.Unknown:
                Debug.LogError("Unknown History Action type, you need to support new InGameEditorAction with a corresponding HistoryActionForJSON");
                break;
            case HistoryActionType.AddProp:
                action = new AddProp(actionForJson);
                break;
            case HistoryActionType.RemoveProp:
                action = new RemoveProp(actionForJson);
                break;
            case HistoryActionType.ChangeProp:
                action = new ChangeProp(actionForJson);
                break;
            case HistoryActionType.ChangeBlockGeometry:
                action = new ChangeBlockGeometry(actionForJson);
                break;
            case HistoryActionType.ChangeBlockType:
                action = new ChangeBlockType(actionForJson);
                break;
            case HistoryActionType.SplitBlock:
                action = new SplitBlock(actionForJson);
                break;
            case HistoryActionType.MultiAction:
                action = new MultiInGameEditorAction(actionForJson);
                break;
            default:
                Debug.LogError("You added support for a new history action type, bur forgot to add the code in GetActionFrom");
                break;
        }

        return action;
    }
}
