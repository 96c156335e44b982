/*
 * Component that tags an object with a course or a hole asset, plus a shared static spacing value
 * of 14 per course.
 */
using UnityEngine;

public class SceneSelection : MonoBehaviour {
    public static float X_OFFSET_PER_COURSE = 14f;

    [Header("Either the course or the hole must be set!")]
    public CourseData Course;

    public HoleData Hole;
}
