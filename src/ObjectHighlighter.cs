/*
 * Redraws one chosen object's meshes with a highlight material after the camera renders, until
 * Unhighlight clears the target.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class ObjectHighlighter : MonoBehaviour
{
    private GameObject ToHighlight;
    private Material HighlightMaterial;

    public void Unhighlight() {
        ToHighlight = null;
        HighlightMaterial = null;
    }

    public void Highlight(GameObject gb, Material matToUse) {
        ToHighlight = gb;
        HighlightMaterial = matToUse;
    }

    /// <summary>
    /// OnPostRender fires only on a component attached to a camera. Pass 0 is set once, then each
    /// MeshFilter found on the object and then among its children is drawn at its world transform.
    /// </summary>
    private void OnPostRender() {
        if (ToHighlight == null || HighlightMaterial == null) {
            return;
        }
        HighlightMaterial.SetPass(0);
        MeshFilter[] mfs = ToHighlight.GetComponents<MeshFilter>();
        for (int i = 0; i < mfs.Length; i++) {
            Matrix4x4 tmatrix = mfs[i].transform.localToWorldMatrix;
            Graphics.DrawMeshNow(mfs[i].sharedMesh, tmatrix);
        }

        mfs = ToHighlight.GetComponentsInChildren<MeshFilter>();
        for (int i = 0; i < mfs.Length; i++) {
            Matrix4x4 tmatrix = mfs[i].transform.localToWorldMatrix;
            Graphics.DrawMeshNow(mfs[i].sharedMesh, tmatrix);
        }
    }
}
