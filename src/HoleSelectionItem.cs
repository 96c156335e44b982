/*
 * Entry in the hole list. InitHole fills the name, par, best score and star sprites from a
 * HoleData and decides whether the hole is locked, which also controls whether it can be chosen
 * and zoomed. SelectHole loads the hole's scene only when it is selectable and the parent view has
 * finished fading in; otherwise it asks the hole selector to show the locked popup, and in either
 * case it raises OnSelectHole if that is set. Selection and pointer hover show a frame and run a
 * coroutine that eases the preview's UV rect toward a zoom target, stopping this component's
 * earlier coroutines first so that only one zoom runs at a time.
 */
using System;
using System.Collections;
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HoleSelectionItem : TextButton, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    public Action<HoleSelectionItem> OnSelectHole;

    public RawImage PreviewImage;

    public Text NameText;

    public Text ParText;

    public Text BestScoreText;

    public Image[] Stars;

    public Sprite IncompleteStarSource;

    public Sprite CompleteStarSource;

    public GameObject SecretHoleCover;

    public GameObject LockedGroup;

    private HoleData _hole;

    private CourseData _course;

    public float LockedDetailsAlpha = 0.5f;

    public CanvasGroup DetailsGroup;

    public UIEffect LockedEffect;

    public GameObject SelectionFrame;

    public float ImageZoomAmount = 0.9f;

    public float ImageZoomRate = 1f;

    private bool _canSelect;

    public CanvasGroup LockedPopup;

    public HoleData Hole
    {
        get
        {
            return _hole;
        }
    }

    public ScrollRectExt Scroller { get; set; }

    public HoleSelectionView ParentView { get; set; }

    public bool SelectByHighlight;

    public void InitHole(CourseData course, HoleData hole)
    {
        _hole = hole;
        _course = course;
        if (hole.IsSecret && !hole.SecretFound)
        {
            NameText.text = Localization.Get("LOC_HoleUnknown");
        }
        else
        {
            NameText.text = course.GetNameForHole(hole);
        }
        int numStars = 0;
        if (BestScoreText != null)
        {
            // A best score of 0 hides this text, leaves numStars at 0, and also hides the star
            // images below.
            if (hole.BestScore == 0)
            {
                BestScoreText.gameObject.SetActive(false);
            }
            else
            {
                BestScoreText.text = string.Format(Localization.Get("LOC_HoleBestScore"), hole.BestScore);
                // Stars: under par gives 3, at par 2, one over par 1, worse 0. With par 4, scores
                // of 3, 4, 5 and 6 give 3, 2, 1 and 0.
                if (hole.BestScore < hole.Par)
                {
                    numStars = 3;
                }
                else if (hole.BestScore == hole.Par)
                {
                    numStars = 2;
                }
                else if (hole.BestScore <= hole.Par + 1)
                {
                    numStars = 1;
                }
            }
        }
        for (int i = 0; i < Stars.Length; i++)
        {
            // Images with an index below numStars get the complete sprite; with numStars 2 and
            // three images, the first two are lit.
            Stars[i].sprite = ((numStars > i) ? CompleteStarSource : IncompleteStarSource);
            Stars[i].gameObject.SetActive(hole.BestScore > 0);
        }
        if ((hole.IsSecret && !hole.SecretFound) || !hole.Exists)
        {
            ParText.gameObject.SetActive(false);
        }
        else
        {
            ParText.text = string.Format(Localization.Get("LOC_HolePar"), hole.Par);
        }
        bool locked = course.HoleRequiresPreviousHolesCompleted(_hole) || (hole.IsSecret && !hole.SecretFound);
        // If no LockedEffect is assigned, even a locked hole stays selectable.
        _canSelect = !locked || LockedEffect == null;
        if (LockedGroup != null)
        {
            LockedGroup.gameObject.SetActive(locked);
        }
        // SecretHoleCover must be assigned; it shows only for locked secret holes.
        SecretHoleCover.SetActive(locked && hole.IsSecret);
        if (LockedEffect != null)
        {
            LockedEffect.enabled = locked;
            // DetailsGroup is dimmed only when a LockedEffect is assigned.
            DetailsGroup.alpha = (locked ? LockedDetailsAlpha : 1f);
        }
    }

    public void SelectHole()
    {
        if (ParentView != null)
        {
            if (_canSelect && ParentView.CanSelect())
            {
                GameScene.Instance.LoadHole(_hole.Scene);
            }
            else
            {
                GameUI.Instance.MapSelectorUI.HoleSelector.ShowLockedPopup(_hole);
            }
        }
        if (OnSelectHole != null)
        {
            OnSelectHole(this);
        }
    }

    protected override void DoSelectAnim()
    {
        // With SelectByHighlight, gaining selection while the frame is still hidden raises
        // OnSelectHole, so moving the highlight acts as choosing; this runs before the base
        // animation.
        if (SelectByHighlight && base.Selected && !SelectionFrame.activeSelf && OnSelectHole != null)
        {
            OnSelectHole(this);
        }
        base.DoSelectAnim();
    }

    protected override void UpdateSelection()
    {
        base.UpdateSelection();
        SelectionFrame.SetActive(base.Selected);
        if (_canSelect)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateZoom(base.Selected ? ImageZoomAmount : 1f));
        }
        // Skips the auto-scroll when the left mouse button went down this frame, so a click does
        // not scroll the list.
        if (base.Selected && Scroller != null && !Input.GetMouseButtonDown(0))
        {
            Scroller.ScrollTo(base.transform, 0.3f);
        }
    }

    public override void OnPointerEnter(PointerEventData eventData)
    {
        SelectionFrame.SetActive(true);
        if (_canSelect)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateZoom(ImageZoomAmount));
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // The frame stays while the item is selected; only a frame shown by hover alone is
        // removed.
        if (!base.Selected)
        {
            SelectionFrame.SetActive(false);
        }
        if (_canSelect)
        {
            StopAllCoroutines();
            StartCoroutine(UpdateZoom(base.Selected ? ImageZoomAmount : 1f));
        }
    }

    private IEnumerator UpdateZoom(float targetZoom)
    {
        Rect rect = PreviewImage.uvRect;
        while (rect.width != targetZoom)
        {
            // Width and height move together at (1 - ImageZoomAmount) * ImageZoomRate per second,
            // so with the defaults 0.9 and 1 a full zoom takes one second; MoveTowards lands
            // exactly on the target, which ends the loop.
            rect.width =
                (rect.height = Mathf.MoveTowards(rect.width, targetZoom,
                    (1f - ImageZoomAmount) * ImageZoomRate * Time.unscaledDeltaTime));
            // Centres the smaller UV window: a width of 0.9 gives an offset of 0.05 on both axes.
            rect.x = (rect.y = (1f - rect.width) * 0.5f);
            PreviewImage.uvRect = rect;
            yield return null;
        }
    }
}
