using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sizes its RectTransform to the preferred size of the layout elements on the same object (text,
/// images, layout groups), like ContentSizeFitter, but no wider than maxWidth and no taller than
/// maxHeight; -1 leaves a side unbounded. The width is fitted first, so wrapped text measures its
/// height at the clamped width.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ContentSizeFitterWithMax : MonoBehaviour
{
	public float maxWidth = -1f;

	public float maxHeight = -1f;

	void OnEnable()
	{
		Fit();
	}

	void LateUpdate()
	{
		Fit();
	}

	private void Fit()
	{
		RectTransform rect = transform as RectTransform;
		if (rect == null)
			return;
		Component[] components = GetComponents<Component>();
		bool found = false;
		float width = 0f;
		for (int i = 0; i < components.Length; i++)
		{
			ILayoutElement element = components[i] as ILayoutElement;
			if (element == null)
				continue;
			found = true;
			element.CalculateLayoutInputHorizontal();
			width = Mathf.Max(width, element.preferredWidth);
		}
		if (!found)
			return;
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Clamp(width, maxWidth));

		float height = 0f;
		for (int i = 0; i < components.Length; i++)
		{
			ILayoutElement element = components[i] as ILayoutElement;
			if (element == null)
				continue;
			element.CalculateLayoutInputVertical();
			height = Mathf.Max(height, element.preferredHeight);
		}
		rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Clamp(height, maxHeight));
	}

	private static float Clamp(float size, float max)
	{
		return max >= 0f ? Mathf.Min(size, max) : size;
	}
}
