using UnityEngine;

/// <summary>
/// Fades out shadows of a light after it gets too far away from the main camera, and fades them in again when it gets too close
/// </summary>
public class FadeShadows : MonoBehaviour
{
    /// <summary>
    /// Distance in metres that shadows remain at full strength for before they start fading out
    /// </summary>
    [Range(0.0f, 200.0f)]
    public float shadowDistance = 40.0f;

    /// <summary>
    /// Distance in metres over which the shadows will fade out - after this point shadows will be completely hidden
    /// </summary>
    [Range(0.0f, 200.0f)]
    public float fadeRange = 10.0f;

    public bool showInEditor = false;

    enum ShadowState
    {
        On,
        Fading,
        Off
    };

    /// <summary>
    /// Null means fading is inactive: no light, or the light had no shadows or strength at start.
    /// </summary>
    Light mTargetLight;
    GameObject mCameraObj;
    private LightShadows mShadowType;     // Keep track of non-fading shadow type
    private float mStrength;              // Keep track of non-fading strength
    /// <summary>
    /// Squared thresholds let distance checks skip a square root each frame, e.g. 40 and 10 give
    /// 1600 and 2500.
    /// </summary>
    private float mNearDistSq;
    private float mFarDistSq;
    private ShadowState mShadowState;

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        mTargetLight = GetComponent<Light>();
    }

    void Start()
    {
        // Done in Start rather than Awake so the player camera instance exists.
        Initialise();
        UpdateShadowFade();
    }

    /// <summary>
    /// Update
    /// </summary>
    void Update()
    {
        UpdateShadowFade();
    }

    /// <summary>
    /// Initialise
    /// </summary>
    void Initialise()
    {
        if (mTargetLight != null)
        {
            // Keep track of original shadow type
            mShadowType = mTargetLight.shadows;
            mStrength = mTargetLight.shadowStrength;

            // Reset if shadow type is already none or shadows have no strength
            if (mShadowType == LightShadows.None || mStrength < Mathf.Epsilon)
            {
                // Clearing the light stops UpdateShadowFade touching a light that should never
                // show shadows.
                mTargetLight = null;
                return;
            }
        }

        // Get the main camera
        mCameraObj = PlayerCamera.Instance.CameraObj.gameObject;

        // Cache squared distances for efficiency
        mNearDistSq = shadowDistance * shadowDistance;
        mFarDistSq = (shadowDistance + fadeRange) * (shadowDistance + fadeRange);

        // Initialise state
        mShadowState = ShadowState.On;
    }

    /// <summary>
    /// Update shadow fading
    /// </summary>
    void UpdateShadowFade()
    {
        // Check if illegal
        if (mTargetLight == null || mCameraObj == null)
        {
            return;
        }

        // Get distance from light to camera squared
        Vector3 offset = mCameraObj.transform.position - transform.position;
        float distSQ = offset.sqrMagnitude;

        // Calculate wanted state
        ShadowState state = mShadowState;
        // At exactly the near or far distance the lower state is chosen.
        if (distSQ <= mNearDistSq)
        {
            state = ShadowState.On;
        }
        else if (distSQ <= mFarDistSq)
        {
            state = ShadowState.Fading;
        }
        else
        {
            state = ShadowState.Off;
        }

        // Only allow changes unless we're fading the shadow strength
        if (mShadowState == ShadowState.Fading || state != mShadowState)
        {
            // Update state
            switch (state)
            {
                case ShadowState.On:
                    mTargetLight.shadows = mShadowType;
                    mTargetLight.shadowStrength = mStrength;
                    break;

                case ShadowState.Off:
                    mTargetLight.shadows = LightShadows.None;
                    mTargetLight.shadowStrength = 0.0f;
                    break;

                case ShadowState.Fading:
                    float strengthScale = 1.0f;

                    // Grab strength for later
                    if (fadeRange > Mathf.Epsilon)
                    {
                        // Fraction through the fade band, from 0 at shadowDistance to 1 at its far
                        // edge; e.g. 45 m with 40 and 10 gives 0.5, half the saved strength.
                        strengthScale = (Mathf.Sqrt(distSQ) - shadowDistance) / fadeRange;
                    }

                    float strength = Mathf.Lerp(mStrength, 0.0f, strengthScale);

                    mTargetLight.shadows = mShadowType;
                    mTargetLight.shadowStrength = strength;

                    break;
            }

            // Update state
            mShadowState = state;
        }
    }
}
