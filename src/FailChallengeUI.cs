/*
 * Shows a failure panel with a sound, stores the in-game view and callbacks, and holds the menu
 * controller state until disabled. Button handlers hide the initial contents and play an animator
 * state, and animation events then finish the retry, hiding or map return.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;

public class FailChallengeUI : View
{
    protected InGameView _inGameView;

    private System.Action _onRetryChallenge;
    private System.Action _onRetryLevel;
    
    [SoundGroup] public string ChallengeFailSound = "UI_ChallengeFail";
    public Animator Animator;
    public TextMeshProUGUI FeedbackText;
    public RectTransform MainContents;
    public RectTransform InitialContents;

    /// <summary>
    /// Set by the button handlers and read when the Replay animation ends, to decide whether the
    /// challenge callback runs.
    /// </summary>
    protected bool _wantsToRetryChallenge;

    /// <summary>
    /// Leaves the menu controller state entered in Show whenever the panel deactivates.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        GameScene.ExitControllerState(Peltelix.Core.EControllerState.Menu);
    }

    public void Show(InGameView inGameView, System.Action onRetryChallenge = null, System.Action onRetryLevel = null)
    {
        InitialContents.gameObject.SetActive(true);
        
        MasterAudio.PlaySoundAndForget(ChallengeFailSound);
        _inGameView = inGameView;
        _onRetryChallenge = onRetryChallenge;
        _onRetryLevel = onRetryLevel;
        gameObject.SetActive(true);
        // Resets the animator so each showing starts fresh.
        Animator.Rebind();
        GameScene.EnterControllerState(Peltelix.Core.EControllerState.Menu);
    }

    public void RetryChallenge()
    {
        InitialContents.gameObject.SetActive(false);
        _wantsToRetryChallenge = true;
        Animator.Play("Replay");
    }

    public void BackToLevel()
    {
        InitialContents.gameObject.SetActive(false);
        // Resets the level at once and clears the flag, so FinishReplayAnim only hides the panel.
        _inGameView.DoInstantReset();
        _wantsToRetryChallenge = false;
        Animator.Play("Replay");
    }

    public void LoadBackToMap()
    {
        InitialContents.gameObject.SetActive(false);
        Animator.Play("LevelLoad");
    }

    public virtual void FinishLevelLoadAnim()
    {
        _inGameView.OnBackToMenu(true);
    }

    public virtual void FinishReplayAnim()
    {
        if (_wantsToRetryChallenge)
        {
            _onRetryChallenge();
        }
        gameObject.SetActive(false);
    }
}
