/// <summary>
/// Runs a geyser that switches on and off on alternating OnDuration and OffDuration timers, with
/// the first period lengthened by InitialDelay. Each frame Update moves the material's geyser
/// height toward MaxHeight or MinHeight at MaxHeight divided by GrowDuration or ShrinkDuration per
/// second. For example, with 200 and 0.5 it rises from 25 at 400 per second, taking about 0.44
/// seconds. ColliderObject follows the state after ColliderOnDelay or ColliderOffDelay. Start gives
/// the object its own material and snaps the height. The static PlayerMoveableObject events swap
/// MainCollider for BallCollider while a ball is steered, restoring MainCollider 0.5 seconds after
/// exit.
/// </summary>
public class RockStorm : UnityEngine.MonoBehaviour {
    private const string _SHADER_GEYSER_HEIGHT_KEY = "_GeyserHeight";

    public UnityEngine.ParticleSystem WindFX;
    public UnityEngine.MeshRenderer Renderer;
    public UnityEngine.GameObject ColliderObject;
    public UnityEngine.GameObject BallCollider;
    public UnityEngine.GameObject MainCollider;
    public bool StartOn = false;
    public float OnDuration = 2f;
    public float OffDuration = 2f;
    public float InitialDelay = 0f;
    public float ColliderOnDelay = 0.3f;
    public float ColliderOffDelay = 0.2f;

    public float MinHeight = 25f;
    public float MaxHeight = 200f;

    public float GrowDuration = 0.5f;
    public float ShrinkDuration = 0.5f;

    private GameTimer _timer = new GameTimer(0f);
    private GameTimer _colliderTimer = null;
    private bool _isOn;
    private UnityEngine.Material _material;

    private void Start() {
        _isOn = StartOn;

        Renderer.material = Renderer.material;  // Forces an individual material instance.
        _material = Renderer.sharedMaterial;
        SetOnStatus(true);
        PlayerMoveableObject.OnBallEnteredMovingHole += OnBallInHole;
        PlayerMoveableObject.OnBallExitMovingHole += OnBallExitHole;
    }

    private void OnDestroy() {
        PlayerMoveableObject.OnBallEnteredMovingHole -= OnBallInHole;
        PlayerMoveableObject.OnBallExitMovingHole -= OnBallExitHole;
    }

    private void OnBallInHole() {
        BallCollider.SetActive(true);
        MainCollider.SetActive(false);
    }

    private void OnBallExitHole() {
        BallCollider.SetActive(false);
        StartCoroutine(UpdateBallExitHoleColliders());
    }

    private System.Collections.IEnumerator UpdateBallExitHoleColliders() {
        // To avoid colliding with the globe twice, we only turn inactive until we've left the hole.
        GameTimer timer = new GameTimer(0.5f);
        while(!timer.Expired) {
            yield return null;
        }

        MainCollider.SetActive(true);
    }

    private void Update() {
        if(_timer.Expired) {
            _isOn = !_isOn;
            SetOnStatus();
        }

        if(_colliderTimer != null && _colliderTimer.Expired) {
            ColliderObject.SetActive(_isOn);
            _colliderTimer = null;
        }

        float dest = _isOn ? MaxHeight : MinHeight;
        float geyserHeightValue = _material.GetFloat(_SHADER_GEYSER_HEIGHT_KEY);

        float shrinkGrowTime = _isOn ? GrowDuration : ShrinkDuration;
        geyserHeightValue = UnityEngine.Mathf.MoveTowards(geyserHeightValue, dest, MaxHeight * TimeHelper.GameTime.DeltaTime / shrinkGrowTime);
        _material.SetFloat(_SHADER_GEYSER_HEIGHT_KEY, geyserHeightValue);
    }

    private void SetOnStatus(bool atStart = false) {
        if(_isOn) {
            if(atStart) {
                _material.SetFloat(_SHADER_GEYSER_HEIGHT_KEY, MaxHeight);
            }
            
            _timer.Start(OnDuration + (atStart ? InitialDelay : 0f));
            _colliderTimer = new GameTimer(ColliderOnDelay);
        } else {
            if(atStart) {
                _material.SetFloat(_SHADER_GEYSER_HEIGHT_KEY, MinHeight);
            }
            
            _timer.Start(OffDuration + (atStart ? InitialDelay : 0f));
            _colliderTimer = new GameTimer(ColliderOffDelay);
        }
    }
}
