/*
 * Switches the scene between gameplay, testing and the in-game terrain editor with its save and
 * load screens, driven by player buttons. A coroutine waits until a PlayerCamera exists, hands its
 * player input to the edit camera and the editor, and forces the first mode; until then Update
 * does nothing. Update reads buttons by current mode and by kind of level. Every change goes
 * through SetMode, which switches object groups, cameras and editor, places the ball when testing
 * resumes and raises the static OnModeChanged event. The first instance to wake becomes the static
 * Instance and clears it when destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControllerSwitcher : MonoBehaviour
{
    public delegate void LoadListChanged();

    public enum Mode
    {
        NotInInGameEditor,
        Testing,
        Editing,
        ChoosingResumingMode,
        SaveLoadRoot,
        Save,
        Load
    }

    public delegate void OnModeChangedDelegate(Mode newMode, Mode oldMode);

    public bool HideIPElements = true;

    private static ControllerSwitcher _instance;
    public static ControllerSwitcher Instance => _instance;


    [HideInInspector]
    public Mode mode;

    /// <summary>
    /// Reports NotInInGameEditor when no switcher exists, so callers need not check Instance.
    /// </summary>
    public static Mode CurrentMode
    {
        get
        {
            if (_instance == null)
            {
                return Mode.NotInInGameEditor;
            }

            return _instance.mode;
        }
    }



    private Rewired.Player PlayerInput;
    private PlayerCamera gameController;
    public SimpleXComCam editCamController;
    public TerrainEditorController editController;

    public GameObject[] LiveObjects;
    public GameObject[] TestingObjects;
    public GameObject[] EditModeObjects;

    [HideInInspector]
    public GameObject hoveringProp;
    public float propHoveringDist = 0.5f;

    public LoadListChanged NextOnLoadList;
    public LoadListChanged PrevOnLoadList;

    private Vector3 startPos;

    void Awake()
    {
        // The first instance keeps the slot; later ones leave it unchanged.
        if (_instance == null)
        {
            _instance = this;
        }
    }

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    void Start()
    {
        if (HideIPElements)
        {
            // Characters are hidden only while HideIPElements is set.
            StartCoroutine(HideCharacters());
        }

        StartCoroutine(FetchInput());

        // Outside a pure editing level, the terrain is loaded right away with a null argument.
        if (!editController.IsInPureEditingLevel)
        {
            editController.LoadTerrain(null);
        }
    }

    void OnTriggerEnter(Collider other)
    {
    }

    void OnTriggerExit(Collider other)
    {
    }

    void Update()
    {
        // PlayerInput is handed on by FetchInput once the ball's camera exists.
        if (PlayerInput == null)
        {
            return;
        }

        // A pure editing level runs the full mode machine; other levels only allow leaving Editing
        // back to gameplay.
        if (editController.IsInPureEditingLevel)
        {
            // Where a case returns after a mode change, no further button of the old mode is read
            // in that frame.
            switch (mode)
            {
                case Mode.NotInInGameEditor:
                    if (PlayerInput.GetButtonUp("GoToEditMode"))
                    {
                        ResumeEditing();
                    }
                    break;
                case Mode.Testing:
                    if (PlayerInput.GetButtonUp("GoToEditMode"))
                    {
                        StartEditing();
                        return;
                    }
                    break;
                case Mode.ChoosingResumingMode:
                    // Leaving or backing out returns to Editing before any resume button is read
                    // in the same frame.
                    if (PlayerInput.GetButtonUp("LeaveEditMode") || PlayerInput.GetButtonUp("Back"))
                    {
                        ResumeEditing();
                        return;
                    }
                    // The hovered prop is refreshed each frame here, so resuming from the pointed
                    // spot is ignored while the camera is over a LevelProp.
                    FindHoveringProp();
                    if (PlayerInput.GetButtonUp("ResumeFromTee"))
                    {
                        ResumePlaying_FromTee();
                    }
                    if (PlayerInput.GetButtonUp("ResumeFromPoint") && hoveringProp == null)
                    {
                        ResumePlaying_FromCurrentSpot();
                    }
                    if (PlayerInput.GetButtonUp("ResumeFromLastPos"))
                    {
                        ResumePlaying_FromLastSpot();
                    }
                    break;
                case Mode.Editing:
                    if (PlayerInput.GetButtonUp("OpenSaveLoad"))
                    {
                        ShowSaveLoadRoot();
                        return;
                    }
                    if (PlayerInput.GetButtonUp("LeaveEditMode"))
                    {
                        ChooseResumeMode();
                        return;
                    }
                    break;
                case Mode.SaveLoadRoot:
                    // QuickSave writes the terrain and goes straight back to Editing without
                    // opening the save screen.
                    if (PlayerInput.GetButtonUp("QuickSave"))
                    {
                        editController.SaveTerrain();
                        ResumeEditing();
                        return;
                    }

                    if (PlayerInput.GetButtonUp("OpenLoadMenu"))
                    {
                        ShowLoad();
                        return;
                    }
                    if (PlayerInput.GetButtonUp("Back"))
                    {
                        ResumeEditing();
                        return;
                    }
                    if (PlayerInput.GetButtonUp("OpenSaveMenu"))
                    {
                        ShowSave();
                        return;
                    }
                    break;
                case Mode.Save:
                    if (PlayerInput.GetButtonUp("Back"))
                    {
                        SetMode(Mode.SaveLoadRoot);
                        return;
                    }
                    if (PlayerInput.GetButtonUp("Save"))
                    {
                        editController.SaveTerrain();
                        ResumeEditing();
                        return;
                    }
                    break;
                case Mode.Load:

                    if (PlayerInput.GetButtonUp("Back"))
                    {
                        SetMode(Mode.SaveLoadRoot);
                        return;
                    }
                    if (PlayerInput.GetButtonUp("LoadEmpty"))
                    {
                        editController.EmptyTerrain(true);
                        ResumeEditing();
                        return;
                    }
                    if (PlayerInput.GetButtonUp("Load"))
                    {
                        editController.LoadTerrain(null);
                        ResumeEditing();
                        return;
                    }
                    // At most one of the two list steps runs per frame, and each is skipped when
                    // no handler is attached.
                    if (PlayerInput.GetButtonUp("PrevInLoadList"))
                    {
                        if (PrevOnLoadList != null)
                            PrevOnLoadList();
                    }
                    else if (PlayerInput.GetButtonUp("NextInLoadList"))
                    {
                        if (NextOnLoadList != null)
                            NextOnLoadList();
                    }
                    break;
            }
        }
        else if (mode == Mode.Editing && PlayerInput.GetButtonUp("ReturnToGameplay"))
        {
            // Leaving Editing in a normal level saves the terrain before gameplay mode is
            // restored.
            BackToGameplay();
        }
    }

    public void ShowSaveLoadRoot()
    {
        SetMode(Mode.SaveLoadRoot);
    }

    public void ShowLoad()
    {
        SetMode(Mode.Load);
    }
    public void ShowSave()
    {
        SetMode(Mode.Save);
    }

    private ResumeType resumeType = ResumeType.FromLastPos;
    enum ResumeType
    {
        FromTee,
        FromLastPos,
        FromPointedPos
    }
    /// <summary>
    /// Records where the ball should go; SetMode reads it on entering Testing.
    /// </summary>
    void ResumeFrom(ResumeType resume)
    {
        resumeType = resume;
        SetMode(Mode.Testing);
    }

    void BackToGameplay()
    {
        editController.SaveTerrain();
        SetMode(Mode.NotInInGameEditor);
    }

    public bool IsInResumeProcess()
    {
        return mode == Mode.ChoosingResumingMode;
    }

    /// <summary>
    /// Same effect as ResumeEditing; both switch to Editing.
    /// </summary>
    public void StartEditing()
    {
        SetMode(Mode.Editing);
    }

    public void ResumeEditing()
    {
        SetMode(Mode.Editing);
    }

    public void ChooseResumeMode()
    {
        SetMode(Mode.ChoosingResumingMode);
    }

    public void ResumePlaying_FromTee()
    {
        ResumeFrom(ResumeType.FromTee);
    }

    public void ResumePlaying_FromLastSpot()
    {
        ResumeFrom(ResumeType.FromLastPos);
    }

    public void ResumePlaying_FromCurrentSpot()
    {
        ResumeFrom(ResumeType.FromPointedPos);

    }

    /// <summary>
    /// Holds SaveLoadName as it was when the save screen opened, so RestorePreviousName can put it
    /// back.
    /// </summary>
    string PreviousName;

    public void RestorePreviousName()
    {
        editController.SaveLoadName = PreviousName;
    }


    /// <summary>
    /// Static, so handlers stay registered independently of any switcher instance.
    /// </summary>
    public static OnModeChangedDelegate OnModeChanged;

    /// <summary>
    /// Returns without change when the mode is already current, unless forced. Shows the objects of
    /// the new mode, hands control to the edit camera and editor or back to the ball's camera,
    /// places the ball when testing resumes, and tells the listeners.
    /// </summary>
    void SetMode(Mode _mode, bool force = false)
    {
        // FetchInput forces its first call because mode already starts at NotInInGameEditor;
        // without force, the object groups and cameras would never be set up for it.
        if (_mode == mode && !force)
            return;

        Mode oldMode = mode;
        mode = _mode;
        // True for Editing, ChoosingResumingMode and the three save/load modes; the edit camera
        // runs in all of them, but the editor itself is enabled only in Editing.
        bool inEditor = mode != Mode.NotInInGameEditor && mode != Mode.Testing;

        foreach (GameObject obj in LiveObjects)
            obj.SetActive(mode == Mode.NotInInGameEditor);
        foreach (GameObject obj in TestingObjects)
            obj.SetActive(mode == Mode.Testing);
        foreach (GameObject obj in EditModeObjects)
            obj.SetActive(inEditor);

        gameController.enabled = !inEditor;
        editCamController.enabled = inEditor;
        editController.enabled = mode == Mode.Editing;
        // OnEditingStart and OnEditingStop fire only on entering or leaving Editing, so they stay
        // paired.
        if (mode == Mode.Editing && oldMode != Mode.Editing)
            editController.OnEditingStart();
        else if (oldMode == Mode.Editing)
            editController.OnEditingStop();

        // Remembers the current SaveLoadName on entering Save.
        if (mode == Mode.Save)
            PreviousName = editController.SaveLoadName;

        // Only on entering Testing and only when a ball exists; FromLastPos leaves the ball where
        // it is.
        if (mode == Mode.Testing && oldMode != Mode.Testing && gameController.Ball != null)
        {
            if (resumeType == ResumeType.FromTee)
                gameController.Ball.MovePosition(editController.StartPoint.transform.position);
            else if (resumeType == ResumeType.FromPointedPos)
                gameController.Ball.MovePosition(editController._paintAreaPos);
        }

        if (OnModeChanged != null)
            OnModeChanged(mode, oldMode);
    }


    /// <summary>
    /// Casts straight down from 100 units above the edit camera and keeps the nearest hit; for hits
    /// at 40 and 12, the second replaces the first. If the nearest object has no LevelProp
    /// component, the result is cleared.
    /// </summary>
    public void FindHoveringProp()
    {
        hoveringProp = null;
        float lastFound = 0;
        var hitColliders = Physics.RaycastAll(editCamController.transform.position + Vector3.up * 100, -Vector3.up);
        foreach (var hit in hitColliders)
        {
            if (hoveringProp == null || lastFound > hit.distance)
            {
                hoveringProp = hit.collider.gameObject;
                lastFound = hit.distance;
            }
        }
        if (hoveringProp != null && hoveringProp.GetComponent<LevelProp>() == null)
        {
            hoveringProp = null;
        }
    }




    IEnumerator FetchInput()
    {
        do
        {
            // Yields before each search, so the first lookup happens one frame after Start.
            yield return null;
            gameController = FindObjectOfType<PlayerCamera>();
        } while (gameController == null);

        PlayerInput = gameController.Player.PlayerInput;
        editCamController.PlayerInput = PlayerInput;
        editController.PlayerInput = PlayerInput;

        // A pure editing level starts in Testing, any other level in gameplay mode.
        if (editController.IsInPureEditingLevel)
        {
            SetMode(Mode.Testing, true);
        }
        else
        {
            SetMode(Mode.NotInInGameEditor, true);
        }
    }

    private bool playerHidden = false;
    private bool ballHidden = false;

    /// <summary>
    /// Each frame, disables every renderer under every GolfBall found; once a ball is found,
    /// ballHidden stops further searches. The loop ends only when both playerHidden and ballHidden
    /// are true.
    /// </summary>
    IEnumerator HideCharacters()
    {
        while (true)
        {
            if (!ballHidden)
            {
                GolfBall[] balls = FindObjectsOfType<GolfBall>();
                foreach (var ball in balls)
                {
                    Renderer[] rends = ball.gameObject.GetComponentsInChildren<Renderer>();
                    foreach (var rend in rends)
                    {
                        rend.enabled = false;
                    }

                    ballHidden = true;
                }
            }

            if (playerHidden && ballHidden)
            {
                break;
            }

            yield return null;
        }
    }
}
