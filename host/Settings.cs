/*
 * Registers builders for the settings screens and overlays. Each builder adds components and
 * children to the given GameObject and wires the fields and handlers its controller reads.
 * BuildSettingsPanel makes one row per SettingsButton enum value and keeps the rows in a
 * dictionary keyed by type. It then picks rows from that dictionary for the premium, tablet-only
 * and notification-badge slots. Toggle rows bind to a global bool by its enum name, and navigation
 * rows get a NavigationHelper. The other builders reuse the shared GameHost helpers: Panel, Child,
 * ImageButton, NavigationButton, Plain and WholeSprite.
 */
using EnhancedUI.EnhancedScroller;
using IXTADOR.Core.Data;
using Oblebex.UnityComponents;
using PrideDex.LazyLayout;
using TMPro;
using UnityEngine;
using UnityEditor.Events;
using UnityEngine.UI;

// The settings' prefabs: the settings panel and its rows, the background picker and its cells,
// the table settings, music, what's new, rate-the-app and in-app message overlays (with the inspector values the
// code reads).
public static partial class GameHost
{
    /// <summary>
    /// Public, so code outside this class can ask for the settings panel by the same name it is
    /// registered under.
    /// </summary>
    public const string SettingsPanel = "Panel_SETTINGS";

    static partial void RegisterSettings()
    {
        StandIn.RegisterPrefab(SettingsPanel, BuildSettingsPanel);
        StandIn.RegisterPrefab("Panel_SELECT_BACKGROUND", BuildSelectBackground);
        StandIn.RegisterPrefab("BackgroundCell", BuildBackgroundCell);
        // A container that lays background cells in a horizontal row and serves as one cell view
        // of the picker's scroller.
        StandIn.RegisterPrefab("BackgroundCellContainer", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<EnhancedScrollerCellView>();
            go.AddComponent<HorizontalLayoutGroup>();
            go.AddComponent<LayoutElement>();
        });
        StandIn.RegisterPrefab("Overlay_TABLE_SETTINGS", BuildTableSettings);
        StandIn.RegisterPrefab("Overlay_SELECT_MUSIC", BuildSelectMusic);
        StandIn.RegisterPrefab("Overlay_WHATS_NEW", go =>
        {
            go.AddComponent<RectTransform>();
            go.AddComponent<OverlayController>();
            // The only button closes the overlay by popping it.
            NavigationButton(Child(go, "Close"), NavigationHelper.NavigationDestination.PopOverlay);
        });
        StandIn.RegisterPrefab("Overlay_RATE_APP", BuildRateApp);
        StandIn.RegisterPrefab("Overlay_IN_APP_MESSAGE", BuildInAppMessage);
    }

    // The rows, in the settings screen's order; the clock row is for premium players, the table
    // settings row for tablets. Rows are taller in portrait than in landscape.
    static void BuildSettingsPanel(GameObject go)
    {
        Panel(go);
        SettingsPanelController panel = go.AddComponent<SettingsPanelController>();
        panel.SettingsContent = Child(go, "ScrollView").AddComponent<ScrollRect>();
        GameObject content = Child(panel.SettingsContent.gameObject, "Content");
        // The ScrollRect scrolls the Content child, and every row below is parented to Content.
        panel.SettingsContent.content = content.GetComponent<RectTransform>();

        var rows = new System.Collections.Generic.Dictionary<JigsawSettingsButtonController.SettingsButton, JigsawSettingsButtonController>();
        // Enum.GetValues returns the members sorted by their numeric values, so rows are created
        // in that order. A new enum member gets a row automatically, but it gets neither a toggle
        // nor navigation unless it is added to the switch below.
        foreach (JigsawSettingsButtonController.SettingsButton type in System.Enum.GetValues(typeof(JigsawSettingsButtonController.SettingsButton)))
        {
            // Each row object is named after its enum member, for example "Sound".
            GameObject row = Child(content, type.ToString());
            JigsawSettingsButtonController button = row.AddComponent<JigsawSettingsButtonController>();
            button.SettingsButtonType = type;
            button.Title = Child(row, "Title").AddComponent<TextMeshProUGUI>();
            button.Description = Child(row, "Description").AddComponent<TextMeshProUGUI>();
            button.ButtonBG = row.AddComponent<Image>();
            button.IconImage = Child(row, "Icon").AddComponent<Image>();
            row.AddComponent<LayoutElement>();
            LazyLayoutLayoutElementExtension height = row.AddComponent<LazyLayoutLayoutElementExtension>();
            // The chained assignments give both device kinds the same minimum height: 96 in
            // portrait and 72 in landscape.
            height.MinHeightPortraitPhone = height.MinHeightPortraitTablet = 96f;
            height.MinHeightLandscapePhone = height.MinHeightLandscapeTablet = 72f;
            // Members not listed here, such as HelpAndSupport, get neither a toggle binding nor a
            // NavigationHelper.
            switch (type)
            {
                case JigsawSettingsButtonController.SettingsButton.Sound:
                    // The refId is the enum member's name as a string, so the toggle is bound by
                    // name to that global bool.
                    row.AddComponent<UIToggleDataVarBool>().refId = GameGlobalsBools.SOUND.ToString();
                    break;
                case JigsawSettingsButtonController.SettingsButton.CompletedPuzzles:
                    row.AddComponent<UIToggleDataVarBool>().refId = GameGlobalsBools.HIDE_LINES_IN_COMPLETED_PUZZLE.ToString();
                    break;
                case JigsawSettingsButtonController.SettingsButton.GameTableLock:
                    row.AddComponent<UIToggleDataVarBool>().refId = GameGlobalsBools.GAME_TABLE_LOCK.ToString();
                    break;
                case JigsawSettingsButtonController.SettingsButton.GameClock:
                    row.AddComponent<UIToggleDataVarBool>().refId = GameGlobalsBools.SHOW_GAME_CLOCK.ToString();
                    break;
                case JigsawSettingsButtonController.SettingsButton.Music:
                case JigsawSettingsButtonController.SettingsButton.GameTableSettings:
                case JigsawSettingsButtonController.SettingsButton.Backgrounds:
                case JigsawSettingsButtonController.SettingsButton.WhatsNew:
                    // These rows get a NavigationHelper, but no Destination is assigned to it
                    // here.
                    row.AddComponent<NavigationHelper>();
                    break;
            }
            rows[type] = button;
        }
        // Every lookup succeeds because the loop above added a row for each enum value.
        panel.PremiumButtons = new[] { rows[JigsawSettingsButtonController.SettingsButton.GameClock] };
        panel.TabletOnly = new[] { rows[JigsawSettingsButtonController.SettingsButton.GameTableSettings] };
        // An empty array means no row is limited to phones.
        panel.PhoneOnly = new JigsawSettingsButtonController[0];

        GameObject help = rows[JigsawSettingsButtonController.SettingsButton.HelpAndSupport].gameObject;
        // The badge counter is attached to the HelpAndSupport row found in the dictionary; its
        // Badge child carries the count text.
        panel.SettingsButtonNotificationCounter = help.AddComponent<PuzzleHelpshiftNotificationCounter>();
        panel.SettingsButtonNotificationCounter.Badge = Child(help, "Badge");
        panel.SettingsButtonNotificationCounter.CountText = panel.SettingsButtonNotificationCounter.Badge.AddComponent<TextMeshProUGUI>();

        panel.VersionNumberButton = Child(go, "Version").AddComponent<TextMeshProUGUI>();
        panel.VersionNumberLong = Child(go, "VersionLong").AddComponent<TextMeshProUGUI>();
        // Only the landscape scales are set, shrinking the long version text to 0.75 in x and y on
        // phones and tablets.
        LazyLayoutScaleExtension scale = panel.VersionNumberLong.gameObject.AddComponent<LazyLayoutScaleExtension>();
        scale.ScaleLandscapePhone = scale.ScaleLandscapeTablet = new Vector3(0.75f, 0.75f, 1f);
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    // The picker shows the puzzle table's own catalogue of backgrounds.
    static void BuildSelectBackground(GameObject go)
    {
        Panel(go);
        SelectBackgroundPanelController panel = go.AddComponent<SelectBackgroundPanelController>();
        // Reads the BackgroundDataManager from the PuzzleBackground prefab that
        // BuildPuzzleBackground fills in.
        panel.puzzleBackgroundManager = Resources.Load<GameObject>("PuzzleBackground").GetComponent<BackgroundDataManager>();
        GameObject scroll = Child(go, "ScrollView");
        // The scroll area is 768 by 1024.
        scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(768f, 1024f);
        panel.ScrollView = scroll.AddComponent<EnhancedScroller>();
        // Both borders are sprites over 4x4 one-colour textures: white by default and green when
        // highlighted.
        panel.borderDefault = WholeSprite(Plain(Color.white));
        panel.borderHighlighted = WholeSprite(Plain(Color.green));
        NavigationButton(Child(go, "BackButton"), NavigationHelper.NavigationDestination.PopPanel);
    }

    static void BuildBackgroundCell(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<LayoutElement>();
        BackgroundCell cell = go.AddComponent<BackgroundCell>();
        GameObject button = Child(go, "Button");
        cell.bgPreview = button.AddComponent<Image>();
        button.AddComponent<Button>();
        cell.border = Child(go, "Border").AddComponent<Image>();
        cell.checkmark = Child(go, "Checkmark").AddComponent<Image>();
        // The checkmark and lock start hidden.
        cell.checkmark.gameObject.SetActive(false);
        cell.imageLock = Child(go, "Lock").AddComponent<Image>();
        cell.imageLock.gameObject.SetActive(false);
    }

    static void BuildTableSettings(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<OverlayController>();
        TableSettingsController table = go.AddComponent<TableSettingsController>();
        table.ToggleFullSize = Child(go, "FullSize").AddComponent<Toggle>();
        // Persistent listeners are stored on the event itself, as a call assigned in the inspector
        // would be.
        UnityEventTools.AddVoidPersistentListener(table.ToggleFullSize.onValueChanged, table.ToggleFullSizeChanged);
        table.OnOffFullSizeText = Child(table.ToggleFullSize.gameObject, "OnOff").AddComponent<TextMeshProUGUI>();
        table.ToggleEdgeLock = Child(go, "EdgeLock").AddComponent<Toggle>();
        UnityEventTools.AddVoidPersistentListener(table.ToggleEdgeLock.onValueChanged, table.ToggleEdgeLockChanged);
        table.OnOffEdgeLockText = Child(table.ToggleEdgeLock.gameObject, "OnOff").AddComponent<TextMeshProUGUI>();
        table.Slider = Child(go, "TableSize").AddComponent<Slider>();
        // With the slider's default minimum this gives a range of 0 to 2.
        table.Slider.maxValue = 2f;
        UnityEventTools.AddVoidPersistentListener(table.Slider.onValueChanged, table.SliderChanged);
        table.WorkingSpaceText = Child(table.Slider.gameObject, "Size").AddComponent<TextMeshProUGUI>();
        table.PuzzleSizePreviewArea = Child(go, "Preview").AddComponent<RawImage>();
        NavigationButton(Child(go, "Close"), NavigationHelper.NavigationDestination.PopOverlay);
    }

    // A free track and a premium one.
    static void BuildSelectMusic(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<OverlayController>();
        // Builds Track0 and Track1; only i == 1 is premium, so only Track1 shows its lock.
        for (int i = 0; i < 2; i++)
        {
            SelectMusicSelection track = Child(go, "Track" + i).AddComponent<SelectMusicSelection>();
            track.Premium = i == 1;
            track.MusicTitle = Child(track.gameObject, "Title").AddComponent<TextMeshProUGUI>();
            track.PlayButton = Child(track.gameObject, "Play").AddComponent<Image>();
            track.PremiumLock = Child(track.gameObject, "Lock").AddComponent<Image>();
            track.PremiumLock.gameObject.SetActive(track.Premium);
        }
        NavigationButton(Child(go, "Close"), NavigationHelper.NavigationDestination.PopOverlay);
    }

    // Rate opens the store page; each answer closes the prompt.
    static void BuildRateApp(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<OverlayController>();
        RateApplicationOverlayController rate = go.AddComponent<RateApplicationOverlayController>();
        rate.RateAppExternalLink = go.AddComponent<OpenExternalLink>();
        NavigationHelper close = go.AddComponent<NavigationHelper>();
        close.Destination = NavigationHelper.NavigationDestination.PopOverlay;
        // One Rate click runs three handlers: it records the rating, opens the external link, then
        // pops the overlay. Later and Never each record their answer and then pop the overlay.
        ImageButton(go, "Rate", rate.RateApplication, rate.RateAppExternalLink.OpenLink, close.NavigateToDestination);
        ImageButton(go, "Later", rate.RateApplicationLater, close.NavigateToDestination);
        ImageButton(go, "Never", rate.DeclineToRateApplication, close.NavigateToDestination);
    }

    static void BuildInAppMessage(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<OverlayController>();
        InAppMessageController iam = go.AddComponent<InAppMessageController>();
        iam.Background = Child(go, "Background").AddComponent<RawImage>();
        iam.Title = Child(iam.Background.gameObject, "Title").AddComponent<TextMeshProUGUI>();
        iam.Message = Child(iam.Background.gameObject, "Message").AddComponent<TextMeshProUGUI>();
        // Accept and Close are created without handlers here; only the buttons and the accept text
        // are handed to the controller.
        iam.AcceptButton = ImageButton(iam.Background.gameObject, "Accept");
        iam.AcceptButtonText = Child(iam.AcceptButton.gameObject, "Text").AddComponent<TextMeshProUGUI>();
        iam.CloseButton = ImageButton(iam.Background.gameObject, "Close");
    }
}
