/*
 * Starts and stops a particle effect by toggling its GameObject. While active, a coroutine eases
 * the particles' start color each frame toward one color shared by all instances through
 * SetFXColor. Stopping stops emission, then deactivates the object once no particles remain, or at
 * once if there is no ParticleSystem.
 */
using UnityEngine;
using System.Collections;

public class EffectController : MonoBehaviour
{
  static private Color desiredFXColor = Color.white;


  public bool UseStageFXColour = false;
  public bool Active = false;


  private ParticleSystem particles;


  void Awake()
  {
    particles = GetComponent<ParticleSystem>();

    if (Active)
    {
      // Active is cleared first so that StartEffect sees an inactive effect and launches the color
      // coroutine.
      Active = false;
      StartEffect();
    }
    else
      gameObject.SetActive(false);
  }

  public virtual void StartEffect()
  {
    gameObject.SetActive(true);

    if (!Active)
      StartCoroutine(UpdateFX());
    
    Active = true;
    if (particles != null)
      particles.Play();
  }

  public virtual void StopEffect()
  {
    StopAllCoroutines();

    if (Active)
    {
      StopFX();
      Active = false;
    }
  }

  protected virtual void StopFX()
  {
    if (particles != null)
    {
      if (gameObject.activeSelf)
        StartCoroutine(WaitForParticles());

      particles.Stop();
    }
    else
      gameObject.SetActive(false);
  }

  protected virtual IEnumerator WaitForParticles()
  {
    while (particles.particleCount > 0)
      yield return null;

    // If StartEffect ran during the wait, Active is true again and the object stays on.
    if (!Active)
      gameObject.SetActive(false);
  }


  static public void SetFXColor(Color color)
  {
    desiredFXColor = color;
  }

  private void UpdateColor()
  {
    Color color = particles.startColor;
    if (!color.Equals(desiredFXColor))
    {
      // Each channel moves at most 2 units per second, so at 60 fps it steps about 0.033 per frame
      // and a full 0 to 1 change takes half a second.
      color.r = Mathf.MoveTowards(color.r, desiredFXColor.r, Time.deltaTime * 2.0f);
      color.g = Mathf.MoveTowards(color.g, desiredFXColor.g, Time.deltaTime * 2.0f);
      color.b = Mathf.MoveTowards(color.b, desiredFXColor.b, Time.deltaTime * 2.0f);
      particles.startColor = color;
    }
  }

  private IEnumerator UpdateFX()
  {
    while (true)
    {
      yield return null;
      
      if (UseStageFXColour)
        UpdateColor();
    }
  }
}
