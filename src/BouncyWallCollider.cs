/*
 * Holds a wall's bounce factor and optional pitch override; ApplyPitchOVerride stamps the time so
 * CanOverridePitch refuses a repeat within 0.5 seconds unless AllowRepeatPitchOverrides is set.
 */
using UnityEngine;

// Walls that make the ball bounce by more than -1.

public class BouncyWallCollider : MonoBehaviour
{
    public float Bounciness = 1.2f;
    
    public bool  OverridePitch;

    public float PitchOverride;

    public bool  AllowRepeatPitchOverrides;

    float _lastBounceTime;

    public bool   CanOverridePitch()
    {
        return OverridePitch && (AllowRepeatPitchOverrides || Time.time > _lastBounceTime + 0.5f);
    }

    public float  ApplyPitchOVerride()
    {
        _lastBounceTime = Time.time;
        return PitchOverride;
    }
}
