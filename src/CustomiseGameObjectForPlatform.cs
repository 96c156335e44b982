/*
 * On Awake, walks PlatformParams and sets each entry's GameObject active or inactive as
 * configured, but only for entries whose platform passes the inherited ShouldSetParams check.
 */
using System;
using UnityEngine;

public class CustomiseGameObjectForPlatform : CustomiseForPlatform
{
	[Serializable]
	public class PlatformParamsData
	{
		public Platform Platform;
		public GameObject GameObject;
		public bool Active;
	}

	public PlatformParamsData[] PlatformParams;

	private void Awake()
	{
		foreach (PlatformParamsData data in PlatformParams)
		{
			var shouldSetParams = ShouldSetParams(data.Platform);
			if (shouldSetParams == true)
			{
				data.GameObject.SetActive(data.Active);
			}
		}
	}
}
