/*
 * Scrolls the active children of a GridLayoutGroup inside its parent frame, either to a selected
 * index or by mouse drag. OnEnable caches the grid, the holder and the frame, rebuilds the widget
 * list, moves the holder to the carousel start and selects index 0. A mouse press in UpdateView
 * starts UpdateSwipe, which drags, coasts and then springs back inside the bounds. With
 * FocusSelectionOnCenter set, the coroutine keeps selecting the widget nearest the start point
 * while the holder moves. Selection changes are reported through OnSelectionChanged.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using Peltelix.Core;

public class ScrollView : View
{
    public delegate void OnSelectionChangedDelegate(GameObject newSelection, GameObject oldSelection);

    public int SelectedIndex
    {
        // This is -1 when nothing is selected or the selection is no longer in the list.
        get => _widgets.IndexOf(_currentSelection);
        set
        {
            var oldSelection = _currentSelection;
            // An index at or beyond Count is ignored and keeps the current selection, while a
            // negative index makes the list throw.
            if (value < _widgets.Count)
                _currentSelection = _widgets[value];
            if (_currentSelection != oldSelection)
            {
                SetPosForSelection();
                OnSelectionChanged?.Invoke(_currentSelection ? _currentSelection.gameObject : null, oldSelection ? oldSelection.gameObject : null);
            }
        }
    }
    /// <summary>
    /// Unlike the SelectedIndex setter, this only changes the selection and raises the event. It
    /// does not reposition the holder, so it can run during a drag.
    /// </summary>
    private void SelectWidgetByIndex(int index)
    {
        var oldSelection = _currentSelection;
        _currentSelection = _widgets[index];
        if (_currentSelection != oldSelection)
        {
            OnSelectionChanged?.Invoke(_currentSelection ? _currentSelection.gameObject : null, oldSelection ? oldSelection.gameObject : null);
        }
    }
    public OnSelectionChangedDelegate OnSelectionChanged;

    public enum EDirection
    {
        Vertical,
        Horizontal,
    }
    public EDirection Direction;
    GridLayoutGroup Grid;
    RectTransform _holder;
    public ScrollRect ScrollRect;

    List<RectTransform> _widgets = new List<RectTransform>();
    Vector2 _carouselStartPos;

    RectTransform _currentSelection;
    RectTransform _frame;
    public bool CanUpdateCellSize = false;
    public bool AllowGoingOutsideBorders = false;
    public bool FocusSelectionOnCenter = false;
    public bool AllowScrolling = true;

    private void UpdateCellSize()
    {
        if (CanUpdateCellSize)
        {
            // Cells are stretched across the axis that does not scroll: a horizontal list gets the
            // frame's height and a vertical list gets its width.
            var cellSize = Grid.cellSize;
            if (Direction == EDirection.Horizontal)
                cellSize.y = _frame.rect.height;
            else
                cellSize.x = _frame.rect.width;
            Grid.cellSize = cellSize;
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        Grid = GetComponent<GridLayoutGroup>();
        _holder = GetComponent<RectTransform>();
        _frame = _holder.parent.GetComponent<RectTransform>();
        UpdateCellSize();
        UpdateWidgetsList();

        var pos = _holder.anchoredPosition;
        _carouselStartPos.x = _carouselStartPos.y = 0;
        if (ScrollRect != null) 
        {
            // The start point is half the viewport along the scroll axis and zero on the other.
            // For example, an 800×400 horizontal viewport gives (400, 0).
            _carouselStartPos = ScrollRect.viewport.rect.size*0.5f;
            if (Direction == EDirection.Horizontal)
                _carouselStartPos.y = 0;
            else
                _carouselStartPos.x = 0;
        }

        pos.x = _carouselStartPos.x;
        pos.y = _carouselStartPos.y;
        _holder.anchoredPosition = pos;

        SelectedIndex = 0;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Ending any swipe here and hiding the mask stops a drag that was interrupted by disabling
        // from leaving the mask on.
        StopAllGameCoroutines();
        if (GameUI.Instance.InputMask != null)
            GameUI.Instance.InputMask.gameObject.SetActive(false);
    }

    protected override void UpdateView()
    {
        UpdateCellSize();

        if (Input.GetMouseButtonDown(0) && AllowScrolling)
        {
            StopAllGameCoroutines();
            // childCount includes inactive children, so the list is rebuilt on every press while
            // any child is inactive.
            if (transform.childCount != _widgets.Count)
                UpdateWidgetsList();
            StartGameCoroutine(UpdateSwipe());
        }
    }

    public void UpdateWidgetsList()
    {
        _widgets.Clear();
        foreach (RectTransform child in transform)
        {
            if (child.gameObject.activeSelf)
                _widgets.Add(child);
        }
    }

    private void SetPosForSelection()
    {
        var selectionIndex = SelectedIndex;

        var pos = _holder.anchoredPosition;

        Vector2 gridSize = (float)_widgets.Count * (Grid.cellSize + Grid.spacing);


        if (Direction == EDirection.Horizontal)
        {
            // The offset is index × (cell + spacing), limited to the content length minus the
            // frame. For example, with a 200 cell, 20 spacing, 10 widgets and a 600 frame, the
            // limit is 1600, so index 9 (1980) is held at 1600.
            pos.x = (Grid.cellSize.x + Grid.spacing.x) * selectionIndex;
            pos.x = _carouselStartPos.x + Mathf.Clamp(pos.x, 0f, Mathf.Max(0, gridSize.x - _frame.rect.width));
        }
        else
        {
            pos.y = (Grid.cellSize.y + Grid.spacing.y) * selectionIndex;
            pos.y = _carouselStartPos.y + Mathf.Clamp(pos.y, 0f, Mathf.Max(0, gridSize.y - _frame.rect.height));
        }
        _holder.anchoredPosition = pos;
    }

    IEnumerator UpdateSwipe()
    {
        if (_widgets.Count == 0)
            yield break;

        // The start position is read one frame after the press.
        yield return null;

        Vector2 moveScalar = new Vector2(Direction == EDirection.Horizontal ? 1 : 0, Direction == EDirection.Horizontal ? 0 : 1);

        float startMousePos = Direction == EDirection.Horizontal ? Input.mousePosition.x : Input.mousePosition.y;
        float lastMousePos = startMousePos;

        var scale = new Vector2(GameUI.Instance.GetCanvasScaleHoriz(), GameUI.Instance.GetCanvasScaleVert());
        var scrollScale = Direction == EDirection.Horizontal ? scale.x : scale.y;
        var moveSpeed = 0f;

        var moveSpeeds = new Queue<float>();

        var activatedMask = false;
        if (GameUI.Instance.InputMask != null)
            GameUI.Instance.InputMask.gameObject.SetActive(false);

        Vector2 gridSize = new Vector2(Grid.preferredWidth, Grid.preferredHeight);
        while (Input.GetMouseButton(0))
        {
            yield return null;

            var mousePos = Direction == EDirection.Horizontal ? Input.mousePosition.x : Input.mousePosition.y;
            // The mouse delta is scaled to canvas units. The sign is flipped here and flipped
            // again in moveAmt, so the holder follows the pointer.
            float moveAmount = (mousePos - lastMousePos) * -scrollScale;

            // The input mask is shown once, after the pointer has moved more than 5 pixels from
            // where it started.
            if (Mathf.Abs(startMousePos - mousePos) > 5 && !activatedMask && GameUI.Instance.InputMask != null)
            {
                activatedMask = true;
                GameUI.Instance.InputMask.gameObject.SetActive(true);
            }

            Vector2 moveAmt = new Vector2(-moveAmount * moveScalar.x, -moveAmount * moveScalar.y);

            {
                moveSpeed = moveAmount / Time.unscaledDeltaTime;

                var prospectivePos = _holder.anchoredPosition + moveAmt;

                // Clamping keeps the holder between 0 and the content size minus the frame while
                // dragging. Only the vertical case recomputes the speed from the clamped move.
                if (!AllowGoingOutsideBorders)
                {
                    if (Direction == EDirection.Vertical)
                    {
                        var initial = prospectivePos.y;
                        prospectivePos.y = Mathf.Clamp(prospectivePos.y, 0f, Mathf.Max(0, gridSize.y - _frame.rect.height));
                        moveAmt.y = prospectivePos.y - initial;
                        moveSpeed = moveAmt.y / Time.unscaledDeltaTime;
                    }
                    else
                        prospectivePos.x = Mathf.Clamp(prospectivePos.x, 0f, Mathf.Max(0, gridSize.x - _frame.rect.width));
                }
                _holder.anchoredPosition = prospectivePos;
            }

            lastMousePos = mousePos;
            if (moveSpeeds.Count < 5)
                moveSpeeds.Enqueue(moveSpeed);
            else
                moveSpeeds.Dequeue();

            if (FocusSelectionOnCenter)
                UpdateCurrentSelection();

        }

        moveSpeed = 0;
        var numSpeeds = moveSpeeds.Count;
        while (moveSpeeds.Count > 0)
        {
            var speed = moveSpeeds.Dequeue();
            moveSpeed += speed;
        }
        moveSpeed /= numSpeeds;

        // The rate is chosen so the average release speed decays to zero in 0.3 seconds. For
        // example, 1000 units/s falls by about 3333 units/s each second.
        float decelRate = Mathf.Abs(moveSpeed) / 0.3f;

        while (Mathf.Abs(moveSpeed) > 0f)
        {
            moveSpeed = Mathf.MoveTowards(moveSpeed, 0, Time.unscaledDeltaTime * decelRate);
            Vector2 moveAmt = (new Vector2(-moveSpeed * moveScalar.x, -moveSpeed * moveScalar.y)) * Time.unscaledDeltaTime;

            // Coasting is not clamped, and the spring that follows pulls the holder back inside
            // the bounds.
            _holder.anchoredPosition += moveAmt;

            if (FocusSelectionOnCenter)
                UpdateCurrentSelection();

            yield return null;
        }




        var startPos = _holder.anchoredPosition;
        var targetPos = startPos;
        if (Direction == EDirection.Vertical)
            targetPos.y = Mathf.Clamp(startPos.y, 0f, Mathf.Max(0, gridSize.y - _frame.rect.height));
        else
            targetPos.x = Mathf.Clamp(startPos.x, 0f, Mathf.Max(0, gridSize.x - _frame.rect.width));

        float time = 0;
        var dist = Vector2.Distance(startPos, targetPos);
        // Distances from 20 to 100 are given springs of 0.1 to 0.5 seconds.
        var springDuration = MathHelper.MapValueOntoRange(dist, 20, 100, 0.1f, 0.5f);

        while (time < springDuration)
        {
            yield return null;
            // Capping time at the duration makes the last step land exactly on the target.
            time = Mathf.Min(springDuration, time + Time.unscaledDeltaTime);
            var interp = iTween.FloatInterp(0, 1, time / springDuration, iTween.EaseType.easeOutCubic);
            _holder.anchoredPosition = Vector2.Lerp(startPos, targetPos, interp);

            UpdateCurrentSelection();
        }

        if (activatedMask)
            GameUI.Instance.InputMask.SetActive(false);
    }

    /// <summary>
    /// Picks the widget whose offset from the first widget best matches how far the holder has
    /// moved from the start point, using the larger axis difference. For example, a displacement of
    /// (440, 0) with widgets at x 0, 220 and 440 selects the third. The list must not be empty.
    /// </summary>
    private void UpdateCurrentSelection()
    {
        var initialPos = _widgets[0].anchoredPosition;
        var heldPos = _carouselStartPos - _holder.anchoredPosition;

        var closestDist = float.MaxValue;
        var widgetIndex = -1;
        for (int i = 0; i < _widgets.Count; ++i)
        {
            var widget = _widgets[i];
            var moved = widget.anchoredPosition - initialPos - heldPos;
            var dist = Mathf.Max(Mathf.Abs(moved.x), Mathf.Abs(moved.y));

            if (dist < closestDist)
            {
                closestDist = dist;
                widgetIndex = i;
            }
        }
        SelectWidgetByIndex(widgetIndex);
    }
}
