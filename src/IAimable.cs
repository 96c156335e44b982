/// <summary>
/// An object that reacts while the player's aim points at it. The camera calls RegisterAimingAt
/// every frame the aim hits it.
/// </summary>
public interface IAimable
{
	void RegisterAimingAt();
}
