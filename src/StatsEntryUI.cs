/*
 * Shows one localized stat name with its value, keeping the name key so UpdateLocalization can
 * translate it again. Each frame it resizes the name column for landscape or portrait screens.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsEntryUI: MonoBehaviour
{
	public Text StatName;
	public Text StatValue;

	public int LandscapeNameWidth = 350;
	public int PortraitNameWidth = 200;
	
	private string _statName;
	public void Init(string name, string value)
	{
		_statName = name;
		
		StatName.text = Localization.Get(name);
		StatValue.text = value;
	}

	public void UpdateLocalization()
	{
		StatName.text = Localization.Get(_statName);
	}

	public void Update()
	{
		var size = StatName.rectTransform.sizeDelta;
		size.x = Screen.width > Screen.height ? LandscapeNameWidth : PortraitNameWidth;
		StatName.rectTransform.sizeDelta = size;
	}
}
