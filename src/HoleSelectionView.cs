/*
 * Course screen that lists its holes along with championship and timed modes. Show turns on the
 * screen blur, rebuilds the list by reusing or creating HoleSelectionItem objects, fades the
 * canvas in, and fills the championship and timed-mode panels from the course's hole data. Items
 * load a hole only once CanSelect sees that the fade has finished. The championship and timed
 * buttons reset every player, record the course index, set GameScene mode flags and load the scene
 * of the first hole entry. Locked holes go to ShowLockedPopup, whose coroutine keeps the popup up
 * while requests keep coming and fades it out once they stop.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class HoleSelectionView : View
{
    public HoleSelectionItem HoleSelectionItemPrefab;

    public Transform HolesHolder;

    private CourseData _course;

    public CourseData Course
    {
        get
        {
            return _course;
        }
    }

    public CanvasGroup Canvas;

    public ScrollRectExt Scroller;

    public Text ChampionshipLockedText;

    public Text ChampionshipScoreText;

    public Text ChampionshipParText;

    public Text ChampionshipStarsText;

    public TextButton ChampionshipButton;

    public GameObject ChampionshipDisabled;

    public Text CourseInfoNumHolesText;

    public GameObject ChampionshipGroup;

    public GameObject TimedModeGroup;

    public TextButton TimedModeButton;

    public Text BestTimeText;

    public Text TargetTimeBronzeText;

    public Text TargetTimeSilverText;

    public Text TargetTimeGoldText;

    public GameObject TargetTimeGroup;

    public GameObject TargetTimeCourseInfoGroup;

    public Text TimedModeStarsText;

    [SoundGroup]
    public string PlayGameModeSound;

    public Text LockedPopupText;

    public float FadeTime = 0.5f;

    private List<HoleSelectionItem> _items = new List<HoleSelectionItem>();

    public MapSelectorView MapSelector { get; set; }

    public CanvasGroup LockedPopup;

    protected override void OnDisable()
    {
        base.OnDisable();
        GameUI.Instance.OnShowScreenBlur(showing: false);
        StopAllCoroutines();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        LockedPopup.gameObject.SetActive(false);
    }

    public void Show(CourseData course)
    {
        // Show returns without doing anything while the SmartConsole is active.
        if (SmartConsole.ConsoleActive)
        {
            return;
        }
        MapSelector = GameUI.Instance.MapSelectorUI;
        base.gameObject.SetActive(value: true);
        GameUI.Instance.OnShowScreenBlur(showing: true);
        _course = course;
        PopulateItems();
        // The canvas starts at alpha 0, so CanSelect returns false while the fade is running.
        Canvas.alpha = 0f;
        StopAllCoroutines();
        StartCoroutine(FadeOn());
        GameScene.Instance.GameData.GetNumStars();
        if (course != null)
        {
            bool canDoChamp = true;
            int championshipPar = 0;
            int numHoles = 0;
            // Par and hole count cover only existing, non-secret holes, and any such hole with a
            // best score of 0 locks the championship; with pars 3, 4, 5 and scores 3, 0, 5 this
            // gives par 12, three holes, and the championship locked.
            for (int i = 0; i < course.Holes.Length; i++)
            {
                if (!course.Holes[i].IsSecret && course.Holes[i].Exists)
                {
                    numHoles++;
                    championshipPar += course.Holes[i].Par;
                    if (course.Holes[i].BestScore == 0)
                    {
                        canDoChamp = false;
                    }
                }
            }
            if (GameData.HasUnlockedAllByCheat)
            {
                // The cheat unlock overrides the best-score check.
                canDoChamp = true;
            }
            ChampionshipParText.text = $"{championshipPar}";
            CourseInfoNumHolesText.text = $"{numHoles}";
            ChampionshipGroup.SetActive(canDoChamp);
            ChampionshipLockedText.gameObject.SetActive(!canDoChamp);
            ChampionshipButton.SetInteractible(canDoChamp);
            ChampionshipDisabled.SetActive(!canDoChamp);
            if (canDoChamp)
            {
                ChampionshipScoreText.text = string.Format(Localization.Get("LOC_BestScore"), course.BestScore);
                ChampionshipStarsText.text = $"{course.GetNumChampionshipStars()}/3";
            }
            // A course that cannot play the championship hides all championship UI, whatever
            // canDoChamp says.
            if (!course.CanPlayChampionship)
            {
                ChampionshipLockedText.gameObject.SetActive(false);
                ChampionshipGroup.SetActive(false);
                ChampionshipButton.gameObject.SetActive(false);
            }
            // The timed-mode group is hidden in multiplayer or when the championship is not
            // playable; its button and target times follow canDoChamp.
            TimedModeGroup.SetActive(!GameScene.InMultiplayerGame && course.CanPlayChampionship);
            TargetTimeGroup.SetActive(canDoChamp);
            TargetTimeCourseInfoGroup.SetActive(canDoChamp);
            TimedModeButton.SetInteractible(canDoChamp);
            if (canDoChamp)
            {
                // Splits seconds into m:ss; a BestTime of 125.7 gives minutes 2 and seconds 125 -
                // 120 = 5, shown as 2:05.
                int minutes = Mathf.FloorToInt(course.BestTime / 60f);
                int seconds = Mathf.FloorToInt(course.BestTime) - minutes * 60;
                // A BestTime of zero or below shows the --:-- placeholder instead.
                if (course.BestTime > 0)
                {
                    BestTimeText.text = string.Format(Localization.Get("LOC_BestTime") + " {0}:{1:00}", minutes, seconds);
                }
                else
                {
                    BestTimeText.text = Localization.Get("LOC_BestTime") + " --:--";
                }
                minutes = Mathf.FloorToInt(course.TargetTimeBronze / 60f);
                seconds = Mathf.FloorToInt(course.TargetTimeBronze) - minutes * 60;
                TargetTimeBronzeText.text = string.Format("{0}:{1:00}", minutes, seconds);
                minutes = Mathf.FloorToInt(course.TargetTimeSilver / 60f);
                seconds = Mathf.FloorToInt(course.TargetTimeSilver) - minutes * 60;
                TargetTimeSilverText.text = string.Format("{0}:{1:00}", minutes, seconds);
                minutes = Mathf.FloorToInt(course.TargetTimeGold / 60f);
                seconds = Mathf.FloorToInt(course.TargetTimeGold) - minutes * 60;
                TargetTimeGoldText.text = string.Format("{0}:{1:00}", minutes, seconds);
                TimedModeStarsText.text = $"{course.GetNumTimedModeStars()}/3";
            }
        }
    }

    private IEnumerator FadeOn()
    {
        RealTimer timer = new RealTimer(FadeTime);
        while (!timer.Expired)
        {
            yield return null;
            Canvas.alpha = timer.ElapsedFraction;
        }
    }

    private void PopulateItems()
    {
        int numCreated = 0;
        // Hides every pooled item first; the loop turns one back on per existing hole, so items
        // left over from a larger course stay hidden.
        _items.ForEach(delegate (HoleSelectionItem i)
        {
            i.gameObject.SetActive(false);
        });
        int numSecretHoles = 0;
        HoleSelectionItem firstItem = null;
        for (int j = 0; j < _course.Holes.Length; j++)
        {
            HoleData hole = _course.Holes[j];
            // Null entries and holes that do not exist get no item.
            if (!(hole != null) || !hole.Exists)
            {
                continue;
            }
            HoleSelectionItem itemToUse = null;
            // Items are reused in pool order by numCreated and created only when the pool runs
            // out; ParentView is set once, at creation.
            if (numCreated < _items.Count)
            {
                itemToUse = _items[numCreated];
            }
            else
            {
                itemToUse = Object.Instantiate(HoleSelectionItemPrefab, HolesHolder);
                itemToUse.ParentView = this;
                _items.Add(itemToUse);
            }
            if (hole.IsSecret)
            {
                numSecretHoles++;
                // Each secret hole's item moves to the front of HolesHolder, and the scroll below
                // targets the child just past that many front items.
                itemToUse.transform.SetAsFirstSibling();
            }
            else if (firstItem == null)
            {
                // The first item that is not secret becomes firstItem.
                firstItem = itemToUse;
            }
            itemToUse.gameObject.SetActive(true);
            itemToUse.InitHole(_course, hole);
            itemToUse.Scroller = Scroller;
            numCreated++;
        }
        Scroller.ScrollTo(HolesHolder.GetChild(numSecretHoles), 0f);
        // Needs at least one existing, non-secret hole, since firstItem is only set for those.
        firstItem.ForceSelection();
    }

    public bool CanSelect()
    {
        // Compares alpha against exactly 1, so selection opens only after the fade has written
        // full alpha.
        return Canvas.alpha == 1f;
    }

    public void OnBack()
    {
        base.gameObject.SetActive(false);
        MapSelector.OnCancelMapUI();
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        if (InputHelper.PressedBackButton())
        {
            OnBack();
        }
    }

    public void OnChampionship()
    {
        MasterAudio.PlaySoundAndForget(PlayGameModeSound);
        GameScene.CurrentPlayerIdx = 0;
        StartChampionshipGame();
    }

    private void StartChampionshipGame()
    {
        GameScene.CurrentPlayerIdx = 0;
        for (int i = 0; i < GameScene.Players.Count; i++)
        {
            GameScene.Players[i].Reset();
            // Every player is reset and given the course index with 0 before the mode flags are
            // set.
            GameScene.Players[i].RecordHoleInfo(GameData.Instance.GetCourseIndex(Course), 0);
        }
        GameScene.InChampionshipMode = true;
        GameScene.Instance.GameData.StartChampMode();
        // The championship turns pass-and-play and split screen off; timed mode leaves both flags
        // unchanged.
        GameScene.InPassAndPlay = false;
        GameScene.IsSplitScreen = false;
        GameUI.Instance.LoadSceneWithFade(Course.Holes[0].Scene, GameUI.ELoadScreenType.Default);
    }

    public void OnTimedMode()
    {
        for (int i = 0; i < GameScene.Players.Count; i++)
        {
            GameScene.Players[i].Reset();
            GameScene.Players[i].RecordHoleInfo(GameData.Instance.GetCourseIndex(Course), 0);
        }
        MasterAudio.PlaySoundAndForget(PlayGameModeSound);
        GameScene.InTimedMode = true;
        GameScene.Instance.GameData.StartTimedMode();
        GameUI.Instance.LoadSceneWithFade(Course.Holes[0].Scene, GameUI.ELoadScreenType.Default);
    }

    private float _lastTimeShowingLockedPopup;

    public void ShowLockedPopup(HoleData hole)
    {
        // Each call refreshes the timestamp; only a call made while the popup is hidden starts the
        // coroutine, and later calls just extend its life.
        _lastTimeShowingLockedPopup = Time.realtimeSinceStartup;
        if (!LockedPopup.gameObject.activeSelf)
        {
            StartCoroutine(UpdateLockedPopup(hole));
        }
    }

    private IEnumerator UpdateLockedPopup(HoleData hole)
    {
        while (true)
        {
            if (hole.IsSecret)
            {
                // The message is chosen again on each pass of the outer loop.
                LockedPopupText.text = "Find the secret hole that leads to this location to unlock it";
            }
            else
            {
                LockedPopupText.text = "Get a star in all previous holes of this course to play this hole";
            }
            LockedPopup.gameObject.SetActive(true);
            LockedPopup.alpha = 1f;
            // The popup stays at full alpha until one second after the latest request.
            while (Time.realtimeSinceStartup < _lastTimeShowingLockedPopup + 1f)
            {
                yield return null;
            }
            RealTimer timer = new RealTimer(1f);
            bool shownAgain = false;
            while (!timer.Expired)
            {
                LockedPopup.alpha = 1f - timer.ElapsedFraction;
                // Fading only starts once a second has passed since the last request, so this test
                // can pass only after a new one. For example, a request at t fades from t+1, and
                // another at t+1.3 breaks out of the fade and goes back to full alpha.
                if (Time.realtimeSinceStartup < _lastTimeShowingLockedPopup + 0.5f)
                {
                    shownAgain = true;
                    break;
                }
                yield return null;
            }
            if (!shownAgain)
            {
                break;
            }
        }
        LockedPopup.gameObject.SetActive(false);
    }
}
