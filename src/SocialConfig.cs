using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Leaderboards of the platform's social service. The service is not rebuilt: scores and times are
/// kept in memory per leaderboard (the best, lowest, of each) and every request is logged.
/// </summary>
public static class SocialConfig
{
	private static readonly Dictionary<string, int> _best = new Dictionary<string, int>();

	/// <summary>
	/// The best value reported to a leaderboard, or -1 when none was.
	/// </summary>
	private static int GetBest(string leaderboardId)
	{
		int best;
		return leaderboardId != null && _best.TryGetValue(leaderboardId, out best) ? best : -1;
	}

	public static void ShowLeaderboardByName(string leaderboardId)
	{
		Debug.Log("SocialConfig: show leaderboard " + leaderboardId + " (best " + GetBest(leaderboardId) + ")");
	}

	public static void ReportScore(CourseData course, int score)
	{
		Report(course != null ? course.ScoresLeaderboardID : null, score, "score");
	}

	public static void ReportTime(CourseData course, int time)
	{
		Report(course != null ? course.TimesLeaderboardID : null, time, "time");
	}

	private static void Report(string leaderboardId, int value, string kind)
	{
		if (string.IsNullOrEmpty(leaderboardId))
		{
			Debug.Log("SocialConfig: " + kind + " " + value + " not reported, the course has no leaderboard");
			return;
		}
		int best;
		if (!_best.TryGetValue(leaderboardId, out best) || value < best)
			_best[leaderboardId] = value;
		Debug.Log("SocialConfig: report " + kind + " " + value + " to " + leaderboardId);
	}
}
