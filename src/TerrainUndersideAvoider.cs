/*
 * Keeps an axis-aligned box, built from position and local scale, for point and per-axis
 * containment tests, and draws it in red.
 */
using UnityEngine;
using System;

public class TerrainUndersideAvoider : MonoBehaviour
{
    private Bounds _bounds;

    public Bounds GetBounds()
    {
        return _bounds;
    }

    void Awake()
    {
        // Captured once at Awake and ignores rotation, so later moves or scaling do not change the
        // tests. The per-axis checks are inclusive at both ends.
        _bounds = new Bounds(transform.position, transform.localScale);
    }

    public bool ContainsPoint(Vector3 pos)
    {
        return _bounds.Contains(pos);
    }

    public bool ContainsXPos(float x)
    {
        return x >= _bounds.min.x && x <= _bounds.max.x;
    }

    public bool ContainsYPos(float y)
    {
        return y >= _bounds.min.y && y <= _bounds.max.y;
    }

    public bool ContainsZPos(float z)
    {
        return z >= _bounds.min.z && z <= _bounds.max.z;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, .8f);
        Gizmos.DrawCube(transform.position, transform.localScale);
    }
}
