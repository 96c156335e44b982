/*
 * Sets up water materials for one water piece. Awake makes per-renderer material instances and
 * applies hole lighting overrides. It then pushes the wave and foam parameters and toggles global
 * water shader keywords. It also subscribes to bubble-count changes, so the main water material's
 * render queue moves while shader bubbles exist and returns to the original queue afterwards.
 */
using UnityEngine;
using System;

public class WaterBlockReplacement : MonoBehaviour
{
    public bool UseWaves = true;
    public bool ScrollWater = true;
    public float WaveHeight = 0.1f;
    public float WaveSpeed = 0.28f;
    public float FoamLength = 0.3f;
    public float FoamSpeed = 0.3f;
    public MeshFilter Filter = null;
    public MeshFilter FringesFilter = null;
    public MeshFilter EdgesFilter = null;
    public MeshFilter ShadowFilter = null;
    public bool FadeFoam = false;

    [NonSerialized]
    public GameObject Prefab = null;

    private Material _meshMat;
    private Material _fringeMat;
    private Material _edgeMat;
    private Material _shadowMat;
    public bool CanChangeWaterRenderQueueWithTronBubble = true;
    private Material _originalMeshMat;
    public void Awake()
    {
        if (Filter != null)
        {
            // The shared material is read before .material creates an instance, so the original
            // render queue stays available to restore.
            _originalMeshMat = Filter.GetComponent<MeshRenderer>().sharedMaterial;
            _meshMat = Filter.GetComponent<MeshRenderer>().material;

            // A negative reflection alpha means the hole does not override water lighting.
            if (GameScene.CurrentHole != null && GameScene.CurrentHole.Lighting.WaterReflectionAlphaOverride >= 0)
            {
                _meshMat.SetFloat("_ReflectionAlpha", GameScene.CurrentHole.Lighting.WaterReflectionAlphaOverride);
                _meshMat.SetColor("_Color", GameScene.CurrentHole.Lighting.WaterTintColor);
            }
        }
        if (FringesFilter != null)
        {
            _fringeMat = FringesFilter.GetComponent<Renderer>().material;
        }
        if (EdgesFilter != null)
        {
            _edgeMat = EdgesFilter.GetComponent<Renderer>().material;
        }
        if (ShadowFilter != null)
        {
            _shadowMat = ShadowFilter.GetComponent<Renderer>().material;
        }
        // Runs only once here, so later changes to the wave or foam fields are not pushed to the
        // materials.
        UpdateShader();
        if (CanChangeWaterRenderQueueWithTronBubble)
        {
            // Calling the handler right after subscribing applies the current bubble count at
            // once. OnDestroy unsubscribes under the same flag, so the flag has to keep its value
            // in between.
            ShaderBubble.OnNumBubblesChanged += OnNumShaderBubblesChanged;
            OnNumShaderBubblesChanged();
        }
    }

    private void OnDestroy()
    {
        if (CanChangeWaterRenderQueueWithTronBubble)
        {
            ShaderBubble.OnNumBubblesChanged -= OnNumShaderBubblesChanged;
        }
    }

    private void OnNumShaderBubblesChanged()
    {
        if (_meshMat == null)
        {
            return;
        }
        // 2999 sits one below Unity's Transparent queue (3000) while any bubble exists.
        _meshMat.renderQueue = ShaderBubble.NumBubbles > 0 ? 2999 : _originalMeshMat.renderQueue;
    }

    private void UpdateShader()
    {
        // Shader.EnableKeyword and DisableKeyword are global, so the last replacement to run sets
        // these keywords for every material.
        if(UseWaves)
        {
            Shader.EnableKeyword("WATER_WAVES");
        }
        else
        {
            Shader.DisableKeyword("WATER_WAVES");
        }
        if (ScrollWater)
        {
            Shader.EnableKeyword("SCROLL_WATER");
        }
        else
        {
            Shader.DisableKeyword("SCROLL_WATER");
        }

        if (_meshMat != null)
        {
            _meshMat.SetFloat("_WaveHeight", WaveHeight);
            _meshMat.SetFloat("_WaveSpeed", WaveSpeed);
        }
        if (_fringeMat != null)
        {
            _fringeMat.SetFloat("_WaveHeight", WaveHeight);
            _fringeMat.SetFloat("_WaveSpeed", WaveSpeed);
            _fringeMat.SetFloat("_FoamSpeed", FoamSpeed);
            _fringeMat.SetFloat("_FadeFoam", FadeFoam ? 1 : 0);
        }
        if (_edgeMat != null)
        {
            _edgeMat.SetFloat("_WaveHeight", WaveHeight);
            _edgeMat.SetFloat("_WaveSpeed", WaveSpeed);
        }
        if (_shadowMat != null)
        {
            _shadowMat.SetFloat("_WaveHeight", WaveHeight);
            _shadowMat.SetFloat("_WaveSpeed", WaveSpeed);
        }
    }
}
