/*
 * Fills a note card from a SecretNoteData entry and the shared SecretData texts, marks a found
 * secret hole and saves, and lets the player flip the card between front and back. Init must run
 * first. It stores the wrapper that FinishContinueAnim reports back to and enables the world-space
 * UI that OnDisable turns off.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Peltelix.Core;

public class SecretNoteUI : View {
	public Image Border;

	public Sprite ChallengeBorder;
	public Sprite SecretBorder;

	public TextMeshProUGUI MainTitleText;
	public TextMeshProUGUI MainBodyText;
	public TextMeshProUGUI MainSubText;

	public TextMeshProUGUI FlippedTitleText;
	public TextMeshProUGUI FlippedBodyText;

	public GameObject MainContents;
	public GameObject FlippedContents;
	public Transform Container;
	public CanvasGroup Canvas;
	public RectTransform MainContainer;
	
	private SecretNoteData _note;
	[System.NonSerialized]
	private bool _mainContentsVisible = true;

	[System.NonSerialized]
	private bool _doingFlip;
	[System.NonSerialized]
	private SecretNoteWrapperUI _foundUI;

	public Animator Animator;

	protected override void OnDisable() {
		base.OnDisable();
		GameUI.Instance.DisableWorldSpaceUI(Peltelix.Core.EWorldSpaceUIType.SecretNote);
	}


	public void Init(SecretNoteData note, SecretNoteWrapperUI foundUI, HoleData hole) {
		_note = note;
		_foundUI = foundUI;

		// Mark this hole as found
		if (hole != null && hole.IsSecret) {
			hole.SecretFound = true;
			GameData.Instance.Save();
		}

		GameUI.PlayShortPageTurnSound();

		GameUI.Instance.EnableWorldSpaceUI(Peltelix.Core.EWorldSpaceUIType.SecretNote);

		if (note != null) {
			// Only ChallengeHole notes get the challenge border. ChallengeShortcut and secret
			// notes use the secret one.
			Border.sprite = note.NoteType == SecretNoteData.ENoteType.ChallengeHole ? ChallengeBorder : SecretBorder; 

			SecretData data = GameData.Instance.Secrets;

			// Both challenge types share the challenge title key, and all other types use the
			// secret-hole key. After localizing, "{0}" becomes the note Id, so Id 4 puts "4" in
			// that spot.
			string mainTitleText = note.NoteType == SecretNoteData.ENoteType.ChallengeHole || note.NoteType == SecretNoteData.ENoteType.ChallengeShortcut ? data.ChallengeTitleText : data.SecretHoleTitleText;

			if (!string.IsNullOrEmpty(note.MainTitleOverride)) {
				MainTitleText.text = note.MainTitleOverride;
			}

			mainTitleText = Localization.Get(mainTitleText);
			mainTitleText = mainTitleText.Replace("{0}", note.Id.ToString());

			// The shared title is only used when there is no MainTitleOverride.
			if (string.IsNullOrEmpty(note.MainTitleOverride)) {
				MainTitleText.text = mainTitleText;
			}

			// The body takes the first that applies: a per-note override, then the challenge-hole,
			// challenge-shortcut or secret-hole body from SecretData.
			if (!string.IsNullOrEmpty(note.MainBodyOverride)) {
				MainBodyText.text = Localization.Get(note.MainBodyOverride);
			}
			else if (note.NoteType == SecretNoteData.ENoteType.ChallengeHole) {
				MainBodyText.text = Localization.Get(data.ChallengeHoleBodyText);
			}
			else if (note.NoteType == SecretNoteData.ENoteType.ChallengeShortcut) {
				MainBodyText.text = Localization.Get(data.ChallengeShortcutBodyText);
			}
			else {
				MainBodyText.text = Localization.Get(data.SecretHoleBodyText);
			}

			// Both branches are needed so that the UpperCase flag matches the current language
			// whatever the prefab's style was. Other style flags are kept.
			if (GameData.Instance.CommonFontLanguages.Contains(Localization.language)) {
				MainBodyText.fontStyle |= FontStyles.UpperCase;
			}
			else {
				MainBodyText.fontStyle &= ~FontStyles.UpperCase;
			}

			MainSubText.text = Localization.Get(!string.IsNullOrEmpty(note.MainSubTextOverride) ? note.MainSubTextOverride : data.SubText);

			FlippedTitleText.text = Localization.Get(note.FlippedTitle);
			FlippedBodyText.text = GameData.ReplaceTextForStyle(Localization.Get(note.FlippedBody));
		}
		// The appear animation plays even when note is null, in which case none of the texts above
		// are filled.
		Animator.Play("NoteAppear");

		_doingFlip = false;
	}

	IEnumerator FadeIn() {
		float maxUIHeight = (GameUI.Instance.transform as RectTransform).sizeDelta.y;
		float animTime = 0.8f;
		GameTimer timer = new GameTimer(animTime);
		Canvas.alpha = 0;
		MainContainer.anchoredPosition = new Vector3(0, maxUIHeight);
		while (!timer.Expired) {
			yield return null;
			float fraction = timer.ElapsedFraction;
			MainContainer.anchoredPosition = new Vector3(0, iTween.FloatInterp(maxUIHeight, 0, fraction, iTween.EaseType.easeInOutCubic));
		}

		timer.Start(0.3f);

		Canvas.alpha = 0;

		while (!timer.Expired) {
			yield return null;
			float fraction = timer.ElapsedFraction;
			Canvas.alpha = fraction;
		}
	}

	public void OnFlip() {
		if (!_doingFlip) {
			_mainContentsVisible = !_mainContentsVisible;
			StartCoroutine(DoFlipAnim());
		}
	}

	/// <summary>
	/// Turns the card edge-on over 0.3 s of real time and swaps front and back while it sits at 90
	/// degrees, where neither face can be seen. It then turns the card from -90 back to 0 over
	/// another 0.3 s.
	/// </summary>
	IEnumerator DoFlipAnim() {
		GameUI.PlayShortPageTurnSound();
		_doingFlip = true;

		RealTimer timer = new RealTimer(0.3f);

		while (!timer.Expired) {
			yield return null;
			Container.localEulerAngles = new Vector3(0, iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInQuad) * 90, 0);
		}

		MainContents.SetActive(_mainContentsVisible);
		FlippedContents.SetActive(!_mainContentsVisible);

		timer.Start(0.3f);

		while (!timer.Expired) {
			yield return null;
			Container.localEulerAngles = new Vector3(0, iTween.FloatInterp(0, 1, 1f - timer.ElapsedFraction, iTween.EaseType.easeInQuad) * -90, 0);
		}

		_doingFlip = false;
	}

	public void OnContinue() {
		Animator.Play("ContinueVert");
	}

	public void FinishContinueAnim() {
		// Hands control back to the wrapper given to Init, which loads the next hole.
		_foundUI.OnContinue();
	}
}
