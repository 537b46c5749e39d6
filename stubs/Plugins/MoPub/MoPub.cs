// Stand-in for the MoPub ads SDK (global MoPub, MoPubManager, MoPubAdPosition). Calls are recorded in
// PluginStandIn.Calls; each request answers on the next frame as a filled ad would: a created banner raises
// onAdLoadedEvent (50 units high), a requested interstitial or rewarded video raises its loaded event, a shown
// interstitial its shown event, and a shown rewarded video its shown and then its closed event.
using System;
using System.Collections.Generic;

public enum MoPubAdPosition { BottomCenter }

public static class MoPub
{
    public static void loadBannerPluginsForAdUnits(string[] adUnitIds) { Record("loadBannerPluginsForAdUnits", adUnitIds); }

    public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) { Record("loadInterstitialPluginsForAdUnits", adUnitIds); }

    public static void loadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { Record("loadRewardedVideoPluginsForAdUnits", adUnitIds); }

    public static void initializeRewardedVideo() { Record("initializeRewardedVideo"); }

    public static void createBanner(string adUnitId, MoPubAdPosition position)
    {
        Record("createBanner", adUnitId, position);
        PluginStandIn.Later(() => MoPubManager.onAdLoadedEvent?.Invoke(50f));
    }

    /// <summary>
    /// The SDK shows or hides the banner view and destroyBanner removes it, while this stub only
    /// records both calls.
    /// </summary>
    public static void showBanner(string adUnitId, bool shouldShow) { Record("showBanner", adUnitId, shouldShow); }

    public static void destroyBanner(string adUnitId) { Record("destroyBanner", adUnitId); }

    public static void requestInterstitialAd(string adUnitId, string keywords)
    {
        Record("requestInterstitialAd", adUnitId);
        PluginStandIn.Later(() => MoPubManager.onInterstitialLoadedEvent?.Invoke(adUnitId));
    }

    public static void showInterstitialAd(string adUnitId)
    {
        Record("showInterstitialAd", adUnitId);
        PluginStandIn.Later(() => MoPubManager.onInterstitialShownEvent?.Invoke(adUnitId));
    }

    /// <summary>
    /// The mediation settings, keywords and location are dropped here, whereas the SDK sends them
    /// with the ad request (requestInterstitialAd drops its keywords the same way).
    /// </summary>
    public static void requestRewardedVideo(string adUnitId, List<object> mediationSettings, string keywords, double latitude, double longitude)
    {
        Record("requestRewardedVideo", adUnitId);
        PluginStandIn.Later(() => MoPubManager.onRewardedVideoLoadedEvent?.Invoke(adUnitId));
    }

    public static void showRewardedVideo(string adUnitId)
    {
        Record("showRewardedVideo", adUnitId);
        PluginStandIn.Later(() =>
        {
            MoPubManager.onRewardedVideoShownEvent?.Invoke(adUnitId);
            MoPubManager.onRewardedVideoClosedEvent?.Invoke(adUnitId);
        });
    }

    static void Record(string call, params object[] args)
    {
        PluginStandIn.Record("MoPub." + call + " " + string.Join(" ", args));
    }
}

public static class MoPubManager
{
    public static Action<float> onAdLoadedEvent;
    public static Action<string> onAdFailedEvent;
    public static Action<string> onAdClickedEvent;
    public static Action<string> onAdCollapsedEvent;
    public static Action<string> onAdExpandedEvent;
    public static Action<string> onInterstitialLoadedEvent;
    public static Action<string> onInterstitialShownEvent;
    /// <summary>
    /// Nothing in this stub raises the failure, click, expand, collapse, expiry or leaving events,
    /// which the SDK raises when those things happen.
    /// </summary>
    public static Action<string> onInterstitialFailedEvent;
    public static Action<string> onRewardedVideoLoadedEvent;
    public static Action<string> onRewardedVideoShownEvent;
    public static Action<string> onRewardedVideoFailedToPlayEvent;
    public static Action<string> onRewardedVideoFailedEvent;
    public static Action<string> onRewardedVideoClosedEvent;
    public static Action<string> onRewardedVideoExpiredEvent;
    public static Action<string> onRewardedVideoLeavingApplicationEvent;
}
