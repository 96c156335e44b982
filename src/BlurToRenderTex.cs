using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class BlurToRenderTex : BlurOptimized
{
  public bool renderTextureOnly = true;

  public RenderTexture renderTexture;

  private void Awake()
  {
    // The shader is found by name; it must be included in the build or the lookup returns null.
    blurShader = Shader.Find("Hidden/FastBlur");
    
    GameUI.OnBlurChanged += OnBlurChanged;
    // Starts disabled unless the blur is already showing, so no blur pass runs until OnBlurChanged
    // turns it on.
    if (GameUI.Instance != null && GameUI.Instance.ShowScreenBlur)
    {
      OnBlurChanged(true);
    }
    else
    {
      // Don't waste the GPU cycle if we're not showing anything
      enabled = false;
    }
  }

  private void OnDestroy()
  {
    GameUI.OnBlurChanged -= OnBlurChanged;
  }

  private void OnBlurChanged(bool showing)
  {
    enabled = showing;
  }

  /// <summary>
  /// With a target texture the blur is always rendered into it; renderTextureOnly then passes the
  /// unblurred source to screen.
  /// </summary>
  public void OnRenderImage(RenderTexture source, RenderTexture destination)
  {
    if (renderTexture != null)
    {
      // Draw to target only
      base.OnRenderImage(source, renderTexture);
    }

    if (renderTextureOnly)
    {
      // Draw to screen only
      Graphics.Blit(source, destination);
    }
    else if (renderTexture == null)
    {
      base.OnRenderImage(source, destination);
    }
    else
    {
      // Draw target to screen
      Graphics.Blit(renderTexture, destination);
    }
  }
}
