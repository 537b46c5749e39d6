/*
 * Base for what the store sells. The catalogue fields are public and serialize with the item.
 * Price, micros and currency sit in private fields, filled through the setters, and their
 * read-only properties are marked JsonIgnore. Subclasses supply the SKU by overriding
 * GetInAppPurchaseID and decide what a purchase grants by overriding OnSuccessfulPurchase.
 * PurchaseItem hands the item itself to StoreManager.
 */
using System;
using Newtonsoft.Json;
using Jigsaw.UI;

/// <summary>
/// Something the store sells. Catalogue fields come from the pack list; prices come from the
/// inventory query through the setters.
/// </summary>
[Serializable]
public class PurchasableItem
{
    public string Name;
    public string Desc;
    public bool IsFree;
    public int CurrentPriceTier;
    public int OriginalPriceTier;
    public string ReleaseDate;
    public int FeaturePriority;
    public long TimePurchased;

    private decimal price;
    private long priceMicros;
    private string currencyCode = string.Empty;
    private string currencySymbol = string.Empty;

    [JsonIgnore]
    public decimal Price { get { return price; } }
    [JsonIgnore]
    public long PriceMicros { get { return priceMicros; } }
    [JsonIgnore]
    public string CurrencyCode { get { return currencyCode; } }
    [JsonIgnore]
    public string CurrencySymbol { get { return currencySymbol; } }

    [JsonIgnore]
    public virtual string Sku
    {
        get { return GetInAppPurchaseID(); }
    }

    public void SetPrice(decimal argPrice)
    {
        price = argPrice;
    }

    public void SetPriceMicros(long argPriceMicros)
    {
        priceMicros = argPriceMicros;
    }

    public void SetCurrencyCode(string argCurrencyCode)
    {
        currencyCode = argCurrencyCode;
    }

    public void SetCurrencySymbol(string argCurrencySymbol)
    {
        currencySymbol = argCurrencySymbol;
    }

    public virtual string GetInAppPurchaseID()
    {
        // Empty in the base, so Sku is empty unless a subclass overrides this method.
        return string.Empty;
    }

    public virtual void PurchaseItem()
    {
        StoreManager.Instance.PurchaseItem(this);
    }

    public virtual bool OnSuccessfulPurchase(bool gotoMyPuzzles)
    {
        // A base item grants nothing and reports false.
        return false;
    }

    public virtual void OnFailedPurchase(int response)
    {
        // A user cancel ends silently. Any other response code shows an alert with StoreManager's
        // message for that code.
        if (response == StoreManager.BILLING_RESPONSE_RESULT_USER_CANCELED)
        {
            return;
        }
        JigsawMenuManager.Instance.ShowAlertPopup("Purchase Failed", null, StoreManager.Instance.GetPurchaseErrorMessage(response), "Ok");
    }

    public bool IsOnSale()
    {
        // A lower current tier counts as a sale: current tier 2 against original tier 5 gives
        // true. Equal tiers give false.
        return CurrentPriceTier < OriginalPriceTier;
    }

    public decimal GetOriginalPrice()
    {
        // Looked up in PriceTiers from the tier number. It does not use the Price set from the
        // inventory query.
        return PriceTiers.Instance.getPriceForTier(OriginalPriceTier);
    }
}
