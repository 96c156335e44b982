/*
 * Finds the note for a hole's state flag and spawns a SecretNoteUI for it. While enabled, it keeps
 * the controller in Menu state. The note reports continue back here, and this then loads the next
 * hole.
 */
using UnityEngine;
using UnityEngine.UI;

public class SecretNoteWrapperUI : View {
	public RectTransform Background;
	public SecretNoteUI SecretNotePrefab;

	private SecretNoteUI _noteUI;

	private InGameView _inGameView;

	public CanvasGroup ContentsGroup;
	
	protected override void OnEnable() {
		base.OnEnable();

		GameScene.EnterControllerState(Peltelix.Core.EControllerState.Menu);
	}

	protected override void OnDisable() {
		base.OnDisable();

		GameScene.ExitControllerState(Peltelix.Core.EControllerState.Menu);

		if (_noteUI != null) {
			Destroy(_noteUI.gameObject);
			_noteUI = null;
		}
	}

	public void Show(InGameView inGameView, PlayerInfo player, Peltelix.Core.StateFlagRef stateFlag, HoleData hole) {
		SecretData data = GameData.Instance.Secrets;
		_inGameView = inGameView;

		// Secret holes are searched first, so a flag found in both lists resolves to the secret
		// note.
		SecretNoteData note = data.SecretHoles.Find(h => h.StateFlag.EqualsFlag(stateFlag));

		if (note == null) {
			note = data.ChallengeHoles.Find(h => h.StateFlag.EqualsFlag(stateFlag));
		}

		if (note == null) {
			Debug.LogError("No secret note data found for hole");
		}

		gameObject.SetActive(true);
		
		// The note is placed under the world-space UI holder rather than this object, so OnDisable
		// destroys it explicitly.
		_noteUI = Instantiate(SecretNotePrefab, GameUI.Instance.WorldSpaceUIHolder);

		_noteUI.Init(note, this, hole);
	}

	public void OnContinue() {
		_inGameView.OnNextHoleLoadType(true, GameUI.ELoadScreenType.LevelName);
	}
}
