// Stand-in for Prime31's Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo).
// It answers UNPAID: billing is supported, a purchase ends in purchaseFailedEvent (a billing error: not paid) on a later
// frame, and an inventory query finds no purchases and no SKU details. Only a test's own StandIn* call makes it
// answer paid or report owned purchases and SKU details.
using System;
using System.Collections.Generic;

namespace Prime31
{
    public static class GoogleIAB
    {
        const int ResultError = 6;

        static bool paid;
        static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
        static readonly List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();

        public static void init(string publicKey)
        {
            PluginStandIn.Record("GoogleIAB.init");
            PluginStandIn.Later(() => GoogleIABManager.billingSupportedEvent?.Invoke());
        }

        public static void purchaseProduct(string sku)
        {
            PluginStandIn.Record("GoogleIAB.purchaseProduct " + sku);
            if (!paid)
            {
                PluginStandIn.Later(() => GoogleIABManager.purchaseFailedEvent?.Invoke("Payment declined.", ResultError));
                return;
            }
            GooglePurchase purchase = NewPurchase(sku);
            owned.Add(purchase);
            PluginStandIn.Later(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase));
        }

        public static void queryInventory(string[] skus)
        {
            PluginStandIn.Record("GoogleIAB.queryInventory " + skus.Length);
            List<GooglePurchase> purchases = new List<GooglePurchase>(owned);
            List<GoogleSkuInfo> infos = skuInfos.FindAll(s => Array.IndexOf(skus, s.productId) >= 0);
            PluginStandIn.Later(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, infos));
        }

        /// <summary>Stand-in only, for tests: true makes purchases succeed; false (the default) fails them.</summary>
        public static void StandInSetPaid(bool isPaid)
        {
            paid = isPaid;
            if (!isPaid)
            {
                owned.Clear();
                skuInfos.Clear();
            }
        }

        /// <summary>Stand-in only, for tests: an owned purchase that later inventory queries report.</summary>
        public static void StandInAddPurchase(string productId)
        {
            owned.Add(NewPurchase(productId));
        }

        /// <summary>Stand-in only, for tests: SKU details that inventory queries asking for this SKU report.</summary>
        public static void StandInAddSku(GoogleSkuInfo sku)
        {
            skuInfos.Add(sku);
        }

        static GooglePurchase NewPurchase(string productId)
        {
            return new GooglePurchase(new Dictionary<string, object>
            {
                { "packageName", UnityEngine.Application.identifier },
                { "productId", productId },
                { "originalJson", "{\"productId\":\"" + productId + "\"}" },
                { "signature", string.Empty }
            });
        }
    }

    public static class GoogleIABManager
    {
        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
    }

    public class GooglePurchase
    {
        public string packageName;
        public string productId;
        public string originalJson;
        public string signature;

        public GooglePurchase(Dictionary<string, object> dict)
        {
            packageName = Text(dict, "packageName");
            productId = Text(dict, "productId");
            originalJson = Text(dict, "originalJson");
            signature = Text(dict, "signature");
        }

        static string Text(Dictionary<string, object> dict, string key)
        {
            object value;
            return dict.TryGetValue(key, out value) ? value as string : null;
        }
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string description;
        public string price;
        public string priceCurrencyCode;
        public long priceAmountMicros;
    }
}
