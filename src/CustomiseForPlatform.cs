/*
 * Base for per-platform settings; its platform check declines every platform.
 */
using UnityEngine;

public abstract class CustomiseForPlatform : MonoBehaviour
{
	public enum Platform
	{
		Switch,
	}

	protected bool ShouldSetParams (Platform platform)
	{
		return false;
	}
}
