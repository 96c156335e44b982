/*
 * Drives the in-game terrain editor's 2D UI from a TerrainEditorController and a
 * ControllerSwitcher. Start subscribes to their events so that panels swap when the switcher's
 * mode changes, mask-mode widgets hide and show, and the load list steps with controller input.
 * OnModeChanged also fills the load dropdown from the save folder on disk. Each frame, Update
 * first syncs the opacity and size scrollbars with the controller. It then either relabels the
 * buttons and D-pad for the current edit mode or copies the highlighted load entry into the
 * controller's SaveLoadName.
 */
using Rewired;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using System.IO;

public class TerrainInGameEditorView : MonoBehaviour
{
    [Header("To Setup In World")]
    public TerrainEditorController EditorController;
    public ControllerSwitcher controlSwitcher;

    [Header("UI Elements")]
    public Text EditModeText;
    public Text ButtonA;
    public Text ButtonB;
    public Text ButtonX;
    public Text ButtonY;
    public Text TextureName;
    public CanvasRenderer PaintTexturePanel;
    public Text TreeName;
    public CanvasRenderer PaintTreePanel;
    public CanvasRenderer EditPanel;
    public CanvasRenderer ConfirmResumePanel;
    public CanvasRenderer ConfirmFromSpotButton;
    public CanvasRenderer PropPanel;
    public Text PropName;
    public CanvasRenderer MaskModePanel;
    public Text MaskModeName;
    public CanvasRenderer SaveLoadHubPanel;
    public Button SaveLoadButton;
    public Text PaintBrushToggleText;
    public Text DPadUp;
    public Text DPadDown;
    public Text DPadLeft;
    public Text DPadRight;
    public Text PARText;
    /// <summary>
    /// Each entry's GameObject is hidden when mask mode is entered and shown again when it is
    /// exited.
    /// </summary>
    public CanvasRenderer[] ToDeactivateInMaskMode;

    public CanvasRenderer SavePanel;
    public InputField SaveName;
    public CanvasRenderer LoadPanel;
    public Dropdown LoadList;

    public CanvasRenderer MouseControls;
    public Scrollbar OpacityScrollbar;
    public Scrollbar SizeScrollbar;
    /// <summary>
    /// These are shown only while the controller reports a valid mouse position, the same condition
    /// as MouseControls.
    /// </summary>
    public CanvasRenderer[] MouseOnlyControls;

    /// <summary>
    /// Makes Update_MouseUI copy the controller's opacity and brush size into the scrollbars once
    /// before the scrollbars start writing back. Without it, the first frame would push the
    /// scrollbars' scene values into the controller.
    /// </summary>
    private bool firstUpdate = true;

    void Start() {
        // ControllerSwitcher.OnModeChanged is a static event, which is why OnDestroy removes this
        // handler.
        ControllerSwitcher.OnModeChanged += OnModeChanged;
        EditorController.OnMaskModeEntered += EditorController_OnMaskModeEntered;
        EditorController.OnMaskModeExited += EditorController_OnMaskModeExited;

        controlSwitcher.NextOnLoadList += ControlSwitcher_NextOnLoadList;
        controlSwitcher.PrevOnLoadList += ControlSwitcher_PrevOnLoadList;

        EditorController.OnPaintTextureWithBrushChanged += OnPaintTextureWithBrushChanged;
        // Called once directly so the toggle label matches the controller's current setting before
        // any change event fires.
        OnPaintTextureWithBrushChanged(EditorController.GetPaintTextureWithBrush());
    }

    void OnDestroy () {
        ControllerSwitcher.OnModeChanged -= OnModeChanged;
    }


    /// <summary>
    /// True labels the paint shape toggle "Brush" and false labels it "Circle".
    /// </summary>
    public void OnPaintTextureWithBrushChanged (bool val) {
        if (val) {
            PaintBrushToggleText.text = "Brush";
            
        } else {
            PaintBrushToggleText.text = "Circle";
        }
    }

    void ControlSwitcher_NextOnLoadList() {
        // Clamps at the last option instead of wrapping. With five options and index 4 selected,
        // Min(5, 4) keeps index 4.
        LoadList.value = Math.Min(LoadList.value + 1, LoadList.options.Count - 1);
    }

    void ControlSwitcher_PrevOnLoadList() {
        // Stops at the first entry. From index 0, Max(-1, 0) stays at 0.
        LoadList.value = Math.Max(LoadList.value - 1, 0);
    }

    void EditorController_OnMaskModeEntered() {
        foreach(var v in ToDeactivateInMaskMode) {
            v.gameObject.SetActive(false);
        }
    }

    void EditorController_OnMaskModeExited() {
        foreach (var v in ToDeactivateInMaskMode) {
            v.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides all five mode panels first and then shows only the one for newMode. A mode the switch
    /// doesn't list leaves them all hidden. SaveName is refreshed from the controller's
    /// SaveLoadName on every mode change.
    /// </summary>
    void OnModeChanged(ControllerSwitcher.Mode newMode, ControllerSwitcher.Mode prevMode) {
        SaveName.text = EditorController.SaveLoadName;

        EditPanel.gameObject.SetActive(false);
        SavePanel.gameObject.SetActive(false);
        ConfirmResumePanel.gameObject.SetActive(false);
        LoadPanel.gameObject.SetActive(false);
        SaveLoadHubPanel.gameObject.SetActive(false);

        switch (newMode) {
            case ControllerSwitcher.Mode.Editing: {
                    EditPanel.gameObject.SetActive(true);
                    break;
                }
            case ControllerSwitcher.Mode.ChoosingResumingMode: {
                    ConfirmResumePanel.gameObject.SetActive(true);
                    break;
                }
            case ControllerSwitcher.Mode.SaveLoadRoot: {
                    SaveLoadHubPanel.gameObject.SetActive(true);
                    break;
                }
            case ControllerSwitcher.Mode.Save: {
                    SaveLoadHubPanel.gameObject.SetActive(false);
                    SavePanel.gameObject.SetActive(true);
                    // Select and ActivateInputField give the name field focus, so typing goes
                    // straight into it.
                    SaveName.Select();
                    SaveName.ActivateInputField();
                    break;
                }
            case ControllerSwitcher.Mode.Load: {
                    SaveLoadHubPanel.gameObject.SetActive(false);
                    LoadPanel.gameObject.SetActive(true);

                    // The options are rebuilt from disk on every entry into Load mode, so files
                    // written since the last visit appear.
                    LoadList.ClearOptions();
                    List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
                    // Directory.GetFiles prefixes each result with the folder as given plus one
                    // separator character, so this length strips that prefix whichever separator
                    // is used.
                    int substringFrom = (TerrainEditorController.GetFolder() + "/").Length;

                    // The pattern is "*." plus the extension chosen for IsInPureEditingLevel, so
                    // only that kind of save file is listed.
                    foreach (var path in Directory.GetFiles(TerrainEditorController.GetFolder(), "*" + "." + TerrainEditorController.GetExtension(EditorController.IsInPureEditingLevel, false))) {
                        var newOption = new Dropdown.OptionData();
                        int extensionStart = path.LastIndexOf(".", StringComparison.InvariantCulture);
                        // Keeps the text between the folder prefix and the last dot. For the
                        // folder "Saves" and the file "Saves/MyCourse.dat", substringFrom is 6 and
                        // the last dot is at 14, so Substring(6, 8) gives "MyCourse".
                        newOption.text = path.Substring(substringFrom, extensionStart - substringFrom);
                        options.Add(newOption);
                    }

                    LoadList.AddOptions(options);
                    break;
                }
        }
    }

	void Update() {
        Update_MouseUI();

        switch (controlSwitcher.mode) {
            case ControllerSwitcher.Mode.Editing: {
                    Update_Editing();
                    break;
                }
            case ControllerSwitcher.Mode.ChoosingResumingMode: {
                    // The button is visible only while controlSwitcher.hoveringProp is null.
                    ConfirmFromSpotButton.gameObject.SetActive(controlSwitcher.hoveringProp == null);
                    break;
                }
            case ControllerSwitcher.Mode.Load: {
                    // This runs every frame in Load mode, so the controller's name always follows
                    // the highlighted entry. With no options the name is left as it is.
                    if (LoadList.options.Count > 0)
                        EditorController.SaveLoadName = LoadList.options[LoadList.value].text;
                    break;
                }
        }
    }

    /// <summary>
    /// Calls SetActive only when the state actually differs, so a per-frame call with an unchanged
    /// value does nothing.
    /// </summary>
    static void SetActiveCheck(GameObject go, bool isactive) {
        if (go.activeSelf == isactive) {
            return;
        }

        go.SetActive(isactive);
    }

    /// <summary>
    /// This overload toggles the component's whole GameObject, not the component's enabled flag.
    /// </summary>
    static void SetActiveCheck(MonoBehaviour cpt, bool isactive) {
        if (cpt.gameObject.activeSelf == isactive) {
            return;
        }

        cpt.gameObject.SetActive(isactive);
    }

    void Update_MouseUI() {
        if (firstUpdate) {
            firstUpdate = false;

            OpacityScrollbar.value = EditorController.GetOpacityRatio();
            SizeScrollbar.value = EditorController.GetBrushSizeRatio();
        }

        // MouseControls, every MouseOnlyControls entry and the save/load button all follow
        // isMousePosValid. The save/load button also requires a pure editing level.
        SetActiveCheck(MouseControls.gameObject, EditorController.isMousePosValid);
        foreach(var c in MouseOnlyControls) {
            SetActiveCheck(c.gameObject, EditorController.isMousePosValid);
        }
        SetActiveCheck(SaveLoadButton, EditorController.isMousePosValid && EditorController.IsInPureEditingLevel);

        // Opacity is shown only for PaintHeight, RaiseTerrain and SmoothHeight, and size for every
        // edit mode except Settings. Both stay hidden in mask mode or while an extra mode is set.
        bool bottomLeftActive = false;
        bool rightBarActive = false;
        if (!EditorController.IsInMaskMode && EditorController.extraMode == TerrainEditorController.ExtraMode.Unset) {
            var editingMode = EditorController._editMode;
            bottomLeftActive = editingMode == EEditMode.PaintHeight || editingMode == EEditMode.RaiseTerrain || editingMode == EEditMode.SmoothHeight;
            rightBarActive = editingMode != EEditMode.Settings;
        }

        SetActiveCheck(OpacityScrollbar, bottomLeftActive);
        SetActiveCheck(SizeScrollbar, rightBarActive);

        // Data flows one way per frame. Without a valid mouse position the scrollbars mirror the
        // controller. Otherwise each visible scrollbar's value is written into the controller, and
        // hidden bars never write.
        if (!EditorController.isMousePosValid) {
            OpacityScrollbar.value = EditorController.GetOpacityRatio();
            SizeScrollbar.value = EditorController.GetBrushSizeRatio();
        } else {
            if (bottomLeftActive) {
                EditorController.SetOpacityRatio(OpacityScrollbar.value);
            }

            if (rightBarActive) {
                EditorController.SetBrushSizeRatio(SizeScrollbar.value);
            }
        }
    }

    /// <summary>
    /// Every label is cleared first, so each sub-update sets only the ones its mode uses and the
    /// rest stay blank.
    /// </summary>
    void Update_Editing() {
        SetActiveCheck(PaintTexturePanel.gameObject, EditorController._editMode == EEditMode.PaintTexture);
        SetActiveCheck(PaintTreePanel.gameObject, EditorController._editMode == EEditMode.PaintTrees);
        DPadUp.text = "";
        DPadDown.text = "";
        DPadLeft.text = "";
        DPadRight.text = "";

        ButtonA.text = "";
        ButtonB.text = "";
        ButtonX.text = "";
        // Y is given a label only when not in a pure editing level.
        if (!EditorController.IsInPureEditingLevel) {
            ButtonY.text = "Stop Editing";
        } else {
            ButtonY.text = "";
        }



        // The par display is refreshed every frame from GameScene.CurrentHole.
        PARText.text = "" + GameScene.CurrentHole.Par;
        SetActiveCheck(PropPanel.gameObject, EditorController.extraMode != TerrainEditorController.ExtraMode.Unset);
        SetActiveCheck(MaskModePanel.gameObject, EditorController.IsInMaskMode);
        // Mask mode takes precedence over an extra mode. The painting labels appear only when
        // neither is active.
        if (EditorController.IsInMaskMode) {
            Update_MaskMode();
        } else if (EditorController.extraMode != TerrainEditorController.ExtraMode.Unset) {
            Update_PropMode();
        } else {
            Update_Paint();
        }
    }

    void Update_MaskMode() {
        // Both paint panels are forced off even though Update_Editing just set them by edit mode,
        // since mask mode uses neither.
        SetActiveCheck(PaintTexturePanel.gameObject, false);
        SetActiveCheck(PaintTreePanel.gameObject, false);
        EditModeText.text = "Mask Mode";

        ButtonA.text = "Add";
        ButtonB.text = "Remove";
        ButtonX.text = "Clear";

        DPadLeft.text = "Prev Mode";
        DPadRight.text = "Next Mode";

        DPadUp.text = "Next Shape";
        DPadDown.text = "Prev Shape";

        // Shows the enum member name of the current mask mode, such as On or Off.
        MaskModeName.text = Enum.GetName(typeof(TerrainEditorController.MaskMode), EditorController.CurrentMaskMode);
    }

    void Update_PropMode() {
        // An extra mode other than Prop or PropAndTreeModification sets no labels, so the cleared
        // ones stay blank.
        if (EditorController.extraMode == TerrainEditorController.ExtraMode.Prop) {
            EditModeText.text = "Level Prop";

            ButtonA.text = "Drop Prop";
            ButtonB.text = "Reset Prop";
            ButtonX.text = "Delete Prop";

            DPadLeft.text = "Prev Prop";
            DPadRight.text = "Next Prop";

            // levelPropIndex must be a valid index into TerrainConfig.Props for this lookup to
            // succeed.
            PropName.text = EditorController.terrain.TerrainConfig.Props[EditorController.levelPropIndex].name;

            PaintTexturePanel.gameObject.SetActive(false);
            PaintTreePanel.gameObject.SetActive(false);
        } else if (EditorController.extraMode == TerrainEditorController.ExtraMode.PropAndTreeModification) {
            EditModeText.text = "Modify Prop";

            // A held prop gets Drop, Reset and Remove. A selectable nearby prop gets only Select.
            // Otherwise A stays blank.
            if (EditorController.IsManipulatingProp()) {
                ButtonA.text = "Drop";
                ButtonB.text = "Reset";
                ButtonX.text = "Remove";
            } else if (EditorController.CanSelectProp()) {
                ButtonA.text = "Select";
            } else {
                ButtonA.text = "";
            }

            PaintTexturePanel.gameObject.SetActive(false);
            PaintTreePanel.gameObject.SetActive(false);
        }
    }

    void Update_Paint() {
        // The title is the enum member name of the current edit mode.
        EditModeText.text = Enum.GetName(typeof(EEditMode), EditorController._editMode);
        BlockyTerrain terrain = EditorController.terrain;
        switch (EditorController._editMode) {
            case EEditMode.RaiseTerrain: {
                    ButtonA.text = "Raise";
                    ButtonB.text = "Lower";
                    break;
                }
            case EEditMode.PaintHeight: {
                    DPadLeft.text = "Lower";
                    DPadRight.text = "Raise";
                    ButtonA.text = "Paint";
                    break;
                }
            case EEditMode.SmoothHeight: {
                    ButtonA.text = "Up";
                    ButtonB.text = "Down";
                    break;
                }
            case EEditMode.Regions: {
                    ButtonA.text = "Paint";
                    break;
                }
            case EEditMode.PaintLayers: {
                    ButtonA.text = "Paint";
                    break;
                }
            case EEditMode.PaintTrees: {
                    ButtonA.text = "Add";
                    ButtonB.text = "Remove";
                    // When terrain is null, the tree and texture names keep whatever text they had
                    // before.
                    if (terrain != null) {
                        // PaintTreeIndex picks the tree prefab, and its GameObject name is shown.
                        TerrainProp propPrefab = terrain.TerrainConfig.TerrainTrees[terrain.PaintTreeIndex];
                        TreeName.text = propPrefab.gameObject.name;
                    }
                    DPadLeft.text = "Prev Tree";
                    DPadRight.text = "Next Tree";
                    break;
                }
			case EEditMode.PaintTexture: {
					ButtonA.text = "Paint";
                    if (terrain != null) {
                        // The texture is named by its tile type's enum member, not by an asset
                        // name.
                        var type = terrain.TerrainConfig.TerrainTiles[terrain.PaintTexIndex].TileType;
                        TextureName.text = Enum.GetName(typeof(TerrainTile.ETileType), type);
                    }
                    DPadLeft.text = "Prev";
                    DPadRight.text = "Next";
                    DPadUp.text = "Use Circle";
                    DPadDown.text = "Use Brush";
					break;
				}
            case EEditMode.Settings: {
                    // This sets A, B and X, but ButtonX is then overwritten with "Reset", so the
                    // hovered check only affects A and B.
                    UpdateHoleAndStart();

                    ButtonX.text = "Reset";
                    DPadLeft.text = "Lower Par";
                    DPadRight.text = "Raise Par";
                    break;
                }
        }
    }

    /// <summary>
    /// Tee and hole placement labels appear only when no ingredient is hovered. Hovering one blanks
    /// A, B and X.
    /// </summary>
    void UpdateHoleAndStart() {
        if (EditorController.hoveredIngredient != null) {
            ButtonA.text = "";
            ButtonX.text = "";
            ButtonB.text = "";
        } else {
            ButtonA.text = "Place Tee";
            ButtonX.text = "";
            ButtonB.text = "Place Hole";
        }
    }
}
