using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The platform's achievements. The platform is not rebuilt: unlocked achievements are kept in
/// memory and each unlock is logged once.
/// </summary>
public class StatsAndAchievements
{
	private readonly HashSet<string> _unlocked = new HashSet<string>();

	public void SetAchievement(string apiKey)
	{
		if (string.IsNullOrEmpty(apiKey))
			return;
		if (_unlocked.Add(apiKey))
			Debug.Log("GalaxyManager: achievement unlocked " + apiKey);
	}
}
