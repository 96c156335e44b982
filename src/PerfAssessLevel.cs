/*
 * MonoBehaviour holding level assessment settings: an inspector start toggle, a budgets asset, a
 * stabilization wait, a sample count and an eleven-column CSV header of averages.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Profiling;

public class PerfAssessLevel : MonoBehaviour
{
	const string CSVHeader = "Date+Time, LevelName, ViewName, CameraPosition, CameraRotationEuler, AverageFPS, AverageMs, AverageCPUFPS, AverageCPUms, AverageGPUFPS, AverageGPUms";
    
    [Header("Tick box once to start performance test, or start from debug menu")]
    public bool TickMeOnceToStart = false;

    public PerfAssessBudgets Budgets;

    [Space(10)]
    public float PreAssessmentStabilizeDuration = 2.5f;
    public int AssessmentSampleCount = 180;
}
