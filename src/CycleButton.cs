/*
 * A TextButton that either cycles through a list of localisation keys or flips an on/off toggle,
 * showing the localised result in SecondaryText. A press cycles right. Left and right move events
 * cycle through DoMove, which MoveSelection and OnMove both reach. The SelectedIndex setter clamps
 * the index, rewrites the text and raises OnOptionChanged, while CycleLeft and CycleRight wrap
 * around the ends. The component subscribes to language changes in Awake and unsubscribes in
 * OnDestroy, so option and toggle text are re-resolved when the language changes.
 */
using System.Collections.Generic;
using Peltelix.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CycleButton : TextButton, IMoveHandler
{
    public Image[] SelectionGraphics = new Image[0];
    private int _selectedIndex;
    public delegate void CycleDelegate();
    public CycleDelegate OnCycleRight;
    public CycleDelegate OnCycleLeft;
    public CycleDelegate OnOptionChanged;

    // Toggle
    public bool IsToggle;
    public string ToggleTextOn = "ON";
    public string ToggleTextOff = "OFF";
    private bool _isOn;
    /// <summary>
    /// This field and the one after it hold the frame and direction of the last accepted move, so
    /// DoMove can drop repeats.
    /// </summary>
    private int _lastMoveFrameNum = -1;
    private MoveDirection _lastMoveDir;

    public List<string> Options { get; set; }

    public int SelectedIndex
    {
        get
        {
            return _selectedIndex;
        }

        set
        {
            // Out-of-range values clamp rather than wrap: with 3 options, setting 7 gives 2.
            _selectedIndex = Mathf.Clamp(value, 0, Options.Count - 1);
            SetOptionText(_selectedIndex);
            if (OnOptionChanged != null) OnOptionChanged();
        }
    }

    public bool IsOn
    {
        get
        {
            return _isOn;
        }

        set
        {
            // The text is rewritten only on an actual change of value.
            if (_isOn != value)
            {
                _isOn = value;
                if (SecondaryText != null)
                {
                    SecondaryText.text = Localization.Get(_isOn ? ToggleTextOn : ToggleTextOff);
                }
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // _isOn starts false, so a toggle first shows the off text.
        if (IsToggle && SecondaryText != null)
        {
            SecondaryText.text = Localization.Get(_isOn ? ToggleTextOn : ToggleTextOff);
        }

        Localization.onLocalize += OnLanguageChanged;
    }

    protected void OnDestroy()
    {
        Localization.onLocalize -= OnLanguageChanged;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        if (SelectionGraphics != null)
        {
            for (int i = 0; i < SelectionGraphics.Length; i++)
            {
                // Selection graphics are fully visible only while the button is selected.
                SelectionGraphics[i].color = SelectionGraphics[i].color.SetAlpha(Selected ? 1 : 0);
            }
        }
    }

    public override void PressButton()
    {
        // A disabled component ignores presses, and an enabled one cycles before the base press
        // logic runs.
        if (enabled)
        {
            CycleRight();
            base.PressButton();
        }
    }

    protected override void UpdateSelection()
    {
        base.UpdateSelection();

        if (SelectionGraphics != null)
        {
            for (int i = 0; i < SelectionGraphics.Length; i++)
            {
                if (RecolorTextOnSelection)
                {
                    // The recolour runs first, and the alpha line that follows overrides its
                    // transparency.
                    SelectionGraphics[i].color = Selected ? SelectedColor : _baseColor;
                }

                SelectionGraphics[i].color = SelectionGraphics[i].color.SetAlpha(Selected ? 1 : 0);
            }
        }
    }

    public void SetOptionText(int index)
    {
        if (Options.Count > 0)
        {
            // A too-large index wraps to the first option here. When this rewrites SelectedIndex,
            // the setter calls back in with the same index, which ends the recursion.
            if (index >= Options.Count) index = 0;
            SecondaryText.text = Localization.Get(Options[index]);

            if (_selectedIndex != index)
            {
                SelectedIndex = index;
            }
        }
    }

    public override void MoveSelection(AxisEventData eventData)
    {
        base.MoveSelection(eventData);

        // Navigation moves change the option only when the button belongs to a NavGroup.
        if (enabled && NavGroup != null)
        {
            DoMove(eventData);
        }
    }

    public void OnMove(AxisEventData eventData)
    {
        if (enabled)
        {
            DoMove(eventData);
        }
    }

    private void DoMove(AxisEventData eventData)
    {
        // A repeat in the same direction on the same or the very next frame is ignored, so one
        // input reaching both MoveSelection and OnMove cycles once. A Right move on frame 100 is
        // accepted, another Right on frame 101 is dropped, and a Left on frame 101 is accepted.
        if (Time.frameCount > _lastMoveFrameNum + 1 || eventData.moveDir != _lastMoveDir)
        {
            _lastMoveFrameNum = Time.frameCount;
            _lastMoveDir = eventData.moveDir;

            if (eventData.moveDir == MoveDirection.Right)
            {
                CycleRight();
            }
            else if (eventData.moveDir == MoveDirection.Left)
            {
                CycleLeft();
            }
        }
    }

    public void CycleLeft()
    {
        if (IsToggle)
        {
            IsOn = !IsOn;
        }
        else if (Options != null && Options.Count > 0)
        {
            // Stepping left from index 0 with 3 options wraps to 2.
            var index = _selectedIndex - 1;
            if (index < 0)
            {
                index = Options.Count - 1;
            }
            SelectedIndex = index;
        }

        if (OnCycleLeft != null) OnCycleLeft();
        if (OnOptionChanged != null) OnOptionChanged();
        if (PlayDefaultSound)
            GameUI.PlayButtonSound();
    }

    public void CycleRight()
    {
        if (IsToggle)
        {
            IsOn = !IsOn;
        }
        else if (Options != null && Options.Count > 0)
        {
            // Stepping right from the last index wraps back to 0.
            var index = _selectedIndex + 1;
            if (index >= Options.Count)
            {
                index = 0;
            }
            SelectedIndex = index;
        }

        if (OnCycleRight != null) OnCycleRight();
        if (OnOptionChanged != null) OnOptionChanged();
        if (PlayDefaultSound)
            GameUI.PlayButtonSound();
    }

    private void OnLanguageChanged()
    {
        if (SecondaryText != null)
        {
            // When a list of options is set, it takes priority over the toggle texts.
            if (Options != null)
            {
                SetOptionText(_selectedIndex);
            }
            else if (!string.IsNullOrEmpty(ToggleTextOn))
            {
                SecondaryText.text = Localization.Get(_isOn ? ToggleTextOn : ToggleTextOff);
            }
        }
    }
}
