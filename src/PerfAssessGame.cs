/*
 * MonoBehaviour holding game assessment settings: a budgets asset, two stabilization waits, a
 * sample count and a twelve-column CSV header.
 */
using UnityEngine;
using UnityEngine.Profiling;

public class PerfAssessGame : MonoBehaviour
{
	const string CSVHeader = "Date + Time, LevelName, ViewName, CameraPosition, CameraRotationEuler, Loading Time (s), FPS, Frame(ms), CPU(fps), CPU(ms), GPU(fps), GPU(ms)";

    public PerfAssessBudgets Budgets;

	[Space(10)]
    public float PostLoadStabilizationDuration = 4.0f;
    public float PreAssessmentStabilizeDuration = 2.5f;
    public int AssessmentSampleCount = 180;
}
