// The host's part of the prefabs that the game's scenes and data refer to and that no data file can hold: the
// objects and components each one carries. Their unset fields get the engine's placeholders.
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public static class Prefabs
{
    /// <summary>The ball: GolfBall on the Ball layer with its body and collider, and its PlayerCamera child.</summary>
    public static GolfBall Ball()
    {
        GameObject ball = Engine.CreatePrefab("GolfBall", typeof(Rigidbody), typeof(SphereCollider), typeof(Photon.Pun.PhotonView));
        ball.layer = LayerMask.NameToLayer("Ball");
        GameObject camera = Engine.CreatePrefab("PlayerCamera");
        camera.transform.SetParent(ball.transform);
        GameObject cameraObj = Engine.CreatePrefab("CameraObj", typeof(Camera), typeof(AudioListener), typeof(PostProcessLayer), typeof(PostProcessVolume), typeof(GameCamera));
        cameraObj.transform.SetParent(camera.transform);
        Complete(cameraObj.GetComponent<PostProcessVolume>());
        PlayerCamera playerCamera = camera.AddComponent<PlayerCamera>();
        playerCamera.CameraObj = cameraObj.GetComponent<Camera>();
        // The look stick's response: straight through (the prefab's curve shapes it; an unset curve reads 0).
        playerCamera.ControllerAxisCurve = AnimationCurve.Linear(0, 0, 1, 1);
        playerCamera.ControllerAxisCurveSharper = AnimationCurve.Linear(0, 0, 1, 1);
        GolfBall golfBall = ball.AddComponent<GolfBall>();
        golfBall.Camera = playerCamera;
        playerCamera.Ball = golfBall;
        Engine.PrepareSceneObject(ball);
        return golfBall;
    }

    /// <summary>
    /// The course's own objects (tees, holes, balls, terrains) stand only where the scene puts them; a reference to one
    /// that the scene leaves unset (a warp hole's exit, a switch's target) stays unset rather than getting a blank one.
    /// </summary>
    public static bool AllowPlaceholder(object owner, string field, System.Type type) =>
        !typeof(PlayerStart).IsAssignableFrom(type) && !typeof(BaseHole).IsAssignableFrom(type) &&
        !typeof(GolfBall).IsAssignableFrom(type) && !typeof(BlockyTerrain).IsAssignableFrom(type);

    /// <summary>What a placeholder's prefab carries beside the component its field asks for.</summary>
    public static void Complete(Object placeholder)
    {
        // Views and popups inside a prefab or scene wait hidden until they are shown; a view's own prefab stays active.
        if (placeholder is View view)
            view.gameObject.AddComponent<RectTransform>();
        if ((placeholder is View || placeholder is PopupUI) && ((Component)placeholder).transform.parent != null)
            ((Component)placeholder).gameObject.SetActive(false);
        switch (placeholder)
        {
            case TextButton button:
                button.gameObject.AddComponent<UnityEngine.UI.Button>();
                button.gameObject.AddComponent<UnityEngine.UI.Image>(); // the button's own graphic
                break;
            case LlockhamIndustries.Decals.ProjectionRenderer impact when impact.name == "ImpactCircle": // the aim's impact mark animates its sheet
                impact.gameObject.AddComponent<SheetAnimator>();
                break;
            case TutorialUI tutorial: // the card's text sits in a vertical layout; its button continues, on submit too
                tutorial.TextLayout = Engine.CreateSceneObject("TextLayout", tutorial.transform, typeof(UnityEngine.UI.VerticalLayoutGroup)).GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
                Engine.Prepare(tutorial);
                tutorial.ContinueButton.ButtonClick.AddListener(tutorial.ContinuePressed);
                tutorial.ContinueButton.InputActionToListenFor = "UISubmit";
                break;
            case ManualTrail trail:
                trail.gameObject.AddComponent<LineRenderer>().positionCount = 100; // room for the trail's recorded points
                break;
            case FakeAimingCircle circle:
                circle.gameObject.AddComponent<MeshFilter>();
                circle.collumns = circle.rows = 1;
                break;
            case UnityEngine.PostProcessing.PostProcessingBehaviour behaviour:
                behaviour.profile = ScriptableObject.CreateInstance<UnityEngine.PostProcessing.PostProcessingProfile>();
                break;
            case Renderer renderer:
                renderer.sharedMaterial = new Material((Shader)null) { name = renderer.name };
                break;
            case PostProcessVolume volume:
                volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                break;
        }
    }

    public static MasterAudio MasterAudio() => Engine.CreatePrefab("MasterAudio", typeof(MasterAudio)).GetComponent<MasterAudio>();
}
