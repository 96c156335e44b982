/*
 * Draws the terrain editor's 3D feedback: markers on masked blocks, a preview marker on each tile
 * under the brush in mask mode, a yardstick for height painting and prop selection, and a
 * highlight on the nearest selectable prop. Start clones the two mask materials and subscribes to
 * the controller's mask events. The event handlers create, destroy and retint markers, and set the
 * shared clones' alpha when mask mode is entered or exited. Update resizes the preview pool to the
 * hovered tiles and positions the yardstick every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class TerrainInGameEditorView_3D : MonoBehaviour
{
	[Header("To Setup in Level")]
	public TerrainEditorController editorController;
	public ObjectHighlighter Highlighter;

	[Header("Prefabs")]
    public GameObject YardStick;
    public MaskMarker MaskMarker;
	public Material MaskOn;
	public Material MaskOff;
	[Header("Mask Options")]
	public float maskModeOnAlpha = 1f;
	public float maskModeOffAlpha = 0.2f;
	public MaskMarker MaskPreview;
	/// <summary>
	/// Per-instance copies made in Start. Every marker uses one of them, so an alpha change retints
	/// all markers at once without touching the MaskOn and MaskOff assets.
	/// </summary>
	Material MaskOnRuntime;
	Material MaskOffRuntime;

	/// <summary>
	/// One marker per masked block, parented to that block.
	/// </summary>
	List<MaskMarker> markers = new List<MaskMarker>();
	/// <summary>
	/// Pool of MaskPreview copies, one per hovered tile, grown or shrunk by UpdateBrushVisCount.
	/// </summary>
	List<MaskMarker> brushVisualization = new List<MaskMarker>();

	Material _selectedPropHighlightMaterial = null;

	void Start() {
		MaskOnRuntime = new Material(MaskOn);
		MaskOffRuntime = new Material(MaskOff);

		editorController.OnMask_Added += EditorController_OnMask_Added;
		editorController.OnMask_Removed += EditorController_OnMask_Removed;
		editorController.OnMask_Cleared += EditorController_OnMask_Cleared;
		editorController.OnMaskMode_Changed += EditorController_OnMaskMode_Changed;
		editorController.OnMaskModeExited += EditorController_OnMaskModeExited;
		editorController.OnMaskModeEntered += EditorController_OnMaskModeEntered;
	}

	private void EditorController_OnMaskModeEntered() {
		// Both materials get maskModeOnAlpha, so with the default of 1 the markers are fully
		// opaque while the mask is being edited.
		Color color = MaskOnRuntime.color;
		color.a = maskModeOnAlpha;
		MaskOnRuntime.color = color;

		color = MaskOffRuntime.color;
		color.a = maskModeOnAlpha;
		MaskOffRuntime.color = color;
	}

	void EditorController_OnMaskModeExited() {
		Color color = MaskOnRuntime.color;
		color.a = maskModeOffAlpha;
		MaskOnRuntime.color = color;

		color = MaskOffRuntime.color;
		color.a = maskModeOffAlpha;
		MaskOffRuntime.color = color;

        // Previews are destroyed on exit because Update only repositions them in mask mode;
        // otherwise they would stay at their last tiles.
        if (brushVisualization.Count > 0) {
			foreach(var v in brushVisualization) {
                Destroy(v.gameObject);
            }
			brushVisualization.Clear();
        }
	}

	void EditorController_OnMask_Added (TerrainBlock block) {
		GameObject copy = GameObject.Instantiate(MaskMarker.gameObject);
		MaskMarker m = copy.GetComponent<MaskMarker>();
		RefreshMaterial(m, editorController.CurrentMaskMode);
        // After parenting, SetBlock links the marker to its block, which is how the remove handler
        // later finds it through IsLinkedTo.
        copy.transform.parent = block.transform;
        m.SetBlock(block);
		markers.Add(m);
	}

	void EditorController_OnMask_Removed (TerrainBlock block) {
		// Only the first marker linked to the block is removed. The break is required because the
		// foreach would throw on its next step after markers is modified.
		foreach(var marker in markers) {
			if (marker.IsLinkedTo(block)) {
				markers.Remove(marker);
				Destroy(marker.gameObject);
				break;
			}
		}
	}

	void EditorController_OnMask_Cleared() {
		foreach (var marker in markers) {
			Destroy(marker.gameObject);
		}
		markers.Clear();
	}

	void EditorController_OnMaskMode_Changed(TerrainEditorController.MaskMode aMode) {
		foreach (var marker in markers) {
			RefreshMaterial(marker, aMode);
		}
	}

	/// <summary>
	/// Markers without a MeshRenderer are skipped, and a mask mode other than On or Off leaves the
	/// material unchanged.
	/// </summary>
	void RefreshMaterial (MaskMarker marker, TerrainEditorController.MaskMode aMode) {
		MeshRenderer rend = marker.GetComponent<MeshRenderer>();
		if (rend == null) {
			return;
		}

		switch (aMode) {
			case TerrainEditorController.MaskMode.On: {
					// Assigning sharedMaterial uses the shared runtime clone rather than creating
					// a per-renderer copy, which is what lets the alpha changes reach every
					// marker.
					rend.sharedMaterial = MaskOnRuntime;
					break;
				}
			case TerrainEditorController.MaskMode.Off: {
					rend.sharedMaterial = MaskOffRuntime;
					break;
				}
		}
	}

	void UpdateBrushVisCount(int countNeeded) {
		// A positive numLeft is the number of surplus previews to destroy from the end; a negative
		// one is the number to create. With 3 pooled and 5 hovered, numLeft is -2 and two
		// MaskPreview copies are added.
		int numLeft = brushVisualization.Count - countNeeded;

		if (numLeft == 0) {
			return;
		}

		if (numLeft > 0) {
            while (numLeft != 0) {
                int indexToDestroy = brushVisualization.Count - 1;
				Destroy(brushVisualization[indexToDestroy].gameObject);
                brushVisualization.RemoveAt(indexToDestroy);
                numLeft -= 1;
            }

			return;
		}

		while (numLeft != 0) {
			GameObject copy = Instantiate(MaskPreview.gameObject);
			brushVisualization.Add(copy.GetComponent<MaskMarker>());

			numLeft += 1;
		}
	}

	void Update() {
		GameObject highlightable = null;
		// The yardstick is shown only for PaintHeight and is reset to its parent's origin every
		// frame before any branch repositions it.
		YardStick.SetActive(editorController._editMode == EEditMode.PaintHeight);
		YardStick.transform.localPosition = Vector3.zero;
		// While the controller is disabled, the highlight is cleared and nothing below runs,
		// though the yardstick was already updated above.
		if (!editorController.enabled) {
            Highlighter.Unhighlight();
		}
        if (!editorController.enabled) {
            return;
        }
        if (editorController.IsInMaskMode) {
			// The pool is resized before indexing, so brushVisualization[i] exists for every
			// hovered tile. The return after this skips the highlight update at the end.
			UpdateBrushVisCount(editorController.hoveredTiles.Count);

			if (editorController.hoveredTiles.Count > 0) {
                for (int i = 0; i < editorController.hoveredTiles.Count; i++) {
                    brushVisualization[i].SetBlock(editorController.hoveredTiles[i]);
                }
            }
			return;
		} else if (editorController.extraMode == TerrainEditorController.ExtraMode.PropAndTreeModification) {
			if (editorController.CanSelectProp()) {
				YardStick.SetActive(true);
				// Over a selectable prop, the yardstick moves to the prop's position with a y
				// scale of 3.
				YardStick.transform.position = editorController.nearestProp.transform.position;
				var scale = YardStick.transform.localScale;
				scale.y = 3f;
				YardStick.transform.localScale = scale;
			}

			// The highlight material is cloned from the terrain config on first use in this mode
			// and reused afterwards.
			if (_selectedPropHighlightMaterial == null) {
				_selectedPropHighlightMaterial =  new Material(editorController.terrain.TerrainConfig.SelectedPropHighlightMaterial);
			}

			// The nearest prop is highlighted only while no prop is being manipulated.
			if (editorController.manipulatedProp == null) {
				highlightable = editorController.nearestProp;
			}
		} else if (editorController._editMode == EEditMode.PaintHeight) {
			var scale = YardStick.transform.localScale;
			// Height painting sets the yardstick's y scale to PaintTargetHeight and its world y to
			// 0.
			scale.y = editorController.terrain.PaintTargetHeight;
			YardStick.transform.localScale = scale;
			var pos = YardStick.transform.position;
			pos.y = 0;
			YardStick.transform.position = pos;
		}


		// In every other mode highlightable stays null, so any previous highlight is cleared each
		// frame.
		if (highlightable != null) {
			Highlighter.Highlight(highlightable, _selectedPropHighlightMaterial);
		} else {
            Highlighter.Unhighlight();
		}
	}
}
