namespace Peltelix.Core
{
	/// <summary>
	/// What the player's input is currently driving. Flags, so several can be active at once; the
	/// active set decides which Rewired map categories are enabled (see ActionMapUtil).
	/// </summary>
	[System.Flags]
	public enum EControllerState
	{
		None = 0,
		Game = 1,
		Menu = 2,
		DebugWindow = 4,
		Overworld = 8,
		Tutorial = 16
	}
}
