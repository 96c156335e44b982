/*
 * Fills one scorecard row for a player: per-hole scores with a total score, or par values with a
 * total par via ShowPars. UpdateForPlayer moves the subscription to the given player's
 * OnScoresUpdated, so the row redraws on each score change, and OnDisable drops it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ParBoard : MonoBehaviour
{
    public Text[] ScoreItems;
    public GameObject PlayerNameBackground;
    public Text PlayerNameText;
    public Text TotalScoreText;

    private PlayerInfo _player;
    
    /// <summary>
    /// The previous player's handler is removed first, so only one player drives this row at a
    /// time.
    /// </summary>
    public void UpdateForPlayer(PlayerInfo Player)
    {
        if (_player != null)
        {
            _player.OnScoresUpdated -= OnScoresUpdated;
        }
        _player = Player;

        _player.OnScoresUpdated += OnScoresUpdated;
        UpdateForPlayerCourse(Player, GameScene.CurrentCourse, GameScene.CurrentHole);
    }

    private void OnDisable()
    {
        if (_player!= null)
        {
            _player.OnScoresUpdated -= OnScoresUpdated;
        }
    }

    void OnScoresUpdated()
    {
        UpdateForPlayerCourse(_player, GameScene.CurrentCourse, GameScene.CurrentHole);
    }

    public void HighlightPlayer(bool highlight)
    {
        if (PlayerNameBackground != null)
        {
            PlayerNameBackground.gameObject.SetActive(highlight);
            PlayerNameText.color = highlight ? Color.black : Color.white;
            PlayerNameText.GetComponent<Shadow>().enabled = !highlight;
        }
    }

    public void ShowPars(PlayerInfo Player, CourseData course)
    {
        int totalPar = 0;
        // A MultiplayerStartHoleIndex of -1 marks a normal course: every slot takes its par from
        // course.Holes. Otherwise pars come from the player's hole info, and only for holes
        // already played.
        bool isNormalCourse = (GameScene.MultiplayerStartHoleIndex == -1);
        for (int i = 0; i < ScoreItems.Length; ++i)
        {
            if (i < Player.NumHolesPlayed || isNormalCourse)
            {
                HoleData holeData = isNormalCourse ? course.Holes[i] : Player.GetHoleInfo(i);
                totalPar += holeData.Par;
                ScoreItems[i].text = string.Format("{0}", holeData.Par);
            }
        }
        if (TotalScoreText != null)
        {
            TotalScoreText.text = string.Format("{0}", totalPar);
        }
    }

    /// <summary>
    /// Only played holes are written and summed. Example: with NumHolesPlayed 2 and scores 3 and 5,
    /// the slots read "3" and "5", the rest are blank, and the total is "8".
    /// </summary>
    public void UpdateForPlayerCourse(PlayerInfo Player, CourseData Course, HoleData CurrentHole)
    {
        int totalPar = 0;
        int totalScore = 0;
        for (int i = 0; i < ScoreItems.Length; ++i)
        {
            HoleData holeData = Player.GetHoleInfo(i);
            int playerScore = Player.ChampionshipScores[i];
            if (i < Player.NumHolesPlayed)
            {
                totalPar += holeData.Par;
                totalScore += playerScore;

                ScoreItems[i].text = string.Format("{0}", playerScore);
            }
        }
        if (TotalScoreText != null)
        {
            TotalScoreText.text = string.Format("{0}", totalScore);
        }

        // Slots for holes not yet played are cleared, so values from an earlier player or course
        // do not linger.
        for (int i = Player.NumHolesPlayed; i < ScoreItems.Length; ++i)
        {
            ScoreItems[i].text = "";
        }

        if (PlayerNameText != null)
        {
            PlayerNameText.text = Player.PlayerName;
        }
    }

    public void SetColorHighlight(Color color)
    {
        if (TotalScoreText != null)
        {
            TotalScoreText.color = color;
        }

        for (int i = 0; i < ScoreItems.Length; ++i)
        {
            ScoreItems[i].color = color;
        }
    }
}
