/*
 * Drives the store through the running game. Each test boots to the main menu with billing set to
 * answer paid or unpaid, and with chosen owned purchases and SKU prices. It then navigates to
 * store screens, taps buttons once the menus accept input, and checks visible cells, owned packs,
 * server requests, recorded plugin calls and analytics events. The helpers chain: BootToMenu goes
 * through BootToMenuFrom, ServerDataWith varies the catalogue or check-in in a copied data folder,
 * and OpenPack20FromTheStore, OpenTheFreeCategory and ClaimPack10 build on Navigate, Tap and
 * Shows. Billing answers are shared static state, which Dispose resets after every test.
 */
using System.Linq;
using Jigsaw.UI;
using EnhancedUI.EnhancedScroller;
using Prime31;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// xUnit builds a fresh instance for every test and calls Dispose after it, so the reset in Dispose
/// runs once per test whether the test passes or fails.
/// </summary>
public class StoreTests : System.IDisposable
{
    // Billing answers unpaid again, with nothing owned, so no later test finds this test's purchases.
    public void Dispose()
    {
        GoogleIAB.StandInSetPaid(false);
    }

    /// <summary>
    /// The pack 20 product ID, used to seed an owned purchase, to price a sale and to find the
    /// purchase report sent to the server.
    /// </summary>
    const string Pack20Sku = "com.cyvovel.jigsawpuzzle.iap.pack_20";

    // Starts the game and runs it until the main menu is open and billing's first inventory query
    // (with its automatic restore) has been answered.
    static void BootToMenu(bool paid, string ownedSku = null, params GoogleSkuInfo[] skus)
    {
        BootToMenuFrom(null, paid, ownedSku, skus);
    }

    // The same, from a copy of the server's data (null: the server's own).
    static void BootToMenuFrom(string serverData, bool paid, string ownedSku = null, params GoogleSkuInfo[] skus)
    {
        // Clears whatever an earlier test owned before adding ownedSku, so the boot's inventory
        // query sees only this call's purchases and SKUs.
        GoogleIAB.StandInSetPaid(false);
        if (ownedSku != null)
        {
            GoogleIAB.StandInAddPurchase(ownedSku);
        }
        foreach (GoogleSkuInfo sku in skus)
        {
            GoogleIAB.StandInAddSku(sku);
        }
        // Emptied so the boot condition below matches only the init and inventory calls made by
        // this boot.
        PluginStandIn.Calls.Clear();
        // The boot counts as done only when the menu is open, the automatic restore has finished,
        // and billing has been both initialised and queried.
        Assert.True(GameFixture.Boot(() => GameHost.MainMenuOpen() && !StoreManager.Instance.isRestoringPurchases
            && PluginStandIn.Calls.Contains("GoogleIAB.init") && PluginStandIn.Calls.Any(c => c.StartsWith("GoogleIAB.queryInventory")), null, serverData));
        // Set only after the boot's own billing exchange has been answered, so the paid answer
        // governs the purchases the test makes later.
        GoogleIAB.StandInSetPaid(paid);
    }

    // A copy of the server's data with one line of a file changed.
    static string ServerDataWith(string file, string from, string to)
    {
        // Every test that edits data gets its own copy, so edits never leak into another test.
        string data = GameFixture.CopyServerData();
        string path = System.IO.Path.Combine(data, file);
        // Replace changes every occurrence of from; if from is absent, the copy is returned
        // unchanged without any error.
        System.IO.File.WriteAllText(path, System.IO.File.ReadAllText(path).Replace(from, to));
        return data;
    }

    static GameObject Navigate(NavigationHelper.NavigationDestination destination)
    {
        // A throwaway object carrying a NavigationHelper performs the navigation; the screen it
        // returns is the one the test then searches.
        NavigationHelper button = new GameObject("Button").AddComponent<NavigationHelper>();
        button.Destination = destination;
        return button.DoNavigateToDestination();
    }

    // A tap once the menus take input again (they don't while a panel fades in or out).
    static void Tap(GameObject target)
    {
        // Fails the test if the menus never become interactable within RunUntil's limit, instead
        // of clicking a control that would ignore the click.
        Assert.True(GameHost.RunUntil(() => JigsawMenuManager.Instance.GetComponentInParent<CanvasGroup>().interactable));
        StandIn.Click(target);
    }

    static bool Shows(string name)
    {
        JigsawMenuManager jmm = JigsawMenuManager.Instance;
        // Checking both the current menu and the current overlay lets one helper wait for full
        // panels and for overlays alike.
        return jmm.CurrentMenu == name || jmm.CurrentOverlay == name;
    }

    // The store from the menu, then the first banner of its marquee row: the details of pack 20.
    static PackDetailsInfoCell OpenPack20FromTheStore()
    {
        GameObject store = Navigate(NavigationHelper.NavigationDestination.Store);
        // The marquee cell is created only after the store has built its rows, so the test waits
        // for it before tapping.
        Assert.True(GameHost.RunUntil(() => store.GetComponentInChildren<StoreMarqueeCell>() != null));
        Tap(store.GetComponentInChildren<StoreMarqueeCell>().MarqueeButton.gameObject);
        Assert.True(GameHost.RunUntil(() => Shows("Panel_PACK_DETAILS")));
        return Object.FindObjectOfType<PackDetailsInfoCell>();
    }

    [Fact]
    public void TheStoreFrontListsTheCatalogueLayoutInOrder()
    {
        BootToMenu(false);
        GameObject store = Navigate(NavigationHelper.NavigationDestination.Store);
        // The condition is never true, so this just runs the game for the bounded stretch given by
        // the second argument, letting the rows be built.
        GameHost.RunUntil(() => false, 5);

        Transform content = store.GetComponent<StoreController>().parentScrollView.content;
        // The child names are read in sibling order, so the assertion checks the order of the rows
        // as well as which rows exist.
        string[] rows = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).name).ToArray();
        Assert.Equal(new[] { "1_Marquee", "Free_StoreCategory", "Popular_StoreCategory", "All Puzzles_StoreCategory" }, rows);
    }

    // The store's Free row, "See All": its category page.
    static StoreCategoryController OpenTheFreeCategory()
    {
        Navigate(NavigationHelper.NavigationDestination.Store);
        Assert.True(GameHost.RunUntil(() => GameObject.Find("Free_StoreCategory") != null));
        Tap(GameObject.Find("Free_StoreCategory").transform.Find("SeeAll").gameObject);
        Assert.True(GameHost.RunUntil(() => Shows("Panel_STORE_CATEGORY")));
        // Gives the category page the same bounded run so its cards are laid out before they are
        // read.
        GameHost.RunUntil(() => false, 5);
        return Object.FindObjectOfType<StoreCategoryController>();
    }

    [Fact]
    public void ACategoryPageShowsItsPacksInRowsOfThree()
    {
        BootToMenu(false);
        StoreCategoryController page = OpenTheFreeCategory();

        Assert.Equal("Free", page.CategoryName.text);
        StoreCategoryPuzzlePackCell[] cards = page.GetComponentsInChildren<StoreCategoryPuzzlePackCell>();
        // Sorting the IDs makes this check ignore card order; order is tested separately after a
        // sort is chosen.
        Assert.Equal(new[] { 10, 1000, 1001 }, cards.Select(c => c.Pack.ID).OrderBy(id => id));
        Assert.Equal("Free", cards.Single(c => c.Pack.ID == 10).PriceText.text);
        // The starter packs are the player's already.
        Assert.All(cards.Where(c => c.Pack.ID != 10), c => Assert.Contains(c.StatusText.text, new[] { "Purchased", "Downloaded" }));
        // The three Free packs fit in one row container.
        Assert.Single(page.GetComponentsInChildren<StoreCategoryPuzzlePackCellContainer>());
    }

    [Fact]
    public void ACategoryPageTurnedOnATablet_ShowsEachPackOnce()
    {
        // Five packs in the Free category: one row in landscape, rows of four in portrait.
        BootToMenuFrom(ServerDataWith("api/get_puzzle_packs.php", "[1000, 1001, 10]", "[1000, 1001, 10, 20, 21]"), false);
        // The page opens in landscape with five packs and is then turned to portrait, so its rows
        // must be rebuilt for the new width.
        Screen.SetResolution(3000, 2000, true);
        StoreCategoryController page = OpenTheFreeCategory();

        Screen.SetResolution(2000, 3000, true);
        GameHost.RunUntil(() => false, 5);

        Assert.All(page.GetComponentsInChildren<StoreCategoryPuzzlePackCellContainer>(), row => Assert.True(row.GetComponentsInChildren<StoreCategoryPuzzlePackCell>().Length <= 4));
        int[] shown = page.GetComponentsInChildren<StoreCategoryPuzzlePackCell>().Select(c => c.Pack.ID).ToArray();
        // Distinct keeps the first occurrence of each ID in order, so the two sequences are equal
        // only if no pack appears twice.
        Assert.Equal(shown.Distinct(), shown);
    }

    [Fact]
    public void AStoreCardBoundAgain_ShowsOnlyWhatItsNewPackCallsFor()
    {
        // Pack 21 is for premium players only; the card is bound before billing has answered with prices.
        GoogleIAB.StandInSetPaid(false);
        PluginStandIn.Calls.Clear();
        // Boot waits only for billing init, not the menu, so prices are still unknown when the
        // card is bound; the edit marks pack 21 PremiumLocked.
        Assert.True(GameFixture.Boot(() => PluginStandIn.Calls.Contains("GoogleIAB.init"), null,
            ServerDataWith("api/get_puzzle_packs.php", "\"ID\": 21,", "\"ID\": 21, \"PremiumLocked\": true,")));
        Assert.False(StoreManager.Instance.HasPrices);
        StoreCategoryPuzzlePackCell card = Object.Instantiate(Resources.Load<StoreCategoryPuzzlePackCell>("Store/StoreCategoryPuzzlePackCell"));
        System.Action<PuzzlePack> bind = pack =>
        {
            // Deactivating and reactivating runs the card's disable and enable handlers before
            // each bind, as happens when a card is reused.
            card.gameObject.SetActive(false);
            card.gameObject.SetActive(true);
            card.InitPackData(pack, null);
        };
        PuzzlePackManager packs = PuzzlePackManager.Instance;

        // Pack 20 is bound first, so pack 10's free price is checked on a card that last showed a
        // paid pack.
        bind(packs.packForID(20));
        bind(packs.packForID(10));
        Assert.True(card.PriceText.enabled);
        Assert.Equal("Free", card.PriceText.text);

        // Starter pack 1000 is owned, so its status shows; the premium-locked pack 21 bound next
        // must hide it again.
        bind(packs.packForID(1000));
        Assert.True(card.StatusText.gameObject.activeSelf);
        bind(packs.packForID(21));
        Assert.False(card.StatusText.gameObject.activeSelf);
    }

    [Fact]
    public void AStoreTagWithoutText_HidesItsImageWhenThereIsNoTag()
    {
        // A fresh game folder is enough here; the tag is checked without booting to the menu.
        GameHost.Reset(GameFixture.NewFolder("store"));
        PurchasableItemTagController tag = new GameObject("Tag").AddComponent<PurchasableItemTagController>();
        tag.TagImage = new GameObject("Image").AddComponent<Image>();

        // A null tag with the pack cell type and false must leave the image switched off.
        tag.SetData(null, PuzzlesCellType.PuzzlePack, false);

        Assert.False(tag.TagImage.gameObject.activeSelf);
    }

    [Fact]
    public void ACategoryPageSortsItsPacksByTheChosenOrder()
    {
        BootToMenu(false);
        StoreCategoryController page = OpenTheFreeCategory();

        Tap(page.SortButton.gameObject);
        // The sort options exist as SortCell objects only after the sort button has been tapped.
        Assert.True(GameHost.RunUntil(() => Object.FindObjectsOfType<SortCell>().Length > 0));
        Tap(Object.FindObjectsOfType<SortCell>().Single(c => c.titleText.text == "A to Z").gameObject);
        GameHost.RunUntil(() => false, 5);

        // Flowers, Starter Animals, Starter Landscapes.
        Assert.Equal(new[] { 10, 1001, 1000 }, page.GetComponentsInChildren<StoreCategoryPuzzlePackCell>().Select(c => c.Pack.ID));
        // The chosen order is also stored in the game globals as the integer value of the sort
        // criterion.
        Assert.Equal((int)PackSortCriteria.Alphabetic, IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt(IXTADOR.Core.Data.GameGlobalsInts.PACK_SORT_CRITERIA).Value);
    }

    // The Free category's card of pack 10, its details, "Free".
    static void ClaimPack10()
    {
        StoreCategoryController page = OpenTheFreeCategory();
        StoreCategoryPuzzlePackCell card = page.GetComponentsInChildren<StoreCategoryPuzzlePackCell>().First(c => c.Pack.ID == 10);
        Tap(card.SelectButton.gameObject);
        Assert.True(GameHost.RunUntil(() => Shows("Panel_PACK_DETAILS")));
        PackDetailsInfoCell details = Object.FindObjectOfType<PackDetailsInfoCell>();
        Assert.Equal("Free", details.Price.text);
        Tap(details.freeButton.gameObject);
        // Claiming a free pack goes straight to the purchase-completed overlay, with no billing
        // dialog.
        Assert.True(GameHost.RunUntil(() => Shows("Overlay_PURCHASE_COMPLETED")));
    }

    [Fact]
    public void ClaimingAFreePack_OwnsItDownloadsIt_ThePurchaseCompleteShowsMorePacksAndViewPackOpensTheFreePuzzles()
    {
        BootToMenu(false);

        ClaimPack10();

        PurchaseCompleteOverlayController overlay = PurchaseCompleteOverlayController.Instance;
        Assert.NotNull(PuzzlePackManager.Instance.GetOwnedPuzzle(10));
        Assert.Equal("You can find it under 'Free Puzzles'.", overlay.PackLocationText.text);
        // Ownership is recorded at once, while the pack's zip is fetched from the server
        // afterwards, so the download is awaited.
        Assert.True(GameHost.RunUntil(() => GameHost.Server.Requests.Any(r => r.Contains("/packs/Pack10.zip"))));

        Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<UpsellContainer>() != null));
        // The upsell container offers packs 20 and 21 after the claim; the IDs are sorted so their
        // card order does not matter.
        Assert.Equal(new[] { 20, 21 }, Object.FindObjectOfType<UpsellContainer>().GetComponentsInChildren<StoreCategoryPuzzlePackCell>().Select(c => c.Pack.ID).OrderBy(id => id));
        Tap(overlay.ViewPackButton.gameObject);

        // View Pack must close the overlay and land on the see-all panel set to free puzzles, with
        // the store removed from the back history.
        Assert.True(GameHost.RunUntil(() => JigsawMenuManager.Instance.CurrentMenu == "Panel_SEE_ALL" && JigsawMenuManager.Instance.CurrentOverlay == string.Empty));
        Assert.Equal(SeeAllController.PackageType.FREE_PUZZLES, SeeAllController.CurrentSeeAllType);
        Assert.False(JigsawMenuManager.Instance.IsPanelInHistory("Panel_STORE"));
    }

    static GoogleSkuInfo Sku(string productId, long micros)
    {
        // Decimal division keeps the cents: 990000 micros gives 0.99 and the text "$0.99", and
        // 1990000 gives "$1.99".
        return new GoogleSkuInfo { productId = productId, price = "$" + (micros / 1000000m).ToString("0.00"), priceCurrencyCode = "USD", priceAmountMicros = micros };
    }

    [Fact]
    public void PackDetails_OnSale_ShowPriceOldPriceFromItsTierAndTheBadge()
    {
        // Pack 20 costs the same as tier 1 at 0.99, while tier 2 is priced at 1.99, and the test
        // expects the old price shown to be 1.99.
        BootToMenu(false, null, Sku(Pack20Sku, 990000), Sku("com.cyvovel.jigsawpuzzle.iap.tier_1", 990000), Sku("com.cyvovel.jigsawpuzzle.iap.tier_2", 1990000));
        PackDetailsInfoCell details = OpenPack20FromTheStore();

        Assert.Equal("$0.99", details.Price.text);
        Assert.Equal("$1.99", details.OldPriceContainer.GetComponentInChildren<TMPro.TextMeshProUGUI>().text);
        Assert.True(details.SaleBadge.gameObject.activeSelf);
        // Tier 1 is always a "super value".
        Assert.Equal("SUPER", details.SaleBadge.TopLabel.text);
        Assert.True(details.purchaseButton.gameObject.activeSelf);
        Assert.False(details.freeButton.gameObject.activeSelf);
    }

    [Fact]
    public void BuyingAPack_Unpaid_LeavesItUnownedAndShowsTheFailure()
    {
        BootToMenu(false);
        PackDetailsInfoCell details = OpenPack20FromTheStore();
        Assert.True(details.purchaseButton.gameObject.activeSelf);

        Tap(details.purchaseButton.gameObject);

        // An unpaid purchase ends in the alert overlay, and the pack stays unowned.
        Assert.True(GameHost.RunUntil(() => Shows(JigsawMenuManager.ALERT_OVERLAY)));
        Assert.Null(PuzzlePackManager.Instance.GetOwnedPuzzle(20));
    }

    [Fact]
    public void BuyingAPack_Paid_OwnsItDownloadsItAndShowsThePurchaseComplete()
    {
        BootToMenu(true);
        PackDetailsInfoCell details = OpenPack20FromTheStore();

        Tap(details.purchaseButton.gameObject);

        Assert.True(GameHost.RunUntil(() => Shows("Overlay_PURCHASE_COMPLETED")));
        Assert.NotNull(PuzzlePackManager.Instance.GetOwnedPuzzle(20));
        Assert.Equal("Lighthouses", PurchaseCompleteOverlayController.Instance.PuzzleTitleText.text);
        Assert.True(GameHost.RunUntil(() => GameHost.Server.Requests.Any(r => r.Contains("/packs/Pack20.zip"))));
        // A paid purchase is also reported to the server's IAP endpoint, with the pack's product
        // ID in the request.
        Assert.True(GameHost.RunUntil(() => GameHost.Server.Requests.Any(r => r.Contains("/api/iap.php") && r.Contains(Pack20Sku))));
    }

    [Fact]
    public void RestorePurchases_RestoresAPaidPackFromTheInventory()
    {
        // Pack 20 is in the billing inventory at boot, so the automatic restore records it as
        // owned but Deleted, meaning it was never downloaded.
        BootToMenu(false, Pack20Sku);
        OwnedPuzzlePack owned = PuzzlePackManager.Instance.GetOwnedPuzzle(20);
        Assert.Equal(PackDownloadStatus.Deleted, owned.DownloadStatus);

        GameObject screen = Navigate(NavigationHelper.NavigationDestination.RestorePurchases);
        Assert.True(GameHost.RunUntil(() => Object.FindObjectOfType<PuzzlePackRestoreItem>() != null));
        Assert.Contains(Object.FindObjectsOfType<PuzzlePackRestoreItem>(), item => item.PackTitleTextTMPro.text == "Lighthouses");
        // Restore triggers the download of the restored pack and then returns to the main menu.
        Tap(screen.transform.Find("Restore").gameObject);

        Assert.True(GameHost.RunUntil(() => GameHost.Server.Requests.Any(r => r.Contains("/packs/Pack20.zip"))));
        Assert.True(GameHost.RunUntil(GameHost.MainMenuOpen));
    }

    [Fact]
    public void TheUpgradeOffer_OfABundleWithoutPacks_OpensWithItsCellsHidden()
    {
        // The check-in names bundle_17.group_1 instead of bundle_9.group_4 as the bundle to offer.
        BootToMenuFrom(ServerDataWith("jigsaw/checkin.php", "bundle_9.group_4", "bundle_17.group_1"), false);
        GameFixture.Recorder events = new GameFixture.Recorder();
        // The recorder is registered as an analytics provider so the test can count the events the
        // offer sends.
        AnalyticsManager.RegisterAnalyticProvider(events);

        Tap(Object.FindObjectOfType<MainMenu>().UpgradeButton);
        Assert.True(GameHost.RunUntil(() => Shows("Overlay_UPGRADE")));

        UpgradeController offer = Object.FindObjectOfType<UpgradeController>();
        Assert.All(offer.PuzzlePackCells, c => Assert.False(c.gameObject.activeSelf));
        // Even with all its pack cells hidden, the offer logs exactly one view event.
        Assert.Single(events.Events.OfType<PurchaseUpgradeViewEvent>());
    }

    [Fact]
    public void TheUpgradeOffer_DeclinedWithCloseAndBack_ThenBoughtFromTheMenuButton_UnlocksPremiumAndTurnsAdsOff()
    {
        BootToMenu(true);
        Assert.False(StoreManager.IsPremiumUnlocked());
        GameFixture.Recorder events = new GameFixture.Recorder();
        AnalyticsManager.RegisterAnalyticProvider(events);
        GameObject upgradeButton = Object.FindObjectOfType<MainMenu>().UpgradeButton;

        Tap(upgradeButton);
        Assert.True(GameHost.RunUntil(() => Shows("Overlay_UPGRADE")));
        UpgradeController offer = Object.FindObjectOfType<UpgradeController>();
        // Bundle 9 of the check-in: Lighthouses and Old Cities.
        Assert.True(GameHost.RunUntil(() => offer.PuzzlePackCells.Count(c => c.PackName.text != string.Empty) == 2));
        Tap(offer.transform.Find("Close").gameObject);

        Assert.True(GameHost.RunUntil(() => JigsawMenuManager.Instance.CurrentOverlay == string.Empty));
        Assert.Single(events.Events.OfType<PurchaseUpgradeViewEvent>());
        Assert.Single(events.Events.OfType<PurchaseUpgradeCancelEvent>());
        Assert.False(StoreManager.IsPremiumUnlocked());

        // Declined again with the back key: the offer closes, the menu stays.
        Tap(upgradeButton);
        Assert.True(GameHost.RunUntil(() => Shows("Overlay_UPGRADE")));
        GameFixture.PressBack();
        Assert.True(GameHost.RunUntil(() => JigsawMenuManager.Instance.CurrentOverlay == string.Empty && GameHost.MainMenuOpen()));
        // Each decline, by Close or by back, logs its own cancel event, so two have been logged by
        // now.
        Assert.Equal(2, events.Events.OfType<PurchaseUpgradeCancelEvent>().Count());

        Tap(upgradeButton);
        Assert.True(GameHost.RunUntil(() => Shows("Overlay_UPGRADE")));
        GameHost.RunUntil(() => false, 2);
        // Calls made before Buy are skipped below, so only the banner calls caused by the purchase
        // are checked.
        int callsBefore = PluginStandIn.Calls.Count;
        Tap(Object.FindObjectOfType<UpgradeController>().transform.Find("Buy").gameObject);

        Assert.True(GameHost.RunUntil(StoreManager.IsPremiumUnlocked));
        // The banner goes; closing the upgrade overlay asks for it again, and with premium it stays away.
        Assert.Contains(PluginStandIn.Calls.Skip(callsBefore), c => c.StartsWith("MoPub.destroyBanner"));
        Assert.DoesNotContain(PluginStandIn.Calls.Skip(callsBefore), c => c.StartsWith("MoPub.createBanner") || c.StartsWith("MoPub.showBanner"));
        Assert.False(AdManager.Instance.adBannerBackground.activeSelf);
        Assert.NotNull(PuzzlePackManager.Instance.GetOwnedPuzzle(21));
        // The trailing ampersand pins the whole iap parameter value, so only a report for this
        // exact bundle product matches.
        Assert.True(GameHost.RunUntil(() => GameHost.Server.Requests.Any(r => r.Contains("/api/iap.php?") && r.Contains("iap=com.cyvovel.jigsawpuzzle.iap.bundle_9.group_4&"))));
        // Once premium is unlocked, the menu's upgrade button hides itself.
        Assert.True(GameHost.RunUntil(() => !upgradeButton.activeSelf));
    }

    // A marquee strip hands a drag up the page to the store's scroll view, and does not page to
    // another cell with it.
    [Fact]
    public void AMarqueeStripHandsADragUpThePageToThePageWithoutPaging()
    {
        GameHost.Reset(GameFixture.NewFolder("marquee"));
        ScrollRect page = new GameObject("Page", typeof(RectTransform)).AddComponent<ScrollRect>();
        page.content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
        GameObject strip = new GameObject("Marquee", typeof(RectTransform));
        // The strip scrolls horizontally only, so a mostly vertical drag on it has to reach the
        // page.
        strip.AddComponent<ScrollRect>().vertical = false;
        EnhancedScroller scroller = strip.AddComponent<EnhancedScroller>();
        SecondScrollRect marquee = strip.AddComponent<SecondScrollRect>();
        marquee.SkipMarqueeCheck = true;
        marquee.OtherScrollRect = page;
        // A few frames let the new components run their start-up code before any drag events
        // arrive.
        StandIn.RunFrames(3);

        // The drag moves 10 sideways and 200 upward, so it counts as a vertical drag.
        PointerEventData drag = new PointerEventData(EventSystem.current) { pressPosition = new Vector2(500f, 500f), position = new Vector2(490f, 700f), delta = new Vector2(-10f, 200f) };
        marquee.OnBeginDrag(drag);
        marquee.OnDrag(drag);
        marquee.OnEndDrag(drag);
        // The page content ends at y 200, exactly the drag's vertical delta, so the whole drag was
        // handed on to the page.
        Assert.Equal(200f, page.content.anchoredPosition.y);
        // No paging tween was started, so the strip stayed on its current cell.
        Assert.False(scroller.IsTweening);
    }
}
