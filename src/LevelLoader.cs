/*
 * Marks a secret level as found, records it in a flag and saves as soon as the object starts. It
 * then hands off by one of three routes: showing the secret-found UI and waiting for it to close
 * before raising the hole-won event, loading the level's scene directly with a plain or coloured
 * fade and raising the post-win event, or raising the hole-won event at once. The hole-won event
 * carries the current player's ball, the level and the flag.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Peltelix.Core;
using UnityEngine;

public class LevelLoader : MonoBehaviour
{
    public HoleData Level;
    public StateFlagRef FlagToSet;
    public bool ShowSecretFoundUI = true;
    public bool SimpleLevelLoad;

    public bool OverrideFadeColor;
    public Color FadeColor;

    void Start()
    {
        LoadLevel();
    }

    public void LoadLevel()
    {
        Level.SecretFound = true;
        // The flag is set and the game saved before any UI or scene change.
        FlagToSet.SetBool(true, true);
        GameData.Instance.Save();
        if (ShowSecretFoundUI)
        {
            GameUI.Instance.InGameUI.ShowSecretFoundUI();
            StartCoroutine(WaitForSecretFoundUI());
        }
        else if (SimpleLevelLoad || OverrideFadeColor)
        {
            if (FlagToSet.IsValid)
            {
                FlagToSet.SetBool(true, true);
            }

            if (OverrideFadeColor)
            {
                // Uses the chosen fade colour; the final argument is passed as 0.
                GameUI.Instance.LoadSceneWithColouredFade(Level.Scene, FadeColor, 0);
            }
            else
            {
                GameUI.Instance.LoadSceneWithFade(Level.Scene);
            }

            if(GameScene.OnHolePostWon != null)
            {
                // Raised after the scene load has been requested, with no ball.
                GameScene.OnHolePostWon.Invoke(null);
            }
        }
        else
        {
            if (GameScene.OnHoleWon != null)
            {
                GameScene.OnHoleWon.Invoke(GameScene.CurrentPlayer.Ball, null, Level, FlagToSet, false);
            }
        }
        
        
    }

    IEnumerator WaitForSecretFoundUI()
    {
        
        // Polls each frame until the secret-found UI deactivates itself.
        while (GameUI.Instance.InGameUI.SecretFoundUI.gameObject.activeSelf)
        {
            yield return null;
        }
        
        if (GameScene.OnHoleWon != null)
        {
            GameScene.OnHoleWon.Invoke(GameScene.CurrentPlayer.Ball, null, Level, FlagToSet, false );
        }
    }
}
