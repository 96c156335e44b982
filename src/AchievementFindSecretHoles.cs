/*
 * Achievement fired by each hole win that involves a secret hole, taken from the event argument or
 * else from the won hole's link. If Hole is set it completes only for that secret hole. Otherwise
 * Count 1 completes on any secret hole, and a larger Count tallies this one plus every other
 * secret hole already marked found across all courses.
 */
using Peltelix.Core;
using UnityEngine;

public class AchievementFindSecretHoles : Achievement {
    public HoleData Hole;

    public override void Register() {
        base.Register();
        GameScene.OnHoleWon += OnHoleWon;
    }

    private void OnHoleWon(GolfBall ball, GolfHole hole, HoleData secretHole, StateFlagRef flagJustSet, bool allowFail) {
        if (secretHole == null && hole != null) {
            secretHole = hole.SecretHole;
        }
        if (secretHole != null) {
            if (Hole != null) {
                if (Hole == secretHole) {
                    Complete();
                }
            } else {
                if (Count == 1) {
                    Complete();
                } else {
                    // The scan skips the hole just won, so it is counted once whether or not it is
                    // already marked found.
                    int completed = 1;//1 for this one
                    for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; ++i) {
                        CourseData c = GameScene.Instance.GameData.Courses[i];
                        for (int j = 0; j < c.Holes.Length; ++j) {
                            HoleData check = c.Holes[j];
                            if (check != secretHole && check.IsSecret && check.SecretFound) {
                                completed++;
                            }
                        }
                    }
                    completed = Mathf.Min(completed, Count);
                    Progress((float)completed / Count);
                }
            }
        }
    }
}
