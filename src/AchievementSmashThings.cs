/*
 * Achievement for smashing Count objects of one smash type within a single shot: each shot resets
 * a runtime counter, each matching smash increments it, and reaching Count completes. Progress is
 * reported only as 0 or 1.
 */
using System;

public class AchievementSmashThings : Achievement {
    public SmashObject.ESmashType SmashType;

    [NonSerialized]
    private int _numObjectsSmashed = 0;

    public override void Register() {
        base.Register();
        GameData.OnShotTaken += OnShotTaken;
        SmashObject.OnSmashed += OnSmashed;
    }

    private void OnShotTaken() {
        _numObjectsSmashed = 0;
    }

    private void OnSmashed(SmashObject.ESmashType smashType) {
        if (smashType == SmashType) {
            _numObjectsSmashed++;
            if (_numObjectsSmashed >= Count) {
                Complete();
            }
        }
    }

    public override int GetProgress() {
        if (!Completed) {
            return 0;
        }
        return 1;
    }

    public override int GetMaxPossibleProgress() {
        return 1;
    }

}
