/*
 * Every frame, in edit mode too, sets the cell width of this object's grid to Ratio times the
 * width of its own or its parent's rect, minus the grid's left and right padding, and leaves the
 * cell height as it is.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GridWidthStretcher : MonoBehaviour
{
    private RectTransform _rect;

    private GridLayoutGroup _grid;

    public float Ratio = 1f;

    public bool GetRectFromParent;

    private void Start()
    {
    }

    private void Update()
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
        float newSize = _rect.rect.width * Ratio;
        if (_grid == null)
        {
            _grid = base.gameObject.GetComponent<GridLayoutGroup>();
        }
        if (!(_grid == null))
        {
            Vector2 size = _grid.cellSize;
            // Example: rect width 800, Ratio 0.5 and padding 10 + 10 give a cell width of 380.
            size.x = newSize - (_grid.padding.left + _grid.padding.right);
            _grid.cellSize = size;
        }
    }
}
