/*
 * Registers the most recently enabled back light as the static Instance and, when the current hole
 * is not a map level and overrides 3D lighting, copies that hole's intensity and color onto the
 * attached Light.
 */
using UnityEngine;

public class BackLightSource : MonoBehaviour
{
  static public BackLightSource Instance { get; private set; }
  
  public Light Light;

  public void Init()
  {
    // Init runs on every enable, so Instance ends up pointing at whichever back light was enabled
    // last.
    Instance = this;
    Light = GetComponent<Light>();
  }

  void OnEnable()
  {
    Init();
    if (GameScene.CurrentHole != null && !GameScene.CurrentHole.IsMapLevel && GameScene.CurrentHole.Lighting.Override3dLight)
    {
      Light.intensity = GameScene.CurrentHole.Lighting.LightIntensity;
      Light.color = GameScene.CurrentHole.Lighting.LightColor;
    }
  }

  public void SetActive(bool active)
  {
    Light.enabled = active;
  }
}
