/*
 * Component holding lighting and background audio data; its private method forwards lighting saves
 * to that data.
 */
using UnityEngine;

public class MainMenuTerrainAnchor : MonoBehaviour 
{
	public CourseData.LightingData Lighting;
	public BackgroundAudioData BackgroundAudio;
	
	void SaveCurrentLighting()
	{
		Lighting.SaveCurrentLighting();
	}
}
