/*
 * Loads the app's remote settings from a JSON check-in response into CheckinData, which holds a
 * Mirrors string and an AppBehaviorData block of settings, and keeps the latest result in the
 * static CurCheckinData. AppBehaviorDownload builds the check-in request URL from device, screen
 * and counter values. When a download succeeds it parses the bytes and, if they parse, writes them
 * to a cache file in persistent data. LoadFromCache reads that cache file first and falls back to
 * a bundled resource, deleting a cache file that fails to parse. Each successful parse replaces
 * CurCheckinData and copies Mirrors into JigsawConstants.hostUrl, and FromResource records which
 * source supplied the data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

[Serializable]
public class CheckinData
{
	public string Mirrors;

	public AppBehaviorData AppBehavior;

	/// <summary>
	/// LoadFromJSON always builds a new object, so this starts true after every parse.
	/// LoadFromCache and BroadcastDownloadSuccess set it afterwards to match the real source.
	/// </summary>
	public bool FromResource = true;

	/// <summary>
	/// Until a load succeeds, this is an empty instance whose Mirrors and AppBehavior are null.
	/// Each successful LoadFromJSON replaces it with a new object rather than updating it.
	/// </summary>
	public static CheckinData CurCheckinData = new CheckinData();

	/// <summary>
	/// Returns true only when the text deserializes to a non-null object. On false, both
	/// CurCheckinData and hostUrl keep their previous values.
	/// </summary>
	public static bool LoadFromJSON(string jsonstring)
	{
		CheckinData data = null;
		try
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			// The handler marks member errors as handled. A field with a bad value is then skipped
			// and the rest of the object still loads, instead of the whole parse throwing.
			settings.Error = HandleDeserializationError;
			data = JsonConvert.DeserializeObject<CheckinData>(jsonstring, settings);
		}
		catch (Exception e)
		{
			Debug.LogError("Error parsing checkin data " + jsonstring);
			Debug.LogError(e.Message);
			// Keeps the rejected text on disk so it can be read afterwards. Each failure
			// overwrites the previous copy.
			System.IO.File.WriteAllText(Application.persistentDataPath + "/appBehavior.txt", jsonstring);
			return false;
		}

		if (data != null)
		{
			CurCheckinData = data;
			// A payload with no Mirrors value sets the global host URL to null.
			JigsawConstants.hostUrl = CurCheckinData.Mirrors;
			return true;
		}
		return false;
	}

	public static void HandleDeserializationError(object sender, ErrorEventArgs errorArgs)
	{
		// This is set before any early return, so every error, logged or not, lets deserialization
		// carry on.
		errorArgs.ErrorContext.Handled = true;
		// Errors whose context has an empty member name return without being logged.
		if (errorArgs.ErrorContext.Member.ToString().Equals(string.Empty))
		{
			return;
		}
		Debug.LogError(string.Format("Failed parsing for {0} | {1} at {2}. Error: {3}",
			errorArgs.ErrorContext.Member, errorArgs.ErrorContext.OriginalObject, errorArgs.ErrorContext.Path, errorArgs.ErrorContext.Error));
	}

	/// <summary>
	/// Returns false only when neither the cache file nor the bundled resource parses.
	/// </summary>
	public static bool LoadFromCache()
	{
		string path = AppBehaviorDownload.GetChekinDataPlistFullPath();
		if (System.IO.File.Exists(path))
		{
			if (LoadFromJSON(System.IO.File.ReadAllText(path)))
			{
				// Set after the parse, because LoadFromJSON has just replaced CurCheckinData with
				// a fresh object whose flag defaults to true.
				CurCheckinData.FromResource = false;
				return true;
			}
			Debug.LogWarning("Removing bad appbehavior file = " + path);
			// Once the bad file is removed, later calls go straight to the bundled resource until
			// a new download writes the file again.
			System.IO.File.Delete(path);
		}

		// fall back to the bundled defaults
		TextAsset asset = Resources.Load<TextAsset>(JigsawConstants.ResourceFiles.JSON_CHECKIN_RESPONSE);
		// The null check comes first, so a missing resource skips parsing and the method returns
		// false.
		if (asset != null && LoadFromJSON(asset.text))
		{
			CurCheckinData.FromResource = true;
			return true;
		}
		return false;
	}
}

/// <summary>
/// Json.NET keeps field initializers for keys missing from the JSON, so these defaults apply
/// whenever the payload leaves a field out.
/// </summary>
[Serializable]
public class NHTestData
{
    public int thresholdDays;
    public string group = "A";
    public int thresholdEvents = 2;
    public int laterDays = 30;
}



[Serializable]
public class BannerSharesData
{
    public int Amazon = 0;
    public int Apple = 2000;
}

/// <summary>
/// Field names are matched to the JSON keys. Many switches are strings defaulting to "YES" or "NO"
/// rather than bools.
/// </summary>
[Serializable]
public class AppBehaviorData
{
    #region --------------------- New items for March 2017 survey

    public int AdXmasMaxViews;
    public NHTestData NHTest;

    public BannerSharesData BannerShares;
    public int AmazonBannerCPM;
    public BannerSharesData BannerDurations;

    #endregion

    public int MFD = 20;
    public int RealAdRatio = 999999;
    public string ShowFullPageAd = "YES";
    public int FeaturedAdCooldownInMin = 1;
    public string UseFeaturedPriority = "YES";
    public int BGFeaturedPriority = 999;
    public string UpgradeOnSale = "YES";
    public int UpgradeSaleEnds = 1358150399;
    public string LogCallStack = "YES";
    public string ShowHouseAds = "YES";
    public float HouseAdRatio = 0.1f;
    public int AdXmasViewPeriodInDays = 5;
    public string ShowVideoAds = "NO";
    public int VideoAdDelayViews = 1;
    public string PackStoreOnSale = "NO";
    public string CycleFeaturedPacks = "YES";
    public int FeaturedPackCycleTimeInSeconds = 15;
    public int FeaturedPackCycleCount = 3; // cycle through featured pack 3 times
    public int UpgradeScenario = 1;
    public string[] BundleIAPs = new string[] { "bundle_9.group_4" };
    public string ABCookie = "C";
    public string ShowSupportEmail = "NO";
    public int AmazonBannerInterval = 30;
    public string ShowPuzzleStore = "YES";
    public string DefaultUseSquareTables = "YES";

    public string CHSFlurryEnabled = "YES";
    public string MWFlurryEnabled = "YES";
    public string LeanplumEnabled = "YES";

    public string[] RewardedVideoOdds = new string[]{ "0.05f", "0.15f", "0.20f", "0.30f", "0.30f" };
    public string[] RewardedVideoActiveList = new string[] { "YES", "YES", "YES", "YES", "YES" };

    public string SurveyOn = "NO";
    public string SurveyId = "YOUR_SURVEY_ID";
    public int SurveyMinVersion = -1;
    public int SurveyMaxPrompts = 2;
    public int SurveyMinDays = 3;

    public string DynamicButton = "premium_upgrade";
    public string HeaderBiddingEnabled = "YES";
    public string PuzzlePlistHash = string.Empty;

    public string MinVersionRequired = "2.3"; // Take on 4/5/2016
    public string StoreURL = string.Empty; // New param for 5/4/2016

    public int InterstitialMinCooldownInSeconds = 60;
}

public class AppBehaviorDownload : DownloadAbstract
{
    private static string LAUNCH_COUNT_KEY = "LAUNCH_COUNT";
    public static CheckinData CurrentCheckinData;
	/// <summary>
	/// Counts successful downloads made by this instance, starting at 0, and is sent as the "n"
	/// parameter.
	/// </summary>
	int numCheckins;

    public AppBehaviorDownload() : base(JigsawConstants.API.CHECKIN_PHP)
    {
        TimeoutTime = 30;	// 30 second timeout
    }

    #region Checkin Data

    // for serialized dictionary
    public Dictionary<string, string> checkinQueryParameters()
    {
        // Keys are added once each in a fixed order. Add throws if a key is repeated.
        SerializableDictionary<string, string> urlParams = new SerializableDictionary<string, string>();

        urlParams.Add("macid", Tools.GetUUID());        
        urlParams.Add("ver", Application.version);
        urlParams.Add("b", getBeaconNumber());        
        urlParams.Add("device", getDeviceString());
        urlParams.Add("n", getCheckinCounter());
        urlParams.Add("market", getMarketString());
        urlParams.Add("aspect", getDeviceAspectRatio());
        urlParams.Add("diag", getDeviceDiagonalLength());

        return urlParams;
    }

    private string getBeaconNumber()
    {
        // In the editor, a fixed "9999" is sent instead of the stored launch count.
        if (Application.isEditor) return "9999";

        // Reads the launch count stored in PlayerPrefs, or 0 if it was never set. This class only
        // reads it.
        return PlayerPrefs.GetInt(LAUNCH_COUNT_KEY, 0).ToString();    
    }

    private string getCheckinCounter()
    {
        if (Application.isEditor)      
            return "9999";
        
        return this.numCheckins.ToString();
    }

    public string getDeviceString()
    {
        string device = SystemInfo.deviceModel;
        // Spaces are removed because the value goes into the query string as it is. For example,
        // "Model X 2" is sent as "ModelX2".
        return device.Replace(" ", "");
    }

    public string getDeviceAspectRatio()
    {
        // Uses float division, so 1080 by 1920 gives 0.5625.
        return ((float)Screen.width / Screen.height).ToString();
    }

    public string getDeviceDiagonalLength()
    {
        // Divides each pixel size by the value DPIManager returns. For example, 900/300 = 3 and
        // 1200/300 = 4 give a diagonal of 5.
        float x = Screen.width / DPIManager.GetDPIW();
        float y = Screen.height / DPIManager.GetDPIH();

        return Mathf.Sqrt(x * x + y * y).ToString();
    }

    public string getMarketString()
    {
        return "android";
    }

    protected string urlPath(string apiPage)
    {
        // buildEnvironment is appended straight onto apiServerURL. The app name and page then
        // follow, each after a slash.
        string hostUrl = JigsawConstants.apiServerURL + JigsawConstants.buildEnvironment;
        return string.Format("{0}/{1}/{2}", hostUrl, JigsawConstants.appName, apiPage);
    }

    private string createURL(string baseURL, Dictionary<string, string> urlParams)
    {
        // Each key=value pair is appended as it stands and followed by "&". The URL therefore ends
        // in "&", or in "?" when there are no parameters.
        string URL = baseURL + "?";

        //read in and add dictionary
        if (urlParams != null)
        { 
            foreach (string key in urlParams.Keys)
            {
                string value = urlParams[key];
                URL = URL + key + "=" + value + "&";
            }
        }
        return URL;
    }

    public override string DownloadWebPath(string argFileName)
    {
        string url = urlPath(argFileName);
        // argFileName is the API page, and the check-in parameters are rebuilt on every call.
        string checkinURL = createURL(url, checkinQueryParameters());
        return checkinURL;
    }
    #endregion

    public override string LocalDownloadPath()
    {
        return GetChekinDataPlistFullPath();
    }

    /// <summary>
    /// Used both as the download's local path and by LoadFromCache, so what a successful download
    /// writes here is what the next LoadFromCache reads.
    /// </summary>
    public static string GetChekinDataPlistFullPath ()
    {
        return string.Format("{0}/{1}.json", Application.persistentDataPath, JigsawConstants.ResourceFiles.JSON_CHECKIN_RESPONSE);
    }

    protected override void BroadcastDownloadSuccess()
    {
        // Incremented before parsing, so a download that fails to parse still counts.
        this.numCheckins ++;

        // The bytes are decoded as ASCII, so any non-ASCII byte turns into "?".
        if (CheckinData.LoadFromJSON(System.Text.Encoding.ASCII.GetString(downloadedData)))
        {
            // data loaded save to file
			CheckinData.CurCheckinData.FromResource = false;
            if(Application.isEditor)
                IXTADOR.Core.LoadingManager.Instance.CurrentCheckinData = CheckinData.CurCheckinData;
            // The raw bytes are written only after they parsed, so the cache file holds only data
            // that has loaded once.
            System.IO.File.WriteAllBytes(LocalDownloadPath(), downloadedData);
        }

        // The base success notice is sent whether or not the parse succeeded.
        base.BroadcastDownloadSuccess();
    }
}
