/*
 * Queues achievements and shows them one after another from a single coroutine. Each one is bound
 * through the inherited Init, eased from OffScreenYPos to its resting height, held for
 * ShowDuration, and then eased back out. _isShowing stops Show from starting a second coroutine
 * while one runs, and the object deactivates itself once the queue is empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Peltelix.Core;

public class AchievementPopupUI : AchievementItem
{
  private bool _isShowing = false;

  private Queue<Achievement> _achievementsToShow = new Queue<Achievement>();

  public float OffScreenYPos;
  public float SlideOnDuration = 1f;
  public float ShowDuration = 5f;

  private bool _doneInit = false;
  private float _endYPos;

  public void Show(Achievement achievement)
  {
    _achievementsToShow.Enqueue(achievement);

    if (!_isShowing)
    {
      gameObject.SetActive(true);
      StartCoroutine(Animate());
    }
  }

  private IEnumerator Animate()
  {
    _isShowing = true;
    RectTransform rectTrans = (RectTransform)transform;
    if (!_doneInit)
    {
      _doneInit = true;
      // The resting height is read from the layout only once, on the first run, before anything
      // moves the popup; a later read would see wherever the last slide-off left it.
      _endYPos = rectTrans.anchoredPosition.y;
    }
    Vector2 pos = rectTrans.anchoredPosition;

    do
    {
      // Init and position Off Screen
      Achievement currAchievement = _achievementsToShow.Dequeue();
      Init(currAchievement);
      pos.y = OffScreenYPos;
      rectTrans.anchoredPosition = pos;
    
      // Slide On Screen
      GameRealTimer timer = new GameRealTimer(SlideOnDuration);
      while (!timer.Expired)
      {
        yield return null;
        pos.y = iTween.FloatInterp(OffScreenYPos, _endYPos, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
        rectTrans.anchoredPosition = pos;
      }

      // Show/ Wait for duration
      timer = new GameRealTimer(ShowDuration);
      while (!timer.Expired)
      {
        // Make the icon "blip"
        if (timer.Elapsed > 1f)
        {
          CompletedIcon.SetActive(true);
          IncompleteIcon.SetActive(false);
        }

        yield return null;
      }

      // Slide Off Screen
      timer = new GameRealTimer(SlideOnDuration);
      while (!timer.Expired)
      {
        yield return null;
        pos.y = iTween.FloatInterp(_endYPos, OffScreenYPos, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
        rectTrans.anchoredPosition = pos;
      }
    } while (_achievementsToShow.Count > 0);
    
    gameObject.SetActive(false);
    _isShowing = false;
  }
}
