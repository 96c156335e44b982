/*
 * Triggers a scripted look-at move on the player camera, passing this component so PlayerCamera
 * can use its settings, and plays an optional MasterAudio sound after SoundDelay.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

// Camera used for extra tense cutscenes.

public class CutCamera : MonoBehaviour
{
    public Camera   RevealCamera;

    public float    BlendInDuration    = 1f;
    public float    RestDuration       = 2f;
    public float    BlendOutDuration   = 1f;

    public float    OtherObjectsDelay = 0.5f;

    public bool     KeepFinalLookAngle;

    public bool     ChangeLookAngle = true;
    public bool     ChangeFOV = true;

    public bool     UpdateDOF;
    public Transform DofFocusTarget;
    public bool     OverrideDofAperture;
    public float    DofAperture = 1f;

    public bool     ShowAndDeactivateWhenEnabled = true;
    public Transform    LookTarget;

    public bool     UseCurveForBlendOutPos;

    public AnimationCurve   BlendOutPosCurve;

    [SoundGroup]
    public string   Sound;

    public float        SoundDelay;

    void OnEnable()
    {
        // Enabling the object plays the camera move once and deactivates it again, so each later
        // activation replays it.
        if (ShowAndDeactivateWhenEnabled)
        {
            ShowCamera();
            gameObject.SetActive( false );
        }
    }

    public void     ShowCamera()
    {
        ShowCameraExt( false );
    }

    public void     ShowCameraExt( bool isStartCamera )
    {
        // Without a PlayerCamera nothing happens, including no sound.
        if (PlayerCamera.Instance != null)
        {
            PlayerCamera.Instance.DoLookAtAnimation( this, BlendInDuration, RestDuration, BlendOutDuration, KeepFinalLookAngle, isStartCamera );

            if (!string.IsNullOrEmpty( Sound ))
            {
                MasterAudio.PlaySound( Sound, 1f, null, SoundDelay );
            }
        }
    }
}
