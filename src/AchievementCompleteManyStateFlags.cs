/*
 * Achievement that completes when every flag in its list is set: Register hooks each flag's change
 * event and sets Count to the list size, and each change recounts the set flags and completes when
 * all are set.
 */
using Peltelix.Core;
using System.Collections.Generic;

public class AchievementCompleteManyStateFlags : Achievement {
    public List<StateFlagRef> Flags;

    public override void Register() {
        base.Register();
        Flags.ForEach(flag => flag.AddEvent(OnFlagChanged));
        Count = Flags.Count;
    }

    private void OnFlagChanged(StateFlag flag, bool isSet) {
        if (GetProgress() == Flags.Count) {
            Complete();
        }
    }

    public override int GetMaxPossibleProgress() {
        return Flags.Count;
    }

    public override int GetProgress() {
        int completed = 0;
        Flags.ForEach(flag => { if (flag.IsSet) completed++; });
        return completed;
    }
}
