/// <summary>
/// A callback taking one flag, e.g. a setting that was switched on or off.
/// </summary>
public delegate void BoolDelegate(bool value);
