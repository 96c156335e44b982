/*
 * Shows its TutorialData through the shared tutorial UI and passes the UI's continue and finish
 * events on to its own UnityEvents. If ShowOnStart is set, the tutorial shows on Start and again
 * whenever the map resets.
 */
using UnityEngine;

public class TutorialHandler : MonoBehaviour {

	public TutorialData Tutorial;
    public bool ShowOnStart = false;
	public UnityEngine.Events.UnityEvent OnFinishedCurrent;
	public UnityEngine.Events.UnityEvent OnFinishedCompletely;
	
    public void Start()
    {
        if (ShowOnStart)
        {
            ShowTutorial();
        }
    }
    
	void OnDestroy()
	{
		GameUI.Instance.TutorialUI.OnContinuePressed -= OnCompletedTutorial;
		GameUI.Instance.TutorialUI.OnFinishCompletely -= OnFinishTutorial;
		GameScene.OnResetMap -= OnResetMap;		
	}

	public void ShowTutorial ()
	{
		if (Tutorial != null)
		{
			// Removing before adding keeps a repeated call from registering each handler twice.
			GameUI.Instance.TutorialUI.OnContinuePressed -= OnCompletedTutorial;
			GameUI.Instance.TutorialUI.OnFinishCompletely -= OnFinishTutorial;
			GameUI.Instance.TutorialUI.OnContinuePressed += OnCompletedTutorial;
			GameUI.Instance.TutorialUI.OnFinishCompletely += OnFinishTutorial;
			GameUI.Instance.TutorialUI.ShowTutorial(Tutorial);
			GameScene.OnResetMap -= OnResetMap;
			GameScene.OnResetMap += OnResetMap;
		}
	}

	public void CompleteTutorial()
	{
		GameUI.Instance.TutorialUI.CompleteTutorial(null);		
	}
	
	/// <summary>
	/// Only the UI handlers are dropped here; the map-reset handler stays until OnDestroy.
	/// </summary>
	private void OnFinishTutorial()
    {
		GameUI.Instance.TutorialUI.OnContinuePressed -= OnCompletedTutorial;
		GameUI.Instance.TutorialUI.OnFinishCompletely -= OnFinishTutorial;
		OnFinishedCompletely.Invoke();
    }

	private void OnCompletedTutorial()
	{
		OnFinishedCurrent.Invoke();
	}

	private void OnResetMap()
	{
		if (ShowOnStart)
		{
			ShowTutorial();
		}
	}
}
