using System;

/// <summary>
/// Marks a string field whose text is shown to the player and so goes through localisation.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizeAttribute : Attribute
{
	/// <summary>
	/// True when the field holds a localisation key to look up, false when its text is used as written.
	/// </summary>
	public bool IsKey;

	/// <summary>
	/// Lines of text the field is expected to hold: 1 for titles, more for body texts.
	/// </summary>
	public int Lines;

	public LocalizeAttribute(bool isKey, int lines)
	{
		IsKey = isKey;
		Lines = lines;
	}
}
