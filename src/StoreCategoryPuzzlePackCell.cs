/*
 * Fills one store pack tile. InitGeneric hides the pack-specific texts for a generic tile, while
 * InitPackData binds a PuzzlePack, wires up navigation and picks one display state. Those states
 * are: premium locked (no status or price), owned and downloaded, owned, or for sale. A pack for
 * sale shows "Free", a price, or a loading indicator while it waits as an inventory listener.
 * updatePrice formats the price and switches sale styling on or off. The listener is dropped when
 * the query finishes or the cell is disabled.
 */
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;

public class StoreCategoryPuzzlePackCell : PackCellBase, IQueryInventoryListener
{
    [Header("Text Fields")] 
    public TextMeshProUGUI PackPuzzleCountText;
    public TextMeshProUGUI PriceText;
    public TextMeshProUGUI OriginalPriceText;
    public TextMeshProUGUI StatusText;
    
    [Space(10)]
    [Header("Puzzle Image Region")]
    public SaleBadgeController SaleBadge;
    
    [Space(10)]
    [Header("Price Loading Indicator")]
    public GameObject PriceloadingIndicator;
    
    private bool isGeneric;
    private bool isPackPurchased;

    private bool isEmbeddedOrStreammingAsset;

    public override void InitGeneric(PuzzlesCellType celltype)
    {
        isGeneric = true;
        base.InitGeneric(celltype);

        PackPuzzleCountText.gameObject.SetActive(false);
        PriceText.gameObject.SetActive(false);
        OriginalPriceText.gameObject.SetActive(false);
        SaleBadge.gameObject.SetActive(false);
    }
    
    public void InitPackData(PuzzlePack packObject, ImageCache imageCache)
    {
        // Used to be handled by the puzzlePack
        SelectButton.enabled = true;
        // The navigation helper is fetched again on every bind and given this cell's store
        // location and reset flag.
        NavHelper = SelectButton.gameObject.GetComponent<NavigationHelper>();
        NavHelper.StoreLocation = StoreLocation;
        NavHelper.ResetStoreEntryPath = ResetStoreEntryPath;
        
        isGeneric = false;

        IsOwnedOrEmbedded = false;

        InitDataWithCache(packObject, imageCache);

        // Embedded and streaming-asset packs never show a price or sale styling.
        isEmbeddedOrStreammingAsset = Pack.IsEmbeddedPuzzlePack() || Pack.IsStreamingAssetPuzzle();
        
        PackPuzzleCountText.gameObject.SetActive(true);
        PriceText.gameObject.SetActive(!isEmbeddedOrStreammingAsset);

        isPackPurchased = Pack.IsPackPurchased();

        // Sale visuals are reset first, because updatePrice turns them on only for packs that are
        // on sale.
        SaleBadge.gameObject.SetActive(false);
        OriginalPriceText.gameObject.SetActive(false);
        
        bool isOwnedAndDownloadedPack = Pack.IsOwnedAndDownloadedPack();
        // The checks run in order: the premium lock wins over ownership, and downloaded wins over
        // merely owned.
        if (Pack.PremiumLocked)
        {
            StatusText.gameObject.SetActive(false);
            PriceText.gameObject.SetActive(false);
            PriceloadingIndicator.SetActive(false);
        }
        else if (isOwnedAndDownloadedPack)
        { 
            IsOwnedOrEmbedded = true;
            UpdateUIStates();
            StatusText.gameObject.SetActive(true);
            StatusText.text = "Downloaded";
            PriceText.gameObject.SetActive(false);
            PriceloadingIndicator.SetActive(false);
        }
        else if (Pack.IsOwnedPack())
        {
            StatusText.gameObject.SetActive(true);
            StatusText.text = "Purchased";
            PriceText.gameObject.SetActive(false);
            PriceloadingIndicator.SetActive(false);
        }
        else
        {
            PriceText.gameObject.SetActive(!isEmbeddedOrStreammingAsset);
            StatusText.gameObject.SetActive(false);
            if (Pack.IsFree)
            {
                PriceText.text = "Free";
                PriceText.enabled = true;
                PriceText.color = Color.white;
                PriceloadingIndicator.SetActive(false);
            }
            else if (StoreManager.Instance.HasPrices)
            {
                updatePrice();
            }
            else
            {
                PriceText.enabled = false;
                PriceloadingIndicator.SetActive(true);
                // The price stays hidden and the spinner stays on until QueryInventoryFinished
                // runs. OnDisable also drops this listener.
                StoreManager.Instance.AddQueryInventoryListener(this);
            }
        }
        
        PackPuzzleCountText.text = string.Format("{0} Puzzles", Pack.Count);
    }

    private void updatePrice()
    {
        PriceloadingIndicator.SetActive(false);
        PriceText.enabled = true;
        // The price is the symbol followed by two decimals, so '$' and 4.5 give '$4.50'.
        PriceText.text = string.Format("{0}{1:0.00}", Pack.CurrencySymbol, Pack.Price);

        if (Pack.IsOnSale() && !isEmbeddedOrStreammingAsset)
        {
            PriceText.color = JigsawConstants.Colors.TEXT_SALE_COLOR;
            OriginalPriceText.gameObject.SetActive(true);
            OriginalPriceText.text =string.Format("{0}{1:0.00}", Pack.CurrencySymbol, Pack.GetOriginalPrice());
            SaleBadge.gameObject.SetActive(true);
            SaleBadge.SetCurrentPack(Pack);
            UpdateUIStates();
        }
        else
        {
            PriceText.color = Color.white;
            OriginalPriceText.gameObject.SetActive(false);
            SaleBadge.gameObject.SetActive(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        StoreManager.Instance.RemoveQueryInventoryListener(this);
    }

    // Needed for prefs
    private void PurchasePuzzlePack()
    {
        // This uses the ownership captured in InitPackData: a purchased pack is downloaded again,
        // and any other pack is bought.
        if (isPackPurchased)
        {
            Pack.RedownloadPuzzlePack();
        }
        else
        {
            Pack.PurchaseItem();
        }
    }
    
    public void PreviewPuzzlePack()
    {
        // A callback supplied by the caller replaces the default navigation.
        if (SelectedCallack != null)
        {
            SelectedCallack(this);
        }
        else
        {
            DefaultPreviewPuzzlePack();
        }        
    }

    public void DefaultPreviewPuzzlePack()
    {
        // A true result ends the preview without navigating.
        if (SendNavigationEventAndCheckPremiumState())
        {
            return;
        }
        
        // nav to gallery location.
        CurrentPuzzleData.StorePreviewPuzzlePack = Pack;
        NavHelper.NavigateToDestination();
    }

    #region Query Inventory
    public void QueryInventoryFinished(QueryInventoryResult result)
    {
        if (result == QueryInventoryResult.Succeeded)
        {
            updatePrice();
        }
        // The listener is removed whatever the result. On failure the spinner stays on and the
        // price stays hidden.
        StoreManager.Instance.RemoveQueryInventoryListener(this);
    }
    #endregion
}
