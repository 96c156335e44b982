/*
 * Declares a component with no members, so it carries only its type and placement.
 */
using UnityEngine;

public class CameraAimOffsetFlipper : MonoBehaviour
{
}
