namespace Peltelix.Core
{
	/// <summary>
	/// A group of state flags. HoleData names it in a using alias but reads nothing from it.
	/// </summary>
	public class StateFlagSet
	{
	}
}
