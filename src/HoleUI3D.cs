/*
 * Fills a hole's label card from its SceneSelection with the name, best score, par and up to three
 * stars. Unfound secret holes are shown as unknown and without par. It also shows a lock group
 * when the current course says the hole needs earlier holes completed, and shrinks itself in
 * portrait.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HoleUI3D : MonoBehaviour
{
    public Text NameText;
    public Text ScoreText;
    public Text ParText;
    public Image ScoreIcon;
    public Sprite ParIconSource;
    public Sprite CompletedIconSource;
    public RectTransform RectTransform;

    public Sprite IncompleteStarSource, CompleteStarSource;
    public Image[] Stars;

    [NonSerialized] public SceneSelection Selector;
    [NonSerialized] public Vector3 Pos;

    public GameObject LockedGroup;

    public void InitHole(SceneSelection selector)
    {
        this.Selector = selector;
        // Pos stores the selector's world position at the time of init.
        this.Pos = selector.transform.position;

        HoleData hole = selector.Hole;
        if (hole.IsSecret && !hole.SecretFound)
        {
            NameText.text = Localization.Get("LOC_HoleUnknown");
        }
        else
        {
            NameText.text = GameScene.CurrentCourse.GetNameForHole(hole);
        }

        // A best score of 0 counts as not played, so the score text is hidden and no stars are
        // given. With par 4, a best of 3 gives three stars, 4 gives two, 5 or 6 give one, and 7 or
        // more give none.
        int numStars = 0;
        if (hole.BestScore == 0)
        {
            ScoreText.gameObject.SetActive(false);
        }
        else
        {
            ScoreText.text = string.Format(Localization.Get("LOC_HoleBestScore"), hole.BestScore);

            if (hole.BestScore < hole.Par)
            {
                // Scored lower than par;
                numStars = 3;
            } else if (hole.BestScore == hole.Par)
            {
                // Scored par
                numStars = 2;
            } else if (hole.BestScore <= hole.Par + 2)
            {
                // Scored at most par + 2;
                numStars = 1;
            }
        }

        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].sprite = i < numStars ? CompleteStarSource : IncompleteStarSource;
        }

        if (hole.IsSecret && !hole.SecretFound || !hole.Exists)
        {
            ParText.gameObject.SetActive(false);
        }
        else
        {
            ParText.text = string.Format(Localization.Get("LOC_HolePar"), hole.Par);
        }

        RefreshLockedStatus();
    }

    private void Update()
    {
        // Checked every frame, so turning the screen to portrait shrinks the card to 0.45, and
        // landscape restores it to 1.
        float blueScale = Screen.width < Screen.height ? 0.45f : 1f;
        transform.localScale = new Vector3(blueScale, blueScale, blueScale);
    }

    public void RefreshLockedStatus()
    {
        GameScene.Instance.GameData.GetNumStars();
        LockedGroup.gameObject.SetActive(GameScene.CurrentCourse.HoleRequiresPreviousHolesCompleted(Selector.Hole));
    }
}
