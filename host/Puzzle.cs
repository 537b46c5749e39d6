/*
 * Registers builders that assemble the puzzle screen and its prefabs in code. Each builder
 * receives a GameObject, adds the components and child objects its controller expects, and sets
 * the fields and button handlers the controller reads. RegisterPuzzle binds every builder to a
 * scene or prefab name through StandIn. BuildPuzzleScene creates the camera, the event system, the
 * menu canvas and a PuzzleController, and fills in every HUD, prompt, preview and tools-menu
 * reference. The helpers at the end (Quad, Plain, MenuBarButton, InsetButton) make textured quads,
 * one-colour textures and buttons that the other builders reuse.
 */
using Jigsaw.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The puzzle's scene and prefabs: the puzzle scene (camera with CameraZoom, the controller, its
// HUD and tools menu), the pieces and groups, the table, the solved area, hint effects, the tooltip,
// the yes/no dialogs and the end-game overlay.
public static partial class GameHost
{
    /// <summary>
    /// Only binds names to builders; the lambdas and methods passed here do the actual building.
    /// </summary>
    static partial void RegisterPuzzle()
    {
        StandIn.RegisterScene(JigsawConstants.Scenes.PUZZLE, BuildPuzzleScene);
        StandIn.RegisterPrefab("PuzzlePiece", go =>
        {
            // Quad makes a new material on each call, so each PuzzlePiece build starts with its
            // own _Alpha at 1 and _WashOut at 0.
            MeshRenderer renderer = Quad(go, "Jigsaw/PuzzlePiece");
            renderer.sharedMaterial.SetFloat("_Alpha", 1f);
            renderer.sharedMaterial.SetFloat("_WashOut", 0f);
            go.AddComponent<BoxCollider>();
            go.AddComponent<PuzzlePiece>();
        });
        StandIn.RegisterPrefab("PuzzleGroup", go => go.AddComponent<PuzzleGroup>());
        StandIn.RegisterPrefab("PuzzleBackground", BuildPuzzleBackground);
        StandIn.RegisterPrefab("SolvedPuzzleArea", go =>
        {
            // The solved area's texture is a 4x4 white one from Plain, and _Color is set to black
            // on the same material.
            Material material = Quad(go, "Jigsaw/SolvedArea").sharedMaterial;
            material.SetTexture("_MainTex", Plain(Color.white));
            material.SetColor("_Color", Color.black);
        });
        StandIn.RegisterPrefab("PuzzleHintBackground", go => Quad(go, "Jigsaw/HintBackground").sharedMaterial.SetFloat("_Alpha", 1f));
        StandIn.RegisterPrefab("Inside_Shimmer", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<ParticleSystem>();
            go.AddComponent<SpriteMask>();
        });
        StandIn.RegisterPrefab("Emitter", go =>
        {
            go.AddComponent<ParticleSystem>();
            go.AddComponent<ParticleSystemRenderer>();
        });
        StandIn.RegisterPrefab("TOOLTIP", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<TooltipController>();
        });
        // Both dialogs share one builder; handing it the toggle subclass is what makes
        // BuildYesNoDialog add the extra Toggle child.
        StandIn.RegisterPrefab("Overlay_YES_NO_DIALOG", go => BuildYesNoDialog(go.AddComponent<YesNoDialogController>()));
        StandIn.RegisterPrefab("Overlay_YES_NO_TOGGLE_DIALOG", go => BuildYesNoDialog(go.AddComponent<YesNoToggleDialogController>()));
        StandIn.RegisterPrefab("Overlay_PUZZLE_SOLVED", BuildEndGameOverlay);
    }

    static void BuildPuzzleScene()
    {
        Camera camera = MainCamera();
        camera.transform.position = new Vector3(0f, 0f, -10f);
        camera.orthographic = true;
        // The same camera is handed to CameraZoom, and this CameraZoom is later given to the
        // controller, so both work on one camera.
        CameraZoom cameraZoom = camera.gameObject.AddComponent<CameraZoom>();
        cameraZoom.mainCamera = camera;

        // UI buttons on the canvas receive clicks only when an EventSystem exists in the scene.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        GameObject canvas = MenuCanvas();
        BuildMenuManager(Child(canvas, "MenuManager"));

        // Every reference the controller uses is assigned before this method returns; each
        // SetActive(false) below leaves that element hidden until the controller shows it.
        PuzzleController pc = new GameObject("PuzzleController").AddComponent<PuzzleController>();
        pc.CameraZoom = cameraZoom;
        pc.FullPuzzleImage = Child(canvas, "FullPuzzleImage").AddComponent<RawImage>();
        pc.FullPuzzleImage.gameObject.SetActive(false);
        pc.TouchStatus = Child(canvas, "TouchStatus").AddComponent<Image>();
        pc.Timer = Child(canvas, "Timer").AddComponent<PuzzleTimer>();
        pc.Timer.TimerText = Child(pc.Timer.gameObject, "Time").AddComponent<TextMeshProUGUI>();
        // ImageButton registers the controller's own method as the click handler, so each HUD
        // button calls straight into pc.
        pc.MenuButton = ImageButton(canvas, "MenuButton", pc.ShowMenuButtonPressed);
        pc.HintButton = ImageButton(canvas, "HintButton", pc.TryShowHint);
        pc.CloseThumbnailButton = ImageButton(canvas, "CloseThumbnailButton", pc.CloseThumbnailButtonPressed);
        pc.Dimmer = Child(canvas, "Dimmer");
        pc.Dimmer.SetActive(false);

        // Prompt buttons are added before the prompt is hidden, so they start inactive together
        // with their parent; their Button objects are not kept anywhere.
        pc.ShufflePrompt = Child(canvas, "ShufflePrompt");
        ImageButton(pc.ShufflePrompt, "OK", pc.ShuffleOKButtonPressed);
        ImageButton(pc.ShufflePrompt, "Cancel", pc.ShuffleCancelButtonPressed);
        pc.ShufflePrompt.SetActive(false);
        pc.PausePrompt = Child(canvas, "PausePrompt");
        ImageButton(pc.PausePrompt, "Resume", pc.ResumeTimerButtonPressed);
        pc.PausePrompt.SetActive(false);

        // The preview and its PictureArea child are both sized 200 by 200.
        pc.PuzzlePreview = Child(canvas, "PuzzlePreview").AddComponent<PuzzlePreview>();
        pc.PuzzlePreview.GetComponent<RectTransform>().sizeDelta = new Vector2(200f, 200f);
        pc.PuzzlePreview.PreviewImage = pc.PuzzlePreview.gameObject.AddComponent<RawImage>();
        pc.PuzzlePreview.PictureArea = Child(pc.PuzzlePreview.gameObject, "PictureArea").GetComponent<RectTransform>();
        pc.PuzzlePreview.PictureArea.sizeDelta = new Vector2(200f, 200f);
        pc.PuzzlePreview.gameObject.SetActive(false);

        // The tools menu slides up by its own height from below the screen.
        GameObject panel = Child(canvas, "PuzzleMenuPanel");
        panel.AddComponent<PuzzleMenuController>();
        pc.PuzzleMenu = Child(panel, "PuzzleMenu");
        pc.PuzzleMenu.GetComponent<RectTransform>().sizeDelta = new Vector2(768f, 160f);
        // Only these three are wrapped by MenuBarButton and stored on the controller; the other
        // tool buttons are plain image buttons whose Button objects are discarded.
        pc.MenuBarEdgePiecesButton = MenuBarButton(pc.PuzzleMenu, "EdgePieces", pc.EdgePiecesButtonPressed);
        pc.MenuBarShowPreviewButton = MenuBarButton(pc.PuzzleMenu, "Preview", pc.ThumbnailButtonPressed);
        pc.MenuBarLockBackgroundButton = MenuBarButton(pc.PuzzleMenu, "ScrollLock", pc.ScrollLockButtonPressed);
        pc.ShowAllPiecesButton = ImageButton(pc.PuzzleMenu, "ShowAllPieces", pc.ShowAllPiecesButtonPressed);
        ImageButton(pc.PuzzleMenu, "Shuffle", pc.ShuffleButtonPressed);
        ImageButton(pc.PuzzleMenu, "Pause", pc.PauseTimerButtonPressed);
        ImageButton(pc.PuzzleMenu, "SnapToInset", pc.SnapToInsetButtonPressed);
        ImageButton(pc.PuzzleMenu, "NextBackground", pc.NextBackgroundButtonPressed);
        ImageButton(pc.PuzzleMenu, "PreviousBackground", pc.PreviousBackgroundButtonPressed);
        ImageButton(pc.PuzzleMenu, "Music", pc.MusicButtonPressed);
        ImageButton(pc.PuzzleMenu, "HideMenu", pc.HideMenuButtonPressed);

        // These are children of the controller's object, not of the canvas, so they sit in the
        // world with the puzzle rather than in the UI.
        pc.PuzzlePreviewInsetCloseButton = InsetButton(pc, "InsetCloseButton", pc.CloseFromInsetButtonPressed);
        pc.PuzzlePreviewSnapFromInsetButton = InsetButton(pc, "InsetSnapButton", pc.SnapFromInsetButtonPressed);
    }

    // Two image and two colour tables; the colours need premium.
    static void BuildPuzzleBackground(GameObject go)
    {
        Quad(go, "Jigsaw/Background");
        BackgroundDataManager data = go.AddComponent<BackgroundDataManager>();
        // Two 4x4 textures in one colour each; the loop then builds one thumbnail sprite per
        // texture, so with Length 2 it fills indices 0 and 1. The cast to Texture2D holds because
        // Plain returns a Texture2D.
        data.ImageBackgrounds = new Texture[] { Plain(new Color(0.45f, 0.3f, 0.15f)), Plain(new Color(0.1f, 0.4f, 0.2f)) };
        data.ThumbnailImageBackgrounds = new Sprite[data.ImageBackgrounds.Length];
        for (int i = 0; i < data.ImageBackgrounds.Length; i++)
        {
            data.ThumbnailImageBackgrounds[i] = WholeSprite((Texture2D)data.ImageBackgrounds[i]);
        }
        // Two solid colours, kept apart from the image textures.
        data.SolidColorBackgrounds = new System.Collections.Generic.List<Color> { new Color(0.5f, 0.5f, 0.5f), new Color(0.2f, 0.2f, 0.5f) };
        go.AddComponent<PuzzleBackground>();
    }

    static void BuildYesNoDialog(YesNoDialogController dialog)
    {
        GameObject go = dialog.gameObject;
        go.AddComponent<RectTransform>();
        ImageButton(go, "Confirm", dialog.PerformConfirmAction);
        ImageButton(go, "Cancel", dialog.PerformCancelAction);
        // The pattern test succeeds only for YesNoToggleDialogController, so the plain yes/no
        // dialog never gets a Toggle.
        if (dialog is YesNoToggleDialogController toggleDialog)
        {
            toggleDialog.ToggleOption = Child(go, "Toggle").AddComponent<Toggle>();
        }
    }

    static void BuildEndGameOverlay(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        go.AddComponent<UIPosTransitionController>();
        go.AddComponent<UISizeTransitionController>();
        go.AddComponent<FadeTransitionController>();
        EndGameOverlayController overlay = go.AddComponent<EndGameOverlayController>();
        // Loads the upsell by the StoreUpsell path, whose prefab BuildStoreUpsell assembles.
        overlay.UpsellPrefab = Resources.Load<UpsellContainer>(StoreUpsell);
        // A click anywhere on the Background button advances the overlay's stage.
        ImageButton(go, "Background", overlay.OnChangeStage);
        // The field name ShareButon is used as the controller declares it.
        overlay.ShareButon = ImageButton(go, "Share", overlay.OnShare);
        ImageButton(go, "Close", overlay.OnClose);
    }

    static MeshRenderer Quad(GameObject go, string shader)
    {
        // Callers reach the new material through sharedMaterial to set shader properties right
        // after this returns.
        go.AddComponent<MeshFilter>();
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find(shader));
        return renderer;
    }

    static Texture2D Plain(Color color)
    {
        // A 4 by 4 texture holds 16 pixels, which is why the array has 16 entries, all set to the
        // one colour.
        Texture2D texture = new Texture2D(4, 4);
        Color[] pixels = new Color[16];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }
        texture.SetPixels(pixels);
        // Apply uploads the pixels set above; without it, the texture would not render in the new
        // colour.
        texture.Apply();
        return texture;
    }

    static PuzzleMenuButton MenuBarButton(GameObject parent, string name, UnityAction onClick)
    {
        // The PuzzleMenuButton goes on the button's own object and keeps both the Button and its
        // Image for the controller.
        Button button = ImageButton(parent, name, onClick);
        PuzzleMenuButton menuButton = button.gameObject.AddComponent<PuzzleMenuButton>();
        menuButton.button = button;
        menuButton.buttonImage = button.GetComponent<Image>();
        return menuButton;
    }

    // The world-space quads over the solved area's corner; the controller sizes them.
    static GameObject InsetButton(PuzzleController pc, string name, UnityAction onPress)
    {
        GameObject go = Child(pc.gameObject, name);
        Quad(go, "Jigsaw/InsetButton");
        go.AddComponent<BoxCollider>();
        // Each button gets a new UnityEvent with onPress as its only listener. The object starts
        // inactive until the controller turns it on.
        WorldSpaceButton button = go.AddComponent<WorldSpaceButton>();
        button.Method = new UnityEvent();
        button.Method.AddListener(onPress);
        go.SetActive(false);
        return go;
    }
}
