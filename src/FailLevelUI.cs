/*
 * Level failure panel: replay resets instantly before animating, while quit returns to the map.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class FailLevelUI : FailChallengeUI
{
    public void OnReplay()
    {
        _inGameView.DoInstantReset();
        Animator.Play("Replay");
    }

    public void OnQuit()
    {
        LoadBackToMap();
    }
}
