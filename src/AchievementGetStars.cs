/*
 * Achievement for collected stars: each pickup divides the game's star total by Count, which
 * Register sets to the total stars available when CountAllStars is on and otherwise leaves at the
 * serialized value.
 */
using UnityEngine;

public class AchievementGetStars : Achievement {
    public bool CountAllStars;

    public override void Register() {
        base.Register();
        Star.OnStarCollected += OnStarCollected;
        Count = GetMaxPossibleProgress();
    }

    private void OnStarCollected() {
        int numStars = GameData.Instance.GetNumStars();
        Progress(Mathf.Min(1, ((float)numStars)/Count));//if numstars could be 0 or 1, float division is necessary
    }

    public override int GetMaxPossibleProgress() {
        if (!CountAllStars) {
            return base.GetMaxPossibleProgress();
        }
        return GameData.Instance.GetNumStarsPossible();
    }

    public override int GetProgress() {
        // Capped at Count, so the reported progress never passes the maximum.
        return Mathf.Min(Count, GameData.Instance.GetNumStars());
    }
}
