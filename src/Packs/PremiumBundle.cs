using System;
using System.Collections.Generic;

/// <summary>
/// Premium unlock sold together with a few packs (UpgradeBundles in the pack list): a premium
/// upgrade to the store and its events, under its own SKU.
/// </summary>
[Serializable]
public class PremiumBundle : PremiumUpgradePurchasable
{
    public int ID;
    public int GroupId;
    public List<int> PackIDs;

    public List<int> GetPuzzlePackIds()
    {
        return PackIDs ?? new List<int>();
    }

    public override string GetInAppPurchaseID()
    {
        return "com.cyvovel.jigsawpuzzle.iap.bundle_" + ID + ".group_" + GroupId;
    }

    public override bool OnSuccessfulPurchase(bool gotoMyPuzzles)
    {
        bool granted = StoreManager.UnlockPremiumUser(true);
        foreach (int packId in GetPuzzlePackIds())
        {
            granted |= PuzzlePackManager.Instance.AquirePuzzle(packId) != null;
        }
        if (gotoMyPuzzles)
        {
            MainMenu.DataNeedSync = true;
        }
        return granted;
    }
}
