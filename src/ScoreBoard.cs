/*
 * Shows one player's rank, shots on the current hole, rank points, kill points, total score and
 * name, and redraws whenever that player raises OnScoresUpdated. UpdateForPlayer moves the
 * subscription from the previous player to the new one, so only one player drives the board, and
 * it draws at once. OnDisable drops the subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreBoard : MonoBehaviour {
	public GameObject PlayerNameBackground;
	public Text RankText;
	public Text PlayerNameText;
	public Text NumShots;
	public Text PointsAdded;
	public Text KillPoints;
	public Text TotalScoreText;

	[System.NonSerialized]
	public bool ShowTotalScores;

	private PlayerInfo _player;

	public void UpdateForPlayer(PlayerInfo Player) {
		if (_player != null) {
			_player.OnScoresUpdated -= OnScoresUpdated;
		}

		_player = Player;
		_player.OnScoresUpdated += OnScoresUpdated;

		UpdateForPlayerCourse(Player, GameScene.CurrentCourse, GameScene.CurrentHole);
	}

	void OnDisable() {
		if (_player != null) {
			_player.OnScoresUpdated -= OnScoresUpdated;
		}
	}

	void OnScoresUpdated() {
		UpdateForPlayerCourse(_player, GameScene.CurrentCourse, GameScene.CurrentHole);
	}

	public void HighlightPlayer(bool highlight) {
		if (PlayerNameBackground != null) {
			PlayerNameBackground.gameObject.SetActive(highlight);
			// A highlighted name turns black over the shown background with its Shadow off. An
			// unhighlighted name is white with the shadow on.
			PlayerNameText.color = highlight ? Color.black : Color.white;
			PlayerNameText.GetComponent<Shadow>().enabled = !highlight;
		}
	}

	public void UpdateForPlayerCourse(PlayerInfo Player, CourseData Course, HoleData CurrentHole) {
		int rank = Player.GetRankForScore();
		// Ranks of 100 or more show "-", e.g. rank 3 shows "3" and rank 120 shows "-".
		RankText.text = rank < 100 ? rank.ToString() : "-";
		NumShots.text = Player.NumShotsThisHole.ToString();
		// Rank 1 earns the first entry; ranks past the end of PointsPerRank earn nothing, e.g.
		// with four entries rank 5 and above show "+0".
		int pointsAdded = rank <= GameData.Instance.PointsPerRank.Length ? GameData.Instance.PointsPerRank[rank - 1] : 0;
		PointsAdded.text = string.Format("+{0}", pointsAdded);
		// With no kills this reads "0" with no plus sign, while three kills read "+3".
		KillPoints.text = Player.Ball.NumKills > 0 ? string.Format("+{0}", Player.Ball.NumKills) : "0";
		TotalScoreText.text = Player.TotalScore.ToString();

		if (PlayerNameText != null) {
			PlayerNameText.text = Player.PlayerName;
		}
	}

	public void SetColorHighlight(Color color) {
		if (TotalScoreText != null) {
			TotalScoreText.color = color;
		}
	}
}
