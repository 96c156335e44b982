using UnityEngine;

/// <summary>
/// The game's achievements. Init registers each one with the events that advance it.
/// </summary>
[CreateAssetMenu(menuName = "Achievements Config")]
public class AchievementsConfig : ScriptableObject
{
	public Achievement[] Achievements = new Achievement[0];

	/// <summary>
	/// Called once at boot, after the save is loaded, so each achievement starts from its saved
	/// completion flag.
	/// </summary>
	public void Init()
	{
		for (int i = 0; i < Achievements.Length; i++)
		{
			if (Achievements[i] != null)
			{
				Achievements[i].Register();
			}
		}
	}

	/// <summary>
	/// Marks every achievement incomplete and clears its flag, then saves. With resetPlatform the
	/// platform's own achievements are to be cleared too (debug only; the platform service is not
	/// rebuilt here, so that is only logged).
	/// </summary>
	public void ResetAchievements(bool resetPlatform)
	{
		for (int i = 0; i < Achievements.Length; i++)
		{
			if (Achievements[i] != null)
			{
				Achievements[i].Reset();
			}
		}
		if (GameData.Instance != null)
		{
			GameData.Instance.Save();
		}
		if (resetPlatform)
		{
			Debug.Log("AchievementsConfig: reset all platform achievements");
		}
	}
}
