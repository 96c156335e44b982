/*
 * Bundles several steps into one history entry, so a single undo or redo reverts or replays all of
 * them. Sub-steps are appended with Add while an edit is in progress and finalized together. They
 * are saved as nested records, which the loading constructor turns back into steps through
 * GetActionFrom.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grouped step. Sub-steps run in insertion order for redo and in reverse order for undo.
/// </summary>
public class MultiInGameEditorAction : InGameEditorAction
{
    protected List<InGameEditorAction> Actions = new List<InGameEditorAction>();

    public MultiInGameEditorAction() { }

    public MultiInGameEditorAction(HistoryActionForJSON actionForJSON)
    {
        foreach (var subActionJson in actionForJSON.SubActions)
        {
            Actions.Add(HistoryActionForJSON.GetActionFrom(subActionJson));
        }
    }

    public void Add(InGameEditorAction action)
    {
        Actions.Add(action);
    }

    public override void Redo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        foreach (var action in Actions)
        {
            action.Redo(terrain, ctrler);
        }
    }

    public override void Undo(BlockyTerrain terrain, TerrainEditorController ctrler)
    {
        for (int i = Actions.Count - 1; i >= 0; i--)
        {
            Actions[i].Undo(terrain, ctrler);
        }
    }

    public bool HasAnyAction()
    {
        return Actions.Count > 0;
    }

    /// <summary>
    /// Forwards finalization to every sub-step in insertion order.
    /// </summary>
    public override void FinalizeAction()
    {
        foreach (var action in Actions)
            action.FinalizeAction();
    }

    /// <summary>
    /// Each sub-step converts itself, so groups nested inside groups keep their structure in the
    /// record tree.
    /// </summary>
    public override HistoryActionForJSON Convert()
    {
        var h = new HistoryActionForJSON();
        h.ActionType = HistoryActionType.MultiAction;
        h.SubActions = new List<HistoryActionForJSON>();
        foreach (var action in Actions)
        {
            h.SubActions.Add(action.Convert());
        }

        return h;
    }
}
