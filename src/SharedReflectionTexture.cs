/*
 * Registers the material of the first MeshRenderer found on this object or its children with the
 * MirrorReflectionShared instance at Start, and removes it again on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class SharedReflectionTexture : MonoBehaviour
{
    Material _mat;
    // Start is called before the first frame update
    void Start()
    {
        MeshRenderer renderer = GetComponentInChildren<MeshRenderer>();
        if (renderer != null)
        {
            // sharedMaterial avoids creating a copy for each renderer, and the reference is kept
            // so OnDestroy removes exactly what was added.
            _mat = renderer.sharedMaterial;
            if (_mat != null)
            {
                MirrorReflectionShared shared = MirrorReflectionShared.Instance;
                if (shared != null)
                {
                    shared.SharedMaterials.Add(_mat);
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (_mat != null)
        {
            MirrorReflectionShared shared = MirrorReflectionShared.Instance;
            if (shared != null)
            {
                shared.SharedMaterials.Remove(_mat);
            }
        }
    }
}
