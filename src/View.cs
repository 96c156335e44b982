/*
 * Base class for UI views. Each frame it runs the UpdateView hook, then UpdateCoroutines from the
 * base class, and adds unscaled frame time to _activeTime. Subclasses override
 * OnViewResolutionChanged, which receives the current screen size on enable and on every
 * DeviceChange resolution event while enabled. Static helpers query and drive the EventSystem's
 * selection and pointer state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class View : GameObjectExt
{
    protected float _activeTime = 0f;

    protected virtual void UpdateView()
    {
    }

    void Update()
    {
        UpdateView();
        UpdateCoroutines();
        _activeTime += Time.unscaledDeltaTime;
    }

    protected virtual void OnViewResolutionChanged(Vector2 resolution)
    {
    }

    protected virtual void OnEnable()
    {
        DeviceChange.OnResolutionChange += OnViewResolutionChanged;
        // Called right away so a view enabled after a resolution change still lays out for the
        // current screen size.
        OnViewResolutionChanged(new Vector2(Screen.width, Screen.height));
    }

    protected virtual void OnDisable()
    {
        DeviceChange.OnResolutionChange -= OnViewResolutionChanged;
    }

    protected virtual void OnDestroy()
    {
        // Unsubscribing again after OnDisable has no effect, because removing a delegate that is
        // no longer attached is a no-op.
        DeviceChange.OnResolutionChange -= OnViewResolutionChanged;
    }

    public void Hide()
    {
        // Calls the base Deactivate directly, skipping this class's override, so game coroutines
        // keep running and BlendOut can disable the object one frame later.
        if (gameObject.activeSelf)
        {
            base.Deactivate();
            StartGameCoroutine(BlendOut());
        }
    }

    public override void Deactivate()
    {
        if (gameObject.activeSelf)
        {
            // Unlike Hide, this stops game coroutines and disables the object in the same call.
            StopAllGameCoroutines();
            base.Deactivate();
            gameObject.SetActive(false);
        }
    }

    IEnumerator BlendOut()
    {
        yield return null;
        gameObject.SetActive(false);
    }

    public static void DeselectAllButtons()
    {
        GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(null);
    }

    public static void PressCurrentButton()
    {
        GameObject selectedButton = EventSystem.current.currentSelectedGameObject;
        AxisEventData data = new AxisEventData(EventSystem.current);
        // Sends submit to the selected object with no null or active check; PressAnyCurrentButton
        // adds those checks and reports whether it sent.
        ExecuteEvents.Execute(selectedButton, data, ExecuteEvents.submitHandler);
    }

    public static bool PressAnyCurrentButton()
    {
        GameObject selectedButton = EventSystem.current.currentSelectedGameObject;
        if (selectedButton != null && selectedButton.activeInHierarchy)
        {
            AxisEventData data = new AxisEventData(EventSystem.current);
            ExecuteEvents.Execute(selectedButton, data, ExecuteEvents.submitHandler);
            return true;
        }

        return false;
    }

    public static bool IsPointerOverAnyButton()
    {
        GameObject hovered = GetTopObjectUnderPointer();
        // True only when the top object under the mouse is a Button or lies under one.
        return EventSystem.current.IsPointerOverGameObject() && hovered != null && hovered.GetComponentInParent<Button>() != null;
    }

    private static GameObject GetTopObjectUnderPointer()
    {
        PointerEventData data = new PointerEventData(EventSystem.current);
        data.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, results);
        // The first raycast result is the front-most hit, because the EventSystem sorts RaycastAll
        // results.
        return results.Count > 0 ? results[0].gameObject : null;
    }

    public static bool IsPointerOverAnyUI()
    {
        return EventSystem.current.IsPointerOverGameObject();
    }

    public static bool IsPointerOverButton(Button button)
    {
        GameObject hovered = GetTopObjectUnderPointer();
        // IsChildOf also returns true for the button itself.
        return EventSystem.current.IsPointerOverGameObject() && hovered != null && hovered.transform.IsChildOf(button.transform);
    }

    public void PlayScreenSlideOnSound()
    {
        MasterAudio.PlaySoundAndForget(GameUI.Instance.ScreenSlideOnSound);
    }
}
