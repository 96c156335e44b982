/*
 * End-of-demo screen. While enabled, it sets the static IsActive flag and blocks pausing. Appear
 * fades the whole canvas in, waits, and then fades the buttons in. Going back to the map loads the
 * map scene and destroys this object once the fade-up finishes.
 */
using System.Collections;
using UnityEngine;

public class DemoCompleteScreenUI : MonoBehaviour
{
    public float AppearDuration = 1f;
    public float ButtonAppearDelay = 1f;
    public CanvasGroup Buttons;
    public static bool IsActive;
    public CanvasGroup Canvas;

    private void OnEnable()
    {
        IsActive = true;
        StartCoroutine(Appear());

        GameScene.CanPause = false;
    }

    private void OnDisable()
    {
        IsActive = false;
        GameScene.CanPause = true;
    }

    private void OnDestroy()
    {
        GameUI.OnFadeUpFinished -= OnFadeUpFinished;
    }

    private IEnumerator Appear()
    {
        var timer = new GameTimer(AppearDuration);
        Canvas.alpha = 0f;
        Buttons.alpha = 0f;

        while (!timer.Expired)
        {
            yield return null;
            Canvas.alpha = timer.ElapsedFraction;
        }

        // The same timer is restarted for the delay and then for a one-second button fade.
        timer.Start(ButtonAppearDelay);
        while (!timer.Expired)
        {
            yield return null;
        }

        timer.Start(1f);
        while (!timer.Expired)
        {
            yield return null;
            Buttons.alpha = timer.ElapsedFraction;
        }
    }

    public void OnWishList()
    {

    }

    public void OnBackToMap()
    {
        // This subscription is removed in OnDestroy, which runs after the fade handler destroys
        // this object.
        GameUI.OnFadeUpFinished += OnFadeUpFinished;
        GameUI.Instance.LoadSceneWithFade(GameData.GetMapScene(), GameUI.ELoadScreenType.Default, 0f);
    }

    private void OnFadeUpFinished()
    {
        Destroy(gameObject);
    }
}
