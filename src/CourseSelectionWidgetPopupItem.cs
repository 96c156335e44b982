/*
 * Shows a course tile in a hole-selection popup. Init sets the label and stores the popup, and the
 * popup's OnChangeCourse is called when the tile becomes selected, either through select animation
 * or selection updates. The frame is visible when the tile is highlighted, hovered or selected.
 * Each hover or selection change restarts one zoom coroutine that eases the preview's uvRect.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CourseSelectionWidgetPopupItem : TextButton, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject NameBG;
    CourseData _course;
    public CourseData Course {
        get { return _course; }
    }
    public RawImage PreviewImage;
    public Text CourseText;
    public HoleSelectorPopup _holePopup;
    public float ImageZoomAmount = 0.95f;
    public GameObject SelectionFrame;
    public float ImageZoomRate = 1f;
    bool _pointerOver;

    public bool Highlighted { get; set; }
    public ScrollRectExt Scroller { get; set; }

    public void Init(CourseData course, HoleSelectorPopup popup)
    {
        _course = course;

        // The localized location is used first, and the course name is the fallback when that
        // lookup comes back empty.
        CourseText.text = Localization.Get(course.Location, true);
        if (string.IsNullOrEmpty( CourseText.text)) {
            CourseText.text = Localization.Get(course.Name, true);
        }
        _holePopup = popup;
    }

   public void OnSelect() {
        _holePopup.OnChangeCourse(this);
    }

    protected override void DoSelectAnim()
    {
        // The popup is told only when the frame is not yet active, that is on the first change
        // into the selected state, because the highlight update runs after this check.
        if (Selected && !SelectionFrame.activeSelf) {
            _holePopup.OnChangeCourse(this);
        }
        base.DoSelectAnim();
    }
    protected override void UpdateSelection()
    {
        base.UpdateSelection();
        if (Selected && !SelectionFrame.activeSelf) {
            _holePopup.OnChangeCourse(this);
        }
        UpdateHighlight();
        // StopAllCoroutines keeps only one zoom running, but it also stops any other coroutine on
        // this component.
        StopAllCoroutines();
        StartCoroutine(UpdateZoom(Selected ? ImageZoomAmount : 1f));

        // The tile does not auto-scroll on a frame with a left mouse press, so clicking a tile
        // leaves the list where it is.
        if (Selected && Scroller != null && !Input.GetMouseButtonDown(0)) {
            Scroller.ScrollTo(transform, 0.3f);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        _pointerOver = true;
        UpdateHighlight();
        StopAllCoroutines();
        StartCoroutine(UpdateZoom(ImageZoomAmount));
    }
    public override void OnPointerExit(PointerEventData eventData)
    {
        _pointerOver = false;
        UpdateHighlight();
        StopAllCoroutines();
        StartCoroutine(UpdateZoom(Selected ? ImageZoomAmount : 1f));
    }

    public void UpdateHighlight()
    {
        SelectionFrame.SetActive(Highlighted || _pointerOver || Selected);
    }

    IEnumerator UpdateZoom(float targetZoom)
    {
        var rect = PreviewImage.uvRect;
        while (rect.width != targetZoom) {
            // Width and height move by (1 - ImageZoomAmount) × ImageZoomRate per unscaled second.
            // With 0.95 and a rate of 1, a full zoom takes one second. The offset keeps the crop
            // centred: a width of 0.95 gives x = y = 0.025.
            rect.width = rect.height = Mathf.MoveTowards(rect.width, targetZoom, (1-ImageZoomAmount)* ImageZoomRate * Time.unscaledDeltaTime);
            rect.x = rect.y = (1 - rect.width) * 0.5f;
            PreviewImage.uvRect = rect;
            yield return null;
        }
    }

}
