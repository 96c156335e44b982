/*
 * Runs the end-of-game sequence once. Complete or CompleteWithDelay fades to white, blocks pausing
 * and disables the player camera. On fade-up the code switches to the credits UI and end music and
 * starts an endless orbiting camera. The _finished flag makes both entry points one-shot, and
 * OnDestroy allows pausing again.
 */
using System.Collections;
using UnityEngine;

public class CompleteGame : MonoBehaviour
{
	private bool _finished;

	public float CameraOrbitSpeed = 50f;

	public float CameraPitch = 20f;

	public Vector3 CameraOffset = new Vector3(0f, 0f, -80f);

	public Vector3 EndCameraOffset = new Vector3(0f, 0f, -110f);

	public float CameraOffsetBlendDuration = 20f;

	public void Complete()
	{
		if (!_finished)
		{
			_finished = true;
			GameUI.Instance.FadeUpAndDownWithColour(OnFadeUp, 3f, 0f, 0f, Color.white);
			GameScene.CanPause = false;
			PlayerCamera.Instance.enabled = false;
		}
	}

	public void CompleteWithDelay(float delay)
	{
		if (!_finished)
		{
			_finished = true;
			// Pausing is blocked right away, so it stays unavailable during the wait as well.
			GameScene.CanPause = false;
			StartCoroutine(CompleteAfterDelay(delay));
		}
	}

	private IEnumerator CompleteAfterDelay(float delay)
	{
		GameTimer timer = new GameTimer(delay);
		while (!timer.Expired)
		{
			yield return null;
		}
		GameUI.Instance.FadeUpAndDownWithColour(OnFadeUp, 3f, 0f, 0f, Color.white);
		PlayerCamera.Instance.enabled = false;
		PlayerCamera.Instance.StopAllCoroutines();
	}

	private void OnDestroy()
	{
		GameScene.CanPause = true;
	}

	private void OnFadeUp()
	{
		PlayerCamera instance = PlayerCamera.Instance;
		Vector3 eulerAngles = instance.transform.eulerAngles;
		eulerAngles.x = CameraPitch;
		instance.transform.eulerAngles = eulerAngles;
		instance.CameraHolder.localPosition = CameraOffset;
		GameUI.Instance.SetUI(GameUI.UIType.EndCredits);
		GameScene.Instance.StartMusicForCategory(MusicEntry.ECategory.EndGame);
		StartCoroutine(UpdateCameraAnim());
	}

	private IEnumerator UpdateCameraAnim()
	{
		PlayerCamera camera = PlayerCamera.Instance;
		GameTimer timer = new GameTimer(CameraOffsetBlendDuration);
		while (true)
		{
			// Unscaled time keeps the orbit turning even when timeScale is zero; at the default 50
			// the camera turns 50 degrees per second.
			camera.transform.eulerAngles += new Vector3(0f, CameraOrbitSpeed * Time.unscaledDeltaTime, 0f);
			// ElapsedFraction drives the dolly from CameraOffset to EndCameraOffset; at a fraction
			// of 0.5 with the defaults z is -95.
			camera.CameraHolder.localPosition = Vector3.Lerp(CameraOffset, EndCameraOffset, timer.ElapsedFraction);
			yield return null;
		}
	}
}
