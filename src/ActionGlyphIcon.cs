/*
 * Shows the input glyph for a named action, falling back to AltAction when the first lookup gives
 * no sprite, and refreshes on enable and on controller changes. ButtonMapper supplies the sprite,
 * a key name and whether a controller is in use. From these, UpdateSprite shows or hides the icon,
 * swaps the layout padding, or writes a localized key label into Text or TextMesh. GlyphEntry
 * keeps the result of the last lookup, and OnSpriteUpdated fires at the end of every refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using TMPro;
using System;
using Peltelix.Core;

public class ActionGlyphIcon : MonoBehaviour
{
    public Image Icon;
    public Color ColorOverrideIfNoIcon = Color.white;
    public bool HideIfNotController = true;
    public bool OverridePadding = true;
    public string Action;
    public string AltAction;
    public Button Button;
    public Text Text;
    public TextMeshProUGUI TextMesh;
    public Image KeyIcon;

    private HorizontalLayoutGroup _layout;
    private RectOffset _desiredLayoutPadding;
    private RectOffset _blankPadding;

    [NonSerialized]
    public PlayerInfo SpecificPlayerForInput;

    public System.Action OnSpriteUpdated;
    [NonSerialized]
    public GlyphEntry GlyphEntry;

    void Awake()
    {
        if (OverridePadding)
        {
            _layout = GetComponent<HorizontalLayoutGroup>();

            if (_layout != null)
            {
                // Copies the inspector padding so it can be restored after it has been swapped for
                // the blank version.
                _desiredLayoutPadding = new RectOffset(
                    _layout.padding.left,
                    _layout.padding.right,
                    _layout.padding.top,
                    _layout.padding.bottom
                );
                // Blank padding uses the smaller horizontal side on both left and right and keeps
                // top and bottom; for example, left 12 and right 4 become 4 and 4.
                int val = Mathf.Min(_desiredLayoutPadding.left, _desiredLayoutPadding.right);
                _blankPadding = new RectOffset(val, val, _desiredLayoutPadding.top, _desiredLayoutPadding.bottom);
            }
        }
    }

    void Start()
    {
        // The subscription lasts for the object's whole life, not only while it is enabled, so
        // disabled icons are still refreshed when a controller changes.
        GameScene.OnBasePlayerControllerChanged += OnPlayerActiveControllerChanged;
    }

    void OnDestroy()
    {
        GameScene.OnBasePlayerControllerChanged -= OnPlayerActiveControllerChanged;
    }

    void OnEnable()
    {
        UpdateSprite(false);
    }

    void OnPlayerActiveControllerChanged(Player player, Controller controller)
    {
        // With no specific player set, a controller change from any player triggers a refresh.
        if (this.SpecificPlayerForInput == null || player == this.SpecificPlayerForInput.PlayerInput)
            UpdateSprite(false);
    }

    public void UpdateSprite(bool forceControllerOverride = false, bool isUsingGamepad = false)
    {
        string key;
        bool usingController;
        // Each lookup overwrites GlyphEntry, so when the AltAction lookup runs, its entry replaces
        // the first one.
        Sprite sprite = ButtonMapper.GetGlyph(Action,
                                              SpecificPlayerForInput != null ? SpecificPlayerForInput.PlayerInput : null,
                                              forceControllerOverride, isUsingGamepad,
                                              out key, out GlyphEntry, out usingController);

        if (sprite != null)
        {
            Icon.overrideSprite = sprite;
        }
        else if (!string.IsNullOrEmpty(AltAction))
        {
            sprite = ButtonMapper.GetGlyph(AltAction,
                                           SpecificPlayerForInput != null ? SpecificPlayerForInput.PlayerInput : null,
                                           forceControllerOverride, isUsingGamepad,
                                           out key, out GlyphEntry, out usingController);

            if (sprite != null)
            {
                Icon.overrideSprite = sprite;
            }
        }

        // Every label is cleared first; only the key-label branches below fill it again.
        if (TextMesh != null)
            TextMesh.text = "";
        else if (Text != null)
            Text.text = "";

        bool usingKeyIcon = false;

        // An icon that is not hidden for keyboard is shown again once a sprite is available.
        if (sprite != null && !HideIfNotController)
        {
            Icon.color = Icon.color.SetAlpha(1);
            // The icon object is toggled only when it is separate from this one, because
            // deactivating this object would also switch off this component.
            if (Icon.gameObject != this.gameObject)
                Icon.gameObject.SetActive(true);
        }

        // Just hide the icon if there is nothing to show
        if (sprite == null)
        {
            Icon.color = Icon.color.SetAlpha(0);
            if (Icon.gameObject != this.gameObject)
                Icon.gameObject.SetActive(false);
        }
        else if (HideIfNotController)
        {
            // A specific player's own controller flag overrides the one that ButtonMapper
            // returned.
            if (SpecificPlayerForInput != null)
            {
                usingController = SpecificPlayerForInput.UsingController;
            }

            Icon.color = Icon.color.SetAlpha(usingController ? 1 : 0);
            if (Icon.gameObject != this.gameObject)
                Icon.gameObject.SetActive(usingController);
            // While the icon is hidden, the layout switches to the symmetric blank padding.
            if (_layout != null && OverridePadding)
                _layout.padding = usingController ? _desiredLayoutPadding : _blankPadding;
        }
        else if (TextMesh != null && !string.IsNullOrEmpty(key))
        {
            // A KeyIcon, when present, takes the sprite and replaces the main Icon behind the key
            // label.
            if (KeyIcon != null)
            {
                KeyIcon.overrideSprite = sprite;
                KeyIcon.enabled = true;
                Icon.enabled = false;
                usingKeyIcon = true;
            }

            // The label is looked up as LOC_InputKey_ plus the key, may be rewritten by
            // GetDisplayTextForKey, and if the final text still equals the lookup key, the raw key
            // is shown instead; either way it is upper-cased.
            string locKey = "LOC_InputKey_" + key;
            string keyText = Localization.Get(locKey, true);
            ButtonMapper.GetDisplayTextForKey(key, ref keyText);
            TextMesh.text = (keyText == locKey ? key : keyText).ToUpper();
        }
        else if (Text != null && !string.IsNullOrEmpty(key))
        {
            if (KeyIcon != null)
            {
                KeyIcon.overrideSprite = sprite;
                KeyIcon.enabled = true;
                Icon.enabled = false;
                usingKeyIcon = true;
            }

            string locKey = "LOC_InputKey_" + key;
            string keyText = Localization.Get(locKey, true);
            ButtonMapper.GetDisplayTextForKey(key, ref keyText);
            Text.text = (keyText == locKey ? key : keyText).ToUpper();
        }

        // Any path that did not use the key icon restores the main Icon, so an earlier key-label
        // state does not linger.
        if (!usingKeyIcon && KeyIcon != null)
        {
            KeyIcon.enabled = false;
            Icon.enabled = true;
        }

        if (OnSpriteUpdated != null)
            OnSpriteUpdated();
    } // end UpdateSprite
}
