/*
 * Builds the custom-puzzle screens and registers them with StandIn, along with the main menu
 * panel's builder, which adds the create-your-own button. The create-your-own panel centres on a
 * CustomPuzzleConfigurator. Its camera, album, rotate and play buttons call straight into it, and
 * play starts non-interactable; the image, progress bar and new-game overlay start hidden. The
 * history panel and the camera overlay are reached by name through the constants declared here.
 * Layout and button wiring come from shared helpers such as Panel, Overlay, ImageButton, Sized,
 * CutLines and PiecesSlider.
 */
using EnhancedUI.EnhancedScroller;
using Jigsaw.UI;
using NatCamU.Core.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The custom puzzles' prefabs: the main menu's create-your-own button, the create-your-own panel
// (camera, album and history buttons, the pending image with its cut lines, the piece-count slider,
// rotate and play), the history picker and the camera overlay.
public static partial class GameHost
{
    /// <summary>
    /// Registration names; the push calls below use the same constants, so a screen is always
    /// pushed by the name it was built under.
    /// </summary>
    public const string CreateYourOwnPanel = "Panel_CREATE_YOUR_OWN";
    public const string CustomHistoryPanel = "Panel_CUSTOM_HISTORY";
    public const string CameraOverlay = "Overlay_CAMERA";

    static partial void RegisterCustom()
    {
        // The main menu: BuildMainMenu's panel, BuildMainMenuRows' rows and its create-your-own button (shown with premium).
        StandIn.RegisterPrefab(MainMenuPanel, go =>
        {
            // The shared main menu build runs first and adds the MainMenu that is fetched back
            // here. Only then can the rows use its scrollContent.
            BuildMainMenu(go);
            MainMenu menu = go.GetComponent<MainMenu>();
            BuildMainMenuRows(menu);
            // ImageButton returns the Button, but the menu keeps its GameObject, so the listener
            // is attached through GetComponent.
            menu.CustomPuzzleButton = ImageButton(go, "CustomPuzzleButton").gameObject;
            menu.CustomPuzzleButton.GetComponent<Button>().onClick.AddListener(() => JigsawMenuManager.Instance.PushPanel(CreateYourOwnPanel));
        });
        StandIn.RegisterPrefab(CreateYourOwnPanel, BuildCreateYourOwn);
        StandIn.RegisterPrefab(CustomHistoryPanel, BuildCustomHistory);
        StandIn.RegisterPrefab(CameraOverlay, BuildCameraOverlay);
    }

    static void BuildCreateYourOwn(GameObject go)
    {
        Panel(go);
        // On top of Panel's CanvasGroup and transition controller.
        go.AddComponent<PanelController>();
        GameObject custom = Child(go, "CustomPuzzle");
        CustomPuzzleConfigurator config = custom.AddComponent<CustomPuzzleConfigurator>();
        // The new-game overlay it once lived in: referenced, never shown here.
        GameObject overlay = Child(custom, "NewGameOverlay");
        overlay.SetActive(false);
        // The configurator is given the controller of this inactive overlay child.
        config.Controller = overlay.AddComponent<NewGameOverlayController>();
        config.HistoryButton = ImageButton(custom, "HistoryButton");
        config.HistoryButton.onClick.AddListener(() => JigsawMenuManager.Instance.PushPanel(CustomHistoryPanel));
        ImageButton(custom, "CameraButton").onClick.AddListener(config.TakePicture);
        ImageButton(custom, "AlbumButton").onClick.AddListener(config.ChoosePicture);
        config.RotateImageButton = ImageButton(custom, "RotateButton");
        config.RotateImageButton.onClick.AddListener(config.OnRotateImageButton);
        config.PlayPuzzleButton = ImageButton(custom, "PlayButton");
        config.PlayPuzzleButton.onClick.AddListener(config.PlayPuzzleButtonPressed);
        // Play starts non-interactable; the configurator holds the reference.
        config.PlayPuzzleButton.interactable = false;
        config.ProgressBarGroup = Child(custom, "ProgressBar");
        // Only the bar's top image is kept. The group is hidden after its child is built.
        config.ProgressBarTop = Child(config.ProgressBarGroup, "Top").AddComponent<Image>();
        config.ProgressBarGroup.SetActive(false);
        // A 600x600 image, hidden at first. Its cut lines are a child measured against the image's
        // own rect.
        config.PuzzleImage = Sized(Child(custom, "PuzzleImage"), 600f, 600f).AddComponent<RawImage>();
        config.PuzzleImage.gameObject.SetActive(false);
        config.CutLines = CutLines(config.PuzzleImage.gameObject, config.PuzzleImage.rectTransform);
        // The same whole-number 4..20 slider as the new-game overlay, placed under the
        // configurator object.
        PiecesSlider(custom);
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    // The saved custom puzzles: rows of history cells from their preview files.
    static void BuildCustomHistory(GameObject go)
    {
        Panel(go);
        CustomHistoryPickerPanelController picker = go.AddComponent<CustomHistoryPickerPanelController>();
        // The scroller stretches over the panel, which Panel sized to 768x1024.
        picker.ScrollView = Scroller(Child(go, "ScrollView"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        picker.HeaderPackName = Child(go, "Header").AddComponent<TextMeshProUGUI>();
        // Registers the row builder at "Custom/HistoryRow" and loads the row from that same path.
        picker.puzzleCellContainer = GridRow<PuzzleCellContainer>("Custom/HistoryRow", null);
        // Padding 20 and spacing 10 are identical for phone and both tablet orientations.
        picker.PhoneLeftPadding = picker.TabletPortraitLeftPadding = picker.TabletLandscapeLeftPadding = 20;
        picker.PhoneHorizontalSpacing = picker.TabletPortraitHorizontalSpacing = picker.TabletLandscapeHorizontalSpacing = 10;
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    // The camera's preview with the shutter, flash, switch and close buttons.
    static void BuildCameraOverlay(GameObject go)
    {
        Overlay(go);
        CameraController camera = go.AddComponent<CameraController>();
        // Overlay sized the root first, so the preview gets a RectTransform.
        camera.panel = Child(go, "Preview").AddComponent<NatCamPreview>();
        ImageButton(go, "CaptureButton").onClick.AddListener(camera.CapturePhoto);
        camera.flashButton = ImageButton(go, "FlashButton");
        camera.flashButton.onClick.AddListener(camera.FlashButtonPressed);
        // flashIcon is the Image that ImageButton put on the flash button itself; the label is a
        // legacy Text child, unlike the TextMeshPro labels elsewhere.
        camera.flashIcon = camera.flashButton.GetComponent<Image>();
        camera.flashText = Child(camera.flashButton.gameObject, "Text").AddComponent<Text>();
        camera.switchCamButton = ImageButton(go, "SwitchButton");
        camera.switchCamButton.onClick.AddListener(camera.SwitchButtonPressed);
        ImageButton(go, "CloseButton").onClick.AddListener(camera.CloseButtonPressed);
    }
}
