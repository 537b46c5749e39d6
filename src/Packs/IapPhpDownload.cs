/*
 * Builds the request that reports a purchase to the server's iap.php api. The store entry point,
 * the purchase id and the device UUID go in the query string, each URI-escaped, and the request
 * times out after 30 seconds.
 */
using System;

/// <summary>
/// Reports a purchase to the game server; the answer is not read.
/// </summary>
public class IapPhpDownload : DownloadAbstract
{
    private string storeEntryPoint;
    private string inAppPurchaseId;

    public IapPhpDownload(string argStoreEntryPoint, string argInAppPurchaseId) : base("iap.php")
    {
        storeEntryPoint = argStoreEntryPoint;
        inAppPurchaseId = argInAppPurchaseId;
        TimeoutTime = 30;
    }

    public override string DownloadWebPath(string argFileName)
    {
        // A null entry point or purchase id is sent as an empty parameter, because
        // Uri.EscapeDataString would throw on null.
        return string.Format("{0}://{1}/{2}/api/{3}?entry={4}&iap={5}&macid={6}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName,
            Uri.EscapeDataString(storeEntryPoint ?? string.Empty), Uri.EscapeDataString(inAppPurchaseId ?? string.Empty), Uri.EscapeDataString(Tools.GetUUID()));
    }
}
