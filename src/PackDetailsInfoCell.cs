/*
 * Fills one pack details row with title, puzzle count, a price label and a single action button.
 * The button depends on whether the pack is owned, and if owned on its download status, then on
 * whether it is free. Otherwise it depends on sale state. SetPackDetailsData stores the pack,
 * which GetPack, RedownloadPack and DownloadFreePack then act on, so it has to run before any of
 * them.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;
using Pridedex.Logging;

public class PackDetailsInfoCell : EnhancedScrollerCellView
{
    public TMPro.TextMeshProUGUI PackTitle;
    public TMPro.TextMeshProUGUI PackDescription;
    public TMPro.TextMeshProUGUI PuzzleCount;
    public TMPro.TextMeshProUGUI Price;
    public GameObject OldPriceContainer;
    public SaleBadgeController SaleBadge;
    public Button purchaseButton;
    public Button freeButton;
    public Button redownloadButton;
    public Button restoreButton;
    PuzzlePack puzzlePack;
    OwnedPuzzlePack ownedPuzzlePack;
    ImageCache imageCache = new ImageCache();


    public void SetPackDetailsData(PuzzlePack pack)
    {
        puzzlePack = pack;
        PackTitle.text = pack.DisplayName;
        PuzzleCount.text = string.Format("{0} Puzzles", pack.Count);
        // Every button, the old-price box and the sale badge are hidden first, so a reused cell
        // keeps nothing from the pack it showed before.
        purchaseButton.gameObject.SetActive(false);
        freeButton.gameObject.SetActive(false);
        redownloadButton.gameObject.SetActive(false);
        restoreButton.gameObject.SetActive(false);
        OldPriceContainer.gameObject.SetActive(false);
        SaleBadge.gameObject.SetActive(false);

        // Ownership is checked first, so an owned free pack shows Owned or Downloaded rather than
        // Free.
        if (pack.OwnedPack != null)
        {
            ownedPuzzlePack = pack.OwnedPack;
            // Deleted, FreeDeleted and Failed lead to "Owned" with the restore button. Any other
            // status counts as downloaded and offers redownload.
            if (ownedPuzzlePack.DownloadStatus == PackDownloadStatus.Deleted || ownedPuzzlePack.DownloadStatus == PackDownloadStatus.FreeDeleted || ownedPuzzlePack.DownloadStatus == PackDownloadStatus.Failed)
            {
                Price.text = "Owned";
                restoreButton.gameObject.SetActive(true);
            }
            else
            {
                Price.text = "Downloaded";
                redownloadButton.gameObject.SetActive(true);
            }
        }
        else if (pack.IsFree || pack.StoreTag == "Free")
        {
            Price.text = "Free";
            freeButton.gameObject.SetActive(true);
        }
        else
        {
            //Puzzles are on sale, for now just add the discount to show on screen
            if (pack.IsOnSale())
            {
                Price.color = JigsawConstants.Colors.TEXT_SALE_COLOR;
                SaleBadge.SetCurrentPack(pack);
                SaleBadge.gameObject.SetActive(true);
                OldPriceContainer.gameObject.SetActive(true);

                TMPro.TextMeshProUGUI oldPriceTMP = OldPriceContainer.GetComponentInChildren<TMPro.TextMeshProUGUI>();
                // Two-decimal format, so a symbol "$" and an original price of 4.5 show as
                // "$4.50".
                oldPriceTMP.text = string.Format("{0}{1:0.00}", pack.CurrencySymbol, pack.GetOriginalPrice());
            }

            // A zero price shows only the currency symbol, such as "$". Otherwise it shows two
            // decimals, such as "$2.99".
            Price.text = string.Format("{0}{1}", pack.CurrencySymbol, (pack.Price == 0 ? string.Empty : string.Format("{0:0.00}", pack.Price)));
            purchaseButton.gameObject.SetActive(true);
        }
    }
    public void GetPack()
    {
        puzzlePack.PurchaseItem();
    }
    public void RedownloadPack()
    {
        puzzlePack.RedownloadPuzzlePack();
    }
    public void DownloadFreePack()
    {
        puzzlePack.DownloadFreePack();
    }
}
