/*
 * Registers itself as the NavGroup of the nearest parent Viewport while enabled. It forwards move,
 * submit and cancel events to the selected object through SendMessage, so any component on that
 * object can handle them.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonNavGroup : MonoBehaviour
{
  public Viewport Viewport { get; private set; }

  private GameObject _selectedObject;
  public GameObject SelectedObject
  {
    get
    {
      return _selectedObject;
    }
    set
    {
      // The old object is told to deselect before the new one is selected; reassigning the same
      // object skips DoDeselect but still sends DoSelect again.
      if (_selectedObject != value && _selectedObject != null)
      {
        _selectedObject.SendMessage("DoDeselect", SendMessageOptions.DontRequireReceiver);
      }
      _selectedObject = value;
      if (_selectedObject != null)
      {
        _selectedObject.SendMessage("DoSelect", SendMessageOptions.DontRequireReceiver);
      }
    }
  }

  void Awake()
  {
    Viewport = GetComponentInParent<Viewport>();
    if (Viewport != null)
      Viewport.NavGroup = this;
  }

  private void OnDisable()
  {
    if (Viewport != null)
      Viewport.NavGroup = null;
  }

  private void OnEnable()
  {
    if (Viewport != null)
      Viewport.NavGroup = this;
  }

  public void MoveSelection(AxisEventData eventData)
  {
    if (SelectedObject != null)
      SelectedObject.SendMessage("MoveSelection", eventData);
  }

  public void SubmitSelection(BaseEventData eventData)
  {
    if (SelectedObject != null)
      SelectedObject.SendMessage("SubmitSelection", eventData);
  }

  public void CancelSelection(BaseEventData eventData)
  {
    if (SelectedObject != null)
      SelectedObject.SendMessage("CancelSelection", eventData);
  }
}
