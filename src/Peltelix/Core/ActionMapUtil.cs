namespace Peltelix.Core
{
	/// <summary>
	/// Names of the Rewired map categories, as passed to SetMapsEnabled.
	/// </summary>
	public static class ActionMapUtil
	{
		/// <summary>
		/// Gameplay actions: aiming, shooting, the camera.
		/// </summary>
		public const string Default = "Default";

		/// <summary>
		/// Menu navigation.
		/// </summary>
		public const string UI = "UI";

		/// <summary>
		/// Moving around the overworld map.
		/// </summary>
		public const string Overworld = "Overworld";
	}
}
