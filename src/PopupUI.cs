/*
 * A modal confirm/cancel popup. Show fills its texts, stores the two callbacks, enters the Menu
 * controller state and moves UI selection onto a button. Hide leaves that state, drops the
 * callbacks and restores the button that was selected before.
 */
using System;
using Peltelix.Core;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PopupUI : MonoBehaviour
{
    public TextMeshProUGUI Text;
    Action _onConfirm;
    Action _onCancel;
    public Image Background;
    public TextButton CancelButton;
    public TextButton ConfirmButton;
    public CanvasGroup CanvasGroup;

    private Button _previouslySelectedButton;

    public void Show(string message, string confirmText, string cancelText, Action onConfirm, Action onCancel, bool SelectConfirm)
    {
        GameUI.PlayShortPageTurnSound();
        GameScene.EnterControllerState(EControllerState.Menu);
        
        gameObject.SetActive(true);
        Text.text = message;
        ConfirmButton.Text.text = Localization.Get(confirmText);
        CancelButton.Text.text = Localization.Get(cancelText);
        // An empty cancelText hides the cancel button, and then Confirm is selected even when
        // SelectConfirm is false.
        CancelButton.gameObject.SetActive(!string.IsNullOrEmpty(cancelText));
        _onConfirm = onConfirm;
        _onCancel = onCancel;

        if (EventSystem.current != null)
        {
            GameObject previous = EventSystem.current.currentSelectedGameObject;
            _previouslySelectedButton = previous != null ? previous.GetComponent<Button>() : null;
            TextButton toSelect = SelectConfirm || !CancelButton.gameObject.activeSelf ? ConfirmButton : CancelButton;
            EventSystem.current.SetSelectedGameObject(toSelect.gameObject);
        }
    }

    public void Hide()
    {
        GameScene.ExitControllerState(EControllerState.Menu);
        _onCancel = null;
        _onConfirm = null;
        gameObject.SetActive(false);

        if (_previouslySelectedButton != null)
        {
            _previouslySelectedButton.Select();
            _previouslySelectedButton = null;
        }
    }

    public void OnConfirm()
    {
        // The callback is copied before Hide clears the fields, so it still runs, and a popup it
        // opens through Show keeps its new callbacks.
        Action cached = _onConfirm;
        Hide();
        if (cached != null)
        {
            cached();
        }
    }

    public void OnCancel()
    {
        Action cached = _onCancel;
        Hide();
        if (cached != null)
        {
            cached();
        }
    }
    
    void Update()
    {
        // The back button acts as Cancel only while the popup is active, since Update runs only on
        // active objects.
        if (InputHelper.PressedBackButton())
        {
            OnCancel();
        }
    }
}
