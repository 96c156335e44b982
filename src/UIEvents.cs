/*
 * Runs the inspector-configured EventDelegate lists when the pointer enters or leaves this object.
 * Target is not read here.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;

public class UIEvents : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
    public GameObject Target;

    public List<EventDelegate> PointerEnter = new List<EventDelegate>();
    public List<EventDelegate> PointerExit = new List<EventDelegate>();

    public void OnPointerEnter(PointerEventData eventData)
    {
        EventDelegate.Execute(PointerEnter);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        EventDelegate.Execute(PointerExit);
    }
}
