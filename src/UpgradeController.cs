/*
 * Drives the premium upgrade panel. On enable it picks a bundle from checkin data, fills the
 * puzzle pack cells from that bundle, shows the old and sale prices with a discount badge, and
 * sends a view analytics event. If the store already has prices they are shown at once; otherwise
 * the panel registers as an inventory listener and QueryInventoryFinished fills them in later,
 * while Update spins the loading images. CurrentPremiumPack is set in OnEnable and read by the
 * price update and the purchase, so both rely on OnEnable having found a bundle. Disabling
 * unregisters the listener, restores the ad banner unless the app is quitting, and frees cached
 * images.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using Jigsaw.UI;
using Pridedex.Logging;
using UnityEngine.SceneManagement;



public class UpgradeController : PanelController, IQueryInventoryListener
{
    /// <summary>
    /// When zero or more, this replaces the bundle id parsed from checkin data; -1 keeps the parsed
    /// id.
    /// </summary>
    public static int ForceBundleIndex = -1;



    #region Interface

    [Header("Purchase Price")]
    public TextMeshProUGUI PurchasePackPriceText = null;
    public RawImage PurchasePriceLoadingImage = null;

    [Space(5)]
    [Header("Old Price")]
    public TextMeshProUGUI OldPriceText = null;
    public RawImage OldPriceLoadingImage = null;

    [Space(5)]
    [Header("Discount Badge")]
    public TextMeshProUGUI PercentageText = null;
    public TextMeshProUGUI OffText = null;

    [Space(5)]
    [Header("Additional Public Params")]
    public GameObject HorizontalLayoutGroup = null;
    public GameObject AlsoGetGroup = null;
    public GameObject GetItNowBG = null;
    public UpgradePackCell[] PuzzlePackCells;
    public GameObject[] PlusSigns;
    public NavigationHelper NavHelper;
    public float SalePackScalePortrait = 1.0f;
    public float SalePackScaleLandscape = .675f;

    #endregion



    #region Private Constants

    private string currentProductName = "default product name";
    private string currentProductStoreID = "default product store ID";
    private decimal currentProductPrice;
    private ImageCache imageCache = new ImageCache();
    private bool loadingPrices = true;
    private float TotalPackPrice;
    private float DiscountedPackPrice;
    private PurchasableItem CurrentPremiumPack;

    #endregion



    #region MonoBehaviour Methods

    protected override void OnEnable()
	{
		base.OnEnable();
        UnitySingleton<AdManager>.Instance.HideBanner();
        StoreManager.StoreEntryPath.SetEndNode(new LocationNode(JigsawAnalytics.LocationNames.PremiumUpgrade, string.Empty, -1, -1));

        // Each enable restarts the total at 14.95; every pack preview callback adds that pack's
        // price later.
        TotalPackPrice = 0.0f;
        TotalPackPrice += 14.95f;

        int scenario = CheckinData.CurCheckinData.AppBehavior.UpgradeScenario;
        if(Application.isEditor)
        {
            scenario = 1;
        }

        //Determine which bundle to show
        PremiumBundle premiumBundle = null;
        string[] bundles = CheckinData.CurCheckinData.AppBehavior.BundleIAPs;
        if(bundles.Length > 0)
        {
            // Only the first bundle id is used. The text before its first '.' must parse as an
            // integer once "bundle_" is removed, so "bundle_3.x" gives 3. An id with no '.' makes
            // Substring throw, and non-numeric text makes int.Parse throw.
            string bundle = bundles[0];
            int decimalIndex = bundle.IndexOf('.');
            bundle = bundle.Substring(0, decimalIndex);
            bundle = bundle.Replace("bundle_", string.Empty);
            // decimalIndex is reused here to hold the parsed bundle id.
            decimalIndex = int.Parse(bundle);

            if (ForceBundleIndex >= 0)
                decimalIndex = ForceBundleIndex;
            
            premiumBundle = PremiumBundleManager.Instance.BundleForId(decimalIndex);
            CurrentPremiumPack = premiumBundle;
        }
        else
        {
            // With no bundles the panel stays enabled but skips prices, cells and the view event,
            // and CurrentPremiumPack keeps its earlier value.
            return;
        }
        


        // If prices are already loaded they are shown now; otherwise the price and badge texts
        // stay hidden until QueryInventoryFinished calls updatePrices.
        if (StoreManager.Instance.HasPrices)
        {
            loadingPrices = false;
            this.updatePrices();
        }
        else
        {
            OldPriceText.gameObject.SetActive(false);
            PurchasePackPriceText.enabled = false;
            PercentageText.gameObject.SetActive(false);
            OffText.gameObject.SetActive(false);
            StoreManager.Instance.AddQueryInventoryListener(this);
        }



        //Handle cells
        List<int> packIDs = premiumBundle.GetPuzzlePackIds();
        // Cells match pack ids by index, and PlusSigns[i-1] is the sign before cell i, so
        // PlusSigns needs at least one entry fewer than PuzzlePackCells.
        for (int i = 0; i < PuzzlePackCells.Length; i++)
        {
            //Grab texture
            bool activateCell = false;
            if(i < packIDs.Count)
            {
                int packId = packIDs[i];
                PuzzlePack packInfo = UnitySingleton<PuzzlePackManager>.Instance.packForID(packId);
                if (packInfo != null)
                {
                    activateCell = true;
                    // Copied into a local so the callback uses this iteration's index and not the
                    // shared loop variable.
                    int newCellIndex = i;
                    // The callback fills the cell's name, puzzle count and pack even when no
                    // texture arrives, and adds the pack's price to TotalPackPrice each time it
                    // runs.
                    imageCache.GetPuzzlePackPreviewImage(packInfo, (Texture2D texture) =>
                    {
                        if (texture != null)
                        {
                            PuzzlePackCells[newCellIndex].FeaturedPack.texture = texture;
                        }
                        PuzzlePackCells[newCellIndex].PackName.text = packInfo.DisplayName;
                        PuzzlePackCells[newCellIndex].NumPuzzles.text = packInfo.Count.ToString() + " Puzzles";
                        PuzzlePackCells[newCellIndex].puzzlePack = packInfo;
                        TotalPackPrice += (float)packInfo.Price;
                    });
                }
                else
                {
                    Journal.LogWarning(this, "[UpgradeControl] Missing pack info for ID " + packId);
                }
            }
            // Cells past the bundle's pack count, or with unknown packs, are hidden along with the
            // plus sign before them; the first cell has none.
            if(!activateCell)
            {
                PuzzlePackCells[i].gameObject.SetActive(false);
                if (i > 0)
                    PlusSigns[i-1].SetActive(false);
            }
        }
        Journal.LogInfo(this, "Premium bundle is " + CurrentPremiumPack.Sku);
        AnalyticsManager.SendEvent(new PurchaseUpgradeViewEvent(CurrentPremiumPack.Name, CurrentPremiumPack.GetInAppPurchaseID(), CurrentPremiumPack.Price));
    }
    protected override void OnDestroy()
	{
		base.OnDestroy ();
        

        // Removes a location from the store entry path; OnEnable set its end node to the
        // PremiumUpgrade location.
        StoreManager.StoreEntryPath.PopLocation ();
	}

	protected override void OnDisable()
	{
		base.OnDisable ();
        // This runs whether or not OnEnable registered the listener.
        StoreManager.Instance.RemoveQueryInventoryListener(this);
        // Restores the banner that OnEnable hid, except while the application is quitting.
        if (!isApplicationQuitting)
        {
            UnitySingleton<AdManager>.Instance.DisplayBanner(); 
        }
        
        this.imageCache.Cleanup();
	}

    protected override void Update()
    {
        // The loading images turn at 180 degrees per second until prices arrive, then snap back
        // upright every frame.
        if(loadingPrices)
        {
            PurchasePriceLoadingImage.transform.Rotate(Vector3.back, 180 * Time.deltaTime);
            OldPriceLoadingImage.transform.Rotate(Vector3.back, 180 * Time.deltaTime);
        }
        else
        {
            PurchasePriceLoadingImage.transform.localRotation = Quaternion.identity;
            OldPriceLoadingImage.transform.localRotation = Quaternion.identity;
        }
    }
	#endregion


	#region Private

    /// <summary>
    /// Stores the pack for preview and navigates to its details page, keeping the current store
    /// entry path.
    /// </summary>
    private void PuzzlePackClicked(PuzzlePack packInfo)
    {
        CurrentPuzzleData.StorePreviewPuzzlePack = packInfo;

        NavHelper.Destination = NavigationHelper.NavigationDestination.PuzzlePackDetails;
        NavHelper.StoreLocation.location = JigsawAnalytics.LocationNames.PremiumUpgradePack;
        NavHelper.StoreLocation.ID = packInfo.ID;
        NavHelper.StoreLocation.Name = packInfo.DisplayName;
        NavHelper.ResetStoreEntryPath = false;
        NavHelper.NavigateToDestination();
    }

    #endregion



    #region Public

    public void PurchasePremiumUpgrade(bool isOverlay)
	{
        // The click event is sent before billing is checked, so it is counted even when no
        // purchase starts.
        AnalyticsManager.SendEvent(new PurchaseUpgradeClickEvent(CurrentPremiumPack.Name, CurrentPremiumPack.GetInAppPurchaseID(), CurrentPremiumPack.Price));

        // Without billing, the overlay is popped, an alert is shown and the store path is popped,
        // and the purchase is not started.
        if (!StoreManager.Instance.IsBillingSupported)
        {
            JigsawMenuManager.Instance.PopOverlay();
            JigsawMenuManager.Instance.ShowAlertPopup("Purchase Failed", null, "Please ensure you are logged in to a valid Google Play account to purchase items.", "Ok");
            StoreManager.StoreEntryPath.PopLocation ();
            return;
        }

        // The panel is closed before the purchase starts: as an overlay it is popped, in the
        // Puzzle scene all panels are hidden, and elsewhere one panel is popped.
        if (isOverlay)
        {
            JigsawMenuManager.Instance.PopOverlay();
        }
        else if (SceneManager.GetActiveScene().name == "Puzzle")
        {
            JigsawMenuManager.Instance.HideAllPanels(0);
        }
        else
        {
            JigsawMenuManager.Instance.PopPanel(1);
        }
        StoreManager.Instance.PurchasePremiumUpgrade(CurrentPremiumPack);
    }

    #endregion



    #region Protected

    protected override void adjustScreenForAd() { }

    #endregion



    #region Private

    private void updatePrices()
    {
        if(CurrentPremiumPack == null)
        {
            Debug.LogWarning("Premium Bundle is null!");
            return;
        }

        OldPriceLoadingImage.gameObject.SetActive(false);
        PurchasePriceLoadingImage.gameObject.SetActive(false);
        OldPriceText.gameObject.SetActive(true);
        PurchasePackPriceText.enabled = true;

        // The old price is always price tier 20, shown with the pack's currency symbol and two
        // decimals.
        OldPriceText.text = String.Format("{0}{1:0.00}", CurrentPremiumPack.CurrencySymbol, PriceTiers.Instance.getPriceForTier(20));
        PurchasePackPriceText.text = String.Format("{0}{1:0.00}", CurrentPremiumPack.CurrencySymbol, CurrentPremiumPack.Price);

        // The badge is only ever switched on here and never off, so it shows when the pack is
        // cheaper than tier 20.
        int percentageOff = getPercentageOff(CurrentPremiumPack.Price, PriceTiers.Instance.getPriceForTier(20));
        if (percentageOff > 0)
        {
            PercentageText.text = string.Format("{0}%", percentageOff);
            PercentageText.gameObject.SetActive(true);
            OffText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Gives a's discount against b in whole percent, rounded; for a = 4.99 and b = 9.99 this is (1
    /// - 0.4995) * 100 = 50.05, so 50. A zero on either side gives 0, and a above b gives a
    /// negative value.
    /// </summary>
    public int getPercentageOff(decimal a, decimal b)
    {
        if (a == 0 || b == 0) return 0;

        float percentage = (float)((1 - a / b) * 100);

        return Mathf.RoundToInt(percentage);
    }

    #endregion


    #region QueryInventory Interface

    /// <summary>
    /// The result is not inspected; any finished query clears the loading state and fills the
    /// prices.
    /// </summary>
    public void QueryInventoryFinished(QueryInventoryResult result)
    {
        loadingPrices = false;
        updatePrices();
    }

    #endregion
}
