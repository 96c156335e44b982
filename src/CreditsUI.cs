/*
 * Scrolls a credits text upward while the game is paused in menu controller state, then hands
 * control on through OnSkip. A skip button appears after TimeUntilCanSkip seconds. When the text
 * has scrolled past its own height, it wraps to just below its parent, and if skipping is already
 * allowed it finishes by itself. OnSkip raises OnFinished and then takes one of two paths. On the
 * final level it fades the contents and raises the hole-won events; otherwise it completes the
 * hole and loads the overworld.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class CreditsUI : View
{
    public TextMeshProUGUI Text;
    public UnityEvent OnFinished;
    public float ScrollSpeed = 30f;
    public float TimeUntilCanSkip = 5f;
    public TextButton SkipButton;
    private float _startTime;
    public bool IsEndCredits;
    public CanvasGroup ContentsGroup;

    protected override void OnEnable()
    {
        base.OnEnable();

        GameScene.EnterControllerState(Peltelix.Core.EControllerState.Menu);
        GameUI.IsPaused = true;

        // Rebuilds the text mesh so its geometry is up to date before the first scroll step.
        Text.ForceMeshUpdate(true);

        // Real time is used because the game is paused here, and it is unaffected by the time
        // scale.
        _startTime = Time.realtimeSinceStartup;
    }

    public void OnBack()
    {
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (SkipButton != null && Time.realtimeSinceStartup > _startTime + TimeUntilCanSkip)
        {
            SkipButton.gameObject.SetActive(true);
        }

        var rectTransform = Text.transform as RectTransform;
        var pos = rectTransform.anchoredPosition;
        // At the default 30 units per second and 60 frames per second, the text moves 0.5 units a
        // frame regardless of pause.
        pos.y += ScrollSpeed * Time.unscaledDeltaTime;

        if (pos.y > rectTransform.sizeDelta.y)
        {
            // Restarting at minus the parent's height puts the top of the text just below the
            // visible area.
            pos.y = -((Text.transform.parent as RectTransform).rect.size.y);

            // The credits end automatically only after the skip delay has passed; otherwise they
            // loop again.
            if (SkipButton != null && SkipButton.gameObject.activeSelf)
            {
                OnSkip();
            }
        }

        rectTransform.anchoredPosition = pos;
    }

    public void OnSkip()
    {
        OnFinished.Invoke();

        if (GameScene.CurrentHole.IsFinalLevel)
        {
            StartCoroutine(FadeOutAndCompleteLevel());
        }
        else
        {
            PlayerCamera.Instance.Ball.EnterHole(null, true);
            GameScene.Instance.TryToCompleteHole(GameScene.CurrentPlayer, null);
            GameUI.Instance.LoadSceneWithColouredFade(GameData.Instance.OverworldScene, Color.white);
        }
    }

    private IEnumerator FadeOutAndCompleteLevel()
    {
        var timer = new GameTimer(1f);
        while (!timer.Expired)
        {
            yield return null;

            // The alpha is set after the yield, so the contents fade from full to zero over one
            // second of the timer.
            ContentsGroup.alpha = 1f - timer.ElapsedFraction;
        }

        // The events are static delegates with no guaranteed subscribers, so each is checked for
        // null before it is raised.
        if (GameScene.OnHoleWon != null)
        {
            GameScene.OnHoleWon(PlayerCamera.Instance.Ball, null, null, null, false);
        }

        if (GameScene.OnHolePostWon != null)
        {
            GameScene.OnHolePostWon(null);
        }
    }
}
