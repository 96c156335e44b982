/*
 * Every frame, in the editor as well, sizes the cells of the GridLayoutGroup on this object to fit
 * a RectTransform taken from this object or its parent and cached on first use. For the
 * fixed-column or fixed-row constraint it either picks how many cells fit along that axis and
 * spreads the leftover space as spacing, or keeps the constraint count and stretches the cells to
 * fill the axis. Optional flags copy the spacing to the other axis, derive the other cell
 * dimension from AspectRatio, and, for a single fixed row, split the width among active children.
 * In any other constraint mode, cellSize is written back unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GridCellStretcher : MonoBehaviour
{
    private RectTransform _rect;

    private GridLayoutGroup _grid;

    public bool GetRectFromParent;

    public bool ChangeConstraintAndSpacingOnly;

    public bool ChangeCellSizeInConstraintAxis;

    public float MinSpacing;

    public float MaxSpacing = 1000f;

    public bool UseSameSpacingOnOtherAxis;

    public bool SetSizeToRatio;

    public float AspectRatio = 1f;

    private void Update()
    {
        UpdateCellSize();
    }

    private void UpdateCellSize()
    {
        if (_rect == null)
        {
            if (GetRectFromParent)
            {
                _rect = base.transform.parent.GetComponent<RectTransform>();
            }
            else
            {
                _rect = base.gameObject.GetComponent<RectTransform>();
            }
        }
        if (_grid == null)
        {
            _grid = base.gameObject.GetComponent<GridLayoutGroup>();
        }
        Vector2 size = _grid.cellSize;
        Vector2 spacing = _grid.spacing;
        float width = _rect.rect.width;
        float height = _rect.rect.height;
        // Counts only children whose own active flag is set; the count is used only by the
        // single-row width split in the row branch.
        int numVisibleChildren = 0;
        for (int i = 0; i < _grid.transform.childCount; i++)
        {
            if (_grid.transform.GetChild(i).gameObject.activeSelf)
            {
                numVisibleChildren++;
            }
        }
        if (_grid.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
        {
            if (ChangeConstraintAndSpacingOnly)
            {
                // Example: width 500, cell width 120 and MinSpacing 10 give floor(4.16) = 4
                // columns; 4*120 + 3*10 = 510 exceeds 500, so the count drops to 3.
                float newConstraintCount = width / size.x;
                newConstraintCount = Mathf.Floor(newConstraintCount);
                float rectWidthRequired = size.x * newConstraintCount +
                                          MinSpacing * (newConstraintCount - 1f);
                if (rectWidthRequired > width)
                {
                    newConstraintCount -= 1f;
                }
                // Clamped to at least one column so constraintCount is never zero; with a single
                // column the spacing is 0.
                newConstraintCount = Mathf.Max(1f, newConstraintCount);
                rectWidthRequired = newConstraintCount * size.x;
                // The leftover width is spread between the columns: continuing the example, (500 -
                // 360) / 2 = 70, then capped at MaxSpacing.
                spacing.x = Mathf.Min(MaxSpacing,
                    (newConstraintCount > 1f) ? ((width - rectWidthRequired) / (newConstraintCount - 1f)) : 0f);
                if (UseSameSpacingOnOtherAxis)
                {
                    spacing.y = spacing.x;
                }
                _grid.spacing = spacing;
                _grid.constraintCount = (int)newConstraintCount;
            }
            else
            {
                // Keeps the column count and fills the width: width 500, 3 columns and spacing 10
                // give (500 - 20) / 3 = 160 per cell.
                width -= spacing.x * (_grid.constraintCount - 1);
                size.x = width / _grid.constraintCount;
            }
            if (SetSizeToRatio)
            {
                // AspectRatio is height per width here; the row branch divides by it so that the
                // meaning stays the same.
                size.y = size.x * AspectRatio;
            }
        }
        else if (_grid.constraint == GridLayoutGroup.Constraint.FixedRowCount)
        {
            if (ChangeConstraintAndSpacingOnly)
            {
                // Mirrors the column logic on the height axis, filling rows of cell height size.y.
                float newConstraintCount2 = height / size.y;
                newConstraintCount2 = Mathf.Floor(newConstraintCount2);
                float rectWidthRequired2 = size.y * newConstraintCount2 +
                                           MinSpacing * (newConstraintCount2 - 1f);
                if (rectWidthRequired2 > height)
                {
                    newConstraintCount2 -= 1f;
                }
                newConstraintCount2 = Mathf.Max(1f, newConstraintCount2);
                rectWidthRequired2 = newConstraintCount2 * size.y;
                spacing.y = Mathf.Min(MaxSpacing,
                    (newConstraintCount2 > 1f) ? ((height - rectWidthRequired2) / (newConstraintCount2 - 1f)) : 0f);
                if (UseSameSpacingOnOtherAxis)
                {
                    spacing.x = spacing.y;
                }
                _grid.spacing = spacing;
                _grid.constraintCount = (int)newConstraintCount2;
            }
            else
            {
                height -= spacing.y * (_grid.constraintCount - 1);
                size.y = height / _grid.constraintCount;
            }
            if (SetSizeToRatio)
            {
                size.x = size.y / AspectRatio;
            }
            // With a single row, active children share the width minus the gaps between them:
            // width 400, 3 children and spacing 20 give (400 - 40) / 3 = 120. This reads
            // _grid.spacing, which the spacing-only branch above may just have changed.
            if (ChangeCellSizeInConstraintAxis && numVisibleChildren > 0 && _grid.constraintCount == 1)
            {
                if (numVisibleChildren > 1)
                {
                    width -= (numVisibleChildren - 1) * _grid.spacing.x;
                }
                size.x = width / numVisibleChildren;
            }
        }
        _grid.cellSize = size;
    }
}
