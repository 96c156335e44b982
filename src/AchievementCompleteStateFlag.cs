/*
 * Achievement tied to one flag: it completes when the flag's change event reports it set, and
 * progress reads 0 or 1 straight from the flag.
 */
using Peltelix.Core;

public class AchievementCompleteStateFlag : Achievement {
    public StateFlagRef Flag;

    public override void Register() {
        base.Register();
        Flag.AddEvent(OnFlagChanged);
        Count = 1;
    }

    private void OnFlagChanged(StateFlag flag, bool isSet) {
        if (isSet) {
            Complete();
        }
    }

    public override int GetMaxPossibleProgress() {
        return 1;
    }

    public override int GetProgress() {
        return Flag.IsSet ? 1 : 0;
    }
}
