/*
 * Asset that wraps lighting data; its private method forwards lighting saves to that data.
 */
using UnityEngine;

public class LightingAsset : ScriptableObject 
{
	public CourseData.LightingData Data;
	
	void SaveCurrentLighting()
	{
		Data.SaveCurrentLighting();
	}
}
