/*
 * Lets the player pick a course and then either one of its holes or the whole course, and writes
 * the choice back into a HoleSelectorWidget. Show builds the course items and nine reusable hole
 * slots once, highlights the widget's current course, refills the slots through OnChangeCourse,
 * and then selects the widget's current hole. Hole clicks arrive through OnChangeHole.
 * _selectedItem holds the last chosen item, and OnConfirm reads its type to commit either that
 * hole or index -1 for all holes.
 */
using Rewired;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HoleSelectorPopup : MonoBehaviour
{
    public bool AutoSelectHole { get; set; }

    public CourseSelectionWidgetPopupItem CourseItemPrefab;
    public HoleSelectionItem HoleItemPrefab;
    private HoleSelectorWidget _widget;

    private List<CourseSelectionWidgetPopupItem> _courseItems = new List<CourseSelectionWidgetPopupItem>();
    private List<HoleSelectionItem> _holeItems = new List<HoleSelectionItem>();

    public Transform CourseItemsHolder, HoleItemsHolder;

    public ScrollRectExt CourseScroller, HoleScroller;

    public Text CourseName;

    private TextButton _selectedItem;
    private CourseSelectionWidgetPopupItem _selectedCourseItem;
    private HoleData _selectedHole;

    public void Show(HoleSelectorWidget widget)
    {
        _widget = widget;
        this.gameObject.SetActive(true);

        _selectedItem = null;

        if (_courseItems.Count == 0)
        {
            // Create items
            for (int i = 0; i < GameData.Instance.Courses.Length; i++)
            {
                var course = Instantiate(CourseItemPrefab, CourseItemsHolder);
                _courseItems.Add(course);

                course.Scroller = CourseScroller;

                CourseData data = GameData.Instance.Courses[i];
                course.Init(data, this);
            }
        }

        for (int i = 0; i < _courseItems.Count; i++)
        {
            if (widget.CurrentCourse == _courseItems[i].Course)
            {
                _selectedCourseItem = _courseItems[i];
                _selectedCourseItem.Highlighted = true;

            }
            else
            {
                _courseItems[i].Highlighted = false;
            }
            _courseItems[i].UpdateHighlight();
        }

        if (_holeItems.Count == 0)
        {
            for (int i = 0; i < 9; i++)
            {
                var hole = Instantiate(HoleItemPrefab, HoleItemsHolder);
                hole.Scroller = HoleScroller;
                hole.OnSelectHole += OnChangeHole;
                _holeItems.Add(hole);
            }
        }

        if (_selectedCourseItem != null)
        {
            // Making the course item the selection first means OnChangeCourse finds no earlier
            // hole item, so opening the popup never auto-selects a slot; the widget's own hole is
            // chosen below instead.
            _selectedItem = _selectedCourseItem;
            OnChangeCourse(_selectedCourseItem);
            _selectedCourseItem.ForceSelection();

            CourseScroller.ScrollTo(_selectedCourseItem.transform, 0);
        }


        _selectedHole = widget.CurrentHole;
        for (int i = 0; i < _holeItems.Count; i++)
        {
            if (_selectedHole != null && _holeItems[i].Hole == _selectedHole)
            {
                _holeItems[i].ForceSelection();
                HoleScroller.ScrollTo(_holeItems[i].transform, 0);

                _selectedItem = _holeItems[i];
                break;
            }
        }
    }

    public void OnChangeCourse(CourseSelectionWidgetPopupItem courseItem)
    {
        int index = 0;

        var course = courseItem.Course;
        // Only holes that exist, are not secret and give stars fill slots, and index counts just
        // those, so a slot's number can differ from the hole's position in course.Holes.
        for (int i = 0; i < course.Holes.Length && index < _holeItems.Count; i++)
        {
            var hole = course.Holes[i];
            if (hole.Exists && !hole.IsSecret && hole.GivesStars)
            {
                var item = _holeItems[index];
                item.gameObject.SetActive(true);
                item.InitHole(course, hole);

                var nav = item.Button.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnUp = courseItem.Button;

                if (index > 0)
                {
                    var leftItem = _holeItems[index - 1];
                    nav.selectOnLeft = leftItem.Button;
                }

                // The nine slots form one row, so slot 8 gets no right neighbour.
                if (index < 8)
                {
                    var rightItem = _holeItems[index + 1];
                    nav.selectOnRight = rightItem.Button;
                }

                item.Button.navigation = nav;

                index++;
            }

        }
        for (int i = index; i < _holeItems.Count; i++)
        {
            _holeItems[i].gameObject.SetActive(false);
        }
        // This is read before _selectedItem is overwritten below, so the previously chosen slot
        // position can be restored when AutoSelectHole is on.
        HoleSelectionItem selectedHoleItem = _selectedItem as HoleSelectionItem;

        if (_selectedCourseItem != null)
        {
            _selectedCourseItem.Highlighted = false;
            _selectedCourseItem.UpdateHighlight();
        }

        _selectedItem = _selectedCourseItem = courseItem;
        _selectedCourseItem.Highlighted = true;
        _selectedCourseItem.UpdateHighlight();
        CourseName.text = string.Format("{0} - all holes", courseItem.CourseText.text);

        _selectedHole = null;

        // The slot now holds a hole of the new course: if slot 2 was chosen and the new course
        // shows three or more holes, slot 2 is selected again.
        if (AutoSelectHole && selectedHoleItem != null && selectedHoleItem.gameObject.activeSelf)
        {
            selectedHoleItem.ForceSelection();

            HoleScroller.ScrollTo(selectedHoleItem.transform, 0);

            _selectedItem = selectedHoleItem;
        }
    }

    private void OnChangeHole(HoleSelectionItem holeItem)
    {
        _selectedItem = holeItem;
        // The number is the hole's position in the full Holes array plus one, not its slot, so
        // position 4 shows as Hole 5.
        CourseName.text = string.Format("{0} - Hole {1}", _selectedCourseItem.CourseText.text, _selectedCourseItem.Course.GetIndex(holeItem.Hole) + 1);
    }

    public void OnBack()
    {
        this.gameObject.SetActive(false);
        _widget.OnHidePopup();
    }

    public void OnConfirm()
    {
        var holeItem = _selectedItem as HoleSelectionItem;
        // The course index is set before the hole index; both setters only react when the value
        // changes.
        _widget.CurrentCourseIndex = GameData.Instance.GetCourseIndex(_selectedCourseItem.Course);
        if (holeItem != null)
        {
            _widget.CurrentHoleIndex = _selectedCourseItem.Course.GetIndex(holeItem.Hole);
        }
        else
        {
            _widget.CurrentHoleIndex = -1;
        }
        // It is called explicitly because the setters do nothing when both indexes are unchanged,
        // and this call still refreshes the labels and GameScene's next indexes.
        _widget.UpdateHole();

        this.gameObject.SetActive(false);
        _widget.OnHidePopup();
    }
}
