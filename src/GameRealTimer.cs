/// <summary>
/// A GameTimer on unscaled real time that stands still while the game is paused (TimeHelper.Paused).
/// </summary>
public class GameRealTimer : GameTimer
{
	public GameRealTimer(float duration) : base(duration)
	{
	}

	protected override float Now { get { return TimeHelper.GameRealTime; } }
}
