/*
 * On enable, registers itself as the static Instance and applies the current hole's light override
 * when the hole is not a map level. It shows that hole's lens flare, detached at the world origin,
 * or hides it. On Start it becomes the render sun and listens for dark-world changes, keeping the
 * light off while the level is dark, until it is destroyed.
 */
using UnityEngine;

public class MainLightSource : MonoBehaviour
{
  static public MainLightSource Instance { get; private set; }


  public SunLensFlare LensFlare;

  public Light Light;


  public void Init()
  {
    Instance = this;

    Light = GetComponent<Light>();
  }

  void OnEnable()
  {
    Init();

    if (LensFlare != null)
    {
      LensFlare.MainLight = this;

      if (GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel && GameScene.CurrentHole.HasLensFlare)
      {
        LensFlare.gameObject.SetActive(true);
        // Detaching places the flare at the world origin with zero rotation, independent of this
        // light's transform.
        LensFlare.transform.SetParent(null);
        LensFlare.transform.position = Vector3.zero;
        LensFlare.transform.eulerAngles = Vector3.zero;
      }
      else
        LensFlare.gameObject.SetActive(false);
    }

    if (GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel && GameScene.CurrentHole.Lighting.Override3dLight)
    {
      Light.intensity = GameScene.CurrentHole.Lighting.LightIntensity;
      Light.color = GameScene.CurrentHole.Lighting.LightColor;
    }
  }
  
  void Start()
  {
    RenderSettings.sun = GetComponent<Light>();
    
    GameScene.OnDarkWorldChanged += OnDarkModeChanged;
    // Called once immediately so the current dark state applies before any change event fires.
    OnDarkModeChanged();
  }

  void OnDestroy()
  {
    GameScene.OnDarkWorldChanged -= OnDarkModeChanged;
  }

  public void SetActive(bool active)
  {
    Light.enabled = active;
  }
  
  private void OnDarkModeChanged()
  {
		Light.enabled = !GameScene.CurrentLevelIsDark;
  }
}
