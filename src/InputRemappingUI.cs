/*
 * Builds the list of remap buttons for either keyboard and mouse or gamepad, and coordinates them
 * during a remap. CreateButtons recycles old buttons through a stack before instantiating new ones
 * from the prefab. It filters RemapActions by device mode and wires explicit two-column navigation
 * among the buttons and the surrounding Selectables. A button calls BeginRemapping when it starts
 * listening and StopRemapping when it finishes. ConfirmRemap persists bindings through a
 * PlayerPrefs data store found under GameScene, and ResetToDefaults reloads the defaults, saves
 * and rebuilds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class InputRemappingUI : MonoBehaviour
{
    /// <summary>
    /// One configured row: the action name handed to the button, which device modes show it, and
    /// whether it may be edited.
    /// </summary>
    [System.Serializable]
    public class ActionInfo
    {
        public string Action;
        public bool Keyboard;
        public bool Controller;
        public bool CanChange;
    }
    public ActionInfo[] RemapActions = new ActionInfo[0];
    public InputRemapButton RemapButtonPrefab;
    public Transform RemapButtonHolder;
    public TextButton RestoreInputsButton;
    private List<InputRemapButton> _buttons;
    /// <summary>
    /// Buttons hidden by a rebuild wait here and are reused before any new instance is created, so
    /// repeated rebuilds do not grow the hierarchy.
    /// </summary>
    private Stack<InputRemapButton> _unusedButtons = new Stack<InputRemapButton>();
    private const string category = "Default";
    private const string layout = "Default";
    private Rewired.ControllerType _lastController;
    public Selectable ButtonAbove;
    public Selectable ButtonBelow;
    public bool ForController;
    private void OnEnable()
    {
        CreateButtons();
    }
    private void CreateButtons()
    {
        _lastController = GameData.CurrentControllerType;
        if (_buttons != null)
        {
            // Each old button is deselected if needed, hidden and stacked for reuse.
            for (int i = 0; i < _buttons.Count; i++)
            {
                if (_buttons[i].Selected)
                {
                    _buttons[i].DoDeselect();
                }
                _buttons[i].gameObject.SetActive(false);
                _unusedButtons.Push(_buttons[i]);
                _buttons[i] = null;
            }
        }
        _buttons = new List<InputRemapButton>();
        for (int i = 0; i < RemapActions.Length; i++)
        {
            if ((ForController && RemapActions[i].Controller) || (!ForController && RemapActions[i].Keyboard))
            {
                InputRemapButton inputRemapButton = ((_unusedButtons.Count <= 0) ? Object.Instantiate(RemapButtonPrefab, RemapButtonHolder) : _unusedButtons.Pop());
                inputRemapButton.Init(RemapActions[i].Action, "Default", "Default", RemapActions[i].CanChange, this, ForController);
                inputRemapButton.gameObject.SetActive(true);
                // Recycled buttons may sit at old positions, so the sibling order is reset to
                // match list order and navigation order.
                inputRemapButton.transform.SetSiblingIndex(_buttons.Count);
                if (_buttons.Count == 0)
                {
                    inputRemapButton.ForceSelection();
                }
                _buttons.Add(inputRemapButton);
            }
        }
        // Whenever the restore button is active or ButtonAbove is set, at least one button must be
        // shown, because _buttons[_buttons.Count - 1] and _buttons[0] are read.
        if (RestoreInputsButton.gameObject.activeSelf)
        {
            Button restoreButton = RestoreInputsButton.GetComponent<Button>();
            Navigation restoreNavigation = restoreButton.navigation;
            restoreNavigation.selectOnUp = _buttons[_buttons.Count - 1].gameObject.GetComponent<Selectable>();
            restoreButton.navigation = restoreNavigation;
        }
        if (ButtonAbove != null)
        {
            Navigation aboveNavigation = ButtonAbove.navigation;
            // ButtonAbove must not be the first child of its parent, since its preceding sibling
            // becomes its up target.
            aboveNavigation.selectOnUp = ButtonAbove.transform.parent.GetChild(ButtonAbove.transform.GetSiblingIndex() - 1).GetComponent<Selectable>();
            aboveNavigation.selectOnDown = _buttons[0].Button;
            aboveNavigation.mode = Navigation.Mode.Explicit;
            ButtonAbove.navigation = aboveNavigation;
        }
        // The left column takes the larger half. With 5 buttons it gets 3 (0 to 2) and the right
        // column gets 2 (3 and 4). Button 1's right is 4, button 2 has no right, button 3's up is
        // ButtonAbove and its left is 0, and button 4's down is ButtonBelow.
        int leftColumnCount = Mathf.CeilToInt((float)_buttons.Count / 2f);
        for (int i = 0; i < _buttons.Count; i++)
        {
            Navigation buttonNavigation = _buttons[i].Button.navigation;
            if (i < leftColumnCount)
            {
                buttonNavigation.selectOnUp = ((i > 0) ? _buttons[i - 1].Button : ButtonAbove);
                buttonNavigation.selectOnDown = ((i < leftColumnCount - 1) ? _buttons[i + 1].Button : ButtonBelow);
                if (i + leftColumnCount < _buttons.Count)
                {
                    buttonNavigation.selectOnRight = _buttons[i + leftColumnCount].Button;
                }
            }
            else
            {
                buttonNavigation.selectOnUp = ((i > leftColumnCount) ? _buttons[i - 1].Button : ButtonAbove);
                buttonNavigation.selectOnDown = ((i < _buttons.Count - 1) ? _buttons[i + 1].Button : ButtonBelow);
                buttonNavigation.selectOnLeft = _buttons[i - leftColumnCount].Button;
            }
            _buttons[i].Button.navigation = buttonNavigation;
        }
    }
    private void OnDisable()
    {
        GameScene.OnBasePlayerControllerChanged -= OnBasePlayerControllerChanged;
    }
    private void OnBasePlayerControllerChanged(Rewired.Player player, Rewired.Controller controller)
    {
        CreateButtons();
    }
    /// <summary>
    /// Every button except the listening one becomes non-interactable.
    /// </summary>
    public void BeginRemapping(InputRemapButton button)
    {
        for (int i = 0; i < _buttons.Count; i++)
        {
            if (button != _buttons[i])
            {
                _buttons[i].SetInteractible(interactible: false);
            }
        }
    }
    /// <summary>
    /// Each button returns to its CanEdit state, so non-editable rows stay locked.
    /// </summary>
    public void StopRemapping()
    {
        for (int i = 0; i < _buttons.Count; i++)
        {
            _buttons[i].SetInteractible(_buttons[i].CanEdit);
        }
    }
    /// <summary>
    /// Saves only when a UserDataStore_PlayerPrefs exists under GameScene.Instance; otherwise
    /// nothing is persisted.
    /// </summary>
    public void ConfirmRemap()
    {
        Rewired.Data.UserDataStore_PlayerPrefs componentInChildren = GameScene.Instance.transform.GetComponentInChildren<Rewired.Data.UserDataStore_PlayerPrefs>();
        if (componentInChildren != null)
        {
            componentInChildren.Save();
        }
    }
    /// <summary>
    /// Rebuilding after loading defaults makes the labels and glyphs show the reloaded bindings.
    /// </summary>
    public void ResetToDefaults()
    {
        GameScene.Instance.LoadDefaultInputs();
        ConfirmRemap();
        CreateButtons();
    }
}
