/// <summary>
/// Quintic easing from startValue at t=0 to startValue+changeInValue at t=duration, since the five
/// coefficients sum to 1.
/// </summary>
public static class EasingHelper
{
    public static float EaseOutElasticSmall(float t, float startValue, float changeInValue, float duration)
    {
        t /= duration;

        var t2 = t * t;
        var t3 = t2 * t;
        var t4 = t3 * t;
        var t5 = t4 * t;

        return startValue + changeInValue * (33.0f * t5 + -106.0f * t4 + 126.0f * t3 + -67.0f * t2 + 15.0f * t);
    }
}
