/*
 * Runs the end-of-hole results panel. Show stores the in-game view, activates the panel, enters
 * the menu controller state and starts DoIntroAnim. DoIntroAnim plays the intro, picks a feedback
 * line, reveals stars one by one, drops the background in, fades in the end cards and then raises
 * the star and gem totals. OnReplay and OnContinue both use the view stored by Show, so Show must
 * run first. Deactivating the object at the end of either path triggers OnDisable, which leaves
 * the menu controller state entered in Show.
 */
using Peltelix.Core;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CompleteLevelUI : View
{
    public RectTransform Background;
    public GameObject InitialContainer;
    public TextMeshProUGUI FeedbackText;
    public TextMeshProUGUI GemCount;
    public TextMeshProUGUI StarCount;
    public CanvasGroup ContentsGroup;
    public Animator InitialContentsAnimator;
    InGameView _inGameView;

    public GameObject ButtonGroup;
    public TextButton ReplayButton;

    public List<Image> Stars = new List<Image>();
    public Sprite IncompleteStarSource;
    public Sprite CompleteStarSource;
    public Sprite PreviouslyCompleteStarSource;
    public float StarAnimDelay = 0.6f;
    public float StarDisplayDuration = 1f;

    [DarkTonic.MasterAudio.SoundGroup]
    public string StarSound = "UI_Star";

    protected override void OnDisable()
    {
        base.OnDisable();
        GameScene.ExitControllerState(EControllerState.Menu);
    }

    public void Show(InGameView inGameView, PlayerInfo player)
    {
        _inGameView = inGameView;

        gameObject.SetActive(true);
        GameScene.EnterControllerState(EControllerState.Menu);

        StartCoroutine(DoIntroAnim(player));
        if (GameScene.CurrentHole.IsFinalLevel)
            ReplayButton.gameObject.SetActive(false);
    }
    IEnumerator DoIntroAnim(PlayerInfo player)
    {
        InitialContainer.SetActive(true);
        // Rebind followed by Update(0) puts the animator back in its default state at once, so the
        // intro restarts on every Show and the state length read after scoring belongs to that
        // fresh state.
        InitialContentsAnimator.Rebind();
        InitialContentsAnimator.Update(0f);

        // The star container is the parent of the first star image, so Stars must hold at least
        // one entry. It stays hidden until the reveal below.
        var starContainer = Stars[0].transform.parent.gameObject;
        starContainer.SetActive(false);

        var maxUIHeight = (GameUI.Instance.transform as RectTransform).sizeDelta.y;

        ContentsGroup.alpha = 0;
        // Placing the background at 110% of the canvas height puts it above the visible area until
        // it slides down later.
        Background.anchoredPosition = new Vector3(0, maxUIHeight * 1.1f);

       

        {
            // scores
            int prevNumHoleStars = GameScene.CurrentHole.GetNumStars(true);
            // This round's stars come from its shot count, while prevNumHoleStars is the hole's
            // star count as returned before this round is weighed.
            int numHoleStars = GameScene.CurrentHole.GetNumStarsFromScore(player.NumShotsThisHole);

            int numTotalStars = GameData.Instance.GetNumStars();
            // This backs the hole's gain out of the current total. For example, a total of 20 with
            // 3 stars now against 1 before gives a previous total of 18.
            int prevNumTotalStars = numTotalStars - (numHoleStars - prevNumHoleStars);

            int numPossibleStars = GameScene.CurrentHole.GetNumStarsPossible();

            // A full set of stars gives 0 and each missing star subtracts one, so 1 of 3 gives -2.
            // The difference is capped at 0.
            int diff = Mathf.Min(0, numHoleStars - numPossibleStars);


            {
                var data = GameData.Instance;

                // Every entry is checked and the last entry whose DiffFromPar matches wins. If
                // none matches, the feedback text keeps its old value.
                for (int i = 0; i < data.ScoreText.Length; i++) {
                    if (data.ScoreText[i].DiffFromPar == diff) {
                        FeedbackText.text = Localization.Get(data.ScoreText[i].Text, true);
                    }
                }
            }

            // animation out
            var animBufferTime = InitialContentsAnimator.GetCurrentAnimatorStateInfo(0).length;
            // Waiting for the clip length of layer 0 lets the intro animation finish before the
            // counts appear.
            var timer = new GameTimer(animBufferTime);
            while (!timer.Expired)
                yield return null;

            // Taking the lower value keeps the starting count from exceeding the real total. For
            // example, 1 star now against 3 before with a total of 20 gives a previous total of
            // 22, so 20 is shown and no increase follows.
            var numPrevDisplayStars = numTotalStars < prevNumTotalStars ? numTotalStars : prevNumTotalStars;
            StarCount.text = numPrevDisplayStars.ToString();

            // The gem count is read before the reward flag is set and read again after it, so the
            // comparison at the end can show any gain the flag produced.
            int prevNumGems = GameData.Instance.GetNumCollectibles();
            GemCount.text = prevNumGems.ToString();



            if (GameScene.CurrentHole.CollectibleRewardFlag.IsValid)
                GameScene.CurrentHole.CollectibleRewardFlag.SetBool(true, true);

            int newNumGems = GameData.Instance.GetNumCollectibles();

            // now end screens

            ButtonGroup.SetActive(false);
            int starsCounted = 0;
            for (int i = 0; i < Stars.Count; ++i) {
                // Stars past the number possible for this hole are hidden. The rest start fully
                // transparent and show the earlier result until revealed.
                Stars[i].gameObject.SetActive(i < numPossibleStars);

                Stars[i].color = Color.clear;
                Stars[i].sprite = i < prevNumHoleStars ? PreviouslyCompleteStarSource : IncompleteStarSource;
            }

            timer.Start(StarAnimDelay);
            while (!timer.Expired)
                yield return null;


            // When this round earned no stars the reveal is skipped and the star container stays
            // hidden.
            if (numHoleStars > 0) {
                starContainer.SetActive(true);
                while (starsCounted < numPossibleStars) {
                    timer.Start(StarAnimDelay);

                    // Each star waits StarAnimDelay, but a UISubmit press by the system player or
                    // this player, or a scene fade-out, ends the wait for that star early.
                    while (!timer.Expired && !GameScene.IsFadingOutScene && !Rewired.ReInput.players.GetSystemPlayer().GetButtonDown("UISubmit") && !player.PlayerInput.GetButtonDown("UISubmit"))
                        yield return null;

                    Stars[starsCounted].color = Color.white;

                    // Stars earned this round get the complete sprite and a sound, stars only held
                    // from before get the earlier sprite, and the rest stay incomplete. With 1
                    // earned, 2 before and 3 possible, the stars come out complete, earlier,
                    // incomplete.
                    if (starsCounted < numHoleStars) {
                        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(StarSound);
                        Stars[starsCounted].sprite = CompleteStarSource;
                    } else if (starsCounted < prevNumHoleStars) {
                        Stars[starsCounted].sprite = PreviouslyCompleteStarSource;
                    } else {
                        Stars[starsCounted].sprite = IncompleteStarSource;
                    }
                    ++starsCounted;
                }
            }

            // display
            timer.Start(StarDisplayDuration);
            while (!timer.Expired)
                yield return null;

            timer.Start(1);
            while (!timer.Expired) {
                yield return null;
                // The background eases from one canvas height down to 0 over one second.
                Background.anchoredPosition = new Vector3(0, iTween.FloatInterp(maxUIHeight, 0, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic));
            }
            InitialContainer.SetActive(false);


            // end cards fade in
            timer.Start(0.5f);
            while (!timer.Expired) {
                yield return null;
                // The end cards fade in linearly over half a second.
                ContentsGroup.alpha = timer.ElapsedFraction;
            }

            bool gotNewStar = numTotalStars > prevNumTotalStars;
            bool gotNewGem = newNumGems > prevNumGems;

            // star count
            if (gotNewStar) {
                timer.Start(0.5f);
                while (!timer.Expired)
                    yield return null;
                StarCount.text = numTotalStars.ToString();
                // The star total is updated and pulsed before OnStarCollected and IncreaseStars
                // run, and only when the overall total actually grew.
                yield return StartCoroutine(MiscHelper.PulseText(StarCount, 2f, 1));
                if (Star.OnStarCollected != null)
                    Star.OnStarCollected();
                _inGameView.IncreaseStars();

            }
            // gem count
            if (gotNewGem) {
                timer.Start(0.5f);
                while (!timer.Expired)
                    yield return null;
                GemCount.text = GameData.Instance.GetNumCollectibles().ToString();
                yield return StartCoroutine(MiscHelper.PulseText(GemCount, 2f, 1));
            }
        }
        // The buttons only become usable after the whole sequence, including any count pulses, has
        // finished.
        ButtonGroup.SetActive(true);
    }

    public void OnReplay()
    {
        // replays track
        StartCoroutine(ReplayLevel());
    }

    IEnumerator ReplayLevel()
    {
        // The hole is reset immediately while the panel animates away. Fade and slide times total
        // 1.3 seconds before the panel deactivates.
        _inGameView.DoInstantReset();

        var maxUIHeight = (GameUI.Instance.transform as RectTransform).sizeDelta.y;

        ButtonGroup.SetActive(false);

        // end cards fade away
        GameTimer timer = new GameTimer(0.5f);
        while (!timer.Expired) {
            yield return null;
            ContentsGroup.alpha = 1 - timer.ElapsedFraction;
        }

        timer.Start(0.8f);
        while (!timer.Expired) {
            yield return null;
            // This mirrors the drop-in, easing the background from 0 back up to the canvas height.
            Background.anchoredPosition = new Vector3(0, iTween.FloatInterp(0, maxUIHeight, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic));
        }
        gameObject.SetActive(false);
    }

    public void OnContinue()
    {
        StartCoroutine(DisappearToLevelLoad());
    }

    IEnumerator DisappearToLevelLoad()
    {
        ButtonGroup.SetActive(false);

        var timer = new GameTimer(1f);
        // The contents start from their current anchors and slide to (-1,0)-(0,1), exactly one
        // parent width to the left, over one second.
        var rect = ContentsGroup.transform as RectTransform;
        var startMin = rect.anchorMin;
        var startMax = rect.anchorMax;
        while (!timer.Expired) {
            yield return null;

            var val = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
            rect.anchorMin = Vector2.Lerp(startMin, new Vector2(-1f, 0f), val);
            rect.anchorMax = Vector2.Lerp(startMax, new Vector2(0f, 1f), val);
        }
        // The handler is subscribed before OnNextHole is called so the fade-up that follows can
        // reach it.
        GameUI.OnFadeUpFinished += OnFadeUpFinished;
        _inGameView.OnNextHole();
    }

    void OnFadeUpFinished()
    {
        // Anchors are reset to a full stretch of (0,0)-(1,1) so the contents are back in place for
        // the next Show. The handler then unsubscribes itself, so it runs once per continue.
        var rect = ContentsGroup.transform as RectTransform;
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(1f, 1f);
        GameUI.OnFadeUpFinished -= OnFadeUpFinished;
        gameObject.SetActive(false);
    }
}
