/*
 * Slides a vertical and a horizontal panel on or off screen one after the other with real-time
 * linear interpolation, optionally waits on a fade callback, then reports which direction
 * finished. Its Canvas shows only when SetActive(true) has been called and a slide has made it
 * visible. Reset clears visibility, so the next SetActive leaves the Canvas hidden.
 */
using System.Collections;
using UnityEngine;

public class SlidingPanels : MonoBehaviour {
	public delegate void OnFinishedSlideOffDelegate();
	public delegate void OnFinishedSlideOnDelegate();
	public delegate bool UpdateFadeDelegate();

	public RectTransform VertPanel;
	public RectTransform HorizPanel;
	
	public GameObject Canvas;

	public float VertPanelStartY = 1000;
	public float VertPanelEndY = -37;
	public float VertPanelExitY = -1000;

	public float HorizPanelStartX = -380;
	public float HorizPanelEndX = -44.0f;
	public float HorizPanelExitX = 270;

	public float VertPanelAnimTime = 0.4f;
	public float HorizPanelAnimTime = 0.4f;

	public bool SlideHorizPanelOnFirst;
	public UpdateFadeDelegate UpdateFade;
	public OnFinishedSlideOffDelegate OnFinishedSlideOff;
	public OnFinishedSlideOnDelegate OnFinishedSlideOn;

	private bool _slideOn;
	private bool _isSliding;
	private bool _active;
	private bool _visible;

	public bool IsSliding {
		get { return _isSliding;  }
	}

	void Awake() {
		// Hidden until a slide starts.
		Canvas.SetActive(false);
	}

	public void SetActive(bool active) {
		_active = active;
		Canvas.SetActive(_active && _visible);
	}

	public void Reset() {
		_visible = false;
	}

	public void StartSliding(bool slideOn) {
		gameObject.SetActive(true);

		_slideOn = slideOn;

		// If a slide is already running, only the direction changes. The running coroutine reads
		// _slideOn at its next decision and does not restart.
		if (!_isSliding) {
			StartCoroutine(SlidePanels());
		}
	}

	public IEnumerator SlidePanels() {
		_isSliding = true; 
		_visible = true;

		if (_active) {
			Canvas.SetActive(true);
		}

		// A slide on always starts the panels from their start positions. The vertical panel moves
		// first unless SlideHorizPanelOnFirst is set, in which case the horizontal one goes first.
		do {
			if (_slideOn) {
				Vector2 vertPos = VertPanel.anchoredPosition;
				vertPos.y = VertPanelStartY;
				VertPanel.anchoredPosition = vertPos;

				Vector2 horizPos = HorizPanel.anchoredPosition;
				horizPos.x = HorizPanelStartX;
				HorizPanel.anchoredPosition = horizPos;

				if (SlideHorizPanelOnFirst) {
					RealTimer timer = new RealTimer(HorizPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						horizPos.x = Mathf.Lerp(HorizPanelStartX, HorizPanelEndX, timer.ElapsedFraction);
						HorizPanel.anchoredPosition = horizPos;
					}

					timer.Start(VertPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						vertPos.y = Mathf.Lerp(VertPanelStartY, VertPanelEndY, timer.ElapsedFraction);
						VertPanel.anchoredPosition = vertPos;
					}
				}
				else {
					RealTimer timer = new RealTimer(VertPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						vertPos.y = Mathf.Lerp(VertPanelStartY, VertPanelEndY, timer.ElapsedFraction);
						VertPanel.anchoredPosition = vertPos;
					}

					timer.Start(HorizPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						horizPos.x = Mathf.Lerp(HorizPanelStartX, HorizPanelEndX, timer.ElapsedFraction);
						HorizPanel.anchoredPosition = horizPos;
					}
				}
			}

			if (UpdateFade != null) {
				// Waits frame by frame until UpdateFade returns true. With no callback, the slide
				// goes straight on.
				while (!UpdateFade()) {
					yield return null;
				}
			}

			if (!_slideOn) {
				// A slide off animates from the end positions toward the exit ones, in the reverse
				// order of a slide on: vertical before horizontal when SlideHorizPanelOnFirst is
				// set. The local named horizPos holds VertPanel's position, and vertPos holds
				// HorizPanel's.
				Vector2 horizPos = VertPanel.anchoredPosition;
				Vector2 vertPos = HorizPanel.anchoredPosition;

				if (SlideHorizPanelOnFirst) {
					RealTimer timer = new RealTimer(VertPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						horizPos.y = Mathf.Lerp(VertPanelEndY, VertPanelExitY, timer.ElapsedFraction);
						VertPanel.anchoredPosition = horizPos;
					}

					timer.Start(HorizPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						vertPos.x = Mathf.Lerp(HorizPanelEndX, HorizPanelExitX, timer.ElapsedFraction);
						HorizPanel.anchoredPosition = vertPos;
					}
				}
				else {
					RealTimer timer = new RealTimer(HorizPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						vertPos.x = Mathf.Lerp(HorizPanelEndX, HorizPanelExitX, timer.ElapsedFraction);
						HorizPanel.anchoredPosition = vertPos;
					}

					timer.Start(VertPanelAnimTime);

					while (!timer.Expired) {
						yield return null;
						horizPos.y = Mathf.Lerp(VertPanelEndY, VertPanelExitY, timer.ElapsedFraction);
						VertPanel.anchoredPosition = horizPos;
					}
				}
			}

		} while (UpdateFade != null && !UpdateFade());

		// The loop above reruns the whole pass when UpdateFade, asked again, returns false.
		_isSliding = false;

		if (!_slideOn && OnFinishedSlideOff != null) {
			OnFinishedSlideOff();
		}
		else if (_slideOn && OnFinishedSlideOn != null) {
			OnFinishedSlideOn();
		}

		// Only a finished slide off deactivates this object, and it does so after its callback has
		// run.
		if (!_slideOn) {
			gameObject.SetActive(false);
		}

		// Visibility ends equal to the final direction, so the Canvas stays up after a slide on
		// and is hidden after a slide off.
		_visible = _slideOn;

		if (!_visible) {
			Canvas.SetActive(false);
		}
	}
}
