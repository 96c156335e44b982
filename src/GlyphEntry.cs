/*
 * Describes one controller element's glyph, matched by name or id, with optional sprites for the
 * positive and negative halves of an axis.
 */
using System;
using Rewired;
using UnityEngine;

[Serializable]
public class GlyphEntry
{
    public string ElementName;
    public int    ElementId;
    public bool   CanRemap = true;

    public Sprite glyph;
    public Sprite glyphPos;
    public Sprite glyphNeg;

    public bool   fullReplacementGlyph;

    public bool   CanRecolour;

    /// <summary>
    /// Positive and Negative fall back to the full glyph when their own sprite is missing; any
    /// other range value returns null.
    /// </summary>
    public Sprite   GetGlyph( AxisRange axisRange )
    {
        switch (axisRange)
        {
            case AxisRange.Full:
            {
                return glyph;
            }

            case AxisRange.Positive:
            {
                if (glyphPos == null) { return glyph; }
                return glyphPos;
            }

            case AxisRange.Negative:
            {
                if (glyphNeg == null) { return glyph; }
                return glyphNeg;
            }
        }

        return null;
    }
}
