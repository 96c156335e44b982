/*
 * Shows a world-projected text decal that fades in, stays, then fades or dissolves out while
 * drifting along its right axis, and finally sets its state flag and destroys itself. Awake
 * removes it when the flag is already set, so it plays once per flag. The text comes from the Text
 * field, or else from the current hole's name or the course name with the hole number. The
 * overworld player entering its trigger cuts the visible phase short and completes any tutorial it
 * opened.
 */
using System.Collections;
using Coffee.UIExtensions;
using LlockhamIndustries.Decals;
using Peltelix.Core;
using TMPro;
using UnityEngine;

/// <summary>
/// Awake and Start also run in the editor; their isPlaying checks stop edit mode from destroying
/// the object or starting the fade.
/// </summary>
[ExecuteInEditMode]
public class ProjectedText : MonoBehaviour
{
    public StateFlagRef StateFlag;
    public TextMesh MainText;
    public TextMesh MainShadowText;
    public TextMesh SubText;
    public TextMesh SubShadowText;
    public TextMeshPro NewText;
    public UIDissolve DissolveEffect;
    public float ShowDelay;
    public float FadeUpDuration = 1.0f;
    public float VisibleDuration = 1.0f;
    public float FadeOutDuration = 1.0f;
    public float MoveSpeed;
    public Camera Camera;
    public ProjectionRenderer Projector;
    
    [Multiline]
    public string Text;

    public TutorialData Tutorial;
    
    Color _baseColor;
    /// <summary>
    /// Stays null until fade-up ends. If the player enters during fade-up, this timer is already
    /// set by then, so the tutorial is skipped.
    /// </summary>
    GameTimer _visibleTimer;
    [System.NonSerialized]
    bool _shownTutorial = false;

    void Awake()
    {
        if (StateFlag.IsSet && Application.isPlaying)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (Application.isPlaying)
        {
            if (!string.IsNullOrEmpty(Text))
            {
                if (NewText != null)
                {
                    NewText.text = Text;
                }
                else
                {
                    MainText.text = MainShadowText.text = Text;
                }
            }
            else
            {
                HoleData holeData = GameScene.CurrentHole;
                if (holeData != null)
                {
                    if (!string.IsNullOrEmpty(holeData.Name))
                    {
                        MainText.text = MainShadowText.text = Localization.Get(holeData.Name);
                        SubText.gameObject.SetActive(false);
                    }
                    else
                    {
                        MainText.text = MainShadowText.text = Localization.Get(GameScene.CurrentCourse.Name);
                        // The hole number is the hole's index in the course plus one, so index 0
                        // shows as 1.
                        SubText.text = SubShadowText.text = string.Format(Localization.Get("LOC_Game_HoleNumber"), GameScene.CurrentCourse.GetIndex(holeData) + 1);
                    }
                }
            }    
        
            StartCoroutine(UpdateText());
        }
    }

    IEnumerator UpdateText()
    {
        _baseColor = Color.white;
        // The projector's first color slot supplies the base color; SetAlpha changes only its
        // alpha.
        Projector.GetColor(0, ref _baseColor);

        SetAlpha(0.0f);
        if (DissolveEffect != null)
        {
            DissolveEffect.effectFactor = 0;
            DissolveEffect.duration = FadeOutDuration;
        }

        yield return null; //wait one frame to ensure color is white for this text
        yield return null;
        
        // The fade does not start until the screen fade-up has finished.
        while(GameUI.WaitingForFadeUp)
        {
            yield return null;
        }
        
        // The camera stays off while the text is shown and is only switched on for the dissolve.
        Camera.gameObject.SetActive(false);
        
        if (ShowDelay != 0)
        {
            GameTimer delayTimer = new GameTimer(ShowDelay);
            while (!delayTimer.Expired)
            {
                yield return null;
            }
        }

        GameTimer fadeUpTimer = new GameTimer(FadeUpDuration);
        GameTimer fadeDownTimer = null;
        GameTimer fadeDownWaitTimer = null;
        // Moves from fade-up, through a visible hold, to either a dissolve or a plain alpha fade.
        // With a dissolve, the alpha fade starts after a wait of min(FadeOutDuration × 0.25,
        // 0.25): 2 s gives 0.25 s and 0.4 s gives 0.1 s. The loop ends once the fade-down timer
        // expires.
        while (true)
        {
            yield return null;
            if (!fadeUpTimer.Expired)
            {
                SetAlpha(fadeUpTimer.ElapsedFraction);
            }
            else 
            {
                if (_visibleTimer == null)
                {
                    _visibleTimer = new GameTimer(VisibleDuration);
                    SetAlpha(1.0f);
                    ShowTutorial();
                }
                else if (!_visibleTimer.Expired)
                {
                    SetAlpha(1.0f);
                }
                else if (fadeDownTimer == null && fadeDownWaitTimer == null)
                {
                    if (DissolveEffect != null)
                    {
                        Camera.gameObject.SetActive(true);
                        DissolveEffect.Play();
                        fadeDownWaitTimer = new GameTimer(Mathf.Min(FadeOutDuration * 0.25f, 0.25f));
                    }
                    else
                    {
                        fadeDownTimer = new GameTimer(FadeOutDuration);
                    }
                }
                else if (DissolveEffect == null)
                {
                    SetAlpha(1 - fadeDownTimer.ElapsedFraction);
                }
                else if (fadeDownWaitTimer != null)
                {
                    if (fadeDownWaitTimer.Expired)
                    {
                        fadeDownTimer = new GameTimer(FadeOutDuration);
                        fadeDownWaitTimer = null;
                    }
                }
                else
                {
                    SetAlpha(1 - fadeDownTimer.ElapsedFraction);
                }

                if (fadeDownTimer != null && fadeDownTimer.Expired)
                {
                    break;
                }
            }

            // The drift applies every frame of the loop, fade-up included, and is scaled by game
            // time.
            transform.position += transform.right * MoveSpeed * TimeHelper.GameTime.DeltaTime;
        }    

        // Setting the flag makes Awake destroy this object the next time it loads.
        if (StateFlag.IsValid)
        {
            StateFlag.SetBool(true);
        }
        
        Destroy(gameObject);
    }

    private void SetAlpha(float alpha)
    {
        Color c = _baseColor;
        c.a = alpha;
        Projector.SetColor(0, c);
        Projector.UpdateProjection();
    }

    void OnTriggerEnter(Collider other)
    {
        OverworldPlayer player = other.GetComponent<OverworldPlayer>();
        if (player != null)
        {
            // A near-zero timer ends the visible phase on the next check, and any tutorial this
            // text opened is completed.
            _visibleTimer = new GameTimer(0.001f);
            if (_shownTutorial == true)
            {
                _shownTutorial = false;
                GameUI.Instance.TutorialUI.CompleteTutorial(null);
            }
        }
    }

    void ShowTutorial()
    {
        // The flag stops the same tutorial from opening twice; OnTriggerEnter resets it once the
        // tutorial is completed.
        if (Tutorial != null && !_shownTutorial)
        {
            _shownTutorial = true;
            GameUI.Instance.TutorialUI.ShowTutorial(Tutorial);
        }
    }
}
