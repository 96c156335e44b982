/*
 * Edits one split-screen player's look sensitivity, look inversion and field of view, writing each
 * change straight into that player's PlayerInfo. Awake wires the button events and builds the FOV
 * options, and Init must run before any change so that _player is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class SplitScreenOptionsUI : View
{
	public SliderButton SensitivityButton;
	public CycleButton InvertLookButton;
	public CycleButton FOVButton;
	
	private PlayerInfo _player;
	private List<int> _fovs = new List<int>();

	private const int minFOV = 30;
	private const int maxFOV = 150;
	private const int fovInterval = 5;
	
	private void Awake()
	{
		SensitivityButton.OnCycleLeft += DecreaseSensitivity;
		SensitivityButton.OnCycleRight += IncreaseSensitivity;
		SensitivityButton.OnValueChanged += UpdateSensitivity;

		InvertLookButton.OnCycleLeft += ToggleInvertLook;
		InvertLookButton.OnCycleRight += ToggleInvertLook;

		FOVButton.Options = new List<string>();
		// The upper bound is exclusive, so the options run 30, 35 up to 145, which is 24 entries,
		// with index i holding 30 + 5i.
		for (int i = minFOV; i < maxFOV; i += fovInterval)
		{
			_fovs.Add(i);
			FOVButton.Options.Add(i.ToString());
		}
		
		FOVButton.OnOptionChanged += OnFOVChanged;
	}

	public void Init(PlayerInfo player)
	{
		_player = player;
		
		SensitivityButton.Init(0, 200, _player.ControllerLookSensitivityX);
		InvertLookButton.IsOn = _player.InvertControllerLookX;
		
		// Maps the stored FOV to an option index: if LimitNumberToIntervals with step 5 returns
		// 90, the index is (90 - 30) / 5 = 12.
		var optionIdx = (MathHelper.LimitNumberToIntervals(_player.DefaultFov, fovInterval) - minFOV) / fovInterval;
		FOVButton.SelectedIndex = optionIdx;
	}

	public void ToggleInvertLook()
	{
		_player.InvertControllerLookX = !_player.InvertControllerLookX;
	}
	
	private void DecreaseSensitivity()
	{
		ChangeSensitivity(-5);
	}

	public void IncreaseSensitivity()
	{
		ChangeSensitivity(5);
	}

	private void ChangeSensitivity(int dir)
	{
		int temp = _player.ControllerLookSensitivityX;
		temp += dir;
		// Button steps stay within 5 to 200, while the slider itself is initialised with a range
		// of 0 to 200.
		temp = Mathf.Clamp(temp, 5, 200);
		_player.ControllerLookSensitivityX = temp;
	}
	
	private void UpdateSensitivity()
	{
		_player.ControllerLookSensitivityX = (int)SensitivityButton.Value;
	}

	public void OnBack()
	{
		gameObject.SetActive(false);
	}

	private void OnFOVChanged()
	{
		_player.DefaultFov = _fovs[FOVButton.SelectedIndex];

		if (_player.Index == 0)
		{
			// Also set the global default for the game
			// e.g. in the Options menu
			GameData.DefaultFov = _player.DefaultFov;
		}

		// Update state
		_player.OnFOVChanged?.Invoke();
	}
}
