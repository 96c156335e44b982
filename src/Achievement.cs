/*
 * Achievement asset base: Register copies a stored completion flag into the runtime Completed
 * field, Progress completes once a fraction reaches 1, and Complete sets that flag, fires the
 * static OnComplete event on the first completion only, and reports UniqueID to the platform
 * achievements service when one exists. Subclasses subscribe to game events in Register and
 * override the progress getters.
 */
using Peltelix.Core;
using System;
using UnityEngine;

public class Achievement : ScriptableObject {
    public static Action<Achievement> OnComplete;

    public string UniqueID;
    public int Count = 1;

    [NonSerialized]
    public bool Completed;

    [Localize(true, 1)]
    public string Title;

    [Localize(true, 1)]
    public string Description;

    public StateFlagRef CompletionFlag;

    public virtual void Register() {
        if (CompletionFlag.IsSet) {
            Completed = true;
        }
    }

    protected virtual void Progress(float percent) {
        if (percent >= 1.0f) {
            Complete();
        }
    }

    public virtual int GetMaxPossibleProgress() {
        return Count;
    }

    public virtual int GetProgress() {
        if (!Completed) {
            return 0;
        }
        return Count;
    }

    public virtual void Complete() {
        CompletionFlag.SetBool(true, true);
        // Completed is checked before it is set, so OnComplete fires only once even if Complete is
        // called again; the flag write and platform call still repeat.
        if (!Completed && OnComplete != null) {
            OnComplete(this);
        }
        Completed = true;

        if (GalaxyManager.Instance != null && GalaxyManager.Instance.StatsAndAchievements != null) {
            GalaxyManager.Instance.StatsAndAchievements.SetAchievement(UniqueID);
        }
    }

    public void Reset() {
        Completed = false;
        CompletionFlag.SetBool(false, false);
    }

    /// <summary>
    /// Clears only the runtime field and leaves the completion flag set, so the next Register marks
    /// it completed again.
    /// </summary>
    public void ResetFully() {
        Completed = false;
    }
}
