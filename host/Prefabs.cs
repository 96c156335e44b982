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
        ball.GetComponent<SphereCollider>().radius = 0.3f;
        GameObject camera = Engine.CreatePrefab("PlayerCamera");
        camera.transform.SetParent(ball.transform);
        GameObject cameraObj = Engine.CreatePrefab("CameraObj", typeof(Camera), typeof(AudioListener), typeof(PostProcessLayer), typeof(PostProcessVolume), typeof(GameCamera));
        cameraObj.transform.SetParent(camera.transform);
        Complete(cameraObj.GetComponent<PostProcessVolume>());
        PlayerCamera playerCamera = camera.AddComponent<PlayerCamera>();
        playerCamera.CameraObj = cameraObj.GetComponent<Camera>();
        // The camera's response curves: input passed straight through, the power-shot marker fading over its 5 s.
        playerCamera.PullBackCurve = playerCamera.AimAmountCurve = playerCamera.AimAmountCurvePortrait = AnimationCurve.Linear(0, 0, 1, 1);
        playerCamera.ControllerAxisCurve = playerCamera.ControllerAxisCurveSharper = AnimationCurve.Linear(0, 0, 1, 1);
        playerCamera.RiskyShotCurve = playerCamera.RiskyShotCircleCurve = AnimationCurve.Linear(0, 0, 1, 1);
        playerCamera.BreathHoldExitCurve = playerCamera.ArcLineShadowScalePerSourceScale = AnimationCurve.Linear(0, 0, 1, 1);
        // The arc's shadow is laid along the shot by turning and scaling the holder it sits in.
        GameObject arcShadow = Engine.CreatePrefab("ArcLineShadow");
        arcShadow.transform.SetParent(ball.transform);
        GameObject arcShadowProjector = Engine.CreatePrefab("NewArcLineShadowProjector", typeof(LlockhamIndustries.Decals.ProjectionRenderer));
        arcShadowProjector.transform.SetParent(arcShadow.transform);
        playerCamera.NewArcLineShadowProjector = arcShadowProjector.GetComponent<LlockhamIndustries.Decals.ProjectionRenderer>();
        playerCamera.PadAimBlendCurve = AnimationCurve.Constant(0, 1, 1);
        playerCamera.PowerShotFadeCurve = AnimationCurve.Linear(0, 1, 5, 0);
        GolfBall golfBall = ball.AddComponent<GolfBall>();
        golfBall.Camera = playerCamera;
        golfBall.Collider = ball.GetComponent<SphereCollider>();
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
        !typeof(GolfBall).IsAssignableFrom(type) && !typeof(BlockyTerrain).IsAssignableFrom(type) &&
        !(owner is GolfHole && typeof(HoleData).IsAssignableFrom(type)); // a cup leads to a secret hole only when set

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
            case CompleteLevelUI complete when complete.Stars.Count == 0:
                // The three star images, side by side in one container.
                GameObject stars = new GameObject("Stars", typeof(RectTransform));
                stars.transform.SetParent(complete.transform, false);
                for (int i = 0; i < 3; i++)
                {
                    GameObject star = new GameObject("Star" + (i + 1), typeof(RectTransform), typeof(UnityEngine.UI.Image));
                    star.transform.SetParent(stars.transform, false);
                    complete.Stars.Add(star.GetComponent<UnityEngine.UI.Image>());
                }
                break;
            case TextButton button:
                button.gameObject.AddComponent<UnityEngine.UI.Button>();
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
            case LlockhamIndustries.Decals.ProjectionRenderer impactCircle:
                impactCircle.gameObject.AddComponent<SheetAnimator>(); // the aiming circle's frames
                break;
            case Renderer renderer:
                renderer.sharedMaterial = new Material((Shader)null) { name = renderer.name };
                break;
            case WaterBlock water when water.GetComponent<Collider>() == null:
                // The water surface stands BaseWaterHeight above its block's origin; the ball hits it on the Water layer.
                water.gameObject.layer = LayerMask.NameToLayer("Water");
                BoxCollider surface = water.gameObject.AddComponent<BoxCollider>();
                surface.center = new Vector3(0.5f, BlockyTerrain.BaseWaterHeight / 2, 0.5f);
                surface.size = new Vector3(1, BlockyTerrain.BaseWaterHeight, 1);
                break;
            case PostProcessVolume volume:
                volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                break;
        }
    }

    public static MasterAudio MasterAudio() => Engine.CreatePrefab("MasterAudio", typeof(MasterAudio)).GetComponent<MasterAudio>();
}
