/*
 * Fills one achievement row with its localized title and description, a completed or incomplete
 * icon, and a progress count. Italic is switched both on and off on every call, so a reused row
 * never keeps the style from a previous language.
 */
using UnityEngine;
using TMPro;

public class AchievementItem : MonoBehaviour
{
  public TextMeshProUGUI Title;
  public TextMeshProUGUI Description;
  public TextMeshProUGUI ProgressText;
  public GameObject IncompleteIcon;
  public GameObject CompletedIcon;

  public void Init(Achievement achievement)
  {
    Title.text = Localization.Get(achievement.Title, true);
    // Use italic for a small amount of extra flair:
    if (GameData.Instance.CommonFontLanguages.Contains(Localization.language))
      Title.fontStyle |= FontStyles.Italic;
    else
      Title.fontStyle &= ~FontStyles.Italic;
    Description.text = Localization.Get(achievement.Description, true);
    CompletedIcon.SetActive(achievement.Completed);
    IncompleteIcon.SetActive(!achievement.Completed);
    // Achievements with a maximum progress of 1 show no count, and neither do completed ones; in
    // those cases the label object is hidden.
    if (!achievement.Completed && achievement.GetMaxPossibleProgress() > 1)
      ProgressText.text = string.Format(Localization.Get("LOC_Misc_AchievementProgress", true),
                                        achievement.GetProgress(), achievement.GetMaxPossibleProgress());
    else
      ProgressText.gameObject.SetActive(false);
  }
}
