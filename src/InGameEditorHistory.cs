/*
 * Keeps two stacks of editor steps, one done and one undone, and moves the newest step between
 * them on undo and redo. Add pushes onto the done stack without touching the undone one, so
 * callers clear redo history separately with ClearUndone. Saving uses three calls in order.
 * PreToJson converts both stacks into public record lists for the serializer, and PostToJson drops
 * those lists afterwards. After loading, PostFromJson rebuilds steps from the loaded lists and
 * appends them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CI.QuickSave;
using Random = System.Random;

[Serializable]
public class InGameEditorHistory
{
    /// <summary>
    /// The live stacks are private, and the public record lists below carry their content for
    /// saving.
    /// </summary>
    private List<InGameEditorAction> Done = new List<InGameEditorAction>();
    private List<InGameEditorAction> Undone = new List<InGameEditorAction>();

    public List<HistoryActionForJSON> doneActionsForJSON;
    public List<HistoryActionForJSON> undoneActionsForJSON;

    public bool Undo(TerrainEditorController ctrler)
    {
        if (Done.Count == 0)
            return false;

        int index = Done.Count - 1;
        var action = Done[index];

        // The step moves to the undone stack before it runs, so the stacks change even if the
        // step's Undo throws.
        Undone.Add(action);
        Done.RemoveAt(index);

        action.Undo(ctrler.terrain, ctrler);

        return true;
    }
    
    public bool Redo(TerrainEditorController ctrler)
    {
        if (Undone.Count == 0)
            return false;

        int index = Undone.Count - 1;
        var action = Undone[index];

        Done.Add(action);
        Undone.RemoveAt(index);

        action.Redo(ctrler.terrain, ctrler);

        return true;
    }

    /// <summary>
    /// Does not clear the undone stack; a caller adding a new edit calls ClearUndone if redo should
    /// no longer apply.
    /// </summary>
    public void Add(InGameEditorAction action)
    {
        Done.Add(action);
    }

    public void ClearUndone()
    {
        Undone.Clear();
    }

    /// <summary>
    /// Returns null when the stack is empty or the newest step is not a group, so a caller can
    /// append sub-steps only to an existing newest group.
    /// </summary>
    public MultiInGameEditorAction GetLastAsMultiAction()
    {
        if (Done.Count == 0)
            return null;

        return Done[Done.Count - 1] as MultiInGameEditorAction;
    }

    public void PreToJson()
    {
        doneActionsForJSON = new List<HistoryActionForJSON>();
        // Null conversions are dropped, so a saved list may be shorter than its live stack.
        foreach (var action in Done)
        {
            var actionForJson = action.Convert();
            if (actionForJson != null)
            {
                doneActionsForJSON.Add(actionForJson);
            }
        }
        
        undoneActionsForJSON = new List<HistoryActionForJSON>();
        foreach (var action in Undone)
        {
            var actionForJson = action.Convert();
            if (actionForJson != null)
            {
                undoneActionsForJSON.Add(actionForJson);
            }
        }
    }

    public void PostToJson()
    {
        undoneActionsForJSON = null;
        doneActionsForJSON = null;
    }

    public void PostFromJson()
    {
        // Appends to the existing stacks rather than replacing them, and both loaded lists must be
        // non-null here.
        foreach (var actionForJson in doneActionsForJSON)
        {
            var action = HistoryActionForJSON.GetActionFrom(actionForJson);
            if (action != null)
                Done.Add(action);
        }
        foreach (var actionForJson in undoneActionsForJSON)
        {
            var action = HistoryActionForJSON.GetActionFrom(actionForJson);
            if (action != null)
                Undone.Add(action);
        }
    }
}
