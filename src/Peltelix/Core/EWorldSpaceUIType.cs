namespace Peltelix.Core
{
	/// <summary>
	/// Reasons for the world-space UI to be shown. Flags, so the UI stays up while any reason
	/// remains.
	/// </summary>
	[System.Flags]
	public enum EWorldSpaceUIType
	{
		None = 0,
		Tutorial = 1,
		SecretNote = 2
	}
}
