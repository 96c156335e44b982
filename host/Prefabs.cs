// The host's part of the prefabs that the game's scenes and data refer to and that no data file can hold: the
// objects and components each one carries. Their unset fields get the engine's placeholders.
using System.Collections.Generic;
using System.Linq;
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
        // The holder sits back from the look point along the rig's facing (the camera scales it to its distance) and
        // carries the camera.
        GameObject holder = Engine.CreatePrefab("CameraHolder");
        holder.transform.SetParent(camera.transform);
        holder.transform.localPosition = new Vector3(0, 0, -1);
        GameObject cameraObj = Engine.CreatePrefab("CameraObj", typeof(Camera), typeof(AudioListener), typeof(PostProcessLayer), typeof(PostProcessVolume), typeof(GameCamera));
        cameraObj.transform.SetParent(holder.transform);
        Complete(cameraObj.GetComponent<PostProcessVolume>());
        PlayerCamera playerCamera = camera.AddComponent<PlayerCamera>();
        playerCamera.CameraHolder = holder.transform;
        camera.transform.localEulerAngles = new Vector3(playerCamera.NearPitch, 0, 0); // the rig starts at its aiming pitch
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
        // The sound groups the ball prefab names.
        golfBall.HitBallSound = "SFX_HitBall";
        golfBall.HitBallStrongSound = "SFX_HitBallStrong";
        golfBall.HitBallWeakSound = "SFX_HitBallWeak";
        golfBall.PuttSound = "SFX_Putt";
        golfBall.PuttWeakSound = "SFX_PuttWeak";
        golfBall.BounceSound = "SFX_Bounce";
        golfBall.BallRollSound = "SFX_BallRoll";
        golfBall.TreePassSound = "SFX_TreePass";
        golfBall.ShootFromWindHoleSound = "SFX_ShootFromWindHole";
        golfBall.EnterTronSound = "SFX_EnterTron";
        golfBall.ExitTronSound = "SFX_ExitTron";
        playerCamera.BallReadySound = "UI_BallReady";
        Engine.PrepareSceneObject(ball);
        return golfBall;
    }

    /// <summary>
    /// The course's own objects (tees, holes, balls, terrains and their blocks, map nodes) stand only where the scene puts them; a
    /// reference to one that the scene leaves unset (a warp hole's exit, a switch's target, a map node without a hole)
    /// stays unset rather than getting a blank one. So do references to the game's courses and holes, which come from
    /// its data.
    /// </summary>
    public static bool AllowPlaceholder(object owner, string field, System.Type type) =>
        !typeof(PlayerStart).IsAssignableFrom(type) && !typeof(BaseHole).IsAssignableFrom(type) &&
        !typeof(GolfBall).IsAssignableFrom(type) && !typeof(BlockyTerrain).IsAssignableFrom(type) && !typeof(TerrainBlock).IsAssignableFrom(type) &&
        !typeof(MapNode).IsAssignableFrom(type) && !typeof(HoleData).IsAssignableFrom(type) && !typeof(CourseData).IsAssignableFrom(type) &&
        !OptionalChallengePart(owner, type) && !(owner is CameraTarget && type == typeof(CutCamera)) && // no intro cut unless one is given
        !(field == "SkipButton" && owner is CreditsUI credits && credits.transform.parent != null) && // only the end credits skip; a menu's run until Back
        !(type == typeof(TutorialData) && (owner is ProjectedText || owner is TutorialHandler)); // no card unless one is given

    /// <summary>A challenge's parts that its code does without when unset: cut cameras, a path chained on, a moving path.</summary>
    static bool OptionalChallengePart(object owner, System.Type type) =>
        (owner is OrbPathTrigger || owner is TimedMultiCollectTrigger || owner is LavaSwitch || owner is TronBubbleSwitch || owner is TronBubbleDynamic) &&
        (type == typeof(CutCamera) || type == typeof(OrbPathTrigger) || type == typeof(MoveOnPath));

    /// <summary>What a placeholder's prefab carries beside the component its field asks for.</summary>
    public static void Complete(Object placeholder)
    {
        // Views, popups and the title overlay inside a prefab or scene wait hidden until they are shown; a view's own prefab stays active.
        if (placeholder is View view)
            view.gameObject.AddComponent<RectTransform>();
        if ((placeholder is View || placeholder is PopupUI || placeholder is SplashOverlay) && ((Component)placeholder).transform.parent != null)
            ((Component)placeholder).gameObject.SetActive(false);
        // The hole list carries all its parts (its scroller's content, its items' texts), however deep it sits.
        if (placeholder is HoleSelectionView holeList)
            Engine.PrepareSceneObject(holeList.gameObject);
        // A prefab that a prefab refers to (a list's item) is an asset of its own, so copies of the one carry no copy of it.
        if (placeholder is Component part && part.name.EndsWith("Prefab") && part.transform.parent != null && Engine.IsAsset(part.gameObject))
            part.transform.SetParent(null);
        switch (placeholder)
        {
            case Transform launchTarget when launchTarget.name == "LaunchTarget" && launchTarget.parent.GetComponent<PlayerStart>() != null:
                launchTarget.localPosition = new Vector3(0, 1, 1); // a warp point launches along its forward, 45 degrees up
                break;
            case InputRemapButton remapButton:
                remapButton.gameObject.AddComponent<RectTransform>(); // a cell of its list's grid
                remapButton.gameObject.AddComponent<UnityEngine.UI.Button>();
                Engine.Prepare(remapButton);
                remapButton.Glyph.HideIfNotController = false; // a remap row shows the key as well as the pad glyph
                if (remapButton.name == "RemapButtonPrefab")
                    remapButton.gameObject.SetActive(false); // the row prefab, copied for each row
                break;
            case AchievementItem item: // a list row or popup: its texts and icons, however deep it sits
                Engine.Prepare(item);
                break;
            case ParBoard board: // a player's score row: a text per hole of a round, the name text with its shadow
                Engine.Prepare(board);
                board.ScoreItems = new UnityEngine.UI.Text[9];
                for (int i = 0; i < 9; i++)
                    board.ScoreItems[i] = Engine.CreateSceneObject<UnityEngine.UI.Text>("Score" + (i + 1), board.transform);
                board.PlayerNameText.gameObject.AddComponent<UnityEngine.UI.Shadow>();
                break;
            case CompleteLevelUI complete when complete.Stars.Count == 0:
                complete.Stars.AddRange(Stars(complete.transform, 5)); // as many as a hole offers (Challenge 2: three flags, two for its stroke)
                break;
            case EndGameView endGame: // the end-of-hole screen outside the adventure: all its parts, however deep, and its three stars
                Engine.PrepareSceneObject(endGame.gameObject);
                endGame.Stars = Stars(endGame.StarsGroup.transform);
                endGame.StarSound = "UI_Star"; // the sound groups its prefab names
                endGame.NewBestSound = "UI_NewBest";
                endGame.NewCourseSound = "UI_NewCourse";
                break;
            case ScoreBoard scores: // a battle score row: its texts, the name text with its shadow
                Engine.Prepare(scores);
                scores.PlayerNameText.gameObject.AddComponent<UnityEngine.UI.Shadow>();
                break;
            case HoleSelectionView holeSelection:
                holeSelection.PlayGameModeSound = "UI_PlayGameMode";
                break;
            case MapSelectorView mapSelector:
                mapSelector.GameModeScreenClose = "UI_GameModeScreenClose";
                break;
            case StarGateWidget gate: // a map gate's widget
                gate.WooshSound = "UI_StarGateWoosh";
                gate.ShineSound = "UI_StarGateShine";
                gate.UnlockSound = "UI_StarGateUnlock";
                break;
            case TextButton button:
                button.gameObject.AddComponent<UnityEngine.UI.Button>();
                button.gameObject.AddComponent<UnityEngine.UI.Image>(); // the button's own graphic
                button.SecondaryText = Engine.CreateSceneObject<TMPro.TextMeshProUGUI>("SecondaryText", button.transform); // the value beside its label
                if (button is SliderButton sliderButton)
                {
                    // Its slider, with the handle image it highlights.
                    sliderButton.Slider = Engine.CreateSceneObject<UnityEngine.UI.Slider>("Slider", button.transform);
                    sliderButton.Slider.handleRect = Engine.CreateSceneObject("Handle", sliderButton.Slider.transform,
                        typeof(RectTransform), typeof(UnityEngine.UI.Image)).GetComponent<RectTransform>();
                }
                break;
            case TutorialUI tutorial: // the card's text sits in a vertical layout; its button continues, on submit too
                tutorial.TextLayout = Engine.CreateSceneObject("TextLayout", tutorial.transform, typeof(UnityEngine.UI.VerticalLayoutGroup)).GetComponent<UnityEngine.UI.VerticalLayoutGroup>();
                Engine.Prepare(tutorial);
                tutorial.ContinueButton.ButtonClick.AddListener(tutorial.ContinuePressed);
                tutorial.ContinueButton.InputActionToListenFor = "UISubmit";
                break;
            case SplitScreenView splitScreen:
                // One join slot anchor per split-screen player (the viewports split the screen four ways at most).
                splitScreen.PlayerAnchors = new System.Collections.Generic.List<RectTransform>();
                for (int i = 0; i < 4; i++)
                    splitScreen.PlayerAnchors.Add(Engine.CreateSceneObject<RectTransform>("PlayerAnchor" + (i + 1), splitScreen.transform));
                break;
            case PlayerSelectWidget widget:
                // A joined slot's ready button: its own player's submit toggles ready.
                widget.HasPlayerGroup = Engine.CreateSceneObject("HasPlayerGroup", widget.transform);
                TextButton ready = Engine.CreateSceneObject("ReadyButton", widget.HasPlayerGroup.transform,
                    typeof(UnityEngine.UI.Button), typeof(TextButton)).GetComponent<TextButton>();
                ready.InputActionToListenFor = "UISubmit";
                ready.ListenForInputOnlyOncePerEnable = false;
                ready.ButtonClick = new UnityEngine.Events.UnityEvent();
                ready.ButtonClick.AddPersistentListener(widget, nameof(PlayerSelectWidget.ToggleReady));
                break;
            case CanvasGroup death when death.name == "DeathGroup" && death.transform.parent.GetComponent<InGameView>() != null:
                death.gameObject.SetActive(false); // the death banner waits hidden until a death
                break;
            case GameObject confirmation when confirmation.name == "ConfirmationGroup" && confirmation.transform.parent.GetComponent<SplitScreenView>() != null:
                confirmation.SetActive(false); // shown once the players are ready
                break;
            case UnityEngine.UI.ScrollRect scroller:
                scroller.content = Engine.CreateSceneObject("Content", scroller.transform, typeof(RectTransform)).GetComponent<RectTransform>();
                break;
            case UnityEngine.UI.Image logo when logo.name == "Logo" && logo.transform.parent.GetComponent<MainMenuView>() != null:
                logo.gameObject.AddComponent<Coffee.UIExtensions.UITransitionEffect>(); // the title logo's reveal
                break;
            case DotMenuButton dot: // a dot is its image
                dot.Image = dot.gameObject.AddComponent<UnityEngine.UI.Image>();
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
                impactCircle.gameObject.AddComponent<SheetAnimator>(); // the aim's impact mark animates its sheet
                break;
            case Renderer renderer:
                renderer.sharedMaterial = new Material((Shader)null) { name = renderer.name };
                break;
            case MapScreenUI mapScreen: // its animator's exit clip closes it
                mapScreen.Animator = mapScreen.gameObject.AddComponent<Animator>();
                mapScreen.Animator.runtimeAnimatorController = SceneBuilder.AnimatorController("Exit", 0.5f, (0.5f, "OnExitAnimFinished"));
                break;
            case FailChallengeUI fail: // its animator's Replay and LevelLoad clips end in the calls that carry out the choice
                fail.Animator = fail.gameObject.AddComponent<Animator>();
                fail.Animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] {
                    SceneBuilder.AnimatorController("Replay", 0.5f, (0.5f, "FinishReplayAnim")).animationClips[0],
                    SceneBuilder.AnimatorController("LevelLoad", 0.5f, (0.5f, "FinishLevelLoadAnim")).animationClips[0] } };
                break;
            case SecretFoundUI found: // its animator's clip, the state it starts in, ends in the call that closes it
                found.Animator = found.gameObject.AddComponent<Animator>();
                found.Animator.runtimeAnimatorController = SceneBuilder.AnimatorController("", 2f, (2f, "EndAnim"));
                break;
            case TronBubbleSwitch tron when tron.Renderer != null && tron.Renderer.sharedMaterial == null: // its glow's own material
                tron.Renderer.sharedMaterial = new Material((Shader)null) { name = tron.name };
                break;
            case Projector decal when decal.material == null && decal.transform.parent?.GetComponent<MoveHoleExit>() != null: // its spinning mark
                decal.material = new Material((Shader)null) { name = "MoveHoleExit" };
                break;
            case MoveHoleExit exit: // a moving hole steered into it passes through to meet its trigger
                exit.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                break;
            case Transform block when block.name == "ChildObject" && block.parent?.GetComponent<TronBlockObstacle>() != null: // the rising block
                block.gameObject.AddComponent<BoxCollider>();
                break;
            case GameObject column when column.name == "ColliderObject" && column.transform.parent?.GetComponent<RockStorm>() != null: // the storm's column
                column.AddComponent<BoxCollider>().size = new Vector3(2, 10, 2);
                break;
            case SnakingBlockElement element when element.FillerPieces.Count == 0: // the three pieces that fill a trail block's corner
                for (int i = 0; i < 3; i++)
                    element.FillerPieces.Add(Engine.CreateSceneObject("FillerPiece" + i, element.transform));
                break;
            case GameObject target when target.name == "TargetObject" && target.transform.parent?.GetComponent<ShaderBubbleObjectToggler>() != null:
                target.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1); // a post that stands while the bubble does
                break;
            case WaterBlockReplacement water: // the water's surface, on its layer
                water.gameObject.layer = LayerMask.NameToLayer("Water");
                break;
            case MeshFilter waterPart when waterPart.transform.parent?.GetComponent<WaterBlockReplacement>() != null: // its meshes are drawn
                Complete(waterPart.gameObject.AddComponent<MeshRenderer>());
                break;
            case Transform blade when blade.name == "SpinTarget" && blade.parent?.GetComponent<Windmill>() != null: // the sail it turns
                blade.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.5f, 1.2f, 0.5f);
                break;
            case MovingBlock _: // ground the ball rests on, as a terrain block's
            case OutOfBoundsCollider _:
                ((Component)placeholder).gameObject.layer = LayerMask.NameToLayer("Floor");
                break;
            case MapConnector connector:
                connector.LockedMaterial = new Material((Shader)null) { name = "Locked" };
                connector.TraversableMaterial = new Material((Shader)null) { name = "Traversable" };
                break;
            case WaterBlock water when water.GetComponent<Collider>() == null:
                // The water surface stands BaseWaterHeight above its block's origin; the ball hits it on the Water layer.
                water.gameObject.layer = LayerMask.NameToLayer("Water");
                BoxCollider surface = water.gameObject.AddComponent<BoxCollider>();
                surface.center = new Vector3(0.5f, BlockyTerrain.BaseWaterHeight / 2, 0.5f);
                surface.size = new Vector3(1, BlockyTerrain.BaseWaterHeight, 1);
                break;
            case Star star when star.Collider == null: // the ball collects a star by touching it
                star.Collider = TouchTrigger(star);
                Engine.Prepare(star); // its graphics and collect effect
                break;
            case TerrainProp tree when tree.MainMesh == null: // a tree of the terrain: the ball passes through it on its layer
                tree.gameObject.layer = LayerMask.NameToLayer("Tree");
                Engine.Prepare(tree); // its mesh, effects and star spawn point
                break;
            case SpecialCollectible gem when gem.Collider == null: // a gem too
                gem.Collider = TouchTrigger(gem);
                Engine.Prepare(gem); // its graphics, renderer, effects and focus camera
                gem.FocusCamera.RevealCamera = gem.FocusCamera.gameObject.AddComponent<Camera>();
                gem.FocusCamera.gameObject.SetActive(false); // shown when the gem is collected
                break;
            case PostProcessVolume volume:
                volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
                break;
            case UnityEngine.UI.Slider slider:
                slider.handleRect = Engine.CreateSceneObject("Handle", slider.transform, typeof(UnityEngine.UI.Image)).AddComponent<RectTransform>();
                break;
            case OptionsUI options:
                Options(options);
                break;
            case SplitScreenOptionsUI splitOptions:
                Engine.Prepare(splitOptions);
                splitOptions.InvertLookButton.IsToggle = true;
                // Its player's own navigation group in their viewport: its rows one under another (a row's height, 100, apart), the
                // top one selected first.
                splitOptions.gameObject.AddComponent<ButtonNavGroup>();
                TextButton[] rows = { splitOptions.SensitivityButton, splitOptions.InvertLookButton, splitOptions.FOVButton };
                for (int i = 0; i < rows.Length; i++)
                {
                    rows[i].CheckForViewport = true;
                    rows[i].transform.localPosition = new Vector3(0, -100 * i, 0);
                }
                rows[0].IsDefaultButton = true;
                break;
            case InputRemappingUI remapping:
                remapping.RemapActions = RemapActions;
                Engine.Prepare(remapping);
                // Its rows in two columns, the first filled top to bottom before the second, as its navigation links them.
                var grid = remapping.RemapButtonHolder.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
                grid.startAxis = UnityEngine.UI.GridLayoutGroup.Axis.Vertical;
                grid.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
                remapping.RemapButtonHolder = grid.transform;
                break;
            case ActionGlyphIcon glyph: // GameText lays it over its text by its RectTransform
                glyph.gameObject.AddComponent<RectTransform>();
                Engine.Prepare(glyph);
                break;
            case GolfHole cup when cup.transform.Find("CupBottom") == null:
                // every cup's bottom (the main cup's, a hole prop's), as the hole's model holds one: a ball that drops in fast
                // keeps its physics and stops there
                GameObject cupBottom = new GameObject("CupBottom");
                cupBottom.transform.SetParent(cup.transform, false);
                cupBottom.transform.localPosition = new Vector3(0, -0.7f, 0);
                cupBottom.AddComponent<BoxCollider>().size = new Vector3(1, 0.1f, 1);
                break;
            case ShakyTreeGroup group when group.transform.childCount == 0:
                ShakyTrees(group);
                break;
            case Peltelix.Core.TriggerObject trigger when trigger.TriggerCamera == null: // its camera, shown when triggered
                Engine.Prepare(trigger);
                trigger.TriggerCamera.RevealCamera = trigger.TriggerCamera.gameObject.AddComponent<Camera>();
                trigger.TriggerCamera.gameObject.SetActive(false);
                break;
            case SplashOverlay overlay: // its Play button's label
                Engine.Prepare(overlay);
                overlay.PlayButton.Text.text = Localization.Get("LOC_Play");
                break;
            case CreditsUI credits: // the text the credits scroll; its skip button hidden until its code shows it
                Engine.Prepare(credits);
                credits.Text.text = Localization.Get("LOC_Credits");
                credits.SkipButton?.gameObject.SetActive(false);
                break;
            case SecretNoteUI note: // its wrapper fills in its texts before it wakes; its animator's ContinueVert clip ends in the call that goes on
                note.Animator = note.gameObject.AddComponent<Animator>();
                note.Animator.runtimeAnimatorController = SceneBuilder.AnimatorController("ContinueVert", 0.5f, (0.5f, "FinishContinueAnim"));
                Engine.Prepare(note);
                note.gameObject.SetActive(true); // a prefab of its own (made inside its wrapper's), not a view waiting in one
                break;
        }
    }

    /// <summary>The star images of a hole's end screen (three unless told), side by side in one container.</summary>
    static UnityEngine.UI.Image[] Stars(Transform parent, int count = 3)
    {
        GameObject stars = new GameObject("Stars", typeof(RectTransform));
        stars.transform.SetParent(parent, false);
        var images = new UnityEngine.UI.Image[count];
        for (int i = 0; i < count; i++)
        {
            GameObject star = new GameObject("Star" + (i + 1), typeof(RectTransform), typeof(UnityEngine.UI.Image));
            star.transform.SetParent(stars.transform, false);
            images[i] = star.GetComponent<UnityEngine.UI.Image>();
        }
        return images;
    }

    /// <summary>A shaky tree group's prop: its trees, its children in a row along its forward, each a tree of the terrain, and its reveal camera.</summary>
    static void ShakyTrees(ShakyTreeGroup group)
    {
        for (int i = 0; i < 2; i++)
        {
            GameObject tree = new GameObject("ShakyTree" + i);
            tree.transform.SetParent(group.transform, false);
            tree.transform.localPosition = new Vector3(0, 0, 2 * i);
            CapsuleCollider trunk = tree.AddComponent<CapsuleCollider>();
            trunk.isTrigger = true; // the ball passes through a tree of the terrain
            trunk.center = new Vector3(0, 2, 0);
            trunk.radius = 0.6f;
            trunk.height = 4;
            Complete(tree.AddComponent<TerrainProp>());
        }
        Engine.Prepare(group); // its reveal camera: shown when every tree is hit
        group.RevealCamera.RevealCamera = group.RevealCamera.gameObject.AddComponent<Camera>();
        group.RevealCamera.gameObject.SetActive(false);
    }

    /// <summary>The trigger a collectible's prefab carries, which the ball touches to collect it.</summary>
    static SphereCollider TouchTrigger(Component collectible)
    {
        SphereCollider touch = collectible.gameObject.AddComponent<SphereCollider>();
        touch.isTrigger = true;
        touch.radius = 0.75f;
        return touch;
    }

    /// <summary>The options screen: the languages it offers, its controls laid out on pages, each page with its tab.</summary>
    static void Options(OptionsUI options)
    {
        options.AllowedLanguages.AddRange(Localization.knownLanguages);
        Engine.Prepare(options); // its controls now, so that they can stand on their pages
        var pages = new List<OptionsUI.PageData>();
        Transform page = null;
        foreach (var field in typeof(OptionsUI).GetFields())
        {
            if (field.Name == "ResetDataButton")
                break;
            string title = OptionPages.GetValueOrDefault(field.Name);
            if (title != null)
            {
                page = Engine.CreateSceneObject(title + "Page", options.ContentsGroup.transform).transform;
                page.gameObject.SetActive(pages.Count == 0);
                GameObject tab = Engine.CreateSceneObject(title + "Tab", options.ContentsGroup.transform, typeof(TextButton), typeof(UnityEngine.UI.Button));
                var tabButton = tab.GetComponent<TextButton>();
                tabButton.SecondaryText = null; // a tab has its title only
                pages.Add(new OptionsUI.PageData { Page = page.gameObject, Button = tabButton });
            }
            var control = field.GetValue(options) as Component;
            if (page == null || control == null)
                continue;
            control.transform.SetParent(page, false);
            if (control is CycleButton cycle && !(cycle.IsToggle = !OptionLists.Contains(field.Name)))
                cycle.ToggleTextOn = cycle.ToggleTextOff = null; // a list or its own text, kept on a language change
        }
        options.Pages = pages.ToArray();
    }

    /// <summary>The first control of each options page, with the page's name.</summary>
    static readonly Dictionary<string, string> OptionPages = new Dictionary<string, string>
    {
        ["ScreenResButton"] = "Display", ["DisplayButton"] = "Graphics", ["MusicVolumeSlider"] = "Audio",
        ["HighQualityDecalsButton"] = "Gameplay", ["AssistModeButton"] = "Assist", ["PadLookHorizSensitivity"] = "Gamepad",
        ["MouseLookHorizSensitivity"] = "KeyboardMouse", ["ControllerRemapUI"] = "Controls",
    };

    /// <summary>The options buttons that step through a list or set their own text; every other one is an on/off toggle.</summary>
    static readonly string[] OptionLists = { "ScreenResButton", "GraphicsQualityButton", "LanguageButton", "FOVButton", "VSyncCountButton", "HoleSizeButton", "DisplayButton" };

    /// <summary>The rows of the key remapping list: an action, or one half of an axis action by its name.</summary>
    static InputRemappingUI.ActionInfo[] RemapActions => new[]
    {
        Remap("Shoot"), Remap("PowerShot"), Remap("HoldBreath"), Remap("LookBehind"), Remap("ReturnToBall"),
        Remap("Aim Left"), Remap("Aim Right"), Remap("Aim Up"), Remap("Aim Down"), Remap("Pause", canChange: false),
    };

    static InputRemappingUI.ActionInfo Remap(string action, bool canChange = true) =>
        new InputRemappingUI.ActionInfo { Action = action, Keyboard = true, Controller = true, CanChange = canChange };

    /// <summary>The prefabs PhotonNetwork.Instantiate spawns by name: the game's ball.</summary>
    public static GameObject Networked(string name)
    {
        GolfBall ball = GameData.Instance != null ? GameData.Instance.BallPrefab : null;
        return ball != null && ball.name == name ? ball.gameObject : null;
    }

    /// <summary>The debug console in the start scene's UI: its input line and history in the console group, its menu list in the menu group.</summary>
    public static SmartConsole Console(Transform parent)
    {
        GameObject go = new GameObject("SmartConsole", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(parent);
        SmartConsole console = go.AddComponent<SmartConsole>();
        Engine.PrepareSceneObject(go);
        console.TextInput.transform.SetParent(console.ConsoleGroup.transform);
        console.HistoryText.transform.SetParent(console.ConsoleGroup.transform);
        console.MenuWrapper.transform.SetParent(console.MenuGroup.transform);
        go.SetActive(true);
        return console;
    }

    public static MasterAudio MasterAudio() => Engine.CreatePrefab("MasterAudio", typeof(MasterAudio)).GetComponent<MasterAudio>();
}
