using System.Collections.Generic;
using Rewired;
using UnityEngine;

/// <summary>
/// Menu input read from the Rewired UI actions (UISubmit, UICancel, UIHorizontal) of the system
/// player and of every player, so any connected device can confirm, go back or scroll. Also tracks
/// whether the last device used was a gamepad. Refreshed once a frame by Update, or lazily on the
/// first query of a frame.
/// </summary>
public static class InputHelper
{
	private const string ConfirmAction = "UISubmit";
	private const string BackAction = "UICancel";
	private const string HorizAction = "UIHorizontal";

	private static int _frame = -1;
	private static bool _confirm;
	private static bool _back;
	private static float _horiz;

	/// <summary>
	/// True when the last active controller is a joystick (or a custom controller, which the game
	/// treats as one); a keyboard or mouse clears it.
	/// </summary>
	public static bool IsUsingGamepad { get; private set; }

	public static void Update()
	{
		_frame = -1;
		Refresh();
	}

	public static bool PressedConfirmButton()
	{
		Refresh();
		return _confirm;
	}

	public static bool PressedBackButton()
	{
		Refresh();
		return _back;
	}

	/// <summary>
	/// The strongest UIHorizontal value among the players, -1 (left) to 1 (right).
	/// </summary>
	public static float GetHorizAxis()
	{
		Refresh();
		return _horiz;
	}

	private static void Refresh()
	{
		if (_frame == Time.frameCount)
			return;
		_frame = Time.frameCount;
		_confirm = _back = false;
		_horiz = 0f;
		if (!ReInput.isReady)
			return;

		IList<Player> players = ReInput.players.AllPlayers;
		for (int i = 0; i < players.Count; i++)
		{
			Player player = players[i];
			if (player == null)
				continue;
			_confirm |= player.GetButtonDown(ConfirmAction);
			_back |= player.GetButtonDown(BackAction);
			float h = player.GetAxis(HorizAction);
			if (Mathf.Abs(h) > Mathf.Abs(_horiz))
				_horiz = h;
		}

		Controller last = ReInput.players.GetSystemPlayer().controllers.GetLastActiveController();
		if (last == null && ReInput.players.Players.Count > 0)
			last = ReInput.players.GetPlayer(0).controllers.GetLastActiveController();
		if (last != null)
			IsUsingGamepad = last.type == ControllerType.Joystick || last.type == ControllerType.Custom;
	}
}
