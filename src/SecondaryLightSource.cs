/*
 * Keeps a static list of enabled instances that carry a Light, announcing each addition and
 * removal through the static actions so other code can track secondary lights.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SecondaryLightSource : CustomiseLightForPlatform
{
    public Light Light { get; private set; }

    public static List<SecondaryLightSource> Lights = new List<SecondaryLightSource>();

    public static Action<SecondaryLightSource> OnLightSourceAdded;
    public static Action<SecondaryLightSource> OnLightSourceRemoved;

    protected override void Awake()
    {
        base.Awake();

        // Awake runs before OnEnable, so the null checks below skip objects without a Light
        // component.
        Light = GetComponent<Light>();
    }
    
    void OnEnable()
    {
        if (this.Light != null)
        {
            Lights.Add(this);

            if (OnLightSourceAdded != null)
                OnLightSourceAdded(this);
        }
    }

    void OnDisable()
    {
        if (this.Light != null)
        {
            Lights.Remove(this);

            if (OnLightSourceRemoved != null)
                OnLightSourceRemoved(this);
        }
    }
    
    /// <summary>
    /// Disabling the Light component leaves this instance registered in Lights.
    /// </summary>
    public void HideLight()
	{
        this.Light.enabled = false;
	}

    public void RestoreLight()
    {
        this.Light.enabled = true;
    }
}
