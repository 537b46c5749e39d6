/*
 * Lazily created singleton that maps integer tiers to decimal prices.
 */
using System.Collections.Generic;

public class PriceTiers {

    private static PriceTiers instance;
    private Dictionary<int, decimal> tiers = new Dictionary<int, decimal>();

    public static PriceTiers Instance {
        get {
            if (instance == null) {
                instance = new PriceTiers();
            }
            return instance;
        }
    }

    /// <summary>
    /// A tier with no price yields 0, so callers cannot tell "free" from "unknown".
    /// </summary>
    public decimal getPriceForTier(int tier) {
        if (tiers.ContainsKey(tier)) {
            return tiers[tier];
        } else {
            return 0;
        }
    }

    /// <summary>
    /// The first price added for a tier wins. Adding the same tier again leaves the price unchanged
    /// and returns false.
    /// </summary>
    public bool addPriceTier(int tier, decimal price) {
        if (tiers.ContainsKey(tier)) {
            return false;
        }

        tiers.Add(tier,price);
        return true;
    }

}
