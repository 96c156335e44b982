using UnityEngine;

/// <summary>
/// Connection to the GOG Galaxy platform, one kept across scenes. The platform is not rebuilt: its
/// StatsAndAchievements keeps what it is told in memory.
/// </summary>
public class GalaxyManager : MonoBehaviour
{
	public static GalaxyManager Instance { get; private set; }

	public StatsAndAchievements StatsAndAchievements { get; private set; }

	void Awake()
	{
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}
		Instance = this;
		StatsAndAchievements = new StatsAndAchievements();
		DontDestroyOnLoad(gameObject);
		Debug.Log("GalaxyManager: signed in (offline)");
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
