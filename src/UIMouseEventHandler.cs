/*
 * Sends pointer clicks to one UnityEvent per mouse button, and reports hover enter and exit with
 * this GameObject as the argument. The _entered flag makes exit fire once per enter, and disabling
 * the object while it is hovered raises the exit as well. GameObjectUnityEvent is a serializable
 * subclass so the one-argument event can be set up in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[System.Serializable]
public class GameObjectUnityEvent : UnityEvent<GameObject> { };

public class UIMouseEventHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{

    public UnityEvent LeftClick;
    public UnityEvent MiddleClick;
    public UnityEvent RightClick;

    public GameObjectUnityEvent PointerEntered;
    public GameObjectUnityEvent PointerExited;

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
            LeftClick.Invoke();
        else if (eventData.button == PointerEventData.InputButton.Middle)
            MiddleClick.Invoke();
        else if (eventData.button == PointerEventData.InputButton.Right)
            RightClick.Invoke();

    }

    bool _entered = false;
    public void OnPointerEnter(PointerEventData eventData)
    {
        _entered = true;
        PointerEntered.Invoke(this.gameObject);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        OnExited();
    }

    private void OnDisable()
    {
        OnExited();
    }

    void OnExited()
    {
        // Exit is raised only after a matching enter, so a disable without a hover, or a repeated
        // exit, stays silent.
        if (_entered) {
            _entered = false;
            PointerExited.Invoke(this.gameObject);
        }

    }
}
