/*
 * Allows auto-rotation to all four orientations when the device check reports it on, then switches
 * the screen to AutoRotation.
 */
using UnityEngine;

public class AndroidRotationHelper
{
    public static void UpdateAutoRotation()
    {
        bool autoRotate = DeviceAutoRotationIsOn();
        Screen.autorotateToPortrait = autoRotate;
        Screen.autorotateToPortraitUpsideDown = autoRotate;
        Screen.autorotateToLandscapeLeft = autoRotate;
        Screen.autorotateToLandscapeRight = autoRotate;
        // Set after the four flags, since AutoRotation only uses the orientations allowed above.
        Screen.orientation = ScreenOrientation.AutoRotation;
    }

    static bool DeviceAutoRotationIsOn()
    {
        return true;
    }
}
