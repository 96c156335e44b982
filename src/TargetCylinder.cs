/*
 * Drives two shader floats on a cylinder's material, mapping 0 to 1 ratios into configured ranges
 * and resetting them to their minimums on each enable.
 */
using UnityEngine;

public class TargetCylinder : MonoBehaviour
{
    public MeshRenderer Cylinder;
    public float MinStrength = 1;
    public float MaxStrength = 2;
    public float MinInside = 0.04f;
    public float MaxInside = 0.1f;
    private Material _material;
    public void SetStrength(float strengthRatio, float insideRatio)
    {
        if (_material == null)
        {
            // Renderer.material hands back this renderer's own material instance; it is fetched
            // once, and later calls reuse it.
            _material = Cylinder.material;
        }
        // With the defaults, a strengthRatio of 0.5 gives Lerp(1, 2, 0.5) = 1.5; Mathf.Lerp clamps
        // the ratio to 0..1.
        float strength = Mathf.Lerp(MinStrength, MaxStrength, strengthRatio);
        _material.SetFloat("_Strength", strength);
        _material.SetFloat("_Inside", Mathf.Lerp(MinInside, MaxInside, insideRatio));
    }
    
    private void OnEnable()
    {  
        // Before the first SetStrength no material has been fetched, so this reset is skipped.
        if (_material != null)
        {
            _material.SetFloat("_Strength", MinStrength);
            _material.SetFloat("_Inside", MinInside);
        }
    }
}
