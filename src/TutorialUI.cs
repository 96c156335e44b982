/*
 * Shows a single tutorial card configured from TutorialData and steps through chained cards.
 * ShowTutorial applies text, colours, size limits, padding, position and button state, and parents
 * flip-style cards under the world-space UI holder; Update then repositions the card every frame.
 * ContinuePressed sets the card's completion flag and then either shows NextTutorial, directly or
 * through the UpdateFlip animation, or finishes the chain. CompleteTutorial fades the card out
 * through FadeOut before deactivating it. Cards with ShowButton set are locked: they take input,
 * enter the Tutorial controller state and drive the static flags other code reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using TMPro;
using Peltelix.Core;
using Rewired;

public class TutorialUI : MonoBehaviour
{
    public System.Action OnContinuePressed;
    public System.Action OnFinishCompletely;

    public GameText Text;

    private TutorialData _data;

    public CanvasGroup Canvas;
    public CanvasGroup HideUICanvas;
    public Image Guide;
    public Animator GuideAnimator;
    public RectTransform Box;
    public Image BG;
    public int BottomPaddingWithButton = 80;
    public int BottomPaddingWithoutButton = 40;
    private bool _hasBoxPos;
    private Vector3 _boxPos;
    private float _storedYPosScale;

    private bool _isFadingOut;
    private bool _isWaitingToShow;

    public TextButton ContinueButton;
    public LayoutElement CardLayout;
    public ContentSizeFitterWithMax CardSizeFitter;
    public LayoutGroup TextLayout;
    public Image Border;
    public Sprite NormalBorder;
    public Sprite SpecialBorder;

    public float FlipButtonDelay = 0.5f;

    private bool _wasInMenu;
    /// <summary>
    /// Frame on which a locked tutorial last ended; the initial -1 keeps InLockedTutorial false
    /// before any tutorial has run.
    /// </summary>
    private static int _lastFrameInLockedTutorial = -1;
    private static bool _inLockedTutorial;

    public static bool IsTutorialActive { get; private set; }
    public static bool IsPlayerLockedTutorialActive { get; private set; }

    public static bool InLockedTutorial
    {
        get
        {
            // Stays true for the rest of the frame in which a locked tutorial ended, because
            // frameCount is then not greater than _lastFrameInLockedTutorial, so code running
            // later in that frame still sees the lock.
            return _inLockedTutorial || !(Time.frameCount > _lastFrameInLockedTutorial);
        }
    }

    /// <summary>
    /// Set by UpdateFlip while the flip animation runs; ShowTutorial reads it so it doesn't stop
    /// that coroutine or detach from the world-space holder mid-flip.
    /// </summary>
    private bool _doingFlip;
    private Transform _oldParent;
    /// <summary>
    /// Set in OnDisable so the next ShowTutorial detaches from the world-space holder first.
    /// </summary>
    private bool _inactive;

    private Color _cachedBorderColor;
    private Color _cachedTextColor;
    private Color _cachedBGColor;
    private Color _cachedButtonColor;

    private bool _pressedOnce;

    void Awake()
    {
        // The original parent and colours are captured once. DisableWorldSpaceUI restores the
        // parent, and cards without OverrideColours fall back to these colours after a card that
        // overrode them.
        _oldParent = transform.parent;
        _cachedBorderColor = Border.color;
        _cachedTextColor = Text.TMPText.color;
        _cachedBGColor = BG.color;
        _cachedButtonColor = ContinueButton.GetComponent<Image>().color;
    }

    void OnDisable()
    {
        GameScene.OnBasePlayerControllerChanged -= OnControllerChanged;

        // Disabling the object, whether from HideTutorial, FadeOut or elsewhere, clears the locked
        // and active flags and leaves the Tutorial controller state.
        _inLockedTutorial = false;
        _doingFlip = false;
        _inactive = true;
        IsPlayerLockedTutorialActive = false;
        Localization.onLocalize -= OnLanguageChanged;
        IsTutorialActive = false;
        GameScene.ExitControllerState(EControllerState.Tutorial);
    }

    void DisableWorldSpaceUI()
    {
        // Acts only while the card is parented under the world-space holder; on return it gets
        // unit scale and a zero anchored position and size delta.
        if (transform.parent == GameUI.Instance.WorldSpaceUIHolder)
        {
            transform.parent = _oldParent;
            transform.localScale = Vector3.one;
            RectTransform rtr = transform as RectTransform;
            rtr.anchoredPosition = rtr.sizeDelta = Vector2.zero;
            GameUI.Instance.DisableWorldSpaceUI(EWorldSpaceUIType.Tutorial);
        }
    }

    public void ShowTutorial(TutorialData data)
    {
        _pressedOnce = false;
        // ShowButton decides whether the card is locked: a locked card shows a continue button,
        // blocks raycasts and enters the Tutorial controller state.
        bool isLockedTutorial = data.ShowButton;
        
        // Parsed as (!ShowButton && !_doingFlip) || _inactive. Unlocked cards shown outside a
        // flip, and any card shown after the object was disabled, leave the world-space holder.
        if (!data.ShowButton && !_doingFlip || _inactive)
        {
            DisableWorldSpaceUI();
        }

        _inactive = false;

        bool wasAlreadyActive = gameObject.activeSelf;

        // ShowTutorial is called from inside UpdateFlip, so stopping coroutines at that point
        // would end the flip halfway.
        if (!_doingFlip)
        {
            StopAllCoroutines();
        }
        
        gameObject.SetActive(true);

        // Removing before adding keeps exactly one subscription, however many times cards are
        // shown.
        GameScene.OnBasePlayerControllerChanged -= OnControllerChanged;
        GameScene.OnBasePlayerControllerChanged += OnControllerChanged;

        GameUI.PlayShortPageTurnSound(isLockedTutorial ? 1f : 0.3f, isLockedTutorial ? 1f : 1.5f);
        
        // When a locked card is replaced, the frame is recorded so InLockedTutorial stays true
        // this frame even if the new card is unlocked.
        if (_inLockedTutorial)
        {
            _lastFrameInLockedTutorial = Time.frameCount;
        }

        _inLockedTutorial = isLockedTutorial;

        _data = data;

        // Any ButtonBehaviour value not listed leaves the previous button label in place.
        switch (_data.ButtonBehaviour)
        {
            case TutorialData.EButtonBehaviour.Default:
                ContinueButton.Text.text = Localization.Get("LOC_ButtonContinue");
                break;
            case TutorialData.EButtonBehaviour.Flip:
                ContinueButton.Text.text = Localization.Get("LOC_ButtonFlip");
                break;
            case TutorialData.EButtonBehaviour.Open:
                ContinueButton.Text.text = Localization.Get("LOC_ButtonOpen");
                break;
        }

        float buttonDelay = 0f;

        // Flip cards with a successor move under the world-space holder. Their button waits
        // ButtonDelay, or FlipButtonDelay when ButtonDelay is not positive; for example, 0 gives
        // 0.5 s with the default field value.
        if (_data.ButtonBehaviour == TutorialData.EButtonBehaviour.Flip && data.NextTutorial != null)
        {
            GameUI.Instance.EnableWorldSpaceUI(EWorldSpaceUIType.Tutorial);
            transform.parent = GameUI.Instance.WorldSpaceUIHolder;
            transform.localScale = Vector3.one;
            RectTransform rtr = transform as RectTransform;
            rtr.anchoredPosition = rtr.sizeDelta = Vector2.zero;

            buttonDelay = (data.ButtonDelay > 0f) ? data.ButtonDelay : FlipButtonDelay;
        }

        // The button appears at once only for locked cards with no delay. With a delay, the
        // ShowButton coroutine turns it on later, and unlocked cards never show it.
        ContinueButton.gameObject.SetActive(isLockedTutorial && buttonDelay == 0f);

        if (buttonDelay > 0f && isLockedTutorial)
        {
            StartCoroutine(ShowButton(buttonDelay));
        }

        // Bottom padding leaves room for the button: by default 80 with it and 40 without.
        RectOffset newPadding = TextLayout.padding;
        newPadding.bottom = isLockedTutorial ? BottomPaddingWithButton : BottomPaddingWithoutButton;
        TextLayout.padding = newPadding;

        Border.sprite = (data.IsSpecial) ? SpecialBorder : NormalBorder;
        // _wasInMenu is sampled only when the card goes from hidden to shown, not when one card
        // replaces another.
        if (!wasAlreadyActive)
        {
            _wasInMenu = GameScene.InMenuControllerSate();
        }
        Canvas.blocksRaycasts = Canvas.interactable = isLockedTutorial;

        // The box's first local position is kept as the base; later cards change only its y.
        if(!_hasBoxPos)
        {
            _hasBoxPos = true;
            _boxPos = Box.localPosition;
        }

        Vector3 pos = _boxPos;

        IsTutorialActive = true;
        IsPlayerLockedTutorialActive = isLockedTutorial;

        // Controller players get ControllerText when it is set. The chosen value is a localization
        // key passed to Localization.Get, and the result is then styled.
        _lastText = Localization.Get((GameData.UsingController && !string.IsNullOrEmpty(data.ControllerText) ? data.ControllerText : data.Text));
        _lastText = GameData.ReplaceTextForStyle(_lastText);

        Localization.onLocalize -= OnLanguageChanged;
        Localization.onLocalize += OnLanguageChanged;

        TempText = _lastText;

        Text.TMPText.enableAutoSizing = data.AllowAutoSizing;
        Text.SetText(_lastText);
        _storedYPosScale = (GameData.UsingController) ? data.PositionScaleYController : data.PositionScaleY;
        // Sets the initial y offset; for example, a box 200 high with a scale of 1.5 sits at 150.
        // PositionTutorial recomputes this every frame.
        pos.y = Mathf.Abs(Box.sizeDelta.y) * 0.5f * _storedYPosScale;

        Text.TMPText.margin = new Vector4(data.HorizMargins, data.VertMargins, data.HorizMargins, data.VertMargins);

        CardLayout.minWidth = data.MinWidth;
        CardLayout.minHeight = data.MinHeight;

        // Limits at or below Mathf.Epsilon are passed as -1 rather than as a near-zero size.
        CardSizeFitter.maxWidth = (data.MaxWidth > Mathf.Epsilon) ? data.MaxWidth : -1f;
        CardSizeFitter.maxHeight = (data.MaxHeight > Mathf.Epsilon) ? data.MaxHeight : -1f;

        // Colours are set every time, either from the data or back to the cached originals, so an
        // earlier card's override doesn't carry over.
        Text.TMPText.color = (data.OverrideColours) ? data.TextColor : _cachedTextColor;
        BG.color = (data.OverrideColours) ? data.BackgroundColor : _cachedBGColor;
        Border.color = (data.OverrideColours) ? data.BorderColor : _cachedBorderColor;
        ContinueButton.GetComponent<Image>().color = (data.OverrideButtonColour) ? data.ButtonColor : _cachedButtonColor;

        // The card stays invisible until PositionTutorial runs in a later Update and sets alpha to
        // 1, so it is not seen at a stale position.
        Canvas.alpha = 0f;

        _isFadingOut = false;
        _isWaitingToShow = false;

        Box.localPosition = pos;

        Guide.gameObject.SetActive(data.ShowGuide);

        if (data.ShowGuide)
        {
            // GuideAnimTrigger is used as the name of a bool parameter, which FadeOut sets back to
            // false.
            GuideAnimator.SetBool(data.GuideAnimTrigger, true);
        }

        // With a show delay the box stays hidden, and WaitToShow enters the controller state
        // instead. Update skips positioning while _isWaitingToShow is set.
        if(_data.ShowDelay > 0f)
        {
            Box.gameObject.SetActive(false);
            _isWaitingToShow = true;
            StartCoroutine(WaitToShow());
        }
        else
        {
            Box.gameObject.SetActive(true);

            if(isLockedTutorial)
            {
                GameScene.EnterControllerState(EControllerState.Tutorial);
            }
        }
    }

    IEnumerator WaitToShow()
    {
        GameTimer timer = new GameTimer(_data.ShowDelay);

        // The wait ends early if _isWaitingToShow is cleared, as FadeOut does, and the box is then
        // left hidden.
        while (!timer.Expired && _isWaitingToShow)
        {
            yield return null;
        }

        if (_isWaitingToShow)
        {
            Box.gameObject.SetActive(true);
            _isWaitingToShow = false;

            // Reads ShowButton from the current _data, which matches the card that started the
            // wait unless that card was replaced.
            if (_data.ShowButton)
            {
                GameScene.EnterControllerState(EControllerState.Tutorial);
            }
        }
    }

    IEnumerator ShowButton(float delay)
    {
        GameTimer timer = new GameTimer(delay);

        while (!timer.Expired)
        {
            yield return null;
        }

        ContinueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Hides at once without fading; OnDisable then clears the remaining static state and the
    /// controller state.
    /// </summary>
    public void HideTutorial()
    {
        IsTutorialActive = false;
        IsPlayerLockedTutorialActive = false;

        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Re-resolves the text because choosing ControllerText depends on whether a controller is in
    /// use.
    /// </summary>
    private void OnControllerChanged(Player player, Controller controller)
    {
        string str = Localization.Get((GameData.UsingController && !string.IsNullOrEmpty(_data.ControllerText) ? _data.ControllerText : _data.Text));
        str = GameData.ReplaceTextForStyle(str);
        Text.SetText(str);
    }

    /// <summary>
    /// Fetches the localized string for the current key again when the language changes.
    /// </summary>
    private void OnLanguageChanged()
    {
        string str = Localization.Get((GameData.UsingController && !string.IsNullOrEmpty(_data.ControllerText) ? _data.ControllerText : _data.Text));
        str = GameData.ReplaceTextForStyle(str);
        Text.SetText(str);
    }
    
    void PositionTutorial()
    {
        Vector3 pos = _boxPos;

        bool isLandscape = Screen.width > Screen.height;

        // Computes the same y offset as ShowTutorial, recomputed every frame so the box follows
        // size changes.
        pos.y = Mathf.Abs(Box.sizeDelta.y) * 0.5f * _storedYPosScale;

        // In portrait, the offset grows by half the gap between a scaled height and the combined
        // box and background height. For example, box 200 and background 100 give w = 300, newH ≈
        // 428.57 and wDiff ≈ 64.29, so with scale 1 the box moves about 64 further.
        if(!isLandscape)
        {
            const float ddRatio = 1.4285715f;
            float w = Mathf.Abs(Box.sizeDelta.y) + BG.rectTransform.sizeDelta.y;
            float newH = w * ddRatio;
            float wDiff = (newH - w) * 0.5f;

            pos.y += wDiff * _storedYPosScale;
        }

        Box.localPosition = pos;
        
        // Reveals the card after ShowTutorial zeroed its alpha; Update never calls this method
        // during a fade, so it doesn't undo FadeOut.
        if(Canvas.alpha == 0f)
        {
            Canvas.alpha = 1f;
        }
    }

    private string _lastText;

    [Multiline]
    public string TempText;

    public void CompleteTutorial(System.Action OnFinished = null)
    {
        // Ending a locked card records the frame so InLockedTutorial stays true until that frame
        // ends.
        if(_inLockedTutorial)
        {
            _lastFrameInLockedTutorial = Time.frameCount;
            _inLockedTutorial = false;
        }

        // If the object is inactive or already fading, the callback runs immediately, and an
        // earlier fade keeps its own callback.
        if (gameObject.activeSelf && !_isFadingOut)
        {
            StartCoroutine(FadeOut(OnFinished));
        }
        else if(OnFinished != null)
        {
            OnFinished();
        }
    }

    IEnumerator FadeOut(System.Action OnFinished)
    {
        _isWaitingToShow = false;
        _isFadingOut = true;

        // Alpha falls linearly from 1 to 0 over 0.5 s, then a further 0.5 s passes before cleanup.
        GameTimer timer = new GameTimer(0.5f);

        while(!timer.Expired)
        {
            yield return null;
            Canvas.alpha = 1f - timer.ElapsedFraction;
        }

        yield return new WaitForSeconds(0.5f);

        if (_data.ShowGuide && !string.IsNullOrEmpty(_data.GuideAnimTrigger))
        {
            GuideAnimator.SetBool(_data.GuideAnimTrigger, false);
        }

        _isFadingOut = false;
        IsTutorialActive = false;
        IsPlayerLockedTutorialActive = false;

        DisableWorldSpaceUI();
        // Deactivation triggers OnDisable, which exits the Tutorial controller state; the callback
        // runs only after that.
        gameObject.SetActive(false);
        
        if(OnFinished != null)
        {
            OnFinished();
        }
    }

    void Update()
    {
        if(gameObject.activeSelf && !_isFadingOut && !_isWaitingToShow)
        {
            PositionTutorial();
            // The box is hidden every frame while the game UI is paused and shown again
            // afterwards.
            Box.gameObject.SetActive(!GameUI.IsPaused);
        }
    }

    IEnumerator UpdateFlip()
    {
        GameUI.PlayShortPageTurnSound(1f, 1f);

        // The flag keeps ShowTutorial from stopping this coroutine and makes ContinuePressed
        // return early until the flip ends.
        _doingFlip = true;

        RealTimer timer = new RealTimer(0.3f);

        while(!timer.Expired)
        {
            yield return null;

            // In the first half, the box turns from 0 to 90 degrees around Y over 0.3 s with
            // quadratic ease-in, leaving it edge-on when the content is swapped.
            Box.localEulerAngles = new Vector3(0f, iTween.FloatInterp(0f, 1f, timer.ElapsedFraction, iTween.EaseType.easeInQuad) * 90f, 0f);
        }

        // The next card is shown while the box is edge-on. Its button is hidden for the second
        // half and restored only if ShowTutorial had turned it on.
        ShowTutorial(_data.NextTutorial);

        bool buttonVisible = ContinueButton.gameObject.activeSelf;
        ContinueButton.gameObject.SetActive(false);

        timer.Start(0.3f);

        while (!timer.Expired)
        {
            yield return null;

            // In the second half, easing 1 - fraction runs the angle from -90 back to 0, so the
            // new card turns in from the opposite side.
            Box.localEulerAngles = new Vector3(0f, iTween.FloatInterp(0f, 1f, 1f - timer.ElapsedFraction, iTween.EaseType.easeInQuad) * -90f, 0f);
        }

        if (buttonVisible)
        {
            ContinueButton.gameObject.SetActive(true);
        }

        _doingFlip = false;
    }

    public void ContinuePressed()
    {
        // Presses are ignored while the debug console is open.
        if(SmartConsole.DebugMenuActive)
        {
            return;
        }

        // Only the first press on each shown card counts; ShowTutorial clears _pressedOnce.
        if (_pressedOnce)
        {
            return;
        }
        _pressedOnce = true;

        if (_doingFlip)
        {
            return;
        }

        GameScene.ExitControllerState(EControllerState.Tutorial);

        // Snapshot of the current card. An OnContinuePressed listener may show another card; the
        // completion flag is then still set on this one, but chaining stops.
        var tmp = _data;

        if(OnContinuePressed != null)
        {
            OnContinuePressed();
        }

        tmp.CompletionFlag.SetBool(true, true);

        if(_data == tmp && _data.NextTutorial != null)
        {
            // Flip cards animate into the next card; other cards swap immediately.
            if (_data.ButtonBehaviour == TutorialData.EButtonBehaviour.Flip && !_doingFlip)
            {
                StartCoroutine(UpdateFlip());
            }
            else
            {
                ShowTutorial(_data.NextTutorial);
            }
        }
        else if(_data == tmp)
        {
            // On the last card, AutoDismiss fades it out, and OnFinishCompletely fires either way.
            if(_data.AutoDismiss)
            {
                CompleteTutorial(null);
            }

            if(OnFinishCompletely != null)
            {
                OnFinishCompletely();
            }
        }
    }
}
