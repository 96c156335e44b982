/*
 * Drives one join slot in the split-screen lobby. It tracks whether a Rewired player is present in
 * the slot, whether that player has toggled ready, and which UI groups to show. Init binds the
 * slot to a player id and points its child buttons and icons at that player. Update then polls
 * each frame: it clears readiness whenever the player disappears and redraws the groups. The
 * owning view sets HasKeyboard from outside when it hands the keyboard to this slot.
 */
using Peltelix.Core;
using Rewired;
using UnityEngine;

public class PlayerSelectWidget : MonoBehaviour
{
    public bool IsReady => _isReady;

    [System.NonSerialized]
    public Player PlayerInput;
    private int _playerId;

    public GameObject JoinGameGroup;
    public GameObject HasPlayerGroup;

    public GameObject Ready;
    public GameObject IsReadyPrompt;

    public GameObject IsKeyboardGroup;

    private bool _isReady = false;
    private float _timeAssigned = 0.0f;
    private bool _hasPlayer = false;
    [System.NonSerialized]
    public bool HasKeyboard;

    public bool HasJoystick()
    {
        return PlayerInput != null && PlayerInput.controllers.joystickCount > 0; //We don't care if the player is using keyboard, because they may be AI
    }

    public bool HasPlayer()
    {
        // A slot counts as filled by a joystick, or by the HasKeyboard flag that the owning view
        // sets directly; the player's own keyboard state is not consulted.
        return HasJoystick() || HasKeyboard;
    }

    private void OnDisable()
    {
        // Disabling resets readiness, so a widget that is shown again starts as not ready.
        _isReady = false;
        UpdateView();
    }

    public void Init(int playerId)
    {
        Ready.SetActive(false);
        IsReadyPrompt.SetActive(false);

        _playerId = playerId;

        GameScene.Players[_playerId].PlayerInput = null;
        PlayerInput = GameScene.Players[_playerId].GetPlayerInput(_playerId);
        RefreshAllWidgets();

        UpdateView();
    }

    public void RefreshAllWidgets()
    {
        // Passing true includes inactive children, so buttons and icons inside currently hidden
        // groups are also bound to this slot's player.
        TextButton[] textButtons = GetComponentsInChildren<TextButton>(true);
        for (int i = 0; i < textButtons.Length; ++i)
        {
            textButtons[i].SpecificPlayerForInput = GameScene.Players[_playerId];
        }
        ActionGlyphIcon[] actionIcons = GetComponentsInChildren<ActionGlyphIcon>(true);
        for (int i = 0; i < actionIcons.Length; ++i)
        {
            actionIcons[i].SpecificPlayerForInput = GameScene.Players[_playerId];
        }
    }

    private void UpdateView()
    {
        HasPlayerGroup.SetActive(_hasPlayer);
        JoinGameGroup.SetActive(!_hasPlayer);

        IsReadyPrompt.SetActive(!_isReady && _hasPlayer);
        Ready.SetActive(_isReady);

        if (IsKeyboardGroup != null)
        {
            // The keyboard group shows only for a present player without a joystick, which is a
            // player counted through HasKeyboard alone.
            IsKeyboardGroup.SetActive(_hasPlayer && !HasJoystick());
        }
    }

    private void Update()
    {
        if (HasPlayer() != _hasPlayer)
        {
            // Flipping the flag is enough because this branch only runs when the cached value and
            // HasPlayer() disagree. The time stamp records when presence last changed.
            _hasPlayer = !_hasPlayer;
            _timeAssigned = Time.time;
        }
        if (!_hasPlayer)
        {
            // A player who drops out, for example by unplugging their joystick, loses ready, so
            // rejoining needs another toggle.
            _isReady = false;
        }

        UpdateView();
    }

    public void ToggleReady()
    {
        // Ignored while the console is open, so typing there does not flip readiness.
        if (!SmartConsole.ConsoleActive)
        {
            _isReady = !_isReady;
        }
    }
}
