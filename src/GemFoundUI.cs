/*
 * Animates a panel that announces a collected gem and then offers replay or quit. Show stores the
 * InGameView, switches the controller state to Menu and starts the intro coroutine. The intro
 * drops the background in from above, fades the contents in, then raises the gem count by one with
 * a pulse before it reveals the buttons. OnReplay and OnQuit each start an exit coroutine: replay
 * resets the level and slides the panel back up, while quit slides the contents off to the left,
 * asks the InGameView to go back to the menu, and waits for GameUI's fade-up event to restore the
 * anchors and hide itself.
 */
using System.Collections;
using Peltelix.Core;
using TMPro;
using UnityEngine;

public class GemFoundUI : View
{
    public RectTransform Background;

    public TextMeshProUGUI GemCount;

    public TextMeshProUGUI StarCount;

    public CanvasGroup ContentsGroup;

    private InGameView _inGameView;

    public GameObject ButtonGroup;

    protected override void OnDisable()
    {
        base.OnDisable();
        // Balances EnterControllerState in Show, and runs on every deactivation, including those
        // at the end of ReplayLevel and OnFadeUpFinished.
        GameScene.ExitControllerState(EControllerState.Menu);
    }

    public void Show(InGameView inGameView)
    {
        _inGameView = inGameView;
        GameScene.EnterControllerState(EControllerState.Menu);
        base.gameObject.SetActive(value: true);
        StartCoroutine(DoIntroAnim());
    }

    private IEnumerator DoIntroAnim()
    {
        float maxUIHeight = (GameUI.Instance.transform as RectTransform).sizeDelta.y;
        ContentsGroup.alpha = 0f;
        // Parks the background 10% above the full UI height so it starts off screen; it then waits
        // 1.5 seconds before the slide begins.
        Background.anchoredPosition = new Vector3(0f, maxUIHeight * 1.1f);
        GameTimer timer = new GameTimer(1.5f);
        while (!timer.Expired)
        {
            yield return null;
        }
        StarCount.text = GameData.Instance.GetNumStars().ToString();
        // Shows one less than the current total first, so the later switch to the real total reads
        // as the new gem being added.
        GemCount.text = (GameData.Instance.GetNumCollectibles() - 1).ToString();
        // Buttons stay hidden through the whole animation, so neither exit coroutine can start
        // until the pulse has finished.
        ButtonGroup.SetActive(false);
        timer.Start(1f);
        while (!timer.Expired)
        {
            yield return null;
            // Eases the background from the full UI height down to 0 over one second.
            Background.anchoredPosition =
                new Vector3(0f,
                    iTween.FloatInterp(maxUIHeight, 0f, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic));
        }
        timer.Start(0.5f);
        while (!timer.Expired)
        {
            yield return null;
            ContentsGroup.alpha = timer.ElapsedFraction;
        }
        // Holds for half a second with everything visible before the count changes.
        timer.Start(0.5f);
        while (!timer.Expired)
        {
            yield return null;
        }
        GemCount.text = GameData.Instance.GetNumCollectibles().ToString();
        yield return StartCoroutine(MiscHelper.PulseText(GemCount, 2f, 1f));
        ButtonGroup.SetActive(true);
    }

    private IEnumerator ReplayLevel()
    {
        // The level is reset at once, while the panel still covers the screen; the panel then
        // fades its contents and slides back up.
        _inGameView.DoInstantReset();
        float maxUIHeight = (GameUI.Instance.transform as RectTransform).sizeDelta.y;
        ButtonGroup.SetActive(false);
        GameTimer timer = new GameTimer(0.5f);
        while (!timer.Expired)
        {
            yield return null;
            ContentsGroup.alpha = 1f - timer.ElapsedFraction;
        }
        timer.Start(0.8f);
        while (!timer.Expired)
        {
            yield return null;
            Background.anchoredPosition =
                new Vector3(0f,
                    iTween.FloatInterp(0f, maxUIHeight, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic));
        }
        base.gameObject.SetActive(value: false);
    }

    public void OnReplay()
    {
        StartCoroutine(ReplayLevel());
    }

    public void OnQuit()
    {
        StartCoroutine(DisappearToLevelLoad());
    }

    private IEnumerator DisappearToLevelLoad()
    {
        ButtonGroup.SetActive(false);
        GameTimer timer = new GameTimer(1f);
        // Lerping the anchors toward (-1,0)-(0,1) moves the contents one full parent width to the
        // left while keeping their size.
        RectTransform rect = ContentsGroup.transform as RectTransform;
        Vector2 startMin = rect.anchorMin;
        Vector2 startMax = rect.anchorMax;
        while (!timer.Expired)
        {
            yield return null;
            float p = iTween.FloatInterp(0f, 1f, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
            rect.anchorMin = Vector2.Lerp(startMin, new Vector2(-1f, 0f), p);
            rect.anchorMax = Vector2.Lerp(startMax, new Vector2(0f, 1f), p);
        }
        // Subscribed before the menu call, so the handler is already in place when GameUI raises
        // the fade-up; OnFadeUpFinished removes itself.
        GameUI.OnFadeUpFinished += OnFadeUpFinished;
        _inGameView.OnBackToMenu(doSideLoad: true);
    }

    private void OnFadeUpFinished()
    {
        RectTransform rect = ContentsGroup.transform as RectTransform;
        // Restores the full-stretch anchors that DisappearToLevelLoad changed, so the next Show
        // starts with the contents in place.
        rect.anchorMin = new Vector2(0f, 0f);
        rect.anchorMax = new Vector2(1f, 1f);
        GameUI.OnFadeUpFinished -= OnFadeUpFinished;
        base.gameObject.SetActive(value: false);
    }
}
