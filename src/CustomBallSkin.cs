using UnityEngine;

/// <summary>
/// A look the player can pick for the ball: the ball's material and its icon in the skins menu.
/// </summary>
[CreateAssetMenu(menuName = "Custom Ball Skin")]
public class CustomBallSkin : ScriptableObject
{
	public Material Material;
	public Texture PreviewIcon;
	[Tooltip("Skins not in use are left out of the menu and never applied.")]
	public bool InUse = true;
}
