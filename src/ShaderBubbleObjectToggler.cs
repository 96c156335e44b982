/// <summary>
/// In ActiveWithBubble mode TargetObject is active whenever at least one ShaderBubble is enabled;
/// in InactiveWithBubble mode it is active only when none are. It re-evaluates once in Awake and on
/// every bubble-count event, which fires only in play mode.
/// </summary>
public class ShaderBubbleObjectToggler : UnityEngine.MonoBehaviour {
    public enum EMode {
        ActiveWithBubble,
        InactiveWithBubble
    }

    public EMode Mode;
    public UnityEngine.GameObject TargetObject;

    private void Awake() {
        ShaderBubble.OnNumBubblesChanged += OnNumShaderBubblesChanged;
        OnNumShaderBubblesChanged();
    }

    private void OnDestroy() {
        ShaderBubble.OnNumBubblesChanged -= OnNumShaderBubblesChanged;
    }

    void OnNumShaderBubblesChanged()
    {
        if (TargetObject != null)
        {
            TargetObject.SetActive((ShaderBubble.NumBubbles > 0) == (Mode == EMode.ActiveWithBubble));
        }
    }
}
