/*
 * Holds the glyph list for one family of controllers, identified by the hardware Guids in
 * Controllers. ButtonMapper first calls ControllerMatches to choose a set, then asks it for a
 * sprite by element id with an axis range, or by element name with the full range.
 */
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Data.Mapping;
using UnityEngine;

// Scriptable object that contains a list of glyphs for a specific controller.

public class ControllerGlyphs : ScriptableObject
{
    public HardwareJoystickMap[] Controllers = new HardwareJoystickMap[0];

    public List<GlyphEntry>          glyphs;

    /// <summary>
    /// Editor context-menu helpers that reorder glyphs; lookups scan linearly and return the first
    /// match, so order only matters with duplicate ids or names.
    /// </summary>
    [ContextMenu( "Sort By Id" )]
    void SortById()
    {
        glyphs.Sort( ( left, right ) =>
        {
            return left.ElementId.CompareTo( right.ElementId );
        } );
    }

    [ContextMenu( "Sort By Name" )]
    void SortByName()
    {
        glyphs.Sort( ( left, right ) =>
        {
            return left.ElementName.CompareTo( right.ElementName );
        } );
    }

    /// <summary>
    /// Sets glyph to the matching entry even when that entry's sprite for the range is null.
    /// </summary>
    public Sprite GetGlyph( int elementIdentifierId, AxisRange axisRange, out GlyphEntry glyph )
    {
        glyph = null;

        if (glyphs == null)
        {
            return null;
        }

        for (int i = 0; i < glyphs.Count; ++i)
        {
            if (glyphs[i] == null)                  { continue; }

            if (glyphs[i].ElementId == elementIdentifierId)
            {
                glyph = glyphs[i];

                return glyphs[i].GetGlyph( axisRange );
            }
        }

        return null;
    }

    /// <summary>
    /// Name matching is exact and case-sensitive, and always asks the entry for its full-range
    /// sprite.
    /// </summary>
    public Sprite GetGlyphFromElementName( string elementName, out GlyphEntry glyph )
    {
        glyph = null;

        for (int i = 0; i < glyphs.Count; ++i)
        {
            if (glyphs[i] == null)                  { continue; }

            if (glyphs[i].ElementName == elementName)
            {
                glyph = glyphs[i];

                return glyphs[i].GetGlyph( AxisRange.Full );
            }
        }

        return null;
    }

    public bool ControllerMatches( System.Guid joystickGuid )
    {
        for (int i = 0; i < Controllers.Length; ++i)
        {
            if (Controllers[i].Guid == joystickGuid)
            {
                return true;
            }
        }

        return false;
    }
}
