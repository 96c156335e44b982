/*
 * Scales this object's mesh bounds extents by Scalar once at start, so a default of 2 turns
 * extents of 1 into 2.
 */
using UnityEngine;

public class BoundsEnlarger : MonoBehaviour
{
    public float Scalar = 2f;

    void Start()
    {
        var meshFilter  = GetComponent<MeshFilter>();
        // Reading mesh gives this filter its own mesh copy, so the bounds change below stays off
        // the shared asset.
        meshFilter.mesh = meshFilter.mesh;

        var bounds          = meshFilter.sharedMesh.bounds;
        Vector3 extents     = bounds.extents;
        extents             *= Scalar;
        bounds.extents      = extents;
        meshFilter.sharedMesh.bounds = bounds;
    }
}
