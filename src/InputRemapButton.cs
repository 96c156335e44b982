/*
 * A menu button that shows one action's glyph and label and, when pressed, listens for a new key,
 * mouse or gamepad input to bind to that action through Rewired's InputMapper. A press hides the
 * glyph, shows a highlight and asks the parent InputRemappingUI to lock the other buttons. After a
 * short real-time delay it finds the existing binding to replace and starts the mapper. The
 * mapped, stopped and conflict handlers clear the static busy flag, unlock the siblings and
 * restore the idle look, and a successful mapping also saves through the parent. The busy flag is
 * static, so while one instance is listening every other instance ignores presses.
 */
using Rewired;
using Rewired.Data.Mapping;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class InputRemapButton : TextButton
{
    /// <summary>
    /// Records which existing binding a new input should displace: the map holding it, its element
    /// map id and the action. It is captured before listening starts so that OnInputMapped can
    /// delete the old binding if the new one lands in a different map.
    /// </summary>
    private struct TargetMapping
    {
        public ControllerMap controllerMap;
        public int actionElementMapId;
        public InputAction inputAction;
    }
    public ActionGlyphIcon Glyph;
    private InputRemappingUI _parentUI;
    /// <summary>
    /// Shared by every remap button. PressButton does nothing while it is true, and IsRemapping
    /// exposes it to other code.
    /// </summary>
    private static bool _changingInput;
    private const string category = "Default";
    private const string uiCategory = "ui";
    private const string layout = "Default";
    private InputMapper _inputMapper;
    public GameObject ChangeInputHighlight;
    public TextMeshProUGUI PressNewKeyPrompt;
    private bool _forGamepad;
    private TargetMapping _replaceTargetMapping;
    /// <summary>
    /// Set by Init. Refresh and the parent's StopRemapping both use it to decide whether this
    /// button is interactable.
    /// </summary>
    public bool CanEdit { get; private set; }
    public static bool IsRemapping => _changingInput;
    /// <summary>
    /// Creates one mapper per button and wires its events before any press can start it. Listening
    /// times out after 5 seconds and ignores the mouse X axis. Conflict checking is turned off. A
    /// modifier key may be bound on its own, but not combined with another key.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        // Sprite changes drive recolouring through OnSpriteUpdated.
        Glyph.OnSpriteUpdated += OnSpriteUpdated;
        _inputMapper = new InputMapper();
        _inputMapper.options.timeout = 5f;
        _inputMapper.options.ignoreMouseXAxis = true;
        _inputMapper.options.allowButtonsOnFullAxisAssignment = true;
        _inputMapper.InputMappedEvent += OnInputMapped;
        _inputMapper.StoppedEvent += OnStopped;
        _inputMapper.ConflictFoundEvent += OnConflictFound;
        _inputMapper.ErrorEvent += OnError;
        _inputMapper.options.checkForConflicts = false;
        _inputMapper.options.allowKeyboardModifierKeyAsPrimary = true;
        _inputMapper.options.allowKeyboardKeysWithModifiers = false;
    }
    /// <summary>
    /// If the button is disabled while listening, the mapper is stopped and the static flag is
    /// cleared, so the other buttons are not left refusing presses.
    /// </summary>
    private void OnDisable()
    {
        if (_inputMapper != null)
        {
            _inputMapper.Stop();
        }
        _changingInput = false;
    }
    /// <summary>
    /// Returns the button to its idle look and redraws the glyph, forcing gamepad or keyboard art
    /// according to _forGamepad.
    /// </summary>
    private void Refresh()
    {
        Glyph.gameObject.SetActive(true);
        PressNewKeyPrompt.gameObject.SetActive(false);
        SelectedCursor.gameObject.SetActive(true);
        ChangeInputHighlight.SetActive(false);
        Glyph.UpdateSprite(forceControllerOverride: true, _forGamepad);
        SetInteractible(CanEdit);
        Player playerInput = GameScene.Players[0].PlayerInput;
        InputAction action = ReInput.mapping.GetAction(Glyph.Action);
        if (action != null)
        {
            Text.text = Localization.Get(action.descriptiveName, true);
        }
        else
        {
            // This branch is used when no action has that name. It builds a key by stripping
            // spaces, so "Move Left" becomes "LOC_InputActionMoveLeft".
            Text.text = Localization.Get("LOC_InputAction" + Glyph.Action.Replace(" ", ""), true);
        }
    }
    /// <summary>
    /// Must run before a press, because StartListeningDelayed reads the action name, device mode
    /// and parent set here.
    /// </summary>
    public void Init(string actionName, string category, string layout, bool canEdit, InputRemappingUI parentUI, bool forGamepad)
    {
        _forGamepad = forGamepad;
        _parentUI = parentUI;
        Glyph.Action = actionName;
        CanEdit = canEdit;
        Refresh();
    }
    /// <summary>
    /// Recolouring is always off for gamepad glyphs, and also off when the glyph entry says it
    /// cannot be recoloured. The cursor's visibility stands in for the highlight state when a
    /// cursor exists.
    /// </summary>
    private void OnSpriteUpdated()
    {
        RecolourImagesOnSelection = !_forGamepad;
        if (Glyph.GlyphEntry != null)
        {
            RecolourImagesOnSelection &= Glyph.GlyphEntry.CanRecolour;
        }
        if (SelectedCursor != null)
        {
            UpdateContentsColours(SelectedCursor.activeSelf);
        }
        else
        {
            UpdateContentsColours(Selected);
        }
    }
    protected override void UpdateContentsColours(bool highlighted)
    {
        base.UpdateContentsColours(highlighted);
        if (RecolourImagesOnSelection)
        {
            Glyph.Icon.color = (highlighted ? SelectedColor : _baseColor);
        }
    }
    /// <summary>
    /// The label colour is reset to the base colour because the selection cursor is hidden while
    /// listening.
    /// </summary>
    public override void PressButton()
    {
        if (base.enabled)
        {
            base.PressButton();
            if (!_changingInput)
            {
                _changingInput = true;
                Glyph.gameObject.SetActive(false);
                SelectedCursor.gameObject.SetActive(false);
                Text.color = _baseColor;
                ChangeInputHighlight.SetActive(true);
                StartCoroutine(StartListeningDelayed());
            }
        }
    }
    /// <summary>
    /// Siblings are locked first. The mapper then starts 0.1 s later, so it never starts in the
    /// same frame as the press. WaitForSecondsRealtime is not affected by Time.timeScale.
    /// </summary>
    private IEnumerator StartListeningDelayed()
    {
        Debug.Log(Time.realtimeSinceStartup + " start listening");
        _parentUI.BeginRemapping(this);
        yield return new WaitForSecondsRealtime(0.1f);
        InputAction action = ButtonMapper.GetAction(Glyph.Action);
        Player playerInput = GameScene.Players[0].PlayerInput;
        int id = -1;
        ControllerMap controllerMap = null;
        ControllerMap controllerMap2 = null;
        // Gamepad: the search includes disabled maps. It prefers the element map whose descriptive
        // name equals the glyph's action and otherwise takes the first one. id stays -1 when the
        // action has no binding.
        if (_forGamepad)
        {
            Controller currentController = GameData.CurrentController;
            System.Collections.Generic.List<ActionElementMap> list = new System.Collections.Generic.List<ActionElementMap>();
            controllerMap = playerInput.controllers.maps.GetMap(currentController.type, currentController.id, "Default", "Default");
            playerInput.controllers.maps.GetElementMapsWithAction(currentController, action.name, skipDisabledMaps: false, list);
            foreach (ActionElementMap item in list)
            {
                if (item.actionDescriptiveName == Glyph.Action)
                {
                    id = item.id;
                    break;
                }
            }
            if (id == -1 && list.Count > 0)
            {
                id = list[0].id;
            }
        }
        else
        {
            controllerMap = playerInput.controllers.maps.GetMap(ControllerType.Keyboard, 0, "Default", "Default");
            controllerMap2 = playerInput.controllers.maps.GetMap(ControllerType.Mouse, 0, "Default", "Default");
            // Keyboard, then mouse. Within each map it prefers a matching descriptive name and
            // otherwise takes that map's first binding for the action. It stops at the first map
            // that yields one, so an unmatched keyboard binding wins over a matching mouse
            // binding.
            for (int i = 0; i < 2; i++)
            {
                ControllerMap controllerMap3 = ((i == 0) ? controllerMap : controllerMap2);
                if (controllerMap3 == null)
                {
                    continue;
                }
                foreach (ActionElementMap item2 in controllerMap3.ElementMapsWithAction(action.id))
                {
                    if (item2.actionDescriptiveName == Glyph.Action)
                    {
                        id = item2.id;
                        break;
                    }
                }
                if (id >= 0)
                {
                    break;
                }
                foreach (ActionElementMap item3 in controllerMap3.ElementMapsWithAction(action.id))
                {
                    id = item3.id;
                    break;
                }
                if (id >= 0)
                {
                    break;
                }
            }
        }
        // If neither map contains id, this stays null and OnInputMapped deletes nothing.
        ControllerMap targetControllerMap = null;
        if (controllerMap.ContainsElementMap(id))
        {
            targetControllerMap = controllerMap;
        }
        else if (controllerMap2 != null && controllerMap2.ContainsElementMap(id))
        {
            targetControllerMap = controllerMap2;
        }
        _replaceTargetMapping = new TargetMapping
        {
            actionElementMapId = id,
            controllerMap = targetControllerMap,
            inputAction = action
        };
        // For example, if the glyph's action equals the action's negativeDescriptiveName, only the
        // negative half of the axis is remapped. Buttons use the positive range, and anything else
        // uses the full axis.
        AxisRange actionRange = AxisRange.Full;
        if (action.positiveDescriptiveName == Glyph.Action)
        {
            actionRange = AxisRange.Positive;
        }
        else if (action.negativeDescriptiveName == Glyph.Action)
        {
            actionRange = AxisRange.Negative;
        }
        else if (action.type == InputActionType.Button)
        {
            actionRange = AxisRange.Positive;
        }
        // The binding to replace is looked up by id in controllerMap (the keyboard map in keyboard
        // mode). The "ui" maps are then disabled while listening and re-enabled by OnStopped or
        // OnConflictFound.
        _inputMapper.Start(new InputMapper.Context
        {
            actionId = action.id,
            controllerMap = controllerMap,
            actionRange = actionRange,
            actionElementMapToReplace = controllerMap.GetElementMap(id)
        });
        playerInput.controllers.maps.SetMapsEnabled(state: false, "ui");
    }
    /// <summary>
    /// Deletes the old binding only when the new one was written to a different map than the one
    /// that held it, for example an old mouse binding replaced by a key, so the action is not left
    /// bound in both maps. The bindings are saved last, after the display refreshes.
    /// </summary>
    private void OnInputMapped(InputMapper.InputMappedEventData data)
    {
        Debug.Log(Time.realtimeSinceStartup + " mapped input");
        _inputMapper.Stop();
        _changingInput = false;
        _parentUI.StopRemapping();
        if (_replaceTargetMapping.controllerMap != null && data.actionElementMap.controllerMap != _replaceTargetMapping.controllerMap)
        {
            _replaceTargetMapping.controllerMap.DeleteElementMap(_replaceTargetMapping.actionElementMapId);
        }
        Refresh();
        _parentUI.ConfirmRemap();
    }
    /// <summary>
    /// Re-enables the "ui" maps and restores the idle look without saving anything.
    /// </summary>
    private void OnStopped(InputMapper.StoppedEventData data)
    {
        Debug.Log(Time.realtimeSinceStartup + " stopped");
        _changingInput = false;
        _parentUI.StopRemapping();
        GameScene.Players[0].PlayerInput.controllers.maps.SetMapsEnabled(state: true, "ui");
        Refresh();
    }
    /// <summary>
    /// Abandons the remap without saving and restores the idle state.
    /// </summary>
    private void OnConflictFound(InputMapper.ConflictFoundEventData data)
    {
        Debug.Log(Time.realtimeSinceStartup + " conflict found");
        _inputMapper.Stop();
        _changingInput = false;
        GameScene.Players[0].PlayerInput.controllers.maps.SetMapsEnabled(state: true, "ui");
        _parentUI.StopRemapping();
        Refresh();
    }
    private void OnCancel(InputMapper.CanceledEventData data)
    {
        _parentUI.StopRemapping();
        Debug.Log(Time.realtimeSinceStartup + " cancelled");
    }
    /// <summary>
    /// Only unlocks the sibling buttons and logs.
    /// </summary>
    private void OnError(InputMapper.ErrorEventData data)
    {
        _parentUI.StopRemapping();
        Debug.Log(Time.realtimeSinceStartup + " error");
    }
}
