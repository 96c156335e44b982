/*
 * Achievement checked after each finished course in timed mode against the course's bronze target
 * time. With Count 1 it completes on the first qualifying course; with a larger Count it tallies
 * qualifying courses across all game data and reports that share. A Count of 0 or less takes
 * neither branch and does nothing.
 */
using UnityEngine;

public class AchievementBeatTime : Achievement {
    public CourseData InCourse;

    public override void Register() {
        base.Register();
        GameScene.OnCompletedCourse += OnBeatCourse;
    }

    private void OnBeatCourse() {
        if (GameScene.InTimedMode && GameScene.CurrentCourse != null && GameScene.CurrentCourse.BestTime > 0 && GameScene.CurrentCourse.BestTime <= GameScene.CurrentCourse.TargetTimeBronze) {
            if (InCourse == null || InCourse == GameScene.CurrentCourse) {
                if (Count == 1) {
                    Complete();
                } else if (Count > 1) {
                    int completed = 0;
                    for (int i = 0; i < GameScene.Instance.GameData.Courses.Length; ++i) {
                        CourseData c = GameScene.Instance.GameData.Courses[i];
                        if (c.BestTime > 0 && c.BestTime < c.TargetTimeBronze) {
                            completed++;
                        }
                    }
                    // Capped so the fraction never exceeds 1; e.g. 5 qualifying courses with Count
                    // 3 gives 3/3 and completes.
                    completed = Mathf.Min(completed, Count);
                    Progress((float)completed / Count);
                }
            }

        }
    }

}
