/*
 * Wraps a Slider in a navigable button. Left and right moves, from the event system or from a
 * navigation group, step the value by a fixed share of its range, and the handle sprite follows
 * the selection state. Cycle callbacks fire only when a step changed the value, while
 * OnValueChanged follows every change the Slider reports.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SliderButton : TextButton, IMoveHandler {
	public delegate void ChangeDelegate();

	public static float IncAmountRatio = 0.05f;

	public ChangeDelegate OnCycleRight;
	public ChangeDelegate OnCycleLeft;
	public ChangeDelegate OnValueChanged;

	public Slider Slider;
	public Sprite SliderHandleSelectedSprite;

	private Sprite _sliderHandleNormalSprite;
	private Image _handle;

	public float Value {
		get { return Slider.value; }
		set { Slider.value = value; }
	}

	protected override void Awake() {
		base.Awake();

		_handle = Slider.handleRect.GetComponent<Image>();
		// Caches the handle's original sprite so UpdateSelection can restore it after deselection.
		_sliderHandleNormalSprite = _handle.sprite;
	}

	protected override void OnEnable() {
		base.OnEnable();
	}

	public void Init(float minValue, float maxValue, float currentValue) {
		Slider.minValue = minValue;
		Slider.maxValue = maxValue;
		Slider.value = currentValue;
		Slider.onValueChanged.AddListener((float a) => OnSliderChange());
	}

	void OnSliderChange() {
		if (OnValueChanged != null) {
			OnValueChanged();
		}
	}

	public override void PressButton() {
		if (enabled) {
			base.PressButton();
		}
	}

	protected override void UpdateSelection() {
		base.UpdateSelection();

		if (SliderHandleSelectedSprite != null) {
			_handle.sprite = Selected ? SliderHandleSelectedSprite : _sliderHandleNormalSprite;
		}
	}

	public override void MoveSelection(AxisEventData eventData) {
		base.MoveSelection(eventData);

		// Navigation-group moves step the slider only when a group is set. Plain event-system
		// moves arrive through OnMove instead.
		if (enabled && NavGroup != null) {
			DoMove(eventData);
		}
	}

	public void OnMove(AxisEventData eventData) {
		if (enabled) {
			DoMove(eventData);
		}
	}

	void DoMove(AxisEventData eventData) {
		if (eventData.moveDir == MoveDirection.Right) {
			CycleRight();
		}
		else if (eventData.moveDir == MoveDirection.Left) {
			CycleLeft();
		}
	}

	float IncAmount {
		// By default each step is 5% of the range, e.g. a range of 0 to 10 steps by 0.5.
		get { return (Slider.maxValue - Slider.minValue) * IncAmountRatio; }
	}

	public void CycleLeft() {
		float originalValue = Slider.value;
		Slider.value = Mathf.Max(Slider.minValue, Slider.value - IncAmount);

		if (originalValue != Slider.value && OnCycleLeft != null) {
			OnCycleLeft();
		}

		if (PlayDefaultSound) {
			GameUI.PlayButtonSound();
		}
	}

	public void CycleRight() {
		float originalValue = Slider.value;
		// The value is clamped at the top of the range. For example, 9.8 in 0..10 steps to 10, and
		// a further step leaves it unchanged, so no callback fires, though the sound still plays
		// when PlayDefaultSound is set.
		Slider.value = Mathf.Min(Slider.maxValue, Slider.value + IncAmount);

		if (originalValue != Slider.value && OnCycleRight != null) {
			OnCycleRight();
		}

		if (PlayDefaultSound) {
			GameUI.PlayButtonSound();
		}
	}
}
