/*
 * Fades a logo in after the view has been active for one second and a start prompt after five
 * seconds. It loads NextScene when the player clicks or confirms, or after SceneDuration seconds
 * it loads a random other splash scene. The two flags stop each path from firing more than once
 * and block the other path.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Peltelix.Core;

public class SplashScreenUI : View
{
	public float FadeDuration = 2.0f;
	public float SceneDuration = 8.0f;
	
	public Image Logo;
	public Text StartPrompt;

	private float _fadeT;
	private float _promptFadeT;

	public string NextScene;
	
	private bool _doneLoad;
	private bool _loadedNextScene;
	
	private void Start()
	{
		Logo.color = Color.clear;
		StartPrompt.color = Color.clear;
	}

	protected override void UpdateView()
	{
		if (_activeTime > 1.0f)
		{
			_fadeT = Mathf.MoveTowards(_fadeT, 1.0f, Time.deltaTime / FadeDuration);
			Logo.color = Color.Lerp(Color.clear, Color.white, _fadeT);

			if (_activeTime > 5.0f)
			{
				_promptFadeT = Mathf.MoveTowards(_promptFadeT, 1.0f, Time.deltaTime);
				StartPrompt.color = Color.Lerp(Color.clear, Color.black, _promptFadeT);
			}
		}

		if (Input.GetMouseButtonDown((int)MouseButton.LeftMouse) || InputHelper.PressedConfirmButton())
		{
			if (!_doneLoad && !_loadedNextScene && !GameUI.Instance.PopupVisible())
			{
				_doneLoad = true;
				
				GameUI.Instance.LoadSceneWithFade(NextScene);
			}
		}
		
		if (!_doneLoad && !_loadedNextScene && _activeTime > SceneDuration)
		{
			_loadedNextScene = true;

			var oldScene = SceneManager.GetActiveScene().name;
			int sceneIdx = 0;
			string nextScene;
			// Repeats the random pick until it names a scene other than the active one, so the
			// same splash scene is not chosen twice in a row.
			do
			{
				sceneIdx = Random.Range(0, GameScene.Instance.GameData.SplashScenes.Length);
				nextScene = GameScene.Instance.GameData.SplashScenes[sceneIdx].Scene;
			} while (nextScene == oldScene);

			GameUI.Instance.ResetSplash();
			GameUI.Instance.LoadSceneWithFade(nextScene);
		}
	}
}
