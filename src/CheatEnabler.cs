/*
 * Tracks an ordered list of trigger volumes the ball must enter. CheatTrigger reports each entry
 * here, and a match with the next expected trigger advances a shared index and toggles that
 * trigger's object lists. Finishing the list either offers the UI toggle mode through a popup or
 * plays a sound, flashes and reveals a secret object.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class CheatEnabler : MonoBehaviour
{
	public enum ECheatType
	{
		UIMode,
		RevealSecret
	}

	public ECheatType CheatType;

	public List<CheatTrigger> Sequence = new List<CheatTrigger>();

	private int _currentSequenceIdx;

	[SoundGroup]
	public string ActivateSound;

	public GameObject SecretToActivate;

	public void OnTriggerEntered(CheatTrigger Trigger)
	{
		if (GolfBall.IsSimulating)
		{
			return;
		}
		// A wrong trigger leaves the index where it is instead of restarting, so with A,B,C the
		// entries A,C,B,C still complete; the index never resets, so entries after completion are
		// ignored.
		if (_currentSequenceIdx < Sequence.Count && Sequence[_currentSequenceIdx] == Trigger)
		{
			_currentSequenceIdx++;
			if (_currentSequenceIdx == Sequence.Count)
			{
				if (CheatType == ECheatType.UIMode)
				{
					GameUI.Instance.ShowPopupUI(Localization.Get("LOC_Prompt_ToggleUI"), "LOC_ButtonActivate", "LOC_ButtonCancel", OnCheatModeActivated);
				}
				else if (CheatType == ECheatType.RevealSecret)
				{
					MasterAudio.PlaySoundAndForget(ActivateSound);
					GameUI.Instance.DoSecretFlash();
					if (SecretToActivate != null)
					{
						SecretToActivate.SetActive(true);
					}
				}
			}
			else if (_currentSequenceIdx < Sequence.Count && CheatType == ECheatType.RevealSecret)
			{
				MasterAudio.PlaySoundAndForget(ActivateSound);
				GameUI.Instance.DoSecretFlash();
			}
			for (int i = 0; i < Trigger.ObjectsToActivateUponCompletion.Count; i++)
			{
				Trigger.ObjectsToActivateUponCompletion[i].SetActive(value: true);
			}
			for (int j = 0; j < Trigger.ObjectsToDeactivateUponCompletion.Count; j++)
			{
				Trigger.ObjectsToDeactivateUponCompletion[j].SetActive(value: false);
			}
		}
	}

	private void OnCheatModeActivated()
	{
		GameData.ToggleUIModeActivated = true;
	}
}
