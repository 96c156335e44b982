/*
 * Achievement driven by the post-win hole event. With Count 1 it judges only the hole just won
 * against the optional hole, course, secret, hole-in-one and below-par filters. With any other
 * Count it rescans the best scores of every hole in every course and reports the share that pass.
 */
using Peltelix.Core;
using UnityEngine;

public class AchievementCompleteHoles : Achievement {
    [Tooltip("If set then applies to Count holes in this course.")]
    public CourseData InCourse;

    public HoleData InHole;

    public bool InSecretHoles;

    public bool InAnyCourse;

    public bool HoleInOne;
    public bool BelowPar;

    public override void Register() {
        base.Register();
        GameScene.OnHolePostWon += OnHoleWon;
    }

    private void OnHoleWon(GolfHole hole) {
        if (GameScene.CurrentHole == null) {
            return;
        }
        // A hole counts as secret if it links a secret hole or uses the hole-data secret flag; a
        // null hole counts as not secret.
        bool secretHole = (hole != null) && ((hole.SecretHole != null) || hole.UseHoleDataSecretFlag);
        if (Count == 1) {
            // InSecretHoles must equal secretHole, so an achievement with it off rejects secret
            // holes and one with it on rejects normal holes.
            if ((InHole == null || InHole == GameScene.CurrentHole) &&
                (InSecretHoles == secretHole) &&
                (!HoleInOne || (GameScene.CurrentPlayer.NumShotsThisHole == 1)) &&
                (!BelowPar || (GameScene.CurrentPlayer.NumShotsThisHole < GameScene.CurrentHole.Par)) &&
                (InCourse == null || InCourse == GameScene.CurrentCourse)
                ) {
                Complete();
            }
        } else {
            //count how many holes meet the criteria
            int completed = 0;
            for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; ++i) {
                CourseData c = GameScene.Instance.GameData.Courses[i];
                for (int j = 0; j < c.Holes.Length; ++j) {
                    HoleData check = c.Holes[j];
                    // acc starts at 1 and any failed filter sets it to 0. A BestScore of 0 or less
                    // counts as never finished. Here InSecretHoles only narrows to secret holes
                    // when true, and InHole plays no part.
                    int acc = 1;
                    acc = (InSecretHoles ? check.IsSecret: true) ? acc : 0;
                    acc = (check.BestScore > 0) ? acc : 0;
                    acc = (HoleInOne ? check.BestScore == 1 : true) ? acc : 0;
                    acc = (BelowPar ? check.BestScore < check.Par : true) ? acc : 0;
                    acc = (InCourse == null || InCourse == c) ? acc : 0;
                    if (acc > 0) {
                        completed++;
                    }
                }
            }
            // e.g. 7 passing holes with Count 5 gives 5/5 and completes; 2 passing gives 0.4 and
            // does nothing.
            completed = Mathf.Min(completed, Count);
            Progress((float)completed / Count);
        }
    }
}
