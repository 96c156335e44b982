/*
 * Runs an in-game terrain editor one frame at a time. Each frame it reads Rewired input, places a
 * ring-shaped brush where the mouse ray meets floor or water, and hands the frame to one of four
 * handlers: block masking, prop placement, prop and tree adjustment, or terrain painting. Terrain
 * changes arrive through static TerrainHelper events and are gathered into one multi-action per
 * stroke, which goes onto the undo history when the paint button is released. Block meshes are
 * rebuilt by an enumerator stepped once per frame, and while it runs, Update skips undo, redo and
 * the mode handlers. Levels and their history are written and read as JSON files under the
 * persistent data path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using UnityEngine.Rendering.PostProcessing;
using ProBuilder2.Common;
using Peltelix.Core;
using UnityEngine.Rendering;
using System.IO;

public class TerrainEditorController : MonoBehaviour
{
	public bool IsInPureEditingLevel;
	[HeaderAttribute("Main Ingredients")]
	public BlockyTerrain   terrain;
	public PlayerStart     StartPoint;
	public GameObject      MainHole;
	public GameObject      SecretHole;

	/// <summary>
	/// The name becomes the file stem GetPath uses for both the data file and the history file, so
	/// "level1" gives "level1.dat" in a pure editing level.
	/// </summary>
	public void SetSaveLoadName(string st)
	{
		SaveLoadName = st;
	}

    /// <summary>
    /// Entry points for UI buttons; they call the same history methods that the Undo and Redo keys
    /// reach in Update.
    /// </summary>
    public void Undo_UI()
    {
        history.Undo(this);
    }

    public void Redo_UI()
    {
        history.Redo(this);
    }

	/// <summary>
	/// Queues a block for a mesh rebuild instead of rebuilding it now. Duplicates are ignored, and
	/// each call moves the commit deadline to half a second after the call. Update starts
	/// TerrainHelper.UpdateBlockMeshes with the mode from the last call once Paint or PaintNegative
	/// is pressed or the deadline passes. For example, calls at t=3.0 and t=3.2 commit at t=3.7 at
	/// the earliest, unless a paint button is pressed first.
	/// </summary>
	public void AddEditedBlock(TerrainBlock block, EEditMode mode = EEditMode.RaiseTerrain)
	{
		if(!_blocksEdited.Contains(block))
		{
			_blocksEdited.Add(block);
		}

		UncommittedHistoryAction = true;
		AutoUpdateTime = Time.time + 0.5f;
		historyActionMode = mode;
	}

	/// <summary>
	/// Scratch object for serialisation: SaveTerrain replaces it and sets it to null after writing,
	/// and LoadTerrain keeps the last parsed level in it.
	/// </summary>
	private PlayerTerrainData serData = new PlayerTerrainData();
    public  string SaveLoadName = "retrox_save";

    [HeaderAttribute("Brush Visualisation")]
    [HideInInspector] 
    public BrushShape brushShape;
    /// <summary>
    /// Width of each ring's crown in screen pixels; Update converts it to world units every frame,
    /// so the crown looks the same thickness at any zoom.
    /// </summary>
    public int RingWidthInPixel = 10;

	[HeaderAttribute("Brush Behaviour")]
	public float  BrushSizeChangeRateInPixel = 100.0f;
    public float MaskChangeSizeRate 	= 5.0f;
    public float  OpacityChangeRate  	= 0.5f;
	/// <summary>
	/// Bounds for opacity; GetOpacityRatio and SetOpacityRatio map this range onto 0..1, so with
	/// 0.1 and 1.0 an opacity of 0.5 is a ratio of about 0.444.
	/// </summary>
	public float  MinOpacity 			= 0.1f;
	public float  MaxOpacity 			= 1.0f;

	[HeaderAttribute("Misc. Options")]
	public float HoveredIngredientDetectionRadius = 1.0f;
	/// <summary>
	/// Highest target height that NextAsset and PreviousAsset cycle through in PaintHeight mode;
	/// stepping past it wraps to 0, and stepping below 0 wraps to it.
	/// </summary>
	public int   MaxPaintHeight 					= 18;

	public GameObject BrushRoot;
	public SoundWave  InnerRing;
	public SoundWave  OuterRing;

	private Quaternion 	propRotation = Quaternion.identity;
    [HideInInspector] public float      opacity         = 0.5f;
    /// <summary>
    /// World radius of the brush. Outside mask mode, Update recomputes it every frame from
    /// screenSpaceBrushSize. Inside mask mode it is kept and changed directly, and it never goes
    /// below 1.
    /// </summary>
    [HideInInspector] public float      _paintAreaRadius        = 10f;
    [HideInInspector] public float      _paintSoftness        = 0.1f;
    [HideInInspector] public EEditMode  _editMode       = EEditMode.PaintHeight;
    private List<TerrainBlock>  _blocksEdited   = new List<TerrainBlock >();
    private List<TerrainBlock>  _blockSelection = new List<TerrainBlock >();
    /// <summary>
    /// Brush radius in screen pixels. Start sets it to 15% of the camera's pixel width, and the
    /// size axis keeps it between 10 and half that width.
    /// </summary>
    public float                              screenSpaceBrushSize = 100f;
    /// <summary>
    /// Outer ring size as a multiple of the brush radius; a radius of 10 with 1.1 puts the outer
    /// ring at 11.
    /// </summary>
    public float                              fallOffRatio         = 1.1f;

    [HeaderAttribute("Props")]
    [HideInInspector]
	public int                      levelPropIndex      = 0;
    /// <summary>
    /// Scale and elevation offset for each prop template, kept parallel to
    /// terrain.TerrainConfig.Props and indexed by levelPropIndex. Start adds one entry per
    /// configured prop, so each index must have an entry before it is used.
    /// </summary>
    private List<float>     propsScales           = new List<float >();
    /// <summary>
    /// Scale and offset of the prop picked up in PropAndTreeModification mode. They are kept apart
    /// from the per-template lists so that adjusting a placed prop leaves the placement defaults
    /// unchanged.
    /// </summary>
    private float propScaleForMod = 1.0f;
    private List<float>     propsElevationOffsets = new List<float >();
    /// <summary>
    /// Live instance parented under the brush ring in Prop mode. On placement it is handed to the
    /// terrain and a fresh one is created in its place.
    /// </summary>
    private LevelProp             currentPropTemplate;
	
	/// <summary>
	/// Undo and redo stack. EmptyTerrain replaces it with an empty one, and LoadTerrain replaces it
	/// with the one read from the history file.
	/// </summary>
	private InGameEditorHistory history = new InGameEditorHistory();

    [HideInInspector] public List<TerrainBlock> currentMask = new List<TerrainBlock >();
    [HideInInspector] public Vector3   _paintAreaPos      = new Vector3();
	/// <summary>
	/// Grid lookup handed to TerrainHelper.UpdateBlockMeshes together with the edited blocks.
	/// </summary>
	public Dictionary<IntPoint, TerrainBlock> _blockLocs = null;
	/// <summary>
	/// Mesh rebuild in progress. Update advances it by one MoveNext per frame, and while it is not
	/// null Update returns before undo, redo, the mode handlers and the save and load keys.
	/// </summary>
	private IEnumerator 			  _updateBlocks         = null;
    
	
	[System.NonSerialized]
	[HideInInspector] public Player PlayerInput;
	[HideInInspector] public GameObject hoveredIngredient;
	
	[HideInInspector]
	public bool isMousePosValid = true;
	
	private float propElevationOffsetForMod;
	
	/// <summary>
	/// Set by AddEditedBlock and cleared by Update when it starts the deferred mesh rebuild.
	/// </summary>
	private bool UncommittedHistoryAction = false;
	private float AutoUpdateTime = 0.0f;
	
	private SimpleXComCam editorCam;

	[HideInInspector]
	private Camera editorCamObject;
	
	private EEditMode historyActionMode;

    [HideInInspector]
    public ExtraMode extraMode;

    [HideInInspector]
    public enum ExtraMode
    {
        Unset,
        Prop,
        PropAndTreeModification,
        Max
    }

    [HideInInspector]
    public MaskMode CurrentMaskMode;
    [HideInInspector] 
    public bool IsInMaskMode;

    /// <summary>
    /// Cast to and from int by GetAssetInfo and SetAssetValue, so Off must stay 0 and On must stay
    /// 1 for asset cycling to toggle between them.
    /// </summary>
    public enum MaskMode
    {
        Off,
        On
    }

	/// <summary>
	/// SetIndexPaintBrush enables one of these and parents it under BrushRoot; every other brush is
	/// disabled.
	/// </summary>
	public Brush [] PaintBrushes;

	public bool PaintTextureWithBrush_Default = true;

	public BoolDelegate OnPaintTextureWithBrushChanged;

	/// <summary>
	/// Chooses whether PaintTexture mode paints through the selected Brush or along the circular
	/// TerrainHelper path. Start copies the default into it without raising
	/// OnPaintTextureWithBrushChanged.
	/// </summary>
	private bool PaintTextureWithBrush;
    public void TogglePaintTextureWithBrush()
	{
		SetPaintTextureWithBrush(!PaintTextureWithBrush);
	}

	private int IndexPaintBrush;

	/// <summary>
	/// Detaches and disables the current brush before it enables the new one at BrushRoot's origin,
	/// so only one brush follows the cursor. forceRefresh runs this again for the same index, which
	/// re-enables and re-attaches a brush that was disabled elsewhere. val must be a valid index
	/// into PaintBrushes.
	/// </summary>
	public void SetIndexPaintBrush(int val, bool forceRefresh = false)
	{
		if(IndexPaintBrush == val && !forceRefresh)
			return;

		PaintBrushes[IndexPaintBrush].transform.parent = null;
		PaintBrushes[IndexPaintBrush].enabled = false;

		IndexPaintBrush = val;
		PaintBrushes[IndexPaintBrush].enabled = true;

		PaintBrushes[IndexPaintBrush].transform.parent = BrushRoot.transform;
		PaintBrushes[IndexPaintBrush].transform.localPosition = Vector3.zero;
	}

	public bool GetPaintTextureWithBrush()
	{
		return PaintTextureWithBrush;
	}

	/// <summary>
	/// The change callback fires before any brush changes. Turning the mode on always selects brush
	/// 0 with a forced refresh, so a brush chosen earlier is not kept. Turning it off disables
	/// every brush.
	/// </summary>
	public void SetPaintTextureWithBrush(bool val, bool forceRefresh = false)
	{
		if(val == PaintTextureWithBrush && !forceRefresh)
			return;

		PaintTextureWithBrush = val;

		if(OnPaintTextureWithBrushChanged != null)
		{
			OnPaintTextureWithBrushChanged(PaintTextureWithBrush);
		}

		if(!val)
		{
			foreach(Brush brush in PaintBrushes)
			{
				brush.enabled = false;
			}
		}
		else
		{
			SetIndexPaintBrush(0, true);
		}
	}

	/// <summary>
	/// Expects a SimpleXComCam and a Camera among this object's children. The TerrainHelper events
	/// are static, so the block handlers below check which terrain raised each event.
	/// </summary>
	void Start () 
	{
		editorCam      = GetComponentInChildren<SimpleXComCam>();

		editorCamObject = GetComponentInChildren<Camera>();
		// For example, a camera 1920 pixels wide gives 960 × 0.3 = 288 pixels.
		screenSpaceBrushSize = (editorCamObject.pixelWidth * 0.5f) * 0.3f;

		TerrainHelper.OnBlockTileIndexChanged 	+= Terrain_OnBlockTileIndexChanged;
		TerrainHelper.OnBlockGeometryChanged	+= Terrain_OnBlockGeometryChanged;
		TerrainHelper.OnBlockSplit				+= TerrainHelper_OnBlockSplit;
		TerrainHelper.OnTreeAdded				+= TerrainHelper_OnTreeAdded;
		TerrainHelper.OnTreeRemoved				+= TerrainHelper_OnTreeRemoved;

		// Forced because _editMode already holds PaintHeight, and without forceRefresh SetEditMode
		// would return before it disables the paint brushes.
		SetEditMode(EEditMode.PaintHeight, true);

		PaintTextureWithBrush = PaintTextureWithBrush_Default;

		// Fills one scale and one elevation offset per configured prop, so propsScales and
		// propsElevationOffsets line up with TerrainConfig.Props.
		foreach(LevelProp prop in terrain.TerrainConfig.Props)
		{
			// Default value for scale
			propsScales.Add(1.0f);
			propsElevationOffsets.Add(0.0f);
		}
	}

	/// <summary>
	/// Tree additions and removals reported by TerrainHelper join the open stroke action, which is
	/// created on first use. Update_Paint commits that action to the history when a paint button is
	/// released.
	/// </summary>
	private void TerrainHelper_OnTreeRemoved(BlockyTerrain aTerrain, TerrainProp tree)
	{
		if(multiAction == null)
		{
			multiAction = new MultiInGameEditorAction();
		}
		multiAction.Add(new RemoveProp(tree.gameObject) );
	}

	private void TerrainHelper_OnTreeAdded(BlockyTerrain aTerrain, TerrainProp tree)
	{
		if(multiAction == null)
		{
			multiAction = new MultiInGameEditorAction();
		}
		multiAction.Add(new AddProp(tree.gameObject) );
	}

	/// <summary>
	/// Stores the block's previous tile index so that undoing the stroke can restore it. Events
	/// from any other terrain are ignored.
	/// </summary>
	private void Terrain_OnBlockTileIndexChanged(BlockyTerrain aTerrain, TerrainBlock block, int prevTileIndex)
	{
		if(terrain != aTerrain)
			return;

		if(multiAction == null)
		{
			multiAction = new MultiInGameEditorAction();
		}
		ChangeBlockType actionChg = new ChangeBlockType(block, prevTileIndex);
		multiAction.Add(actionChg);
	}

	/// <summary>
	/// Stores the block's previous corner heights in the stroke action so that undo can restore the
	/// geometry. Events from any other terrain are ignored.
	/// </summary>
	private void Terrain_OnBlockGeometryChanged(BlockyTerrain aTerrain, TerrainBlock block, float[] prevHeights)
	{
		if(terrain != aTerrain)
			return;

		if(multiAction == null)
		{
			multiAction = new MultiInGameEditorAction();
		}
		ChangeBlockGeometry actionChg = new ChangeBlockGeometry(block, prevHeights);
		multiAction.Add(actionChg);
	}

	/// <summary>
	/// Splits go into the last history entry instead of the open stroke, and only while
	/// addSplitActionToUndo is set. That flag is set when Update_Paint commits a stroke and cleared
	/// when the mesh rebuild it started finishes. If the last entry is not a multi-action, the
	/// split is not recorded.
	/// </summary>
	private void TerrainHelper_OnBlockSplit(BlockyTerrain aTerrain, TerrainBlock oldBlock, TerrainBlock splitBlock)
	{
		if(addSplitActionToUndo)
		{
			MultiInGameEditorAction chg = history.GetLastAsMultiAction();
			if(chg != null)
			{
				chg.Add(new SplitBlock(oldBlock, splitBlock));
			}
		}
	}

	/// <summary>
	/// Stroke being recorded from TerrainHelper events; it is null between strokes.
	/// </summary>
	private MultiInGameEditorAction multiAction;

	/// <summary>
	/// While true, Update returns at once, so no input, brush movement or mesh rebuild runs until
	/// the confirm menu is closed.
	/// </summary>
	private bool inConfirmMenu;
	
	private bool addSplitActionToUndo = false;
	
	void Update () 
	{
		if(inConfirmMenu)
		{
			return;
		}

		// Mouse input over an active UI button or dropdown is left to the UI. Keyboard and gamepad
		// input still pass this check.
		if(AnyMouseInput() )
		{
			if(IsMouseOverButton() )
			{
				return;
			}
		}
	
		if(PlayerInput == null)
			return;
			
		if(UncommittedHistoryAction)
		{
			// Commits the edits queued by AddEditedBlock when a new stroke starts or the
			// half-second deadline passes. Committing starts the same stepped mesh rebuild that
			// Update_Paint uses.
			if(PlayerInput.GetButtonDown("PaintNegative") || PlayerInput.GetButtonDown("Paint") || AutoUpdateTime <= Time.time)
			{
				UncommittedHistoryAction = false;
				if(_blocksEdited.Count > 0)
				{
					_updateBlocks = TerrainHelper.UpdateBlockMeshes(historyActionMode, terrain, _blocksEdited, _blockLocs);
				}
			}
		}

        if (PlayerInput.GetButtonUp("ToggleMaskMode"))
        {
            ToggleMaskMode();
        }

        if (!IsInMaskMode)
        {
            if (PlayerInput.GetButtonDown("PaintNegative") || PlayerInput.GetButtonDown("Paint"))
            {
                history.ClearUndone();
            }

            if (PlayerInput.GetButtonUp("PreviousBrush"))
            {
                PreviousBrush();
            }
            else if (PlayerInput.GetButtonUp("NextBrush"))
            {
                NextBrush();
            }

			if(_editMode == EEditMode.PaintTexture)
			{
				if(PlayerInput.GetButtonUp("PaintTextureWithCircle"))
				{
					SetPaintTextureWithBrush(false);
				}
				else if(PlayerInput.GetButtonUp("PaintTextureWithBrush"))
				{
					SetPaintTextureWithBrush(true);
				}
			}
        }

		isMousePosValid = true;
		Vector3 mousePos = Input.mousePosition;
		// A cursor outside the screen marks the brush position as invalid for this frame.
		if(mousePos.x < 0.0f || mousePos.x > Screen.width)
		{
			isMousePosValid = false;
		}

		if(mousePos.y < 0.0f || mousePos.y > Screen.height)
		{
			isMousePosValid = false;
		}

		// Only show brush on mouse if the last controller is the mouse
		var ctrlHelper = PlayerInput.controllers;
		// The brush follows the mouse only when the last active controller is the mouse or the
		// keyboard. Otherwise the brush root goes back to its local origin and the cursor is
		// hidden.
		isMousePosValid &= ctrlHelper.GetLastActiveController() == ctrlHelper.GetLastActiveController(ControllerType.Mouse) || ctrlHelper.GetLastActiveController() == ctrlHelper.GetLastActiveController(ControllerType.Keyboard);

		if(isMousePosValid)
		{
			if(terrain != null)
			{
				UpdatePaintAreaPos(Input.mousePosition);

				BrushRoot.transform.position = _paintAreaPos;
			}
		}
		else
		{
			BrushRoot.transform.localPosition = Vector3.zero;
		}
		Cursor.visible = isMousePosValid;

		if(!IsInMaskMode)
		{
			// Update the paint radius if we are not in mask mode
			_paintAreaRadius = ScreenWidthToWorldDistanceOn0Plane(screenSpaceBrushSize);
		}

		if(extraMode == ExtraMode.Unset || IsInMaskMode)
		{
			if(_editMode != EEditMode.Settings || IsInMaskMode)
			{
				// Pressing the key to change brush size
				if(PlayerInput.GetButton("BrushSizeModal"))
				{
					if(!IsInMaskMode)
					{
						if(_editMode == EEditMode.PaintTexture && PaintTextureWithBrush)
						{
							// A Brush texture brush keeps its own size, so the size axis goes to
							// Brush.ChangeSize instead of to screenSpaceBrushSize.
							float brushSize = PlayerInput.GetAxis("BrushSizeChange") * MaskChangeSizeRate * Time.deltaTime;
							PaintBrushes[IndexPaintBrush].ChangeSize(brushSize);

                        }
						else
						{
                            // The change is subtracted, so a positive axis shrinks the brush. For
                            // example, axis 1 at rate 100 over a 0.016 s frame takes 1.6 pixels
                            // off, and the result stays between 10 and half the camera's width.
                            float currentScreenBrushSize = PlayerInput.GetAxis("BrushSizeChange") * BrushSizeChangeRateInPixel * Time.deltaTime;
                            screenSpaceBrushSize = Mathf.Clamp(screenSpaceBrushSize - currentScreenBrushSize, 10, editorCamObject.pixelWidth * 0.5f);
                        }
                       
                    }
					else
					{
						// Change mask radius
						float radiusChange = PlayerInput.GetAxis("BrushSizeChange") * MaskChangeSizeRate * Time.deltaTime;
						// In mask mode the world radius is edited directly and kept at 1 or more;
						// it is not recomputed from the screen size while masking.
						_paintAreaRadius = Mathf.Max(_paintAreaRadius - radiusChange, 1.0f);
					}
				}

				// Update the size of the rings
				UpdatePaintRadius();
			}
			else
			{
				// We don't have rings for this edit mode, so the detection range comes from an arbitrary value
				InnerRing.SoundWaveMaxDistance = HoveredIngredientDetectionRadius;
			}

		}

		// Recomputed every frame because the world length of a pixel span changes as the camera
		// moves or zooms.
		InnerRing.CrownWidth = ScreenWidthToWorldDistanceOn0Plane(RingWidthInPixel);
		OuterRing.CrownWidth = ScreenWidthToWorldDistanceOn0Plane(RingWidthInPixel);


		if(_updateBlocks != null)
		{
			// When MoveNext returns false the rebuild is done. Split capture stops, and the tee,
			// both holes and every LevelProp are dropped back onto the new surface, each prop
			// keeping its elevation offset.
			if (!_updateBlocks.MoveNext())
			{
				addSplitActionToUndo = false;
				_updateBlocks = null;

				AdjustToFoundTerrain(StartPoint.transform);
				AdjustToFoundTerrain(MainHole   .transform);
				AdjustToFoundTerrain(SecretHole .transform);

				var props = FindObjectsOfType<LevelProp>();
				foreach(Object obj in props)
				{
					LevelProp prop = (LevelProp)obj;
					AdjustToFoundTerrain(prop.transform, prop.elevationOffset);
				}
			}
		}

		InnerRing.gameObject.SetActive(!IsInMaskMode);
		// The outer falloff ring appears only while height or tree painting is active, with no
		// mask mode and no extra mode.
		if(IsInMaskMode || extraMode != ExtraMode.Unset || _editMode == EEditMode.Settings || _editMode == EEditMode.PaintTexture)
		{
			OuterRing.gameObject.SetActive(false);
		}
		else
		{
			OuterRing.gameObject.SetActive(true);
		}

		// Drops InnerRing onto the terrain and reads _paintAreaPos back from it, so the handlers
		// below work with a point on the surface.
		UpdatePaintAreaPos();
		
		// Undo, redo and every mode handler wait until the mesh rebuild has finished.
		if(_updateBlocks != null)
			return;

        bool wasUndoRedo = false;

        // Ctrl modifier to use with undo / redo
        if (PlayerInput.GetButton("ModalUndoRedo"))
        {
            if (PlayerInput.GetButtonDown("UndoModal"))
            {
                wasUndoRedo = history.Undo(this);
            }
            else if (PlayerInput.GetButtonDown("RedoModal"))
            {
                wasUndoRedo = history.Redo(this);
            }
        }

        // The plain Undo and Redo keys act on release, while the modal chord above acts on press.
        if (PlayerInput.GetButtonUp("Undo"))
        {
            wasUndoRedo = history.Undo(this);
        }
        else if (PlayerInput.GetButtonUp("Redo"))
        {
            wasUndoRedo = history.Redo(this);
        }

        // Don't process any more commands
        if (wasUndoRedo)
            return;

        // Mask mode comes before extraMode, and extraMode comes before painting with _editMode.
        if (IsInMaskMode)
        {
            Update_MaskMode();
        }
        else if (extraMode == ExtraMode.Prop)
        {
            Update_PropMode();
        }
        else if(extraMode == ExtraMode.PropAndTreeModification)
        {
            Update_PropModification();
        }
        else
        {
            Update_Paint();
        }

        Update_SaveLoad();
	}

	/// <summary>
	/// Converts a horizontal span in pixels to world units. It casts rays through a reference
	/// screen point and through a point pixelWidth to its right, intersects both with the y=0
	/// plane, and returns the distance between the two hits. The result depends on the camera's
	/// angle and zoom.
	/// </summary>
	private float ScreenWidthToWorldDistanceOn0Plane(float pixelWidth)
	{

		Vector3 center = new Vector3(editorCamObject.pixelWidth, 0f, editorCamObject.pixelHeight) * 0.5f;
        Vector3 pos2 = center + new Vector3(pixelWidth, 0f, 0f);

        Ray ray1 = editorCamObject.ScreenPointToRay(center);
        Ray ray2 = editorCamObject.ScreenPointToRay(pos2);

        Plane floorPlane = new Plane(Vector3.up, Vector3.zero);

        float distance = 0f;
        floorPlane.Raycast(ray1, out distance);
        center = ray1.GetPoint(distance);

        floorPlane.Raycast(ray2, out distance);
        pos2   = ray2.GetPoint(distance);

        return (center - pos2).magnitude;
	}

	private float WorldDistanceOn0PlaneToScreenWidth(float distanceRW)
	{
		Vector3 center = new Vector3(editorCamObject.pixelWidth, 0f, editorCamObject.pixelHeight) * 0.5f;

        Ray ray = editorCamObject.ScreenPointToRay(center);

        Plane floorPlane = new Plane(Vector3.up, Vector3.zero);

        float distance = 0f;
        floorPlane.Raycast(ray, out distance);

		Vector3 posRW = ray.GetPoint(distance) + editorCamObject.transform.right * distanceRW;
		Vector3 posScreen = editorCamObject.WorldToScreenPoint(posRW);

		posScreen.x /= 0.5f * editorCamObject.pixelWidth;
		posScreen.z /= 0.5f * editorCamObject.pixelHeight;

        return (posScreen - center).magnitude;
	}

    /// <summary>
    /// Leaving mask mode recomputes the radius from the screen-space size, so a radius set while
    /// masking is dropped.
    /// </summary>
    public void ToggleMaskMode()
    {
        IsInMaskMode = !IsInMaskMode;

        if(IsInMaskMode)
        {
            OnMaskModeEntered();
        }
        else
        {
            OnMaskModeExited();
			_paintAreaRadius = ScreenWidthToWorldDistanceOn0Plane(screenSpaceBrushSize);
			UpdatePaintRadius();
        }
    }

	[HideInInspector]
	public List<TerrainBlock> hoveredTiles = new List<TerrainBlock>();

    /// <summary>
    /// Rebuilds hoveredTiles from scratch every frame from the brush shape and radius. It then adds
    /// those tiles to currentMask while Paint is held, or removes them while PaintNegative is held,
    /// and raises the mask callbacks for each tile that changes.
    /// </summary>
    private void Update_MaskMode()
    {
        hoveredTiles.Clear();

        if (PlayerInput.GetButtonUp("NextBrushShape"))
            NextBrushShape();
        else if(PlayerInput.GetButtonUp("PrevBrushShape"))
            PrevBrushShape();

        // Every shape is kept at a radius of at least 1, so a tiny brush still selects the nearest
        // block.
        float maskRadius = _paintAreaRadius;

        switch (brushShape)
        {
            case BrushShape.Circle:
                maskRadius = Mathf.Max(1.0f, maskRadius);
                break;
            case BrushShape.WorldAlignedSquare:
                maskRadius = Mathf.Max(1.0f, maskRadius);
                break;
            case BrushShape.Square:
                maskRadius = Mathf.Max(1.0f, maskRadius);
                break;
        }

        TerrainBlock[] blocks = terrain.GetComponentsInChildren<TerrainBlock>();

        // Half-side of both square shapes: a radius of 10 gives 10/√2 ≈ 7.07, which rounds to 7,
        // so a block counts when its center is closer than 7 on each axis.
        float squareMaskR  = Mathf.Round(maskRadius / Mathf.Sqrt(2.0f));

        // Squared radius, rounded, for the Circle test; a radius of 10 gives 100, and a block
        // counts only when its squared XZ distance is strictly less.
        float RW2 = Mathf.Round(maskRadius * maskRadius);

        Vector3 testPos = _paintAreaPos;

        float closestSquareDist = 0.0f;
        TerrainBlock closestBlock = null;
        foreach(TerrainBlock b in blocks)
        {
            float SquareDist = b.GetCenter().SquareDistanceXZ(testPos);
            if(closestBlock == null || SquareDist < closestSquareDist)
            {
                closestBlock = b;
                closestSquareDist = SquareDist;
            }
        }

        // The test point snaps to the center of the nearest block in XZ so the selection lines up
        // with the grid, while y stays at the brush height.
        testPos = closestBlock.GetCenter();
        testPos.y = _paintAreaPos.y;

        // InnerRing is moved to the snapped point for the duration of the loop so that its
        // rotation orients the Square shape; its position is restored after the loop.
        Vector3 backupInnerRingPos = InnerRing.transform.position;
        Transform maskT = InnerRing.transform;
        maskT.position = testPos;

        foreach (TerrainBlock b in blocks)
        {
            Vector3 blockPos = b.GetCenter();
            bool isValid = false;
            switch (brushShape)
            {
                case BrushShape.Circle:
                    isValid = (testPos.SquareDistanceXZ(blockPos) < RW2);
                    break;
                case BrushShape.WorldAlignedSquare:
                    float XAxisDist = Mathf.Abs(testPos.x - blockPos.x);
                    float ZAxisDist = Mathf.Abs(testPos.z - blockPos.z);

                    isValid = (XAxisDist < squareMaskR) && (ZAxisDist < squareMaskR);
                    break;
                case BrushShape.Square:

                    // InverseTransformPoint also removes the ring's scale, so the Square test is
                    // made in the ring's local units.
                    blockPos = maskT.InverseTransformPoint(blockPos);

                    isValid = (Mathf.Abs(blockPos.x) < squareMaskR) && (Mathf.Abs(blockPos.z) < squareMaskR);
                    break;
            }
            
            if (isValid)
            {
                hoveredTiles.Add(b);
            }
        }

        maskT.position = backupInnerRingPos;

        if (hoveredTiles.Count > 0)
        {
            if (PlayerInput.GetButton("Paint"))
            {
                foreach (TerrainBlock b in hoveredTiles)
                {
                    if (!currentMask.Contains(b))
                    {
                        OnMask_Added(b);
                        currentMask.Add(b);
                    }
                }

                // Mask is now on
                if (currentMask.Count > 0)
                {
                    SetMaskMode(MaskMode.On);
                }
            }
            else if (PlayerInput.GetButton("PaintNegative"))
            {
                foreach (TerrainBlock b in hoveredTiles)
                {
                    if (currentMask.Contains(b))
                    {
                        OnMask_Removed(b);
                        currentMask.Remove(b);
                    }
                } // Mask is now empty

                if (currentMask.Count == 0)
                {
                    SetMaskMode(MaskMode.Off);
                }
            }
        }

        // The MoveSecretHole button clears the whole mask here and raises OnMask_Cleared before
        // the list is emptied.
        if (PlayerInput.GetButtonUp("MoveSecretHole"))
        {
            OnMask_Cleared();
            currentMask.Clear();
        }

        if (!PlayerInput.GetButton("ModalUndoRedo"))
        {
            if (PlayerInput.GetButtonUp("PreviousTexture"))
            {
                PreviousAsset();
            }
            else if (PlayerInput.GetButtonUp("NextTexture"))
            {
                NextAsset();
            }
        }
    }

    /// <summary>
    /// The delegate fields below are called without a null check in this class, so OnMask_Added,
    /// OnMask_Removed, OnMask_Cleared, OnMaskModeEntered, OnMaskModeExited and OnMaskMode_Changed
    /// need subscribers before mask mode is used.
    /// </summary>
    public delegate void OnMaskModeChangedDelegate(MaskMode aMode);
    public delegate void OnMaskBlockOperation(TerrainBlock block);
    public delegate void OnMaskOperation();

    public OnMaskBlockOperation OnMask_Added;
    public OnMaskBlockOperation OnMask_Removed;
    public OnMaskOperation OnMask_Cleared;
    public OnMaskOperation OnMaskModeEntered;
    public OnMaskOperation OnMaskModeExited;
    public OnMaskModeChangedDelegate OnMaskMode_Changed;

    /// <summary>
    /// Raises OnMaskMode_Changed only when the mode really changes.
    /// </summary>
    private void SetMaskMode(MaskMode aMode)
    {
        if (aMode == CurrentMaskMode)
            return;

        CurrentMaskMode = aMode;

        OnMaskMode_Changed(CurrentMaskMode);
    }

	/// <summary>
	/// Snapshot taken when a prop is picked up. ResetEditedProp restores it on cancel, and
	/// ChangeProp stores it so the move can be undone.
	/// </summary>
	float originalPropElevationOffset;
	Vector3 originalPropScale;
	Vector3 originalPropPosition;
	Quaternion originalPropRotation;
	Transform originalPropParent;

	[HideInInspector]
	public GameObject manipulatedProp;
	[HideInInspector]
	public GameObject nearestProp;

    public bool IsManipulatingProp()
    {
        return manipulatedProp != null;
    }

    public bool CanSelectProp()
    {
        return nearestProp != null;
    }

    /// <summary>
    /// With nothing held, it finds the nearest level prop or tree near the brush, and a Paint
    /// release picks it up by parenting it under the ring. With a prop held, Paint drops it and
    /// records a ChangeProp, PaintNegative cancels, MoveSecretHole deletes it, and otherwise the
    /// stick input adjusts it.
    /// </summary>
    private void Update_PropModification()
    {
        if (manipulatedProp == null)
        {
			// Show gizmo for object within a bit closer range
            float maxDistance = 1.0f;

			// Find closest prop to select property
			float closestPropSquareDist		 = 0.0f;
			nearestProp = null;

			// Search for closet prop
			var normalProps = FindObjectsOfType<LevelProp>();
            foreach (var obj in normalProps)
            {
                MonoBehaviour mono = (MonoBehaviour)obj;
                float propSquareDist = mono.transform.position.SquareDistanceXZ(_paintAreaPos);
                if (propSquareDist > maxDistance)
                    continue;

				if(nearestProp == null || propSquareDist < closestPropSquareDist)
				{
					nearestProp = mono.gameObject;
					closestPropSquareDist = propSquareDist;
				}
            }

			// Trees are searched with the same nearest-so-far values as level props, so the closer
			// of the two kinds wins.
			var treeProps = FindObjectsOfType<TerrainProp>();
            foreach (var obj in treeProps)
            {
                MonoBehaviour mono = (MonoBehaviour)obj;
                float propSquareDist = mono.transform.position.SquareDistanceXZ(_paintAreaPos);
                if (propSquareDist > maxDistance)
                    continue;

				if(nearestProp == null || propSquareDist < closestPropSquareDist)
				{
					nearestProp = mono.gameObject;
					closestPropSquareDist = propSquareDist;
				}
            }

			if(nearestProp != null)
			{
				if(PlayerInput.GetButtonUp("Paint"))
				{
					manipulatedProp = nearestProp;

					// With a gamepad there is no cursor to follow, so the camera moves to the
					// picked prop instead.
					if(!isMousePosValid)
					{
						editorCam.position = manipulatedProp.transform.position;
					}

					// Don't have a elevation offset by default
					originalPropElevationOffset = 0f;

					LevelProp manipLevel = manipulatedProp.GetComponent<LevelProp>();
					if (manipLevel != null)
					{
						// Save in case we cancel
						originalPropElevationOffset 		= manipLevel.elevationOffset;
						propElevationOffsetForMod			= manipLevel.elevationOffset;
					}

					originalPropScale				= manipulatedProp.transform.localScale;
					originalPropRotation 			= manipulatedProp.transform.rotation;
					originalPropPosition 			= manipulatedProp.transform.position;
					originalPropParent				= manipulatedProp.transform.parent;

					// Move temporarily this object under the brush to manipulate its position
					manipulatedProp.transform.parent = InnerRing.transform;
					manipulatedProp.transform.localPosition = Vector3.zero + Vector3.up * originalPropElevationOffset;

					bool isInTreeMod = extraMode == ExtraMode.PropAndTreeModification;

					// Pick up the current edit model's scale for modification
					float currentPropScale			 		= manipulatedProp.transform.localScale.x;
					if(isInTreeMod)
					{
						propScaleForMod = currentPropScale;
					}
					else
					{
						propsScales[levelPropIndex] = currentPropScale;
					}

					propRotation = manipulatedProp.transform.localRotation;
				}
			}
        }
        else
        {
			if(PlayerInput.GetButtonUp("Paint"))
			{
				TerrainProp treeProp = manipulatedProp.GetComponent<TerrainProp>();

				TerrainBlock treeParentBlock = null;
				if (treeProp != null)
				{
					treeParentBlock = treeProp.Block;
				}

				// If it's a tree, check that it's not crossing a block
				if (treeProp != null)
				{
					if(treeProp.Block != null)
					{
						treeProp.Block.Trees.Remove(treeProp);
					}

					treeProp.Block = null;
					treeProp.transform.parent = null;

					// The first block whose transform lies within TILE_SIZE of the tree on both X
					// and Z takes it. If no block does, the tree stays unparented and has no
					// block.
					TerrainBlock[] blocks = terrain.GetComponentsInChildren<TerrainBlock>();
					foreach (TerrainBlock block in blocks)
					{
						float blockCenterDist = Mathf.Abs(treeProp.transform.position.x - block.transform.position.x);
						float blockZdist      = Mathf.Abs(treeProp.transform.position.z - block.transform.position.z);

						if (blockCenterDist < BlockyTerrain.TILE_SIZE && blockZdist < BlockyTerrain.TILE_SIZE)
						{
							treeProp.Block = block;
							block.Trees.Add(treeProp);
							treeProp.transform.parent = treeProp.Block.transform;
							break;
						}
					}
				}

				// Remove from brush
				if (treeProp == null)
				{
					// A non-tree prop goes back to the parent it had before the pick-up, and its
					// world position under the brush is kept.
					manipulatedProp.transform.parent = originalPropParent;
				}

				// Save how much changing the prop changed things
				history.Add(new ChangeProp(manipulatedProp.gameObject, originalPropPosition, originalPropScale, originalPropRotation, treeParentBlock));
				manipulatedProp = null;

				ResetPropModicationValue();
				return;
			}
			// Cancel back to originals value
			else if(PlayerInput.GetButtonUp("PaintNegative"))
			{
				// Restore original values
				ResetEditedProp();
			}
			else if(PlayerInput.GetButtonUp("MoveSecretHole"))
			{
				// Remove prop from parent block
				TerrainProp treeProp = manipulatedProp.GetComponent<TerrainProp>();
				if (treeProp != null)
				{
					// NPE if we don't check because we don't NULL-treeProp.Block
					if(treeProp.Block != null)
					{
						treeProp.Block.Trees.Remove(treeProp);
					}
				}

				history.Add(new RemoveProp(manipulatedProp.gameObject));
                Destroy(manipulatedProp);
                manipulatedProp = null;

                return;
            }

			{
				LevelProp manipLevel = manipulatedProp.GetComponent<LevelProp>();

				if(manipLevel != null)
				{
					// Update editedbillboard via controller input
					HandlePropModification(manipulatedProp.transform, manipLevel.MinScale, manipLevel.MaxScale, manipLevel.MinElevationOffset, manipLevel.MaxElevationOffset);
					// Written back every frame so that later terrain snaps in AdjustToFoundTerrain
					// keep the adjusted height.
					manipLevel.elevationOffset = propElevationOffsetForMod;
				}
				else
				{
					// Update editedbillboard via controller input
					HandlePropModification(manipulatedProp.transform);
				}
			}
		}
	}

	/// <summary>
	/// Puts the held prop back into its snapshot: parent, world position, scale, rotation and the
	/// level prop's elevation offset. It then releases the prop. The modification values are reset
	/// first, and ResetPropModicationValue uses the current extraMode to choose which values to
	/// clear.
	/// </summary>
	private void ResetEditedProp()
	{
		if(manipulatedProp == null)
			return;

		ResetPropModicationValue();

		manipulatedProp.transform.parent 	  = originalPropParent;
		manipulatedProp.transform.position    = originalPropPosition;
		manipulatedProp.transform.localScale  = originalPropScale;
		manipulatedProp.transform.rotation    = originalPropRotation;

		LevelProp manipLevel = manipulatedProp.GetComponent<LevelProp>();
		if (manipLevel != null)
		{
			manipLevel.elevationOffset = originalPropElevationOffset;
		}

		manipulatedProp = null;
	}

    /// <summary>
    /// Keeps the template under the brush and applies the stick adjustments to it each frame. A
    /// Paint release places it and creates a new one. Holding MoveSecretHole deletes nearby level
    /// props, and the release commits those deletions as one history entry. A PaintNegative release
    /// resets the template's rotation, scale and offset.
    /// </summary>
    private void Update_PropMode()
    {
		// One value sets both the ring size and the radius for deleting props, so what the ring
		// covers is what gets deleted.
		float fToeHeightMax = 1f;
		InnerRing.SoundWaveMaxDistance = fToeHeightMax;

        if (!PlayerInput.GetButton("ModalUndoRedo"))
        {
            if (PlayerInput.GetButtonUp("PreviousTexture"))
            {
                PreviousAsset();
            }
            else if (PlayerInput.GetButtonUp("NextTexture"))
            {
                NextAsset();
            }
        }

		HandlePropModification(currentPropTemplate.transform, currentPropTemplate.MinScale, currentPropTemplate.MaxScale, currentPropTemplate.MinElevationOffset, currentPropTemplate.MaxElevationOffset);
        currentPropTemplate.elevationOffset = propsElevationOffsets[levelPropIndex];

		float sqPropDetectionRadius = fToeHeightMax * fToeHeightMax;
		if (PlayerInput.GetButtonUp("Paint"))
		{
			if (terrain != null)
			{
				// Parenting to the terrain is what lets SaveTerrain find the prop, since it
				// gathers LevelProps from the terrain's children.
				currentPropTemplate.transform.parent = terrain.transform;
			}

			history.Add(new AddProp(currentPropTemplate.gameObject));

			// Detach from template so we create a new one
			currentPropTemplate = null;
			CreatePropTemplate();
		}
		// Destroy props under template
		else if(PlayerInput.GetButton("MoveSecretHole"))
		{
			// Add destroy action
			if(multiAction == null)
			{
				multiAction = new MultiInGameEditorAction();
			}

            var props = FindObjectsOfType<LevelProp>();

            foreach (Object obj in props)
            {
                LevelProp prop = (LevelProp)obj;

                // Ignore destroying template
                if (prop == currentPropTemplate)
                    continue;

				// Ignore destroying prop across map
				if (prop.transform.position.SquareDistanceXZ(_paintAreaPos) >= sqPropDetectionRadius)
					continue;

				multiAction.Add(new RemoveProp(prop.gameObject));
				Destroy(prop.gameObject);
			}
		}
		else if(PlayerInput.GetButtonUp("MoveSecretHole"))
		{
			// Finish action for one single paint
			if(multiAction != null)
			{
				if(multiAction.HasAnyAction())
				{
					history.Add(multiAction);
				}
			}
			multiAction = null;
		}
		else if(PlayerInput.GetButtonUp("PaintNegative"))
		{
			ResetPropModicationValue();
			propsScales[levelPropIndex] = 1.0f;
			propsElevationOffsets[levelPropIndex ] = 0.0f;

			currentPropTemplate.transform.localRotation = propRotation;
			currentPropTemplate.transform.localScale = propsScales[levelPropIndex] * Vector3.one;
			
			currentPropTemplate.GetComponent<LevelProp>().elevationOffset = propsElevationOffsets[levelPropIndex ];
		}
	}

	/// <summary>
	/// Zeroes input inside the dead zone and rescales the rest to reach 1 at full deflection; for
	/// example, x = 0.625 with a dead zone of 0.25 gives (0.625 − 0.25) / 0.75 = 0.5.
	/// </summary>
	private float Deadzone(float x, float deadzone)
	{
		float absX = Mathf.Abs(x);
		if(absX <= deadzone)
			return 0.0f;

		return Mathf.Sign(x) * (absX - deadzone) / (1.0f - deadzone);
	}

	/// <summary>
	/// Acts only while BrushSizeModal is held. The CamRotate axis turns the prop about Y, CamInOut
	/// tilts it about the camera's right axis, AimHoriz0 scales it and AimVert0 raises or lowers
	/// it. Results go to the picked-prop values in PropAndTreeModification mode and to the current
	/// template's list entries otherwise.
	/// </summary>
	private void HandlePropModification(Transform propT, float minScale = 0.1f, float maxScale = 10f, float minElevation = -1f, float maxElevation = 1f)
	{
		// Pressing the key to change brush size
		if (PlayerInput.GetButton("BrushSizeModal"))
		{
			// Turn the model using the right stick
			Vector3 rotation = propRotation.eulerAngles;
			float rotationDelta = PlayerInput.GetAxis("CamRotate");
			rotationDelta = Deadzone(rotationDelta, 0.25f);

			// Full deflection turns the prop 3 degrees per frame; this step is not scaled by frame
			// time.
			rotation.y += rotationDelta * 3;
			propRotation.eulerAngles = rotation;

			float tilt = PlayerInput.GetAxis("CamInOut");
			tilt = Deadzone(tilt, 0.25f);

			float tiltDelta = tilt * 3;

			Vector3 tiltAxis = editorCamObject.transform.right;

			propT.localRotation = propRotation;
			// The tilt is applied to the transform and then read back into propRotation, so the
			// yaw and tilt pile up from frame to frame.
			propT.RotateAround(propT.position, tiltAxis, tiltDelta);
			propRotation = propT.localRotation;

			bool isPropMod = extraMode == ExtraMode.PropAndTreeModification;

			// Change the scale using left/right
			float newScale = isPropMod ? propScaleForMod : propsScales[levelPropIndex ];
            float scaleChange = PlayerInput.GetAxis("AimHoriz0");
			scaleChange = Deadzone(scaleChange, 0.25f);

			// Full deflection adds 0.15 per frame, so a scale of 1.0 becomes 1.15, kept within the
			// prop's limits.
			newScale += scaleChange * 0.15f;
			newScale = Mathf.Clamp(newScale, minScale, maxScale);

			propT.localScale = Vector3.one * newScale;

			if(isPropMod)
			{
				propScaleForMod = newScale;
			}
			else
			{
				propsScales[levelPropIndex] = newScale;
			}

			// Change the elevation offset using up/down
			float newElevationOffset = isPropMod ? propElevationOffsetForMod : propsElevationOffsets[levelPropIndex ];
			float tuneHeight = PlayerInput.GetAxis("AimVert0");
			tuneHeight = Deadzone(tuneHeight, 0.25f);

			newElevationOffset += tuneHeight * 0.15f;
			newElevationOffset = Mathf.Clamp(newElevationOffset, minElevation, maxElevation);

			if (isPropMod)
			{
				propElevationOffsetForMod = newElevationOffset;				
			}
			else
			{
				propsElevationOffsets[levelPropIndex] 		= newElevationOffset;
			}

			// Local position is relative to the ring parent, so the offset lifts the prop above
			// the brush point.
			propT.localPosition = Vector3.up * newElevationOffset;
		}
	}

    /// <summary>
    /// Adjusts opacity and ring alpha, finds the hovered tee or hole, and cycles assets. It then
    /// either handles the Settings actions or paints through TerrainHelper while a paint button is
    /// held. On release it commits the stroke to the history and starts the mesh rebuild.
    /// </summary>
    private void Update_Paint()
    {
        // Pressing the key to change brush opacity
        if (PlayerInput.GetButton("BrushSizeModal"))
        {
            opacity = Mathf.Clamp(opacity + PlayerInput.GetAxis("OpacityChange") * OpacityChangeRate * Time.deltaTime, MinOpacity, MaxOpacity);
        }

		float opacityRing = 1f;
		if(OuterRing.isActiveAndEnabled)
		{
			// Ring alpha follows opacity only while the outer ring is shown; an opacity of 0.5
			// gives an alpha of 0.6.
			opacityRing = Mathf.Lerp(0.2f, 1.0f, opacity);
		}

        Color waveColor = Color.white;
        waveColor = InnerRing.waveColor;
		waveColor.a = opacityRing;
        InnerRing.waveColor = waveColor;

        waveColor = OuterRing.waveColor;
		waveColor.a = opacityRing;
        OuterRing.waveColor = waveColor;

        FindHoveredIngredient();

        // Asset cycling is skipped while the undo/redo modifier is held, so those key chords do
        // not also change the asset.
        if (!PlayerInput.GetButton("ModalUndoRedo"))
        {
            if (PlayerInput.GetButtonUp("PreviousTexture"))
            {
                PreviousAsset();
            }
            else if (PlayerInput.GetButtonUp("NextTexture"))
            {
                NextAsset();
            }
        }

		// Settings: move the tee and the hole, or reset the terrain
		if(_editMode == EEditMode.Settings)
		{
			// Special actions associated with moving props
			if(hoveredIngredient == null)
			{
				// The tee and the main hole can be moved only when the brush is not over an
				// ingredient.
				if(PlayerInput.GetButtonUp("MoveTee"))
				{
                    // Position
                    StartPoint.transform.position = _paintAreaPos;
					return;
				}
				else if(PlayerInput.GetButtonUp("MoveHole"))
				{
                    // Position
					MainHole.transform.position = _paintAreaPos;
					return;
				}
				else if(PlayerInput.GetButtonUp("Reset") )
				{
					// In a pure editing level the terrain is simply emptied. Otherwise the
					// terrain's original source is reloaded, and the terrain is emptied only if
					// that load fails. The save name is kept in both cases.
					bool loaded = true;
					if(!IsInPureEditingLevel)
					{
						loaded = !LoadTerrain(terrain.OriginalTerrainSource);
					}

					if(loaded)
					{
						EmptyTerrain(false);
					}
				}
			}
		}
		// Painting modes
		else
		{
			bool isRaiseButton = false;
			bool help = false;
			float opac = opacity;
			if(PlayerInput.GetButton("Paint"))
			{
				isRaiseButton = true;
			}
			else if(PlayerInput.GetButton("PaintNegative"))
			{
				// PaintNegative paints only in the tree, raise and smooth modes, with the opacity
				// negated; in every other mode it paints nothing.
				isRaiseButton = _editMode == EEditMode.PaintTrees || _editMode == EEditMode.RaiseTerrain || _editMode == EEditMode.SmoothHeight;
				help = true;
				opac *= -1f;
			}

			bool buttonRelease = PlayerInput.GetButtonUp("Paint") || PlayerInput.GetButtonUp("PaintNegative");

			SimpleXComCam editCam = editorCam;

            // while painting, the mouse aligns to the y=0, x and z axes.
			editCam.alignMovementToWorldAxis = isRaiseButton;

			if(isRaiseButton)
			{
				bool invertFalloffRange = false;
				bool invertTargetHeight = false;

				TerrainBlock[] validBlocks = null;
				// A non-empty mask limits painting to its blocks only while CurrentMaskMode is On.
				// With the mask empty or Off, every valid block can be painted.
				if (currentMask.Count > 0)
				{
					switch (CurrentMaskMode)
					{
						case MaskMode.Off:
							validBlocks = TerrainHelper.GetValidBlocks(terrain, true);
							break;
						case MaskMode.On:
							validBlocks = currentMask.ToArray();
							break;
					}

				}
				else
				{
					validBlocks = TerrainHelper.GetValidBlocks(terrain, true);
				}

				// The Brush texture path paints the current texture index and returns without
				// editing any block through PaintBlocks.
				if(_editMode == EEditMode.PaintTexture && PaintTextureWithBrush)
				{
					PaintBrushes[IndexPaintBrush].Paint(terrain.PaintTexIndex);
					return;
				}

				// The check range adds 2 units of margin to the radius plus softness; a radius of
				// 10 and softness of 0.1 give 12.1² = 146.41.
				float checkRangeSq = MathHelper.Square(_paintAreaRadius + _paintSoftness + 2f);
				float smoothTotal = 0.0f;
				if(_editMode == EEditMode.SmoothHeight)
				{
					smoothTotal = TerrainHelper.GetSmoothTotal(terrain, ref validBlocks, _paintAreaPos, checkRangeSq);
				}

				TerrainHelper.PaintBlocks(_editMode, terrain, 
										  validBlocks, 
										  _paintAreaPos, 
										  opac, 
										  smoothTotal,
										  TerrainHelper.BrushShape.Circle, 
										  _paintAreaRadius, 
										  _paintSoftness, 
										  invertFalloffRange, 
										  invertTargetHeight,
										  help,
										  false,
										  false,
										  ref _blocksEdited, 
										  ref _blockSelection,
										  true,
										  false);
			}
			// No buttons pressed
			else
			{
				// Paint and PaintNegative are not held on the frame one of them is released, so
				// the release lands here and commits the stroke.
				if(buttonRelease)
				{
					if(multiAction != null)
					{
						if(multiAction.HasAnyAction())
						{
							multiAction.FinalizeAction();
							history.Add(multiAction);
						}
					}
					multiAction = null;

					// Split capture is turned on before the rebuild starts, so splits made during
					// the rebuild are added to the history entry just committed.
					addSplitActionToUndo = true;
					_updateBlocks = TerrainHelper.UpdateBlockMeshes(_editMode, terrain, _blocksEdited, _blockLocs);
				}
			}
		}
	}
	
	/// <summary>
	/// The J key writes the level and its history to GetPath, and the U key reads them back from
	/// the same path.
	/// </summary>
	void Update_SaveLoad()
	{
		if(Input.GetKeyUp(KeyCode.J) )
		{
			SaveTerrain();
		}
		else if(Input.GetKeyUp(KeyCode.U) )
		{
			LoadTerrain(null);
		}
	}
	
	/// <summary>
	/// Children of the terrain as they were before the beautification pass; RevertBeautification
	/// uses this list to tell the original children from the ones the pass added.
	/// </summary>
	private List<GameObject> objectBeforeBeautification = new List<GameObject >();
	
	/// <summary>
	/// Replaces any existing template with a new instance of the selected prop, parented under
	/// InnerRing with the stored offset, rotation and scale. levelPropIndex must be a valid index
	/// into TerrainConfig.Props.
	/// </summary>
	private void CreatePropTemplate()
	{
		if(currentPropTemplate != null)
		{
			Destroy(currentPropTemplate.gameObject);
		}
		currentPropTemplate = null;
		
		GameObject newProp = null;
		newProp = (GameObject)Instantiate(terrain.TerrainConfig.Props[levelPropIndex].gameObject);

		if(newProp != null)
		{
			currentPropTemplate = newProp.GetComponent<LevelProp>();
			Transform currT = currentPropTemplate.transform;

			currT.parent = InnerRing.transform;
			currT.localPosition = Vector3.up * propsElevationOffsets[levelPropIndex];
			currT.localRotation = propRotation;
			currT.localScale    = Vector3.one * propsScales[levelPropIndex];

			currentPropTemplate.PropIndexInCategory = levelPropIndex;
			currentPropTemplate.elevationOffset = propsElevationOffsets[levelPropIndex ];
		}
	}

	/// <summary>
	/// Undoes the beautification pass before editing resumes, and creates a template when editing
	/// starts in Prop mode.
	/// </summary>
	public void OnEditingStart()
	{
		if(beautified)
		{
			RevertBeautification();
		}

		if(extraMode == ExtraMode.Prop)
		{
			CreatePropTemplate();
		}
	}
	
	/// <summary>
	/// Leaves mask mode through ToggleMaskMode so its exit callback fires. DestroyImmediate removes
	/// the template at once instead of at the end of the frame.
	/// </summary>
	public void OnEditingStop()
	{
		inConfirmMenu = false;

        if (IsInMaskMode)
        {
            ToggleMaskMode();
        }

        if (currentPropTemplate != null)
		{
			DestroyImmediate(currentPropTemplate.gameObject);
			currentPropTemplate = null;
		}
	}

	/// <summary>
	/// Update stops running while the menu is open, so the brush visuals are set to a neutral state
	/// here.
	/// </summary>
	public void OnConfirmOpened()
	{
		inConfirmMenu = true;

		// Get out of brush mode visuals
		OuterRing.gameObject.SetActive(false);
		InnerRing.SoundWaveMaxDistance = 0.5f;
	}

	public void OnConfirmCancelled()
	{
		inConfirmMenu = false;

		if(extraMode == ExtraMode.Prop)
		{
			currentPropTemplate.gameObject.SetActive(extraMode == ExtraMode.Prop);
		}
	}

    /// <summary>
    /// Reports the value that PreviousAsset and NextAsset step through in the current mode,
    /// together with its highest value. It returns false in modes with nothing to cycle, which
    /// makes both callers do nothing.
    /// </summary>
    private bool GetAssetInfo(out int currentVar, out int maxVar)
    {
        currentVar = 0;
        maxVar = 0;
        if (IsInMaskMode)
        {
            maxVar = 1;
            currentVar = (int)CurrentMaskMode;
            return true;
        }
        else if (extraMode == ExtraMode.Unset)
        {
            switch (_editMode)
            {
                case EEditMode.PaintTexture:
                    maxVar = 8;
                    currentVar = terrain.PaintTexIndex;
                    return true;

                // The highest tree index is the tree count minus one; an empty tree list gives −1.
                case EEditMode.PaintTrees:
                    maxVar = terrain.TerrainConfig.TerrainTrees.Count - 1;
                    currentVar = (terrain.PaintTreeIndex);
                    return true;

                case EEditMode.PaintHeight:
                    maxVar = MaxPaintHeight;
                    currentVar = (int)terrain.PaintTargetHeight;
                    return true;

                case EEditMode.Settings:
                    maxVar = 18;
                    currentVar = GameScene.CurrentHole.Par;
                    return true;

                default:
                    break;
            }
        }
        else if (extraMode == ExtraMode.Prop)
        {
            currentVar = levelPropIndex;
            maxVar = terrain.TerrainConfig.Props.Count - 1;
            return true;
        }

        return false;
    }
	
	/// <summary>
	/// Writes a cycled value back to the matching target. In Prop mode it also rebuilds the
	/// template for the new prop.
	/// </summary>
	private bool SetAssetValue(int currentVar)
	{
        if (IsInMaskMode)
        {
            SetMaskMode((MaskMode)currentVar);
            return true;
        }
        else if (extraMode == ExtraMode.Unset)
		{
			switch (_editMode)
			{
			case EEditMode.PaintTexture:
				terrain.PaintTexIndex = currentVar;
				return true;
				
			case EEditMode.PaintTrees:
				terrain.PaintTreeIndex = currentVar;
				return true;
				
			case EEditMode.PaintHeight:
				terrain.PaintTargetHeight = currentVar;
				return true;
				
			case EEditMode.Settings:
			{
					GameScene.CurrentHole.Par = currentVar;
					return true;
				}

			default:
				break;
			}
		}
		else if(extraMode == ExtraMode.Prop)
		{
			levelPropIndex = currentVar;
			CreatePropTemplate();
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// Steps down with wraparound: from 0 in PaintTexture mode it goes to 8, and in mask mode it
	/// toggles between Off and On.
	/// </summary>
	public void PreviousAsset()
	{
		int currentVar = 0;
		int maxVar     = 0;
		
		if(!GetAssetInfo(out currentVar, out maxVar))
		{
			return;
		}
		
		currentVar--;
		if(currentVar < 0)
		{
			currentVar = maxVar;
		}
		
		SetAssetValue(currentVar);
	}
	
	/// <summary>
	/// Steps up with wraparound: in Settings mode a par of 18 goes back to 0.
	/// </summary>
	public void NextAsset()
	{
        int currentVar = 0;
        int maxVar = 0;

        if (!GetAssetInfo(out currentVar, out maxVar))
        {
            return;
        }

        currentVar++;
		if(currentVar > maxVar)
		{
			currentVar = 0;
		}

        SetAssetValue(currentVar);
    }
	
	/// <summary>
	/// Before switching, it resets the modification values and cleans up the mode being left: the
	/// Prop template is destroyed, or a held prop is put back.
	/// </summary>
	private void SetExtraMode(ExtraMode val)
	{
		if(val == extraMode)
		    return;

		ResetPropModicationValue();

		ExtraMode backup = extraMode;
		extraMode = val;

		if(backup == ExtraMode.Prop)
		{
			Destroy(currentPropTemplate.gameObject);
		}
		else if(backup == ExtraMode.PropAndTreeModification)
		{
			ResetEditedProp();
		}

		if(extraMode == ExtraMode.Prop)
		{
			CreatePropTemplate();
		}
	}

    /// <summary>
    /// Entering PaintTexture restores the brush state that the stored flag asks for; every other
    /// mode disables all paint brushes.
    /// </summary>
    public void SetEditMode(EEditMode val, bool forceRefresh = false)
    {
		if(val == _editMode && !forceRefresh)
			return;
			
        _editMode = val;

		if(_editMode == EEditMode.PaintTexture)
		{
			SetPaintTextureWithBrush(PaintTextureWithBrush, true);
		}
		else
		{
			DeactivatePaintBrushes();
		}
    }

	private void DeactivatePaintBrushes()
	{
		foreach(Brush brush in PaintBrushes)
		{
			brush.enabled = false;
		}
	}

	/// <summary>
	/// Together with NextBrush it forms one loop: the edit modes by ±1, then Prop and
	/// PropAndTreeModification, then back again. The loop depends on Settings and PaintTexture
	/// being the two ends of the edit modes that are stepped by ±1.
	/// </summary>
	public void PreviousBrush()
	{
		if(extraMode != ExtraMode.Unset)
		{
			SetExtraMode(extraMode - 1);

			// Last option
			if (extraMode == ExtraMode.Unset)
			{
                SetEditMode(EEditMode.PaintTexture);
            }
		}
		else
		{
            if (_editMode == EEditMode.Settings)
            {
                if (extraMode == ExtraMode.Unset)
                {
                    SetExtraMode(ExtraMode.PropAndTreeModification);
					DeactivatePaintBrushes();
                }
            }
            else
            {
                SetEditMode(_editMode - 1);
            }
        }
	}

    /// <summary>
    /// From PaintTexture it goes to Prop, then to PropAndTreeModification. The step to Max cleans
    /// up the held prop, switches to Settings, and sets extraMode to Unset without going through
    /// SetExtraMode.
    /// </summary>
    public void NextBrush()
    {
        if (extraMode != ExtraMode.Unset)
        {
            SetExtraMode(extraMode + 1);

            if (extraMode == ExtraMode.Max)
            {
                SetEditMode(EEditMode.Settings);
                extraMode = ExtraMode.Unset;
            }
        }
        else
        {
            if (_editMode == EEditMode.PaintTexture)
            {
				if(extraMode == ExtraMode.Unset)
				{
                	SetExtraMode(ExtraMode.Prop);
					DeactivatePaintBrushes();
				}
            }
            else
            {
                SetEditMode(_editMode + 1);
            }
        }
    }

	/// <summary>
	/// Resets the rotation and then either the picked-prop values or the current template's list
	/// entries, chosen by extraMode.
	/// </summary>
	public void ResetPropModicationValue()
	{
		propRotation 	  	 = Quaternion.identity;
		if(extraMode == ExtraMode.PropAndTreeModification)
		{
			propScaleForMod	  		  = 1.0f;
			propElevationOffsetForMod = 0.0f;
		}
		else
		{
			propsScales[levelPropIndex]  = 1.0f;
			propsElevationOffsets[levelPropIndex ]  = 0.0f;
		}
	}

	/// <summary>
	/// Requires a live template; it puts the template back to an identity rotation, a scale of 1
	/// and no offset.
	/// </summary>
	public void Prop_Reset()
	{
		Transform templateTransform = currentPropTemplate.transform;

		ResetPropModicationValue();

		templateTransform.localRotation = propRotation;
		templateTransform.localScale 	= Vector3.one * propsScales[levelPropIndex];
		templateTransform.localPosition = Vector3.up * propsElevationOffsets[levelPropIndex];
	}


	private bool beautified = false;

    /// <summary>
    /// Maps the screen brush size onto 0..1 between 10 pixels and half the camera width; 288 pixels
    /// on a 1920-pixel camera gives (288 − 10) / (960 − 10) ≈ 0.293.
    /// </summary>
    public float GetBrushSizeRatio()
    {
		float maxPaintScreenSize = editorCamObject.pixelWidth * 0.5f;
        float minPaintScreenSize = 10;
        return (screenSpaceBrushSize - minPaintScreenSize) / (maxPaintScreenSize - minPaintScreenSize);
    }

    public float GetOpacityRatio()
    {
        return (opacity - MinOpacity) / (MaxOpacity - MinOpacity);
    }

    /// <summary>
    /// Inverse of GetBrushSizeRatio for the circular brush. For a Brush texture brush the ratio is
    /// mapped to a size between 1 and 10, so a ratio of 0.5 gives 5.5.
    /// </summary>
    public void SetBrushSizeRatio(float ratio)
    {
        if(_editMode == EEditMode.PaintTexture && PaintTextureWithBrush)
		{
            float max = 10;
            float min = 1;

            PaintBrushes[IndexPaintBrush].SetSize(min + ratio * (max - min));
        }
		else
		{
			float maxPaintScreenSize = editorCamObject.pixelWidth * 0.5f;
			float minPaintScreenSize = 10;

			screenSpaceBrushSize = (minPaintScreenSize + ratio * (maxPaintScreenSize - minPaintScreenSize));
		}
    }

    public void SetOpacityRatio(float ratio)
    {
        opacity = MinOpacity + ratio * (MaxOpacity - MinOpacity);
    }

    /// <summary>
    /// Gives "dat" or "history", with ".ige" added outside pure editing levels, such as
    /// "history.ige".
    /// </summary>
    public static string GetExtension(bool pureEditing, bool forHistory = false)
    {
        string ext = "";
        if (forHistory)
        {
            ext = "history";
        }
        else
        {
            ext = "dat";
        }
        if (!pureEditing)
        {
            ext += ".ige";
        }
        return ext;

	}
    
	public static string GetFolder()
	{
		return Application.persistentDataPath + "";
	}


    private string GetPath(bool forHistory = false)
    {
        return GetFolder() + "/" + SaveLoadName + "." + GetExtension(IsInPureEditingLevel, forHistory);
    }
    /// <summary>
    /// Writes the blocks that are not split children, every LevelProp under the terrain, the tee,
    /// the main hole and the par as JSON. It then writes the history to its own file, wrapped in
    /// PreToJson and PostToJson.
    /// </summary>
    public void SaveTerrain()
    {
        TerrainBlock[] blocks = terrain.GetComponentsInChildren<TerrainBlock>();

		serData = new PlayerTerrainData();
		serData.version = 2;

        // The first pass counts the blocks that will be saved so the array can be sized exactly
        // before the second pass fills it.
        int blockCount = 0;
		foreach(TerrainBlock block in blocks)
		{
			if(block.IsSplitChild())
				continue;

			blockCount++;
		}

		serData.blocksData = new TerrainBlockData[blockCount];
		int blockIndex = 0;
		foreach(TerrainBlock block in blocks)
		{
			if(block.IsSplitChild())
				continue;

			TerrainBlockData blockData = new TerrainBlockData(block);
            serData.blocksData[blockIndex] = blockData;
            blockIndex++;
		}

		var props = terrain.GetComponentsInChildren<LevelProp >();

		serData.props = new PropData[props.Length];
		blockIndex = 0;
        foreach(Object obj in props)
		{
			LevelProp prop = (LevelProp)obj;
			var data = new PropData(prop.transform);
			data.propIndexInCategory = prop.PropIndexInCategory;
			data.PropIDInWorld = prop.PropIDInWorld;
            data.elevationOffset = prop.elevationOffset;
            serData.props[blockIndex] = data;
			blockIndex++;
		}

		serData.Tee 		= new PropData(StartPoint.transform);
		serData.MainHole 	= new PropData(MainHole.transform);

        serData.Par = GameScene.CurrentHole.Par;

		string serialized = JsonUtility.ToJson(serData);
		File.WriteAllText(GetPath(), serialized);
        serData = null;

        history.PreToJson();
        serialized = JsonUtility.ToJson(history,true);
        File.WriteAllText(GetPath(true), serialized);
        history.PostToJson();
    }

	/// <summary>
	/// Destroys every LevelProp in the scene, rebuilds the terrain at its current tile size, and
	/// starts a new empty history. DestroyImmediate removes the props before the terrain is
	/// rebuilt.
	/// </summary>
	public void EmptyTerrain(bool resetSavename = false)
	{
		var props = FindObjectsOfType<LevelProp>();
        foreach (Object obj in props)
		{
			LevelProp prop = (LevelProp)obj;
			DestroyImmediate(prop.gameObject);
		}

		terrain.DestroyTerrain();

		terrain.CreateTerrain(new Vector2(0,0), new Vector2(terrain.TileWidth, terrain.TileHeight), false);

		if(resetSavename)
			SaveLoadName = "NewTerrain";

        history = new InGameEditorHistory();
	}

	/// <summary>
	/// Returns false when the data file is missing or parses to null. After a successful load it
	/// starts a full mesh rebuild. The history file is optional: if it is missing, the current
	/// history stays and the method still returns true.
	/// </summary>
	public bool LoadTerrain(string overridingPath = null)
	{
		string path = "";
		if(overridingPath != null)
		{
			path = overridingPath;
		}
		else
		{
			path = GetPath();
		}

		if (!System.IO.File.Exists(path))
		{
			return false;
		}

		string serialized = System.IO.File.ReadAllText(path);

		serData = JsonUtility.FromJson<PlayerTerrainData>(serialized);

		if (serData == null)
		{
			return false;
		}

		serData.Load(terrain, currentPropTemplate, _blocksEdited);

		// Update terrain
		_updateBlocks = TerrainHelper.UpdateBlockMeshes(EEditMode.RaiseTerrain, terrain, _blocksEdited, _blockLocs);

		path = GetPath(true);
		if (!System.IO.File.Exists(path))
		{
			return true;
		}

		serialized = System.IO.File.ReadAllText(path);

		history = JsonUtility.FromJson<InGameEditorHistory>(serialized);
        history.PostFromJson();
        return true;
	}
	
	/// <summary>
	/// Places _paintAreaPos where the mouse ray meets the Floor or Water layers, up to 10000 units
	/// away. A ray that hits nothing leaves a zero normal in hit, so it falls back to the plane y =
	/// 1 like a surface facing down. If that plane is not hit either, the previous position is
	/// kept.
	/// </summary>
	private void UpdatePaintAreaPos (Vector2 mousePos) 
	{
		Ray ray = editorCamObject.ScreenPointToRay(mousePos);
		
		int floorLayerMask = MiscHelper.GetLayerMask("Floor");
        int waterLayerMask = MiscHelper.GetLayerMask("Water");

		int terrainMask = floorLayerMask | waterLayerMask;
		RaycastHit hit;
		
		Physics.Raycast(ray, out hit, 10000f, terrainMask);

        // Only hits whose normal has a positive Y component are used. Otherwise the brush falls
        // back to the plane y = 1.
        if (hit.normal.y > Mathf.Epsilon)
        {
            _paintAreaPos = hit.point;
            _paintAreaPos = ray.origin + ray.direction * hit.distance;
        }
        else
        {
            Plane floorPlane = new Plane(Vector3.up, new Vector3(0, 1, 0));

            float distance = 0f;
            if(floorPlane.Raycast(ray, out distance))
            {
                _paintAreaPos = ray.origin + ray.direction * distance;
            }
        }
	}

    /// <summary>
    /// Drops a transform onto the Floor or Water layers by casting straight down from 50 units
    /// above it, and returns the collider that was hit. With no hit it places the transform on the
    /// plane y = 0 without the extra elevation and returns null.
    /// </summary>
    private GameObject AdjustToFoundTerrain(Transform testTransform, float extraElevation = 0.0f)
    {
        int floorLayerMask = MiscHelper.GetLayerMask("Floor");
        int waterLayerMask = MiscHelper.GetLayerMask("Water");

        int terrainMask = floorLayerMask | waterLayerMask;

		RaycastHit hit;

		Ray rayScreen = new Ray(testTransform.position + Vector3.up * 50f, -Vector3.up);
		if (Physics.Raycast(rayScreen, out hit, 10000f, terrainMask))
		{
			testTransform.position = hit.point + Vector3.up * extraElevation;
            return hit.collider.gameObject;
        }

        // maybe we are beyond terrain bounds, so let's just adjust to the default floor height
        {
            Plane floorPlane = new Plane(Vector3.up, Vector3.zero);

            float distance = 0f;
            if(floorPlane.Raycast(rayScreen, out distance))
            {
				testTransform.position = rayScreen.origin + rayScreen.direction * distance;
            }
        }

        return null;
    }

	private void UpdatePaintAreaPos () 
	{
		AdjustToFoundTerrain(InnerRing.transform);
        _paintAreaPos = InnerRing.transform.position;
    }

    /// <summary>
    /// Inner ring at the brush radius, outer ring at the radius times fallOffRatio.
    /// </summary>
    private void UpdatePaintRadius ()
	{
		InnerRing.SoundWaveMaxDistance = _paintAreaRadius;
		OuterRing.SoundWaveMaxDistance = _paintAreaRadius * fallOffRatio;
	}
	
	
	/// <summary>
	/// Checks the main hole, then the tee, then the secret hole, and keeps the first one within the
	/// detection radius in XZ, so the main hole wins when two overlap.
	/// </summary>
	private void FindHoveredIngredient() 
	{
		hoveredIngredient = null;

        float detectRadiusSq = HoveredIngredientDetectionRadius * HoveredIngredientDetectionRadius;

        if (MainHole.transform.position.SquareDistanceXZ(_paintAreaPos) < detectRadiusSq)
        {
            hoveredIngredient = MainHole;
        }
        else if (StartPoint.transform.position.SquareDistanceXZ(_paintAreaPos) < detectRadiusSq)
        {
            hoveredIngredient = StartPoint.gameObject;
        }
        else if (SecretHole.transform.position.SquareDistanceXZ(_paintAreaPos) < detectRadiusSq)
        {
            hoveredIngredient = SecretHole.gameObject;
        }
    }

	// Call every time the player does something where the mouse position is concerned
	public bool IsMouseOverButton()
	{
		// Scans every active Button and then every active Dropdown in the scene and tests their
		// screen rectangles against the mouse.
		var buttons = FindObjectsOfType<Button>();

		foreach(var button in buttons)
        {
			if(!button.gameObject.activeInHierarchy)
			{
                continue;
            }

            RectTransform rectTrans = button.GetComponent<RectTransform>();
            if(RectTransformUtility.RectangleContainsScreenPoint(rectTrans, Input.mousePosition))
            {
                return true;
            }
        }

		var dropdowns = FindObjectsOfType<Dropdown>();
        foreach(var dropdown in dropdowns)
        {
            if(!dropdown.gameObject.activeInHierarchy)
			{
                continue;
            }

            RectTransform rectTrans = dropdown.GetComponent<RectTransform>();
            if(RectTransformUtility.RectangleContainsScreenPoint(rectTrans, Input.mousePosition))
            {
                return true;
            }
        }

		return false;
	}

	public bool AnyMouseInput()
	{
		// Checks only mouse buttons 0 and 1, in any of pressed, released or held states.
		for(int i = 0; i < 2; i++)
		{
			if(Input.GetMouseButtonDown(i) )
				return true;
			if(Input.GetMouseButtonUp(i) )
				return true;
			if(Input.GetMouseButton(i) )
				return true;
		}

		return false;
	}

    /// <summary>
    /// In mask mode it clears the whole mask. In PropAndTreeModification mode it deletes the held
    /// prop, taking a tree out of its block's list first.
    /// </summary>
    public void ThirdPrimaryAction()
    {
        if(IsInMaskMode)
        {
            OnMask_Cleared();
            currentMask.Clear();
        }
        // Delete the prop being manipulated.
        else if(extraMode == ExtraMode.PropAndTreeModification)
		{
			if(manipulatedProp != null)
			{
				TerrainProp treeProp = manipulatedProp.GetComponent<TerrainProp>();
				{
					if(treeProp != null)
					{
						if(treeProp.Block != null)
						{
							treeProp.Block.Trees.Remove(treeProp);
						}
					}

					Destroy(manipulatedProp);
				}

				manipulatedProp = null;
			}
		}
    }
    /// <summary>
    /// Changes shape only in mask mode, wrapping past the last shape back to the first.
    /// </summary>
    public void NextBrushShape()
    {
        if (!IsInMaskMode)
            return;

        brushShape = brushShape + 1;
        if (brushShape == BrushShape.Max)
            brushShape = 0;
    }
    public void PrevBrushShape()
    {
        if (!IsInMaskMode)
            return;

        brushShape = brushShape - 1;
        if (brushShape < 0)
            brushShape = BrushShape.WorldAlignedSquare;
    }

    /// <summary>
    /// Runs once until reverted. It patches the blocks parented directly to this controller,
    /// records the terrain's current children, and builds combined meshes from all blocks.
    /// </summary>
    public void TriggerBeautificationPass()
    {
		if(beautified)
			return;

		TerrainBlock[] blocks = terrain.GetComponentsInChildren<TerrainBlock>();

		Transform trans = transform;

		Dictionary<IntPoint, TerrainBlock> blockLocs = terrain.BuildBlockLocs(blocks);
		
		foreach(var block in blocks)
		{
			if(block.transform.parent != trans)
				continue;
			
			block.PatchBlock(terrain);
		}
		
		foreach(Transform child in terrain.transform)
		{
			objectBeforeBeautification.Add(child.gameObject);
		}
		
		terrain.GenerateCombinedTerrainMeshes(blocks, false, blockLocs, false);
		
		beautified = true;
    }
    
    /// <summary>
    /// Children added by the pass are handled one by one: a TerrainProp goes back under its block,
    /// and anything else is destroyed. Each recorded block and its split partner are then
    /// reactivated, and the list is cleared for the next pass.
    /// </summary>
    private void RevertBeautification()
    {
		beautified = false;
		
		foreach(Transform child in terrain.transform)
		{
			if(!objectBeforeBeautification.Contains(child.gameObject) )
			{
				TerrainProp prop = child.gameObject.GetComponent<TerrainProp>();
				
				if(prop != null)
				{
					prop.transform.parent = prop.Block.transform;
				}
				else
				{
					Destroy(child.gameObject);
				}
			}
		}
		
		foreach(GameObject obj in objectBeforeBeautification)
		{
			TerrainBlock block = obj.GetComponent<TerrainBlock>();
			
			if(block == null)
				continue;
			
			block.gameObject.SetActive(true);
			
			if(block.OtherSplitBlock != null)
			{
				block.OtherSplitBlock.gameObject.SetActive(true);
			}
		}
		
		objectBeforeBeautification.Clear();
	}
}
