/*
 * Resolves an input action name to the sprite that shows its binding, reaching the asset through
 * Instance, which reads it from GameScene's game data. GetGlyph picks a player and controller,
 * then takes one of three paths: keyboard keys looked up by key name in MouseGlyphs, mouse
 * elements looked up by element name, or joystick elements turned into an element id and axis
 * range that the Guid overload matches against the ControllerGlyphs sets in Mappings. When gamepad
 * glyphs are forced but player 0 has no joystick, the DefaultPCMap layout stands in for one.
 * GetDisplayTextForKey turns a key name into localized text through KeyMaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

// Singleton for accessing default controller button Glyphs.

public class ButtonMapper : ScriptableObject
{
    /// <summary>
    /// Searched in order by the Guid overload of GetGlyph; the first set whose Controllers list
    /// holds the joystick's hardware Guid wins.
    /// </summary>
    public ControllerGlyphs[] Mappings = new ControllerGlyphs[0];

    [Serializable]
    public class KeyMap
    {
        public string   Key;
        public string   DisplayText;
        public string   Symbol;
    }

    /// <summary>
    /// Keys here must be stored upper case, since GetDisplayTextForKey upper-cases its input before
    /// the exact string compare.
    /// </summary>
    public List<KeyMap> KeyMaps = new List<KeyMap>();

    public static ButtonMapper  Instance
    {
        get
        {
            return GameScene.Instance.GameData.ButtonMapper;
        }
    }

    /// <summary>
    /// Tries the action name first, then matches either side's descriptive name, so a positive or
    /// negative half of an axis resolves to the whole axis action.
    /// </summary>
    public static InputAction GetAction( string actionName )
    {
        var result = ReInput.mapping.GetAction( actionName );
        if (result == null)
        {
            for (int i = 0; i < ReInput.mapping.Actions.Count; ++i)
            {
                if (ReInput.mapping.Actions[i].negativeDescriptiveName == actionName ||
                    ReInput.mapping.Actions[i].positiveDescriptiveName == actionName)
                {
                    result = ReInput.mapping.Actions[i];
                    break;
                }
            }
        }
        return result;
    }

    // Get the correct glyph for this player.

    public static Sprite    GetGlyph( string actionName, Player specificPlayer, bool forceControllerOverride, bool isUsingGamepad, out string keyCodeString, out GlyphEntry glyphEntry, out bool usingController )
    {
        keyCodeString = null;
        var action = GetAction( actionName );
        glyphEntry = null;
        // With forceControllerOverride the caller's isUsingGamepad decides; otherwise the global
        // GameData.UsingController flag does.
        usingController = forceControllerOverride ? isUsingGamepad : GameData.UsingController;

        if (action != null)
        {
            var player = specificPlayer ?? ReInput.players.GetPlayer( 0 );
            var oldController = GameData.CurrentController;

            if (forceControllerOverride)
            {
                bool foundCoreController = false;
                // Only player 0's controllers are searched, for the first joystick when a gamepad
                // is wanted or the first keyboard otherwise.
                foreach (var coreController in ReInput.players.GetPlayer( 0 ).controllers.Controllers)
                {
                    if (isUsingGamepad && coreController.type == ControllerType.Joystick)
                    {
                        oldController = coreController;
                        foundCoreController = true;
                        break;
                    }
                    else if (!isUsingGamepad && coreController.type == ControllerType.Keyboard)
                    {
                        oldController = coreController;
                        foundCoreController = true;
                        break;
                    }
                }

                // A gamepad was asked for but player 0 has none attached, so glyphs come from the
                // DefaultPCMap joystick layout instead of a real device.
                if (usingController && !foundCoreController)
                {
                    var hardwareMap   = ReInput.mapping.GetJoystickMapInstance( Instance.DefaultPCMap.Guid, 0, 0 );

                    // Emulate joysticks using the keyboard. Yeah.
                    if (hardwareMap != null)
                    {
                        var rewiredActionMap    = hardwareMap.GetFirstElementMapWithAction( actionName, false );

                        // A button-type map (axis type None) was found first; a map with a Normal
                        // axis type for the same action is preferred when one exists.
                        if (rewiredActionMap != null && rewiredActionMap.axisType == AxisType.None)
                        {
                            var actionMaps = new List<ActionElementMap>();
                            hardwareMap.GetElementMapsWithAction( actionName, false, actionMaps );
                            for (int i = 0; i < actionMaps.Count; ++i)
                            {
                                if (actionMaps[i].axisType == AxisType.Normal)
                                {
                                    rewiredActionMap = actionMaps[i];
                                    break;
                                }
                            }
                        }

                        // For axis actions asked for by a side's descriptive name, the lookup by
                        // that name can fail, so the maps for the whole action are scanned for the
                        // matching descriptive name.
                        if (rewiredActionMap == null && action.type == InputActionType.Axis)
                        {
                            var actionMaps = new List<ActionElementMap>();
                            hardwareMap.GetElementMapsWithAction( action.name, false, actionMaps );
                            for (int i = 0; i < actionMaps.Count; ++i)
                            {
                                if (actionMaps[i].actionDescriptiveName == actionName)
                                {
                                    rewiredActionMap = actionMaps[i];
                                    break;
                                }
                            }
                        }

                        if (rewiredActionMap == null)
                        {
                            return null;
                        }

                        // Returns here whether or not a glyph is found, so the forced-gamepad path
                        // never falls through to the player's real controllers.
                        return GetGlyph( Instance.DefaultPCMap.Guid, rewiredActionMap.elementIdentifierId, rewiredActionMap.axisRange, out glyphEntry );
                    }
                }
            }

            // With no current controller, or in split screen for a named player, that player's own
            // first joystick is used, or its keyboard when it has none.
            if (oldController == null || (GameScene.IsSplitScreen && specificPlayer != null))
            {
                if (player.controllers.joystickCount > 0)
                {
                    oldController = player.controllers.Joysticks[0];
                }
                else
                {
                    oldController = player.controllers.Keyboard;
                }
            }
            else if (GameScene.IsSplitScreen && specificPlayer == null && player.controllers.joystickCount == 0)
            {
                // Nasty hack - in local couch co-op, if player 0 is using keyboard but an extra player is using gamepad, kludge this guy's controls.
                for (int i = 1; i < 4; ++i)
                {
                    // Scans players 1 to 3 and borrows the first one holding a joystick, switching
                    // player and usingController to match.
                    if (GameScene.Players[i].PlayerInput != null && GameScene.Players[i].PlayerInput.controllers.joystickCount > 0)
                    {
                        oldController = GameScene.Players[i].PlayerInput.controllers.Joysticks[0];
                        player = GameScene.Players[i].PlayerInput;
                        usingController = true;
                        break;
                    }
                }
            }

            if (player == null || oldController == null || action == null)
            {
                return null;
            }

            // Every controller type other than Joystick, including mouse, takes this keyboard and
            // mouse path.
            if (oldController.type != ControllerType.Joystick)
            {
                // Keyboard.
                var maps = player.controllers.maps.ButtonMapsWithAction( ControllerType.Keyboard, action.name, false );
                // First pass takes only a key whose descriptive name equals actionName, so the
                // asked-for side of an axis wins; the next loop accepts any bound key.
                foreach (var map in maps)
                {
                    if (map.keyCode != KeyCode.None &&
                        map.actionDescriptiveName == actionName)
                    {
                        keyCodeString = map.keyCode.ToString();

                        // Keyboard key names are looked up in the MouseGlyphs set; a full
                        // replacement glyph clears keyCodeString, while a key with no glyph gets
                        // StandardKeyGlyph with keyCodeString still holding the key name.
                        var glyphResult = Instance.MouseGlyphs.GetGlyphFromElementName( keyCodeString, out glyphEntry );
                        if (glyphEntry != null && glyphEntry.fullReplacementGlyph)
                        {
                            keyCodeString = null;
                        }

                        if (glyphResult == null)
                        {
                            glyphResult = Instance.StandardKeyGlyph;
                        }
                        return glyphResult;
                    }
                }

                // Fallback.
                foreach (var map in maps)
                {
                    if (map.keyCode != KeyCode.None)
                    {
                        keyCodeString = map.keyCode.ToString();

                        var glyphResult = Instance.MouseGlyphs.GetGlyphFromElementName( keyCodeString, out glyphEntry );
                        if (glyphEntry != null && glyphEntry.fullReplacementGlyph)
                        {
                            keyCodeString = null;
                        }

                        if (glyphResult == null)
                        {
                            glyphResult = Instance.StandardKeyGlyph;
                        }
                        return glyphResult;
                    }
                }

                // Mouse
                {
                    // Only the first mouse element map for the action is tried; if it has no glyph
                    // the search moves on.
                    var mouseMap = new List<ActionElementMap>();
                    player.controllers.maps.GetElementMapsWithAction( player.controllers.Mouse, action.name, false, mouseMap );
                    if (mouseMap.Count > 0)
                    {
                        var  map = mouseMap[0];

                        var glyphResult = Instance.MouseGlyphs.GetGlyphFromElementName( map.elementIdentifierName, out glyphEntry );
                        if (glyphResult != null)
                        {
                            keyCodeString = null;
                            return glyphResult;
                        }
                    }
                }

                // Fallback
                {
                    // Falls back to the player's mouse map with id 0 in the "Default" category and
                    // layout, returning the first of its element maps for the action that has a
                    // glyph.
                    var hardwareMap  = player.controllers.maps.GetMap( ControllerType.Mouse, 0, "Default", "Default" );
                    if (hardwareMap == null)
                    {
                        return null;
                    }

                    var mouseMaps   = hardwareMap.ElementMapsWithAction( action.id );
                    foreach (var map in mouseMaps)
                    {
                        var glyphResult = Instance.MouseGlyphs.GetGlyphFromElementName( map.elementIdentifierName, out glyphEntry );
                        if (glyphResult != null)
                        {
                            keyCodeString = null;
                            return glyphResult;
                        }
                    }
                }

                // Backup
                return null;
            }
            else
            {
                // Joystick
                var firstMap    = player.controllers.maps.GetFirstElementMapWithAction( oldController, actionName, false );

                // Same preference as the forced path: a button-type first map is swapped for a
                // Normal-axis map of the action when one exists.
                if (firstMap != null && firstMap.axisType == AxisType.None)
                {
                    var actionMaps = new List<ActionElementMap>();
                    player.controllers.maps.GetElementMapsWithAction( oldController, actionName, false, actionMaps );

                    bool  foundPositive = false;
                    for (int i = 0; i < actionMaps.Count; ++i)
                    {
                        if (actionMaps[i].axisType == AxisType.Normal)
                        {
                            firstMap   = actionMaps[i];
                            foundPositive = true;
                            break;
                        }
                    }
                    // Without a Normal-axis map, the first map in the list is taken, which may
                    // differ from the map found by GetFirstElementMapWithAction.
                    if (!foundPositive && actionMaps.Count > 0)
                    {
                        firstMap = actionMaps[0];
                    }
                }

                if (firstMap == null && action.type == InputActionType.Axis)
                {
                    var actionMaps = new List<ActionElementMap>();
                    player.controllers.maps.GetElementMapsWithAction( oldController, action.name, false, actionMaps );
                    for (int i = 0; i < actionMaps.Count; ++i)
                    {
                        if (actionMaps[i].actionDescriptiveName == actionName)
                        {
                            firstMap = actionMaps[i];
                            break;
                        }
                    }
                }

                if (firstMap == null)
                {
                    return null;
                }

                // The cast holds because this branch is only reached when the controller's type is
                // Joystick; its hardware Guid selects the glyph set.
                return GetGlyph( (oldController as Joystick).hardwareTypeGuid, firstMap.elementIdentifierId, firstMap.axisRange, out glyphEntry );
            }
        }
        else
        {
            // Mouse?
            var result  = Instance.MouseGlyphs.GetGlyphFromElementName( actionName, out glyphEntry );
            // An unknown action name is treated directly as a mouse or key element name.
            if (glyphEntry != null && glyphEntry.fullReplacementGlyph)
            {
                keyCodeString = null;
            }
            return result;
        }
    }

    /// <summary>
    /// Returns null when Instance or Mappings is null or no set lists the Guid; the first matching
    /// set answers even if it has no glyph for the element.
    /// </summary>
    public static Sprite GetGlyph( Guid joystickGuid, int elementIdentifierId, AxisRange axisRange, out GlyphEntry glyphEntry )
    {
        var btnMapper = Instance;

        glyphEntry = null;

        if (btnMapper == null)
        {
            return null;
        }

        if (btnMapper.Mappings == null)
        {
            return null;
        }

        for (int i = 0; i < btnMapper.Mappings.Length; ++i)
        {
            if (btnMapper.Mappings[i] == null)                  { continue; }

            if (btnMapper.Mappings[i].ControllerMatches( joystickGuid ))
            {
                return btnMapper.Mappings[i].GetGlyph( elementIdentifierId, axisRange, out glyphEntry );
            }
        }

        return null;
    }
    
    /// <summary>
    /// Returns false and leaves displayText untouched when no KeyMap matches; key must not be null.
    /// </summary>
    public static bool      GetDisplayTextForKey( string key, ref string displayText )
    {
        var btnMapper = Instance;

        key = key.ToUpper();

        for (int i = 0; i < btnMapper.KeyMaps.Count; ++i)
        {
            if (btnMapper.KeyMaps[i].Key != key)
            {
                continue;
            }

            displayText = Localization.Get( btnMapper.KeyMaps[i].DisplayText, true );
            // Only the "{0}" placeholder is filled with the map's Symbol; other braces are left as
            // they are.
            if (displayText.Contains( "{" ))
            {
                displayText = displayText.Replace( "{0}", btnMapper.KeyMaps[i].Symbol );
            }
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Used for keyboard key names as well as mouse elements, and as the lookup when an action name
    /// is unknown.
    /// </summary>
    public ControllerGlyphs MouseGlyphs;

    public Sprite StandardKeyGlyph;

    /// <summary>
    /// Supplies both the Guid and the layout used when gamepad glyphs are forced without a
    /// connected joystick.
    /// </summary>
    public HardwareJoystickMap DefaultPCMap;
}
