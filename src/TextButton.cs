/*
 * Turns a menu entry, with or without a uGUI Button, into something that shows selection and can
 * be pressed. Selection is shown by toggling a cursor object, scaling its graphic and recolouring
 * text and child graphics. A press fires a delegate, a UnityEvent and a sound. DoInit records the
 * base colours and hooks the Button's onClick. Enable, select, deselect and pointer events all
 * lead into SetSelected and UpdateSelection, which drive DoSelectAnim and UpdateContentsColours.
 * Navigation is rewritten a frame after enable or Start, using override objects and, when a
 * ButtonNavGroup applies, cached neighbours limited to that group. A coroutine can also poll
 * Rewired actions to press the button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using Rewired;
using UnityEngine.Events;
using Peltelix.Core;

public class TextButton : MonoBehaviour, ISelectHandler, IDeselectHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
	/// <summary>
	/// Receives the pressed button; PressButton calls it first, before ButtonClick and the sound.
	/// </summary>
	public delegate void OnButtonClickedDelegate( TextButton button );
	public OnButtonClickedDelegate OnButtonClicked;

	/// <summary>
	/// Raised at the end of every UpdateSelection, so on each SetSelected call and each OnEnable,
	/// even when the selected state did not change.
	/// </summary>
	public System.Action OnSelectionChanged;

	public UnityEvent ButtonClick;

	public float SelectedScale = 1.1f;
	public Color SelectedColor = Color.white;
	public Color DisabledColor = Color.grey;

	public Image Graphics;
	public TextMeshProUGUI Text;
	public TextMeshProUGUI SecondaryText;

	public bool RecolorTextOnSelection = false;

	public GameObject SelectedCursor;

    /// <summary>
    /// Taken from Text if set, else from Graphics, once in DoInit; restored when highlight ends
    /// while RecolorTextOnSelection is on.
    /// </summary>
    protected Color _baseColor;

	public bool Selected { get; set; }

	public bool IsDefaultButton = false;

	/// <summary>
	/// Starts from Button.IsInteractable in DoInit and is then changed only by SetInteractible.
	/// When false, ListenForInput ignores presses and UpdateContentsColours uses DisabledColor and
	/// DisabledContentsAlpha.
	/// </summary>
	private bool _interactible = true;

	protected Button _button;

	public GameObject NavigationOverrideUp;
	public GameObject NavigationOverrideDown;
	public GameObject NavigationOverrideLeft;
	public GameObject NavigationOverrideRight;
	/// <summary>
	/// Filled by CacheNav and set to null when EnforceNavGroupPolicies rejects them. MoveSelection
	/// reads them, and UpdateButtonNavForViewport writes them back into the Button when there is no
	/// nav group.
	/// </summary>
	Selectable _cachedNavigationUp;
	Selectable _cachedNavigationDown;
	Selectable _cachedNavigationLeft;
	Selectable _cachedNavigationRight;
	/// <summary>
	/// Makes DoInit run once, whichever of Awake, DoInitIfPossible, DoSelectAnim or SetInteractible
	/// reaches it first.
	/// </summary>
	private bool _doneInit = false;

	public CanvasGroup ContentsGroup;
	public float DisabledContentsAlpha = 0.5f;
	UnityEngine.UI.Graphic[] _graphicsInsideContents;
	/// <summary>
	/// Index-aligned with _graphicsInsideContents: entry i is graphic i's colour at init, or white
	/// for Graphic types other than the four checked.
	/// </summary>
	List<Color> _graphicDefaultColours = new List<Color>();

	[System.NonSerialized]
	public bool RecolourImagesOnSelection = true;

	public bool SelectIfHighlightedByCursor = true;
	
	/// <summary>
	/// Rewired action polled by ListenForInput; when empty, no polling coroutine starts.
	/// </summary>
	public string InputActionToListenFor;
	public string AltInputAction;
	public bool ListenForInputOnlyOncePerEnable = true;

	public bool PlayDefaultSound = true;

	public Button Button {
		get {
			return _button;
		}
	}

	[System.NonSerialized]
	public PlayerInfo SpecificPlayerForInput =  null;

	[LocalizeAttribute(true, 1)]
	public string SwitchText = "";

	/// <summary>
	/// Set when SetSelected is called from code rather than from selection events. The next
	/// OnEnable then keeps that state for a button with no Button instead of forcing it to false.
	/// It is cleared after that OnEnable and on disable.
	/// </summary>
	bool _selectionOverriden =  false;

	ButtonNavGroup _navGroup;

	public ButtonNavGroup NavGroup {
		get {
			return _navGroup;
		}
	}

	/// <summary>
	/// Records whether the Button's object and component were active at init;
	/// UpdateViewportReference only rewrites navigation for buttons where this is true.
	/// </summary>
	bool _buttonWasActive = false;

	public bool CheckForViewport = false;

	protected virtual void Awake() {
		if(!_doneInit) {
			DoInit();
		}
	} 

	public void DoInitIfPossible() {
		if(!_doneInit) {
			DoInit();
		}
	}

	/// <summary>
	/// Must run before any colour update, since UpdateContentsColours indexes
	/// _graphicDefaultColours and restores _baseColor from here.
	/// </summary>
	void DoInit() {

		_doneInit = true;

		if(Text != null) {
			_baseColor = Text.color;
		} else if(Graphics != null) {
			_baseColor = Graphics.color;
		}

        _button = GetComponent<Button>();

		if(_button != null)
		{
			// Routes the Button's click, from pointer or submit, through OnButtonPress into
			// PressButton.
			_button.onClick.AddListener(OnButtonPress);
		}

		_interactible = _button != null ? _button.IsInteractable() : true;

		if(ContentsGroup != null) {
			// Includes inactive children, so hidden graphics also get a stored colour and the
			// indices stay aligned.
			_graphicsInsideContents = ContentsGroup.GetComponentsInChildren<UnityEngine.UI.Graphic>(true);

			for(int graphicI = 0; graphicI < _graphicsInsideContents.Length; graphicI++) {
				Color graphicColour = Color.white;
				UnityEngine.UI.Graphic g = _graphicsInsideContents[graphicI];
				// Uses the cast together with Unity's implicit Object-to-bool, so a branch runs
				// only when the cast gives a live object.
				if(g  as UnityEngine.UI.Text) {
					graphicColour = (g as UnityEngine.UI.Text).color;
				} else if(g  as TextMeshProUGUI) {
					graphicColour = (g as TextMeshProUGUI).color;
				} else if(g  as UnityEngine.UI.Image) {
					graphicColour = (g as UnityEngine.UI.Image).color;
				} else if(g  as UnityEngine.UI.RawImage) {
					graphicColour = (g as UnityEngine.UI.RawImage).color;
				}

				_graphicDefaultColours.Add(graphicColour);
			}
		}

		if(_button != null) {
			_buttonWasActive = _button.gameObject.activeSelf && _button.enabled;
		}

	}


	/// <summary>
	/// With a nav group the group takes the selection; otherwise the global EventSystem is set
	/// directly.
	/// </summary>
	void SetSelectedButton(GameObject buttonObject) {
		if(_navGroup != null) {
			_navGroup.SelectedObject = buttonObject;
		} else {
			EventSystem.current.SetSelectedGameObject(buttonObject);
		}
	}

	protected virtual void OnEnable()
	{
		// Links to the parent nav group only until CacheNav has finished.
		if(CheckForViewport && !_cachedNav) {
			UpdateViewportReference(GetComponentInParent<ButtonNavGroup>());
		}

		if(Selected && _button != null) {
			// On the EventSystem path, setting null first stops a reselect of the already current
			// object from being skipped as a no-op, so select callbacks still fire.
			SetSelectedButton(null);
			SetSelectedButton(_button.gameObject);

			if(_navGroup !=null) {
				_navGroup.SelectedObject = gameObject;
			} else {
				_button.Select();
			}
			// Overrides are applied one frame later through UpdateNavDelayed.
			if(!_replacedNavOverrides) {
				StartCoroutine(UpdateNavDelayed());
			}
		}
		UpdateSelection();
		// A button with no Button has no EventSystem selection to restore, so it starts unselected
		// unless code set its state just before enabling.
		if(_button == null && !_selectionOverriden) {
			SetSelected(false);
		}
		_selectionOverriden = false;

		if(!string.IsNullOrEmpty(InputActionToListenFor)) {
			StartCoroutine(ListenForInput());
		}
	}

	void OnDisable() {
		_selectionOverriden = false;
	}

	/// <summary>
	/// Starts CacheNav on the first call. Later calls reapply navigation for the new group only
	/// once the Button was active at init and both the cache and the overrides are ready.
	/// </summary>
	public void UpdateViewportReference(ButtonNavGroup navGroup) {

		_navGroup = navGroup;


		if(!_cachedNav) {
			StartCoroutine(CacheNav());
		}

		if(_button != null && _buttonWasActive && _replacedNavOverrides && _cachedNav) {
			UpdateButtonNavForViewport();
		}
	}

	/// <summary>
	/// With a group, navigation becomes explicit with no links, so Unity cannot jump outside the
	/// group and MoveSelection uses the cache instead. Without a group, the cached neighbours are
	/// restored and _cachedNav is cleared, so the next UpdateViewportReference caches again.
	/// </summary>
	void UpdateButtonNavForViewport()
	{
		Navigation nav = _button.navigation;

		if(_navGroup != null) {
			nav.mode = Navigation.Mode.Explicit;

			nav.selectOnDown = null;
			nav.selectOnUp = null;
			nav.selectOnLeft = null;
			nav.selectOnRight = null;
		} else {
			_cachedNav =  false;
			nav.selectOnDown = _cachedNavigationDown;
			nav.selectOnUp = _cachedNavigationUp;
			nav.selectOnLeft = _cachedNavigationLeft;
			nav.selectOnRight = _cachedNavigationRight;
		}
		_button.navigation = nav;
	}

	/// <summary>
	/// Yields before every check, so a button-down in the frame the button was enabled is not seen.
	/// </summary>
	IEnumerator ListenForInput()
	{
		while(true) {
			yield return null;
			if(_interactible) {
				bool pressed = false;
				if(SpecificPlayerForInput != null && SpecificPlayerForInput.PlayerInput != null) {
					if(SpecificPlayerForInput.PlayerInput.GetButtonDown(InputActionToListenFor)) {
						pressed = true;
					}
				} else if(ReInput.players.GetSystemPlayer().GetButtonDown(InputActionToListenFor)) {
					pressed = true;
				}  else if(GameScene.Players[0].PlayerInput.GetButtonDown(InputActionToListenFor)) {
					pressed = true;
				}
				if(!pressed && !string.IsNullOrEmpty(AltInputAction)) {
					if(SpecificPlayerForInput != null && SpecificPlayerForInput.PlayerInput != null) {
						if(SpecificPlayerForInput.PlayerInput.GetButtonDown(AltInputAction)) {
							pressed= true;
						}
					} else if(ReInput.players.GetSystemPlayer().GetButtonDown(AltInputAction) || GameScene.Players[0].PlayerInput.GetButtonDown(AltInputAction)) {
						pressed = true;
					}					
				}

				if(pressed) {
					PressButton();
					if(ListenForInputOnlyOncePerEnable) {
						// Stops every coroutine on this component, including this loop, so the
						// action presses at most once per enable.
						StopAllCoroutines();
					}
				}
			}
		}
	}

	void Start()
	{
		// Runs in Start, after Awake and OnEnable, so the default entry takes the first selection.
		if(IsDefaultButton && _button != null)
		{
			SetSelectedButton(_button.gameObject);
			StartCoroutine(UpdateNavDelayed());
		}
	}

	protected virtual void OnButtonPress()
	{
		PressButton();
	}

	/// <summary>
	/// Reached from Button clicks, polled input, and pointer clicks on entries with no Button; the
	/// sound plays last unless PlayDefaultSound is off.
	/// </summary>
	public virtual void PressButton()
	{
		if(OnButtonClicked != null)
			OnButtonClicked(this);

		ButtonClick.Invoke();

		if(PlayDefaultSound) {
			GameUI.PlayButtonSound();
		}

	}

	bool _replacedNavOverrides =  false;

	IEnumerator UpdateNavDelayed()
	{
		yield return null;

		ReplaceNavWithOverrides();
	}



	/// <summary>
	/// True only when the target has a TextButton in the same nav group. Null targets and targets
	/// without a TextButton fail, so CacheNav drops them.
	/// </summary>
	public bool EnforceNavGroupPolicies(Selectable targetButton) {

		if(targetButton == null) {
			return false;
		}

		TextButton targetNavObject = targetButton.GetComponent<TextButton>();

		return targetNavObject != null && targetNavObject.NavGroup == _navGroup;

	}

	bool _cachedNav =  false;
	/// <summary>
	/// Waits one frame before using Unity's Find methods. Neighbours are looked up and filtered
	/// only with CheckForViewport, but the result is applied and _cachedNav set either way. An
	/// entry with no Button does nothing here.
	/// </summary>
	IEnumerator CacheNav() {

		if(_button != null) {

			yield return null;

			if(CheckForViewport) {
				_cachedNavigationDown = _button.FindSelectableOnDown();
				_cachedNavigationUp = _button.FindSelectableOnUp();
				_cachedNavigationLeft = _button.FindSelectableOnLeft();
				_cachedNavigationRight = _button.FindSelectableOnRight();

				//fail the references that are outside the viewport
				if(!EnforceNavGroupPolicies(_cachedNavigationDown)) {
					_cachedNavigationDown = null;
				}

				if(!EnforceNavGroupPolicies(_cachedNavigationUp)) {
					_cachedNavigationUp = null;
				}

				if(!EnforceNavGroupPolicies(_cachedNavigationLeft)) {
					_cachedNavigationLeft = null;
				}

				if(!EnforceNavGroupPolicies(_cachedNavigationRight)) {
					_cachedNavigationRight = null;
				}
			}

			UpdateButtonNavForViewport();

			_cachedNav = true;
		}
	}

	/// <summary>
	/// For each override object, picks one Selectable among its children and writes it into the
	/// Button's navigation; directions without an override keep their link.
	/// </summary>
	void ReplaceNavWithOverrides()
	{
		if(_button!= null)
		{
			if(NavigationOverrideUp != null)
			{
				Selectable[] selectablesUp = NavigationOverrideUp.GetComponentsInChildren<Selectable>();
				if(selectablesUp.Length > 0) {
					Navigation nav = _button.navigation;
					// The predicate favours a candidate b that is navigable and, once a best a
					// exists, lies lower in world y; GetBestElement decides the winner from it.
					nav.selectOnUp = selectablesUp.GetBestElement((a,b) => {
						return b.navigation.mode != Navigation.Mode.None && (a == null || b.transform.position.y < a.transform.position.y );
					});
					_button.navigation = nav;
				}
			}

			if(NavigationOverrideDown != null)
			{
				Selectable[] selectablesDown = NavigationOverrideDown.GetComponentsInChildren<Selectable>();
				if(selectablesDown.Length > 0) {
					Navigation nav = _button.navigation;
					nav.selectOnDown = selectablesDown.GetBestElement((a,b) => {
						return b.navigation.mode != Navigation.Mode.None && (a == null || b.transform.position.y > a.transform.position.y );
					});

					_button.navigation = nav;
				}
			}

			if(NavigationOverrideRight != null)
			{
 				Selectable[] selectables = NavigationOverrideRight.GetComponentsInChildren<Selectable>();
				if(selectables.Length > 0) {
					Navigation nav = _button.navigation;
					// Right favours a smaller world x and left a larger one, as in these
					// predicates.
					nav.selectOnRight = selectables.GetBestElement((a,b) => {
						return b.navigation.mode != Navigation.Mode.None && (a == null || b.transform.position.x < a.transform.position.x );
					});

					_button.navigation = nav;
				}
			}

			if(NavigationOverrideLeft != null)
			{
 				Selectable[] selectables = NavigationOverrideLeft.GetComponentsInChildren<Selectable>();
				if(selectables.Length > 0) {
					Navigation nav = _button.navigation;
					nav.selectOnLeft = selectables.GetBestElement((a,b) => {
						return b.navigation.mode != Navigation.Mode.None && (a == null || b.transform.position.x > a.transform.position.x );
					});

					_button.navigation = nav;
				}
			}
		}

		// Set even with no Button, so OnSelect does not try again.
		_replacedNavOverrides = true;
	}

	public void DoSelect()
	{
		OnSelect(null);
	}

	public void DoDeselect()
	{
		OnDeselect(null);
	}

	#region ISelectHandler implementation

	public void OnSelect (BaseEventData eventData)
	{
		SetSelected(true, true);
		// Applies the overrides now if selection came before UpdateNavDelayed ran.
		if(!_replacedNavOverrides) {
			ReplaceNavWithOverrides();
		}
	}

	#endregion

	#region IDeselectHandler implementation

	public void OnDeselect (BaseEventData eventData)
	{
		SetSelected(false, true);
	}

	#endregion

	#region IPointerEnterHandler, IPointerExitHandler implementation

	/// <summary>
	/// Acts only while the OS cursor is visible. With SelectIfHighlightedByCursor, an interactable
	/// or Button-less entry takes real selection. Otherwise only the cursor and highlight colours
	/// are shown and selection is left alone.
	/// </summary>
	public virtual void OnPointerEnter (PointerEventData eventData)
	{
		if(Cursor.visible) {
			if(SelectIfHighlightedByCursor) {
				if(_button == null || _button.interactable) {
					ForceSelection();
					return;
				}
			} else  if(SelectedCursor != null) {
				SelectedCursor.SetActive(true);
				UpdateContentsColours(true);
			}
		}
	}

	public virtual void OnPointerExit (PointerEventData eventData)
	{
		// Entries whose Button navigates keep selection after the pointer leaves, so keyboard or
		// pad focus stays; other entries drop it.
		if(_button == null || _button.navigation.mode == Navigation.Mode.None) {
			if(SelectIfHighlightedByCursor) {
				SetSelected(false);
			}
		}


		if(!SelectIfHighlightedByCursor && SelectedCursor != null && !Selected) {
			SelectedCursor.SetActive(false);
			UpdateContentsColours(false);
		}
	}

	#endregion

	#region IPointerClickHandler implementation

	/// <summary>
	/// Entries with a Button are pressed through onClick instead, so each click presses only once.
	/// </summary>
	public void OnPointerClick (PointerEventData eventData)
	{
		if(_button == null) {
			PressButton();
		}
	}

	#endregion

	/// <summary>
	/// Needs a Button; the onClick listener added in DoInit then reaches PressButton.
	/// </summary>
	public virtual void SubmitSelection(BaseEventData eventData)
	{
		_button.onClick.Invoke();
	}

	public virtual void CancelSelection(BaseEventData eventData)
	{
	}

	/// <summary>
	/// Does nothing until CacheNav has finished, and moves only to targets that carry a TextButton.
	/// </summary>
	public virtual void MoveSelection(AxisEventData eventData)
	{
		if(_cachedNav) {
			Selectable target = GetButtonToMoveTo(eventData.moveDir);

			if(target != null) {
				TextButton b = target.GetComponent<TextButton>();

				if(b != null) {
					Debug.Log(string.Format("{0} : {1} = {2} -> {3}", Time.time, name, eventData.moveDir, target.name));
					b.ForceSelection();
				}
			}
		}

	}

	/// <summary>
	/// Returns null when there is no Button, its mode is None, or the direction is not one of the
	/// four.
	/// </summary>
	Selectable GetButtonToMoveTo(MoveDirection moveDir)
	{
		if(_button != null && _button.navigation.mode != Navigation.Mode.None) {
			switch(moveDir) {
				case MoveDirection.Down:
					return _cachedNavigationDown;
				case MoveDirection.Up:
					return _cachedNavigationUp;
				case MoveDirection.Left:
					return _cachedNavigationLeft;
				case MoveDirection.Right:
					return _cachedNavigationRight;
			}
		}

		return null;
	}

	protected virtual void DoSelectAnim()
	{
		if(!_doneInit) {
			DoInit();
		}

		if(SelectedCursor != null)
			SelectedCursor.SetActive(Selected);

		UpdateContentsColours(Selected);
	}

	/// <summary>
	/// Highlight picks between SelectedColor and the stored defaults. A disabled entry gets
	/// DisabledColor text and DisabledContentsAlpha whatever the highlight.
	/// </summary>
	protected virtual void UpdateContentsColours(bool highlighted) {
		if(RecolorTextOnSelection && Text != null) {
			if(_interactible) {
				Text.color = highlighted ? SelectedColor : _baseColor;
			} else {
				Text.color = DisabledColor;
			}
			if(SecondaryText)
				SecondaryText.color = Text.color;
		}

		if(Graphics != null) {
			float s = highlighted ? 1.1f : 1f;
			Graphics.transform.localScale = new Vector3(s,s,s);

			if(RecolorTextOnSelection) {
				Graphics.color = highlighted ? SelectedColor : _baseColor;
			}
		}

		if(ContentsGroup != null) {
			ContentsGroup.alpha = _interactible ? 1.0f :  DisabledContentsAlpha;
			if(_graphicsInsideContents != null && RecolorTextOnSelection) {
				for(int graphicI = 0; graphicI < _graphicsInsideContents.Length; graphicI++) {
					UnityEngine.UI.Graphic g = _graphicsInsideContents[graphicI];

					// Safe to index because DoInit filled this list from the same array.
					Color graphicCol = highlighted ? SelectedColor : _graphicDefaultColours[graphicI];
					if(g  as UnityEngine.UI.Text) {
						(g as UnityEngine.UI.Text).color = graphicCol;
					} else if(g  as TextMeshProUGUI) {
						(g as TextMeshProUGUI).color = graphicCol;
					} else if(g  as UnityEngine.UI.Image) {
						(g as UnityEngine.UI.Image).color =  RecolourImagesOnSelection ? graphicCol : _graphicDefaultColours[graphicI];
					} else if(g  as UnityEngine.UI.RawImage) {
						(g as UnityEngine.UI.RawImage).color = graphicCol;
					}
				}
			}
		}
	}

	/// <summary>
	/// With a Button, Selected is set later by the OnSelect that the EventSystem or group raises;
	/// without one, the state is set at once.
	/// </summary>
	public void ForceSelection() {

		if(_button != null) {
			SetSelectedButton(_button.gameObject);
		} else {
			SetSelected(true);
		}
	}

	protected virtual void UpdateSelection()
	{
		if(SecondaryText) {
			SecondaryText.color = Selected ? _button.colors.highlightedColor : _button.colors.normalColor;
		}

		DoSelectAnim();

		if(OnSelectionChanged != null)
			OnSelectionChanged();
	}

	/// <summary>
	/// fromEvents is true for EventSystem callbacks; false marks the state as set by code.
	/// Selecting an already selected button from code pushes the selection again.
	/// </summary>
	public virtual void SetSelected(bool select, bool fromEvents = false)
	{
		bool was = Selected;
		Selected = select;

		_selectionOverriden = !fromEvents;

		if(!fromEvents && _button != null) {
			if(select) {
				if(was) {
					SetSelectedButton(_button.gameObject);
				}
			} else if(Selected) {
				SetSelectedButton(null);
			}
		}

		UpdateSelection();

	}

	/// <summary>
	/// Runs init first so DoInit cannot later overwrite _interactible with the Button's state.
	/// Visuals refresh here only with RecolorTextOnSelection; otherwise the new alpha waits for the
	/// next selection update.
	/// </summary>
	public virtual void SetInteractible(bool interactible) {

		if(!_doneInit) {
			DoInit();
		}

		if(_button != null) {
			_button.interactable = interactible;
		}

		_interactible = interactible;
		if(RecolorTextOnSelection) {
			DoSelectAnim();
		}
	}
}
