/*
 * Its Start logs the app version when one is set, then starts a session with the release iOS and
 * Android keys, without a debug-build branch.
 */
using UnityEngine;
using Pridedex.FlurryAnalytics;
using Pridedex.Logging;

public class JigsawFlurryAnalyticsProvider : FlurryAnalyticsProvider
{
    public string APIKeyIOSFree;
    [Header("Debug")]
    public bool ForceDev = false;

    void Start()
    {
        if (AppVersion != null && !AppVersion.Equals(string.Empty))
        {
            LogAppVersion(AppVersion);
        }

        StartSession(APIKeyIOS, APIKeyAndroid);
    }

    private bool isPaid()
    {
        return false;
    }
}
