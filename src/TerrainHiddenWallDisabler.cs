/*
 * Draws a translucent purple box gizmo over this object's volume in the editor; AllowYawRotation
 * picks a yaw-only rotated box or an unrotated box.
 */
using UnityEngine;

public class TerrainHiddenWallDisabler : MonoBehaviour
{
    public bool AllowYawRotation;

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(.6f, .2f, .8f, .5f);
        if (AllowYawRotation)
        {
            // Pitch and roll are dropped, so the box stays level and only turns with yaw.
            Quaternion euler = Quaternion.Euler(0, transform.eulerAngles.y, 0);
            Gizmos.matrix = Matrix4x4.TRS(transform.position, euler, transform.lossyScale);
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
        }
        else
        {
            Gizmos.DrawCube(transform.position, transform.localScale);
        }
    }
}
