/*
 * For each platform entry accepted by ShouldSetParams, sets the mouse and touch permissions on
 * every RewiredStandaloneInputModule under this object and sets Unity's global touch-to-mouse
 * simulation. Later matching entries override earlier ones.
 */
using UnityEngine;

public class CustomiseInputModuleForPlatform : CustomiseForPlatform
{
    [System.Serializable]
    public class PlatformParamsData
    {
        public Platform Platform;
        public bool IsMouseInputAllowed;
        public bool IsTouchInputAllowed;
        public bool IsSimulateMouseWithTouchesAllowed;
    }

    public PlatformParamsData[] PlatformParams;

    void Start()
    {
        // Passing true includes modules on inactive children, so they are configured before they
        // are activated.
        var rewiredRSIMs = GetComponentsInChildren<Rewired.Integration.UnityUI.RewiredStandaloneInputModule>(true);

        foreach (var platformParam in PlatformParams)
        {
            if (ShouldSetParams(platformParam.Platform))
            {
                foreach (var rewiredRSIM in rewiredRSIMs)
                {
                    rewiredRSIM.allowMouseInput = platformParam.IsMouseInputAllowed;
                    rewiredRSIM.allowTouchInput = platformParam.IsTouchInputAllowed;
                }

                Input.simulateMouseWithTouches = platformParam.IsSimulateMouseWithTouchesAllowed;
            }
        }
    }
}
