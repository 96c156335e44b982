using Peltelix.Core;

/// <summary>
/// An object that runs a timed challenge (a star, a collectible, a timed hole) which a switch
/// such as LavaSwitch starts and watches.
/// </summary>
public interface IChallengeObject
{
	bool HasCompletedChallenge();

	/// <summary>
	/// Starts the challenge; flag is set when it is won within duration seconds.
	/// </summary>
	void StartChallenge(StateFlagRef flag, int duration);

	/// <summary>
	/// The hole the challenge leads to, grown into view after growDelay seconds.
	/// </summary>
	void SetTargetHole(GolfHole hole, float growDelay = 0);
}
