using System;

/// <summary>
/// The premium unlock; its SKU is the one StoreManager queries.
/// </summary>
[Serializable]
public class PremiumUpgradePurchasable : PurchasableItem
{
    public override string GetInAppPurchaseID()
    {
        return "com.cyvovel.jigsaw.iap.premium";
    }

    public override bool OnSuccessfulPurchase(bool gotoMyPuzzles)
    {
        return StoreManager.UnlockPremiumUser(true);
    }
}
