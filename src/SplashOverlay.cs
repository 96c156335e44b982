/*
 * Fades in a language-matched splash logo over one second of real time and hides the play button
 * while textures are being cached. The static IsActive flag is set on enable and cleared on
 * disable or when play is pressed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Peltelix.Core;

public class SplashOverlay : MonoBehaviour
{
	[Serializable]
	public class LocalizedLogo
	{
		public string Language;
		public Sprite Image;
	}
	
	public TextButton PlayButton;
	public TextButton SwitchPlayButton;
	
	public static bool IsActive;
	
	public Image Logo;
	public LocalizedLogo[] Logos;
	
	private void OnEnable()
	{
		IsActive = true;
		
		PlayButton.gameObject.SetActive(false);
		SwitchPlayButton.gameObject.SetActive(false);
		
		StartCoroutine(UpdateLogo());
	}

	private IEnumerator UpdateLogo()
	{
		var timer = new RealTimer(1.0f);
		
		Logo.color = Color.clear;

		// If several entries match the language, the last one wins; with no match, the image keeps
		// whatever sprite it already had.
		for (int i = 0; i < Logos.Length; ++i)
		{
			if (Localization.language == Logos[i].Language)
			{
				Logo.sprite = Logos[i].Image;
			}
		}

		while (!timer.Expired)
		{
			yield return null;
			
			Logo.color = new Color(1,1,1,timer.ElapsedFraction);
		}
	}
	
	private void OnDisable()
	{
		IsActive = false;
	}
	
	public void OnPlay()
	{
		IsActive = false;
	}
	
	private void Update()
	{
		if (TextureCacher.IsCachingTextures)
		{
			PlayButton.gameObject.SetActive(false);
		}
		else
		{
			PlayButton.gameObject.SetActive(true);
		}
	}
}
