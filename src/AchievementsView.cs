using System.Collections.Generic;
using UnityEngine;

public class AchievementsView : View
{
  public UnityEngine.Transform   ItemHolder;
  public AchievementItem         ItemPrefab;

  private List<AchievementItem> _achievements;

  protected override void OnEnable()
  {
    base.OnEnable();

    // Opening this view switches input to menu mode and pauses the game; OnBack only deactivates,
    // so resuming happens elsewhere.
    GameScene.EnterControllerState(Peltelix.Core.EControllerState.Menu);
    GameUI.IsPaused = true;

    Achievement[] allAchievements = GameData.Instance.Achievements.Achievements;
    bool firstTime = _achievements == null;
    if (firstTime)
      _achievements = new List<AchievementItem>();

    for (int i=0; i<allAchievements.Length; ++i)
    {
      Achievement achievement = allAchievements[i];
      if (achievement != null)
      {
        // Items are created only on the first enable. Index i is shared with the achievement
        // array, so a null entry leaves no item and shifts later indices.
        if (firstTime)
          _achievements.Add(Object.Instantiate(ItemPrefab, ItemHolder));
        _achievements[i].Init(achievement);
      }
    } // end i
  }

  public void OnBack()
  {
    gameObject.SetActive(false);
  }
}
