/*
 * Achievement over a state list: Register subscribes to every flag in the list and fixes Count,
 * either to the list's possible total or, with UseCountFromList off, to the serialized Count. Each
 * flag set passes the list's set total divided by Count to Progress.
 */
using Peltelix.Core;

public class AchievementCompleteStateList : Achievement {
    public StateList List;

    public bool UseCountFromList = true;

    public override void Register() {
        base.Register();
        List.AddEventForAll(OnFlagChanged);
        // Count is fixed here, before any flag event can divide by it.
        Count = GetMaxPossibleProgress();
    }

    private void OnFlagChanged(StateFlag flag, bool isSet) {
        if (isSet) {
            Progress(((float)GetProgress()) / Count);
        }
    }

    public override int GetMaxPossibleProgress() {
        if (!UseCountFromList) {
            return base.GetMaxPossibleProgress();
        }
        return List.CountTotalPossible();
    }

    public override int GetProgress() {
        return List.CountTotalSet();
    }
}
