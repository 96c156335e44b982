/*
 * Shows a slowly orbiting camera over one randomly chosen terrain. Awake picks and activates the
 * terrain, finds its light, and ties ambient occlusion to the SSAO setting. OnDestroy removes that
 * setting handler again. Each frame, Update speeds up the orbit and eases the field of view from
 * its starting value toward a target chosen by screen orientation.
 */
using UnityEngine;
using Kino;
using Peltelix.Core;

public class SplashCamera : MonoBehaviour
{
    public float OrbitSpeed = 1f;
    public float OrbitRampUpTime = 2f;
    public float TargetFOV = 50f;
    public float TargetFOVPortrait = 55f;
    public float FOVSpeed = 0.5f;

    public Camera Camera;

    public Transform CameraHolder;

    public MainMenuTerrainAnchor[] Terrains;

    public MainMenuTerrainAnchor CurrentTerrain { get; private set; }
    public Light TerrainLight { get; private set; }

    private float _startFov = 0f;
    private float _fovT = 0f;

    private float _orbitSpeed = 0f;


    // workaround to make fog update
    public SkyboxFog SkyboxFog;

    public AmplifyOcclusionEffect AmbientOcclusion;

    private void Awake()
    {
        _startFov = Camera.fieldOfView;

        // random terrain
        int terrainIdx = Random.Range(0, Terrains.Length);
        // Integer Random.Range excludes its upper bound, so every index of Terrains can be picked.
        CurrentTerrain = Terrains[terrainIdx];
        CurrentTerrain.gameObject.SetActive(true);
        TerrainLight = CurrentTerrain.GetComponentInChildren<Light>();

        // horrible hack to make fog update itself
        SkyboxFog.enabled = true;

        // Turn on/off SSAO baed on settigns
        GameData.OnUseSSAOChanged += OnUseSSAOChanged;
        AmbientOcclusion.enabled = GameData.UseSSAO;
    }

    /// <summary>
    /// The event is static, so without this it would keep calling this component after it is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        GameData.OnUseSSAOChanged -= OnUseSSAOChanged;
    }

    /// <summary>
    /// Orbit speed starts at zero and grows by OrbitSpeed / OrbitRampUpTime per second; with the
    /// defaults 1 and 2 it is 0.5 after one second and full after two.
    /// </summary>
    void Update()
    {
        bool portraitMode = Screen.width < Screen.height;

        // Rotate
        _orbitSpeed = Mathf.MoveTowards(_orbitSpeed, OrbitSpeed, Time.deltaTime * OrbitSpeed / OrbitRampUpTime);
        var rotsy = transform.localEulerAngles;
        rotsy.y += _orbitSpeed * Time.deltaTime;
        transform.localEulerAngles = rotsy;

        // Twirl in
        _fovT = Mathf.MoveTowards(_fovT, 1f, Time.deltaTime * FOVSpeed);
        // _fovT grows by FOVSpeed per second, so the default 0.5 reaches the target in two
        // seconds; orientation is checked each frame, so rotating the screen switches targets
        // mid-ease.
        Camera.fieldOfView = iTween.FloatInterp(_startFov, portraitMode ? TargetFOVPortrait : TargetFOV, _fovT, iTween.EaseType.easeInOutCubic);
    }

    private void OnUseSSAOChanged()
    {
        AmbientOcclusion.enabled = GameData.UseSSAO;
    }
}
