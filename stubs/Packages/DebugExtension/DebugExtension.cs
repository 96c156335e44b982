// Stand-in for the Debug Drawing Extension asset (global DebugExtension): editor debug drawing, so every call is a no-op.
using UnityEngine;

public static class DebugExtension
{
    public static void DebugCircle(Vector3 position, Color color, float radius = 1.0f, float duration = 0, bool depthTest = true) { }
    public static void DebugWireSphere(Vector3 position, Color color, float radius = 1.0f, float duration = 0, bool depthTest = true) { }
    public static void DrawBounds(Bounds bounds) { }
    public static void DrawArrow(Vector3 position, Vector3 direction, Color color) { }
}
