/*
 * When enabled, restarts its Animator from the first frame and plays the success sound. EndAnim
 * hides the object again.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SecretFoundUI : View {
	[SoundGroup]
	public string ChallengeSuccessSound = "UI_ChallengeSuccess";
	public Animator Animator;

	protected override void OnEnable() {
		base.OnEnable();

		Animator.Rebind();
		Animator.Update(0);

		MasterAudio.PlaySoundAndForget(ChallengeSuccessSound);
	}

	public void EndAnim() {
		gameObject.SetActive(false);
	}
}
