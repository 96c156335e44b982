/*
 * Scrolls a ScrollRect's content so that a given child lines up with the content's origin, easing
 * over a real-time duration. Starting a new scroll stops the one in progress.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Peltelix.Core;

public class ScrollRectExt : ScrollRect {
	private Coroutine _scrollRoutine;

	public void ScrollTo(Transform child, float duration) {
		// Forces a layout pass so the positions are current. The coroutine reads them in its first
		// step, which runs before StartCoroutine returns.
		Canvas.ForceUpdateCanvases();

		if (_scrollRoutine != null) {
			StopCoroutine(_scrollRoutine);
		}

		_scrollRoutine = StartCoroutine(UpdateScroll(child, duration));
	}

	IEnumerator UpdateScroll(Transform child, float duration) {
		RealTimer timer = new RealTimer(duration);
		Vector2 startPos = content.anchoredPosition;
		Vector2 viewportLocalPos = transform.InverseTransformPoint(content.position);
		Vector2 childLocalPos = transform.InverseTransformPoint(child.position);
		// The offset between content and child, taken in this view's local space, becomes the
		// content's target anchored position.
		Vector2 endPos = viewportLocalPos - childLocalPos;

		// Clamp value so we don't go out of bounds
		if (!horizontal) {
			endPos.x = content.anchoredPosition.x;
		}
		else {
			// For example, content 800 wide keeps x within -400 to 400. A disabled axis keeps its
			// current value.
			endPos.x = Mathf.Clamp(endPos.x, -content.sizeDelta.x * 0.5f, content.sizeDelta.x * 0.5f);
		}
		if (!vertical) {
			endPos.y = content.anchoredPosition.y;
		}
		else {
			endPos.y = Mathf.Clamp(endPos.y, -content.sizeDelta.y * 0.5f, content.sizeDelta.y * 0.5f);
		}

		if (duration == 0) {
			content.anchoredPosition = endPos;
		}
		else {
			while (!timer.Expired) {
				yield return null;
				float fraction = iTween.FloatInterp(0, 1, timer.ElapsedFraction, iTween.EaseType.easeInOutCubic);
				content.anchoredPosition = Vector2.Lerp(startPos, endPos, fraction);
			}
		}

		_scrollRoutine = null;
	}
}
