/*
 * Keeps the chosen course index and hole index, where hole index -1 means all holes of the course,
 * and shows them on two text buttons plus a par label. Both index setters act only on a change:
 * they run UpdateCourse or UpdateHole and then raise OnHoleChanged. UpdateCourse clamps the hole
 * index and re-wraps it through ChangeHole. Every UpdateHole copies both indexes into
 * GameScene.NextCourseIndex and NextHoleIndex. ShowPopup opens a HoleSelectorPopup and hides
 * UIToDisable until OnHidePopup.
 */
using DigitalRubyShared;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HoleSelectorWidget : MonoBehaviour
{
    public bool AutoSelectHole { get; set; }

    public TextButton CourseButton;
    public TextButton HoleButton;
    public HoleSelectorPopup PopupPrefab;
    private HoleSelectorPopup _popup;
    public Text ParCount;

    public System.Action OnHoleChanged;

    public Transform PopupHolder;

    public GameObject UIToDisable;

    private int _courseIndex = 0;

    private int _holeIndex = -1;
    public int CurrentCourseIndex { get { return _courseIndex; } set
        {
            if (value != _courseIndex)
            {
                _courseIndex = value;
                UpdateCourse();

                if (OnHoleChanged != null)
                {
                    OnHoleChanged();
                }
            }
        } }
    public int CurrentHoleIndex { get { return _holeIndex; } set
        {
            if (value != _holeIndex)
            {
                _holeIndex = value;
                UpdateHole();

                if (OnHoleChanged != null)
                {
                    OnHoleChanged();
                }
            }
        } }
    public CourseData CurrentCourse
    {
        get
        {
            return GameData.Instance.Courses[CurrentCourseIndex];
        }
    }
    public HoleData CurrentHole
    {
        // Index -1 yields null, which the rest of this class treats as the whole course.
        get { if (CurrentHoleIndex != -1) { return CurrentCourse.Holes[CurrentHoleIndex]; } return null; }
    }

    public RawImage PreviewImage;

    private bool _readOnly;
    public bool ReadOnly
    {
        set
        {
            _readOnly = value;
        }
        get { return _readOnly; }
    }
    
	// Use this for initialization
	void Start ()
    {
        ChangeCourse(0);
    }

    void OnPrevCourse()
    {
        ChangeCourse(-1);
    }

    public void OnNextCourse()
    {
        ChangeCourse(1);
    }

    private void ChangeCourse(int direction)
    {
        int index = CurrentCourseIndex + direction;

        if (index < 0)
        {
            index = GameData.Instance.Courses.Length - 1;
        }
        else if (index >= GameData.Instance.Courses.Length)
        {
            index = 0;
        }

        CurrentCourseIndex = index;


        // At Start the index is already 0, so the setter skips its work; this call still fills the
        // labels.
        UpdateCourse();
    }

    private void UpdateCourse()
    {
        CourseButton.SecondaryText.text = Localization.Get(CurrentCourse.Name);

        if (CurrentHoleIndex != -1)
        {
            // Keeps a chosen hole inside the new course: hole 7 on a course with 5 championship
            // holes becomes 4.
            CurrentHoleIndex = Mathf.Min(CurrentHoleIndex, CurrentCourse.GetNumChampionshipHoles() - 1);
        }

        ChangeHole(0);
    }

    private void OnPrevHole()
    {
        ChangeHole(-1);
    }

    public void OnNextHole()
    {
        ChangeHole(1);
    }

    void ChangeHole(int direction)
    {
        int index = CurrentHoleIndex + direction;

        int holeCount = CurrentCourse.GetNumChampionshipHoles();

        // In online, pass-and-play and split-screen games, a chosen hole wraps within 0 to count-1
        // (8 then 0 on nine holes), so wrapping never produces -1.
        if (GameScene.InOnlineGame || GameScene.InPassAndPlay || GameScene.IsSplitScreen)
        {
            if (CurrentHoleIndex != -1)
            {
                if (index < 0)
                {
                    index = CurrentCourse.GetNumChampionshipHoles() - 1;
                }
                else if (index >= holeCount)
                {
                    index = 0;
                }
            }
        }
        else
        {
            // Otherwise -1 (all holes) is part of the cycle: with nine holes, 8 plus one becomes
            // -1, and -1 minus one becomes 8.
            if (index < -1)
            {
                index = CurrentCourse.GetNumChampionshipHoles() - 1;
            }
            else if (index >= holeCount)
            {
                index = -1;
            }
        }

        CurrentHoleIndex = index;

        // Needed when the index did not change, since the setter then skips UpdateHole.
        UpdateHole();
    }

    public void UpdateHole()
    {
        if (CurrentHole == null)
        {
            HoleButton.SecondaryText.text = "All Course Holes";
            ParCount.gameObject.SetActive(false);
        }
        else
        {
            HoleButton.SecondaryText.text = CurrentCourse.GetNameForHole(CurrentHole);

            ParCount.gameObject.SetActive(true);
            ParCount.text = string.Format("Par {0}", CurrentHole.Par);
        }

        GameScene.NextCourseIndex = CurrentCourseIndex;
        GameScene.NextHoleIndex = CurrentHoleIndex;
    }

    public void ShowPopup()
    {
        if (UIToDisable != null)
        {
            UIToDisable.SetActive(false);
        }

        if (_popup == null)
        {
            // Created on first use under PopupHolder and kept for later calls.
            _popup = Instantiate(PopupPrefab, PopupHolder);
        }

        _popup.AutoSelectHole = AutoSelectHole;
        _popup.Show(this);
    }

    public void OnHidePopup()
    {
        if (UIToDisable != null)
        {
            UIToDisable.SetActive(true);
        }
    }
}
