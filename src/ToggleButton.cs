/*
 * Two-state button built on TextButton. OnPressed flips IsOn through SetStatus. SetStatus swaps
 * the icon sprite, or falls back to the selection state when there is no icon, sets the
 * CanvasGroup alpha to 1 or 0.8, and scales the transform. Awake picks the icon from Icon, then
 * Graphics, and applies the state only when IsOn starts true.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleButton : TextButton
{
    public float OnScale = 1;
    public float OffScale = 1;
    public CanvasGroup Group;
    public Image ToggleIcon;
    public Image Icon;
    public Sprite OnSprite;
    public Sprite OffSprite;
    public bool IsOn;

    protected override void Awake()
    {
        base.Awake();
        if (ToggleIcon == null)
            ToggleIcon = Icon;
        if (ToggleIcon == null)
            ToggleIcon = Graphics;

        if (IsOn)
            SetStatus(IsOn);
    }
       
    public void OnPressed()
    {
        SetStatus(!IsOn);
    }

    public void SetStatus(bool on)
    {
        if (ToggleIcon == null) {
             // Here the fallback checks only Icon, not Graphics.
             ToggleIcon = Icon;
        }
        if (ToggleIcon == null)
            SetSelected(on);
        else
        {
            ToggleIcon.sprite = on ? OnSprite : OffSprite;
            // The icon is hidden whenever the chosen sprite is null.
            ToggleIcon.gameObject.SetActive(ToggleIcon.sprite != null);
        }
        IsOn = on;
        if (Group != null)
        {
            Group.alpha = on ? 1 : 0.8f;
        }
        var scale = on ? OnScale : OffScale;
        transform.localScale = new Vector3(scale, scale, scale);
    }
    public override void SetSelected(bool select, bool fromEvents = false)
    {
        // Event-driven calls can only select. Deselecting happens only through direct calls, so
        // the toggle state is not cleared by UI events.
        if (select || !fromEvents)
            base.SetSelected(select, fromEvents);
    }
}
