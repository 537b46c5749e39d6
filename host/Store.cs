/*
 * Registers builders for the store's panels, rows, cells and overlays. The builders refer to each
 * other through the path constants below. The category row and the category page load the pack
 * cell by StorePackCell, and the marquee row loads StoreMarqueeCell. The category page also loads
 * the pack row container by StorePackRow, and both overlays load the upsell by StoreUpsell. Pushed
 * panels share StorePanel, and front-page rows share BuildStoreRow. Pack cells and pack details
 * share StoreSaleBadge, and pack cells also use StoreTag.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

// The store's prefabs: the store front with its category and marquee rows and their cells, the
// category page, pack details, the purchase-complete overlay, the premium upgrade overlay and the
// restore screen. Fields left unset are wired by the stand-in as a loaded prefab holds them.
public static partial class GameHost
{
    /// <summary>
    /// Each path is both a registration name and a Resources.Load path used by another builder, so
    /// changing it in one place alone breaks the other.
    /// </summary>
    const string StorePackCell = "Store/StoreCategoryPuzzlePackCell";
    const string StoreMarqueeCell = "Store/StoreMarqueeCell";
    const string StorePackRow = "Store/StoreCategoryPuzzlePackCellContainer";
    const string StoreUpsell = "Store/UpsellContainer";

    static partial void RegisterStore()
    {
        StandIn.RegisterPrefab(StorePackCell, BuildStorePackCell);
        StandIn.RegisterPrefab(StoreMarqueeCell, BuildStoreMarqueeCell);
        // BuildStorePackRow returns its container for the upsell builder's use, so here it is
        // wrapped in a lambda that drops the result.
        StandIn.RegisterPrefab(StorePackRow, go => BuildStorePackRow(go));
        StandIn.RegisterPrefab(StoreUpsell, BuildStoreUpsell);
        StandIn.RegisterPrefab("Store/StoreCategoryCellContainer", go =>
        {
            // A category row is 400 high with 300-wide cells, matching the 300-wide pack cell. Its
            // SeeAll button opens the category.
            StoreUICategoryElement row = BuildStoreRow<StoreUICategoryElement>(go, StorePackCell, 400f, 300f);
            ImageButton(go, "SeeAll", row.OpenCategory);
        });
        // A marquee row is 300 high with 1000-wide cells, matching the 1000 by 300 marquee cell.
        StandIn.RegisterPrefab("Store/StoreMarqueeCellContainer", go => BuildStoreRow<StoreUIMarqueeElement>(go, StoreMarqueeCell, 300f, 1000f));
        StandIn.RegisterPrefab("PuzzlePackRestoreItem", BuildRestoreItem);
        StandIn.RegisterPrefab("Panel_STORE", BuildStore);
        StandIn.RegisterPrefab("Panel_STORE_CATEGORY", BuildStoreCategory);
        StandIn.RegisterPrefab("Panel_PACK_DETAILS", BuildPackDetails);
        StandIn.RegisterPrefab("Panel_RESTORE_PURCHASES", BuildRestorePurchases);
        StandIn.RegisterPrefab("Overlay_PURCHASE_COMPLETED", BuildPurchaseComplete);
        StandIn.RegisterPrefab("Overlay_UPGRADE", BuildUpgrade);
    }

    // A pushed panel: full size, faded in and out (its transition re-enables the menus' input).
    static void StorePanel(GameObject go)
    {
        Stretch(go.AddComponent<RectTransform>());
        go.AddComponent<CanvasGroup>();
        go.AddComponent<PanelTransitionController>();
    }

    static void BuildStore(GameObject go)
    {
        StorePanel(go);
        StoreController store = go.AddComponent<StoreController>();
        // The store controller is given a padding of 20.
        store.padding = 20f;
        GameObject scroll = Child(go, "ScrollView");
        Stretch(scroll.GetComponent<RectTransform>());
        store.parentScrollView = scroll.AddComponent<ScrollRect>();
        // The scrolled content sits two levels down, under ScrollView/Viewport/Content.
        store.parentScrollView.content = Child(Child(scroll, "Viewport"), "Content").GetComponent<RectTransform>();
    }

    // A store front row: a horizontal scroller across the row's width.
    static T BuildStoreRow<T>(GameObject go, string cellPath, float height, float cellSize) where T : StoreUIElement
    {
        // Every row is 1080 wide; only the height varies. For example, the category row comes out
        // at 1080 by 400.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, height);
        T row = go.AddComponent<T>();
        row.ScrollerView = Scroller(Child(go, "Scroller"), EnhancedScroller.ScrollDirectionEnum.Horizontal);
        row.ScrollerView.cellSize = cellSize;
        // The cell prefab is loaded by the path the caller passes, which is the registration name
        // of the matching cell builder.
        row.CellPrefab = Resources.Load<EnhancedScrollerCellView>(cellPath);
        return row;
    }

    static void BuildStorePackCell(GameObject go)
    {
        // 470 high, the same height BuildStorePackRow gives a row of these cells.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(300f, 470f);
        StoreCategoryPuzzlePackCell cell = go.AddComponent<StoreCategoryPuzzlePackCell>();
        cell.SaleBadge = StoreSaleBadge(go);
        cell.TagController = StoreTag(go);
        // One click previews the pack through the cell's handler, and the added NavigationHelper
        // targets the pack details panel.
        cell.SelectButton = ImageButton(go, "Select", cell.PreviewPuzzlePack);
        cell.SelectButton.gameObject.AddComponent<NavigationHelper>().Destination = NavigationHelper.NavigationDestination.PuzzlePackDetails;
    }

    static void BuildStoreMarqueeCell(GameObject go)
    {
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1000f, 300f);
        StoreMarqueeCell cell = go.AddComponent<StoreMarqueeCell>();
        cell.MarqueeButton = ImageButton(go, "Marquee", cell.MarqueeClicked);
        // The marquee's NavigationHelper has no Destination set here.
        cell.MarqueeButton.gameObject.AddComponent<NavigationHelper>();
    }

    static StoreCategoryPuzzlePackCellContainer BuildStorePackRow(GameObject go)
    {
        // The pack row is sized 1080 by 470 to hold one line of 300 by 470 pack cells laid out
        // horizontally.
        Sized(go, 1080f, 470f);
        go.AddComponent<HorizontalLayoutGroup>();
        go.AddComponent<LayoutElement>();
        return go.AddComponent<StoreCategoryPuzzlePackCellContainer>();
    }

    static void BuildStoreCategory(GameObject go)
    {
        StorePanel(go);
        StoreCategoryController page = go.AddComponent<StoreCategoryController>();
        page.ScrollView = Scroller(Child(go, "Scroller"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        // The page needs both prefabs: the row container as its scroller cell, and the pack cell
        // to fill each row.
        page.containerCellPrefab = Resources.Load<EnhancedScrollerCellView>(StorePackRow);
        page.packItemPrefab = Resources.Load<StoreCategoryPuzzlePackCell>(StorePackCell);
        // The sort button opens the sort popup, then fills it.
        page.SortButton = NavigationButton(Child(go, "Sort"), NavigationHelper.NavigationDestination.SortOverlay);
        page.SortButton.onClick.AddListener(page.ShowSortOverlay);
    }

    static void BuildPackDetails(GameObject go)
    {
        StorePanel(go);
        PackDetailsController details = go.AddComponent<PackDetailsController>();
        GameObject info = Child(go, "Info");
        PackDetailsInfoCell cell = details.InfoCell = info.AddComponent<PackDetailsInfoCell>();
        cell.SaleBadge = StoreSaleBadge(info);
        cell.OldPriceContainer = Child(info, "OldPrice");
        // The old price text is created but not stored in any field.
        Child(cell.OldPriceContainer, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        cell.purchaseButton = ImageButton(info, "Buy", cell.GetPack);
        cell.freeButton = ImageButton(info, "Free", cell.DownloadFreePack);
        cell.redownloadButton = ImageButton(info, "Redownload", cell.RedownloadPack);
        // Restore and Redownload both call RedownloadPack.
        cell.restoreButton = ImageButton(info, "Restore", cell.RedownloadPack);
        // The pack's puzzle previews: one row of square cells as high as the row.
        GameObject previews = Child(go, "Previews");
        previews.GetComponent<RectTransform>().sizeDelta = new Vector2(1080f, 300f);
        previews.AddComponent<HorizontalLayoutGroup>();
        details.PreviewContainer = previews.AddComponent<PackDetailsPreviewCellContainer>();
    }

    static void BuildPurchaseComplete(GameObject go)
    {
        // The overlay is 900 wide, the same width as the 900 by 450 upsell it loads.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(900f, 1000f);
        go.AddComponent<UIPosTransitionController>();
        PurchaseCompleteOverlayController overlay = go.AddComponent<PurchaseCompleteOverlayController>();
        overlay.UpsellPrefab = Resources.Load<UpsellContainer>(StoreUpsell);
        // Each of the three buttons keeps both its Button and a NavigationHelper on the overlay.
        // Their destinations are the store, the See-All screen and popping this overlay.
        overlay.GetMorePacksButton = ImageButton(go, "GetMorePacks", overlay.GetMorePacksButtonPressed);
        overlay.GetMorePacksNavigationHelper = overlay.GetMorePacksButton.gameObject.AddComponent<NavigationHelper>();
        overlay.GetMorePacksNavigationHelper.Destination = NavigationHelper.NavigationDestination.Store;
        overlay.ViewPackButton = ImageButton(go, "ViewPack", overlay.ViewPackButtonPressed);
        overlay.ViewPackNavigationHelper = overlay.ViewPackButton.gameObject.AddComponent<NavigationHelper>();
        overlay.ViewPackNavigationHelper.Destination = NavigationHelper.NavigationDestination.SeeAll;
        overlay.CloseButton = ImageButton(go, "Close", overlay.CloseButtonPressed);
        overlay.CloseButtonNavigationHelper = overlay.CloseButton.gameObject.AddComponent<NavigationHelper>();
        overlay.CloseButtonNavigationHelper.Destination = NavigationHelper.NavigationDestination.PopOverlay;
        // Share is wired to SharePurchase but not kept in a field.
        ImageButton(go, "Share", overlay.SharePurchase);
    }

    static void BuildStoreUpsell(GameObject go)
    {
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(900f, 450f);
        // An aspect ratio of 2 matches the 900 by 450 size set above.
        go.AddComponent<AspectFitter>().AspectRatio = 2f;
        UpsellContainer upsell = go.AddComponent<UpsellContainer>();
        upsell.ShowTweener = go.AddComponent<UIPosTransitionController>();
        // The upsell reuses the store's pack row builder for its PackRow child, so the row is
        // sized and laid out exactly like a store row.
        upsell.PackRow = BuildStorePackRow(Child(go, "PackRow"));
    }

    static void BuildUpgrade(GameObject go)
    {
        Stretch(go.AddComponent<RectTransform>());
        UpgradeController upgrade = go.AddComponent<UpgradeController>();
        // UpgradeBuyButton goes on the same object as UpgradeController, which is where its
        // GetComponent call looks.
        ImageButton(go, "Buy", go.AddComponent<UpgradeBuyButton>().Press);
        // The bundle's packs, a plus sign between two; the controller hides what the bundle leaves empty.
        GameObject packs = Child(go, "Packs");
        packs.AddComponent<HorizontalLayoutGroup>();
        // Three cells and two plus signs, created in hierarchy order Pack0, Plus1, Pack1, Plus2,
        // Pack2: i = 1 puts Plus1 at index 0 and i = 2 puts Plus2 at index 1, so the layout group
        // places each sign between two packs.
        upgrade.PuzzlePackCells = new UpgradePackCell[3];
        upgrade.PlusSigns = new GameObject[2];
        for (int i = 0; i < upgrade.PuzzlePackCells.Length; i++)
        {
            if (i > 0)
            {
                upgrade.PlusSigns[i - 1] = Child(packs, "Plus" + i);
                upgrade.PlusSigns[i - 1].AddComponent<Image>();
            }
            GameObject cell = Child(packs, "Pack" + i);
            UpgradePackCell packCell = upgrade.PuzzlePackCells[i] = cell.AddComponent<UpgradePackCell>();
            packCell.FeaturedPack = cell.AddComponent<RawImage>();
            packCell.PackName = Child(cell, "Name").AddComponent<TMPro.TextMeshProUGUI>();
            packCell.NumPuzzles = Child(cell, "Count").AddComponent<TMPro.TextMeshProUGUI>();
        }
        // Close (and the back key, through the panel) declines: the upgrade panel's cancel event, then
        // the overlay goes. That panel stays disabled, as the offer's view and click events are
        // UpgradeController's.
        UpgradePanelController panel = go.AddComponent<UpgradePanelController>();
        panel.enabled = false;
        Button close = ImageButton(go, "Close", panel.UpgradeCancel);
        NavigationHelper pop = close.gameObject.AddComponent<NavigationHelper>();
        pop.Destination = NavigationHelper.NavigationDestination.PopOverlay;
        close.onClick.AddListener(pop.NavigateToDestination);
    }

    // The upgrade overlay's buy button calls PurchasePremiumUpgrade(true), as its inspector call does.
    class UpgradeBuyButton : MonoBehaviour
    {
        public void Press()
        {
            // GetComponent finds the controller because BuildUpgrade adds both components to the
            // same object.
            GetComponent<UpgradeController>().PurchasePremiumUpgrade(true);
        }
    }

    static void BuildRestorePurchases(GameObject go)
    {
        StorePanel(go);
        go.AddComponent<PanelController>();
        RestorePacksController restore = go.AddComponent<RestorePacksController>();
        // A vertical scroller lists the packs that can be restored.
        restore.EnhancedScrollView = Scroller(Child(go, "Scroller"), EnhancedScroller.ScrollDirectionEnum.Vertical);
        // Set from the panel history when the See-All screen is open. Left empty, the stand-in would
        // wire a live See-All screen in; an inactive one never runs.
        GameObject placeholder = Child(go, "MyPuzzles");
        placeholder.SetActive(false);
        restore.MyPuzzlesController = placeholder.AddComponent<SeeAllController>();
        // ToggleAll calls ToggleCheckAll and Restore calls RestoreSelectedPacks on the restore
        // controller.
        ImageButton(go, "ToggleAll", restore.ToggleCheckAll);
        ImageButton(go, "Restore", restore.RestoreSelectedPacks);
    }

    static void BuildRestoreItem(GameObject go)
    {
        // Each restore row is 1080 by 108, with one toggle button that calls ToggleShouldRestore.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 108f);
        go.AddComponent<EnhancedScrollerCellView>();
        ImageButton(go, "Toggle", go.AddComponent<PuzzlePackRestoreItem>().ToggleShouldRestore);
    }

    static SaleBadgeController StoreSaleBadge(GameObject parent)
    {
        GameObject go = Child(parent, "SaleBadge");
        SaleBadgeController badge = go.AddComponent<SaleBadgeController>();
        badge.TopLabel = Child(go, "Top").AddComponent<TMPro.TextMeshProUGUI>();
        badge.BottomLabel = Child(go, "Bottom").AddComponent<TMPro.TextMeshProUGUI>();
        // The discount image goes on the badge object itself; the two labels are its children.
        badge.DiscountImage = go.AddComponent<Image>();
        return badge;
    }

    // The New / Hot / Sale / Free banner of a pack cell, with blank banners.
    static PurchasableItemTagController StoreTag(GameObject parent)
    {
        GameObject go = Child(parent, "Tag");
        PurchasableItemTagController tag = go.AddComponent<PurchasableItemTagController>();
        tag.TagImage = Child(go, "Banner").AddComponent<Image>();
        tag.TagText = Child(go, "Text").AddComponent<TMPro.TextMeshProUGUI>();
        // The chained assignment gives all four banners the same blank sprite object.
        tag.TagBannerNew = tag.TagBannerHot = tag.TagBannerSale = tag.TagBannerFree = BlankSprite();
        return tag;
    }
}
