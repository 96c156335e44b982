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

    int itemIndex = 0;
    for (int i=0; i<allAchievements.Length; ++i)
    {
      Achievement achievement = allAchievements[i];
      if (achievement != null)
      {
        // Items are created only on the first enable. A null entry leaves no item, so items
        // are indexed by their own counter rather than by i.
        if (firstTime)
          _achievements.Add(Object.Instantiate(ItemPrefab, ItemHolder));
        _achievements[itemIndex++].Init(achievement);
      }
    } // end i
  }

  public void OnBack()
  {
    gameObject.SetActive(false);
  }
}
