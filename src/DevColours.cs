/*
 * Fixed palette of static read-only Color32 values, each fully opaque with alpha 0xff, grouped
 * into greyscale, primary, secondary and one extra orange. Dark variants set their lit channels to
 * 0x80, and light variants keep the full channels at 0xff and raise the zero channels to 0x40.
 * Being Color32, they convert implicitly to Color where a Color is expected.
 */
using UnityEngine;

public class DevColours
{
	/// Greyscale
	public readonly static Color32 Black   = new Color32(0x00,0x00,0x00,0xff); 
	/// <summary>
	/// Greys step evenly by 0x40 between Black and White.
	/// </summary>
	public readonly static Color32 Grey25  = new Color32(0x40,0x40,0x40,0xff);		
	public readonly static Color32 Grey50  = new Color32(0x80,0x80,0x80,0xff);
	public readonly static Color32 Grey75  = new Color32(0xc0,0xc0,0xc0,0xff);
	public readonly static Color32 White   = new Color32(0xff,0xff,0xff,0xff);
	
	/// RGB
	public readonly static Color32 RedDark = new Color32(0x80,0x00,0x00,0xff);
    public readonly static Color32 Red = new Color32(0xff, 0x00, 0x00, 0xff); 
    /// <summary>
    /// Same as Red but with green and blue raised from 0x00 to 0x40, which paler the hue.
    /// </summary>
    public readonly static Color32 RedLight = new Color32(0xff, 0x40, 0x40, 0xff);
    public readonly static Color32 GreenDark = new Color32(0x00, 0x80, 0x00, 0xff);
    public readonly static Color32 Green = new Color32(0x00, 0xff, 0x00, 0xff);
    public readonly static Color32 GreenLight = new Color32(0x40, 0xff, 0x40, 0xff);
    public readonly static Color32 BlueDark = new Color32(0x00, 0x00, 0x80, 0xff);
    public readonly static Color32 Blue = new Color32(0x00, 0x00, 0xff, 0xff);
    public readonly static Color32 BlueLight = new Color32(0x40, 0x40, 0xff, 0xff);
	
	/// CMY
    public readonly static Color32 CyanDark = new Color32(0x00, 0x80, 0x80, 0xff);
    public readonly static Color32 Cyan = new Color32(0x00, 0xff, 0xff, 0xff);
    public readonly static Color32 CyanLight = new Color32(0x40, 0xff, 0xff, 0xff);
    public readonly static Color32 MagentaDark = new Color32(0x80, 0x00, 0x80, 0xff);
    public readonly static Color32 Magenta = new Color32(0xff, 0x00, 0xff, 0xff);
    public readonly static Color32 MagentaLight = new Color32(0xff, 0x40, 0xff, 0xff);
    public readonly static Color32 YellowDark = new Color32(0x80, 0x80, 0x00, 0xff);
    public readonly static Color32 Yellow = new Color32(0xff, 0xff, 0x00, 0xff);
    public readonly static Color32 YellowLight = new Color32(0xff, 0xff, 0x40, 0xff);

    /// Useful
    public readonly static Color32 Orange = new Color32(0xff, 0x9f, 0x11, 0xff);
};
