using UnityEngine;

/// <summary>
/// A GameTimer on unscaled real time: it runs on while Time.timeScale is 0, as menus need.
/// </summary>
public class RealTimer : GameTimer
{
	public RealTimer(float duration) : base(duration)
	{
	}

	protected override float Now { get { return Time.unscaledTime; } }
}
