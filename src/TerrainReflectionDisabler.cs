/*
 * Tests whether a world point lies inside this object's box, taking its full rotation into
 * account, and draws the box as a yaw-only purple gizmo.
 */
using UnityEngine;
using System;

public class TerrainReflectionDisabler : MonoBehaviour
{
    public bool Contains(Vector3 position)
    {
        Bounds bounds = new Bounds(transform.position, transform.lossyScale);
        // Undoes the rotation about the box center, which turns the test into a plain axis-aligned
        // Bounds check.
        Vector3 relative = Quaternion.Inverse(transform.rotation) * (position - transform.position) + transform.position;
        return bounds.Contains(relative);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(.6f, .2f, .8f, .5f);

        Quaternion euler = Quaternion.Euler(0, transform.eulerAngles.y, 0);
        Gizmos.matrix = Matrix4x4.TRS(transform.position, euler, transform.lossyScale);
        Gizmos.DrawCube(Vector3.zero, Vector3.one);

    }
}
