/*
 * Builds the objects of the boot, loading and menu scenes in code and registers each builder with
 * StandIn under its scene or prefab name. RegisterBoot only ties names to builders. The builders
 * share two helpers: Child, which parents a new object and gives it a RectTransform when the
 * parent has one, and MainCamera. The boot scene creates the persistent loading manager and the ad
 * manager. The menu scene creates a camera and a menu canvas whose manager starts at the main menu
 * panel.
 */
using UnityEngine;
using UnityEngine.UI;
using IXTADOR.Core;
using Jigsaw.UI;
using Oblebex.UnityComponents;
using PrideDex.LazyLayout;

// The boot's scenes and prefabs: what the boot scene, the loading scene and the menu scene hold
// (with the inspector values the code reads), the main menu panel and the alert overlay.
public static partial class GameHost
{
    /// <summary>
    /// Each call hands over a delegate, so registering creates no objects; building happens only
    /// when a delegate runs.
    /// </summary>
    static partial void RegisterBoot()
    {
        StandIn.RegisterScene(BootScene, () =>
        {
            // The boot scene builds the loader directly on a fresh root named like the
            // "_LoadingManager" prefab, so both paths run the same BuildLoadingManager.
            BuildLoadingManager(new GameObject("_LoadingManager"));
            BuildAdManager();
        });
        StandIn.RegisterPrefab("_LoadingManager", BuildLoadingManager);
        StandIn.RegisterScene(LoadingScene, BuildLoadingScene);
        // This is the same scene name the loader is given as its game scene, so the scene it loads
        // has a registered builder.
        StandIn.RegisterScene(JigsawConstants.Scenes.GAME, BuildMenuScene);
        StandIn.RegisterPrefab(JigsawMenuManager.ALERT_OVERLAY, BuildAlertPopup);
    }

    // The persistent loader; the providers and the update alert sit under it so scene loads keep them.
    static void BuildLoadingManager(GameObject go)
    {
        LoadingManager lm = go.AddComponent<LoadingManager>();
        // Both scene names come from the constants used by the scene registrations in
        // RegisterBoot.
        lm.LoadingScene = LoadingScene;
        lm.GameScene = JigsawConstants.Scenes.GAME;
        // Each provider sits on its own child, so it stays under the loader with it.
        lm.LeanplumAnalyticsProvider = Child(go, "LeanplumAnalyticsProvider").AddComponent<LeanplumAnalyticsProvider>();
        lm.FlurryAnalyticsProvider = Child(go, "FlurryAnalyticsProvider").AddComponent<JigsawFlurryAnalyticsProvider>();

        // When the root has no RectTransform, as with the boot scene's fresh object, Child gives
        // the alert and its button plain transforms.
        lm.AlertOverlay = Child(go, "AlertOverlay");
        Child(lm.AlertOverlay, "UpdateButton").AddComponent<Button>().onClick.AddListener(lm.GoToStore);
        // The alert is hidden only after its button is wired to GoToStore, so the listener is in
        // place whenever it is shown.
        lm.AlertOverlay.SetActive(false);
    }

    static void BuildAdManager()
    {
        GameObject go = new GameObject("AdManager");
        // Adding a Canvas gives the root a RectTransform, so Child also gives AdBannerBackground
        // one.
        go.AddComponent<Canvas>();
        AdManager ads = go.AddComponent<AdManager>();
        // Six fixed Android IDs, one per ad type (banner, interstitial, rewarded video) for phone
        // and for tablet.
        ads.AndroidBannerPhoneAdUnitID = "banner-phone";
        ads.AndroidInterstitialPhoneAdUnitID = "interstitial-phone";
        ads.AndroidRewardedVideoPhoneAdUnitID = "video-phone";
        ads.AndroidBannerTabletAdUnitID = "banner-tablet";
        ads.AndroidInterstitialTabletAdUnitID = "interstitial-tablet";
        ads.AndroidRewardedVideoTabletAdUnitID = "video-tablet";
        ads.adBannerBackground = Child(go, "AdBannerBackground");
        ads.adBannerBackground.AddComponent<Image>();
    }

    static void BuildLoadingScene()
    {
        MainCamera();
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        LoadingScreenController screen = canvas.AddComponent<LoadingScreenController>();
        // Here the scaler keeps its defaults and the 768x1024 reference size goes to the
        // controller; MenuCanvas sets it on the scaler instead.
        screen.CanvasScaler = canvas.AddComponent<CanvasScaler>();
        screen.ReferenceResolution = new Vector2(768f, 1024f);
        // The Canvas made the root a RectTransform, so the indicator child gets one too.
        Child(canvas, "LoadingIndicator").AddComponent<LoadingIndicator>();
    }

    static void BuildMenuScene()
    {
        MainCamera();
        // BuildMenuManager returns the manager, so the start panel is set in the same expression;
        // MainMenuPanel is the name RegisterCustom builds the main menu under.
        BuildMenuManager(Child(MenuCanvas(), "MenuManager")).StartPanelName = MainMenuPanel;
    }

    // The canvas of a scene with menus (the menu and puzzle scenes).
    static GameObject MenuCanvas()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        // The same 768x1024 size that Panel and Overlay give every screen.
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(768f, 1024f);
        canvas.AddComponent<CanvasGroup>();
        canvas.AddComponent<LazyLayoutController>();
        return canvas;
    }

    // The menu manager of a scene: its folders, the overlay dimmer and the loading cover.
    static JigsawMenuManager BuildMenuManager(GameObject menu)
    {
        JigsawMenuManager jmm = menu.AddComponent<JigsawMenuManager>();
        jmm.DebugFolder = Child(menu, "Debug");
        jmm.PanelFolder = Child(menu, "Panels");
        jmm.OverlayDimmer = Child(menu, "OverlayDimmer");
        jmm.OverlayDimmer.AddComponent<Image>();
        // A click on the dimmer goes to OnDimmerClicked; the dimmer and the loading cover both
        // start hidden after wiring.
        jmm.OverlayDimmer.AddComponent<Button>().onClick.AddListener(jmm.OnDimmerClicked);
        jmm.OverlayDimmer.SetActive(false);
        jmm.OverlaysFolder = Child(menu, "Overlays");
        jmm.LoadingOverlay = Child(menu, "LoadingOverlay");
        Child(jmm.LoadingOverlay, "LoadingIndicator").AddComponent<LoadingIndicator>();
        jmm.LoadingOverlay.SetActive(false);
        return jmm;
    }

    // The main menu panel; its rows and cells are left to the wiring of the stand-in.
    static void BuildMainMenu(GameObject go)
    {
        // The root gets its RectTransform first, so every child made by Child afterward gets one
        // as well.
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        go.AddComponent<PanelTransitionController>();
        MainMenu menu = go.AddComponent<MainMenu>();
        GameObject background = Child(go, "LoadingBackground");
        background.AddComponent<CanvasGroup>();
        background.AddComponent<Image>();
        menu.LoadingBackgroundTransition = background.AddComponent<PanelFadeOutTransition>();
        GameObject scroll = Child(go, "ScrollView");
        menu.parentScrollView = scroll.AddComponent<ScrollRect>();
        // BuildMainMenuRows later hangs the navigation tiles, gallery and footers under this
        // content transform.
        menu.scrollContent = Child(scroll, "Content").transform;
        // The lambda reads JigsawMenuManager.Instance at click time, not at build time.
        Child(go, "SettingsButton").AddComponent<Button>().onClick.AddListener(() => JigsawMenuManager.Instance.PushPanel(SettingsPanel));
        // Shown to players without premium: the upgrade offer.
        menu.UpgradeButton = Child(go, "UpgradeButton");
        menu.UpgradeButton.AddComponent<Button>().onClick.AddListener(() => JigsawMenuManager.Instance.PushOverlay("Overlay_UPGRADE"));
    }

    static void BuildAlertPopup(GameObject go)
    {
        go.AddComponent<RectTransform>();
        go.AddComponent<OverlayController>();
        // Components only, no children; this is what the menu manager's ALERT_OVERLAY name is
        // built from.
        go.AddComponent<SimplePopUp>();
    }

    static Camera MainCamera()
    {
        GameObject camera = new GameObject("Main Camera");
        // The MainCamera tag lets Camera.main find this camera.
        camera.tag = "MainCamera";
        return camera.AddComponent<Camera>();
    }

    /// <summary>
    /// The child copies the parent's kind: under a UI parent it gets a RectTransform before
    /// parenting. SetParent with worldPositionStays false keeps the default local values (origin,
    /// unit scale) instead of preserving world placement.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        if (parent.GetComponent<RectTransform>() != null)
        {
            child.AddComponent<RectTransform>();
        }
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
