using UnityEngine;

/// <summary>
/// Runs in edit mode too, so alignment previews in the editor.
/// </summary>
[ExecuteInEditMode]
public class AnchorUI : MonoBehaviour
{
  private RectTransform _transform;
  public  RectTransform Parent;
  public  float         VerticalOffset;
  public  bool          RunOnlyOnce;
  public  SpriteAlignment Alignment;

  // Start is called before the first frame update
  void Start()
  {
    DoAnchor();
  }

  // Update is called once per frame
  void Update()
  {
    if (!RunOnlyOnce)
      DoAnchor();
  }

  /// <summary>
  /// Only world Y follows the parent plus the offset; X and Alignment are not used here.
  /// </summary>
  private void DoAnchor()
  {
    if (Parent != null)
    {
      if (_transform == null)
        _transform = GetComponent<RectTransform>();
      Vector2 pos = _transform.position;
      pos.y = Parent.position.y + VerticalOffset;
      _transform.position = pos;
    }
  }
}
