/*
 * Each frame sets a rect's width to a share of the main canvas width, capped at MaxWidth, or
 * scales the object instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HorizStretcher : MonoBehaviour
{
    public RectTransform Rect;
    public float MaxWidth = 5000f;
    public float MaxScreenRatio = 1;
    public bool ScaleInstead;

    // Update is called once per frame
    void Update()
    {
        Vector2 size = Rect.sizeDelta;

        float mainSize = GameUI.Instance.Canvas.GetComponent<RectTransform>().sizeDelta.x;
        float scale = 1f;
        // Multiplies the x scales of non-canvas ancestors so the width is in local units: canvas
        // 1920, ratio 1 and parent scale 0.5 give 3840.
        Transform t = transform.parent;
        while (t != null)
        {
            if (!t.GetComponent<Canvas>())
            {
                scale *= t.localScale.x;
            }
            t = t.parent;
        }

        size.x = Mathf.Min(MaxWidth, MaxScreenRatio * mainSize / scale);

        if (ScaleInstead)
        {
            // Below the cap the object scales instead, so 3840 of 5000 gives a scale of 0.768.
            if (size.x < MaxWidth)
            {
                scale = (size.x) / MaxWidth;
                transform.localScale = new Vector3(scale, scale, scale);
            }
        }
        else
        {
            Rect.sizeDelta = size;
        }
    }
}
