/*
 * Shows banner, interstitial and rewarded-video ads through the MoPub plugin for users without
 * premium, and keeps one loaded unit of each full-screen kind ready. Start picks the Android
 * tablet or phone unit IDs, reads the premium flag and, if ads are on, subscribes to plugin events
 * and requests the first interstitial and video. The loaded callbacks store ready IDs; the Open
 * methods take them and then request replacements. One timestamp, set when an interstitial is
 * shown or a video closes, applies a cooldown to both full-screen kinds. In the editor, the Test
 * flags drive simulated requests and shows instead of plugin calls.
 */
using System;
using System.Collections.Generic;
using IXTADOR.Core.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Pridedex.Ratings;
using Pridedex.Logging;

/// <summary>
/// A single instance that persists across scenes; other code reaches it through the singleton base.
/// </summary>
public class AdManager : UnitySingleton<AdManager>
{
	[Header("Android AdUnitIDs")]
	public string AndroidBannerPhoneAdUnitID;
	public string AndroidInterstitialPhoneAdUnitID;
	public string AndroidRewardedVideoPhoneAdUnitID;
	public string AndroidBannerTabletAdUnitID;
	public string AndroidInterstitialTabletAdUnitID;
	public string AndroidRewardedVideoTabletAdUnitID;

	[Header("Android Test AdUnitIDs")]
	public string TestAndroidBannerPhoneAdUnitID;
	public string TestAndroidBannerTabletAdUnitID;
	public string TestAndroidInterstitialPhoneAdUnitID;
	public string TestAndroidInterstitialTabletAdUnitID;
	public string TestAndroidRewardedVideoPhoneAdUnitID;
	public string TestAndroidRewardedVideoTabletAdUnitID;

	[Header("IOS AdUnitIDs")]
	public string IOSBannerPhoneAdUnitID;
	public string IOSInterstitialPhoneAdUnitID;
	public string IOSBannerTabletAdUnitID;
	public string IOSInterstitialTabletAdUnitID;

	/// <summary>
	/// Editor-only switches: the NoToken flags make simulated requests report failure, and the
	/// ShowFail flags replace the simulated shown callback.
	/// </summary>
	public bool TestVideoNoToken;
	public bool TestinterstotialNoToken;
	public bool TestVideoShowFail;
	public bool TestinterstotialShowFail;
	/// <summary>
	/// Chosen once in Start from the device class and used by every plugin request.
	/// </summary>
	private string	bannerAdUnitID;
	private string	interstitialAdUnitID;
	private string	rewardedVideoAdUnitID;
	/// <summary>
	/// Its OnChanged subscription is added in Start and removed in OnDestroy.
	/// </summary>
	private DataVar<bool>	premiumUser;
	/// <summary>
	/// Set by the loaded callbacks and cleared when an Open method takes the unit; null or empty
	/// means nothing is ready.
	/// </summary>
	private string	nextInterstitialAdUnitID = null;
	private string	nextRewardedVideoAdUnitID = null;
	/// <summary>
	/// MinValue means no full-screen ad has been shown yet, so the first Open call skips the
	/// cooldown.
	/// </summary>
	private DateTime	interstitialShownTime = DateTime.MinValue;
	/// <summary>
	/// Gates every public ad action. It is set in Start and switched off when the user becomes
	/// premium; the code shown never switches it back on.
	/// </summary>
	private bool	showingAds;

    [Space(10)]
    [Header("Other Variables")]
    public int InterstitialMinWaitInSeconds = 10;

	public GameObject adBannerBackground;

	private DeviceOrientation previousOrientation;
	private List<AdManagerListener> adLoadedListeners;

	/// <summary>
	/// Make each simulated ID unique, e.g. TestInterstitialAdID_1, then TestInterstitialAdID_2.
	/// </summary>
	private int	testInterstitialSeqNo = 0;
	private int	testVideoSeqNo = 0;


	private void Start ()
	{
		// The listener list exists only after Start runs, so AddListener and onAdLoaded depend on
		// Start having run first.
		adLoadedListeners = new List<AdManagerListener>();

		DontDestroyOnLoad(this);

		adBannerBackground.SetActive(false);

		if(isTablet())
		{
			bannerAdUnitID = AndroidBannerTabletAdUnitID;
			interstitialAdUnitID = AndroidInterstitialTabletAdUnitID;
			rewardedVideoAdUnitID = AndroidRewardedVideoTabletAdUnitID;
		}
		else
		{
			bannerAdUnitID = AndroidBannerPhoneAdUnitID;
			interstitialAdUnitID = AndroidInterstitialPhoneAdUnitID;
			rewardedVideoAdUnitID = AndroidRewardedVideoPhoneAdUnitID;
		}

		premiumUser = DataManager.Instance.gameGlobals.GetBool (GameGlobalsBools.PREMIUM_USER, true);
		// The handler reacts to a later purchase without a restart.
		premiumUser.OnChanged += premiumUserStatusUpdated;
		showingAds = !premiumUser.Value;

		if(showingAds)
		{
			startAds();
		}
	}

	/// <summary>
	/// The failure callbacks do not request again, so this is the way to refill any kind that has
	/// no ready unit.
	/// </summary>
	public void CheckAndUpdateAds()
	{
		if(!showingAds)
			return;

		// initiate a request if we do not have one ready

		if(string.IsNullOrEmpty(this.nextInterstitialAdUnitID))
		{
			requestInterstitialAd();
		}

		if(string.IsNullOrEmpty(this.nextRewardedVideoAdUnitID))
		{
			requestVideoAd();
		}
	}

	/// <summary>
	/// This checks the store's premium state, not showingAds.
	/// </summary>
	public void CheckAndShowAdBackground()
	{
		if (!StoreManager.IsPremiumUnlocked ()) {
			adBannerBackground.SetActive (true);
		}
	}

	public void Initialize ()
	{
		InterstitialMinWaitInSeconds = CheckinData.CurCheckinData.AppBehavior.InterstitialMinCooldownInSeconds;

		if (Application.isEditor) {
			// Overrides the check-in cooldown in the editor only.
			InterstitialMinWaitInSeconds = 10;	// set a default for iterative testing
		}
	}

	public override void OnDestroy ()
	{
		base.OnDestroy();

		premiumUser.OnChanged -= premiumUserStatusUpdated;
	}
		
	private void premiumUserStatusUpdated(DataVar<bool> premium)
	{
		// Only a change to premium has an effect; a change back to non-premium does not restart
		// ads.
		if (!premium.Value)
			return;

		showingAds = false;

		adBannerBackground.SetActive(false);

		if(!string.IsNullOrEmpty(bannerAdUnitID))
		{
			// Removes the native banner; the background panel is hidden just above.
			MoPub.destroyBanner(bannerAdUnitID);
		}
	}

	private void startAds()
	{

		// Listen to all ad events.

		MoPubManager.onAdLoadedEvent += onAdLoaded;
		MoPubManager.onAdFailedEvent += onAdFailed;
		MoPubManager.onAdClickedEvent += onAdClicked;
		MoPubManager.onAdCollapsedEvent += onAdCollapsed;
		MoPubManager.onAdExpandedEvent += onAdExpanded;
		MoPubManager.onInterstitialLoadedEvent += onInterstitialLoaded;
		MoPubManager.onInterstitialShownEvent += onInterstitialShown;
		MoPubManager.onInterstitialFailedEvent += onInterstitialFailed;
		MoPubManager.onRewardedVideoLoadedEvent += onRewardedVideoLoaded;
		MoPubManager.onRewardedVideoShownEvent += onRewardedVideoShown;
		MoPubManager.onRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlay;
		MoPubManager.onRewardedVideoFailedEvent += onRewardedVideoFailed;
		MoPubManager.onRewardedVideoClosedEvent += onRewardedVideoClosed;
		MoPubManager.onRewardedVideoExpiredEvent += onRewardedVideoExpired;
		MoPubManager.onRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplication;


		// Request the ad.
		Journal.LogDebug(this, string.Format("**********\nstartAds\nbannerAdUnitID {0}\ninterstitialAdUnitID {1}\n**********",
			bannerAdUnitID, interstitialAdUnitID ));
		MoPub.loadBannerPluginsForAdUnits(new string[]{bannerAdUnitID});
		MoPub.loadInterstitialPluginsForAdUnits(new string[]{interstitialAdUnitID});

		// Clears the cooldown so the first full-screen ad can show at once.
		interstitialShownTime = DateTime.MinValue;

		if (!Application.isEditor)
		{
			// In the editor the video path is simulated, so the plugin's video setup runs only on
			// device.
			MoPub.initializeRewardedVideo();
			MoPub.loadRewardedVideoPluginsForAdUnits(new string[]{rewardedVideoAdUnitID});
		}

		requestInterstitialAd();
		requestVideoAd();
	}


	// #### PUBLIC INTERFACES #####


	public void DisplayBanner ()
	{
		if (!showingAds)
			return;
		
		Journal.LogDebug(this, "DisplayBanner() called");

		// Both branches create the same bottom-center banner. Each call creates the banner again
		// before showing it.
		if(isTablet())
		{
			MoPub.createBanner (bannerAdUnitID, MoPubAdPosition.BottomCenter);
		}
		else
		{
			MoPub.createBanner (bannerAdUnitID, MoPubAdPosition.BottomCenter);
		}

		// The panel sits behind the native banner; onAdLoaded sets its height.
		adBannerBackground.SetActive (true);

		MoPub.showBanner (bannerAdUnitID, true);
	}

	public void HideBanner ()
	{
		if (!showingAds)
			return;
		
		adBannerBackground.SetActive (false);
		MoPub.showBanner (bannerAdUnitID, false);
	}

	public bool OpenInterstitial(bool forceAd = false)
	{
		if (!showingAds)
			return false;

		// Cooldown check, e.g. wait 10 s, last shown at 12:00:00: a call at 12:00:06 gives 6 < 10
		// and returns false; a call at 12:00:10 goes on. forceAd skips the check.
		if (interstitialShownTime != DateTime.MinValue && !forceAd) {
			DateTime prevInterstShown = interstitialShownTime;
			DateTime currTime = DateTime.Now;
			if ((currTime - prevInterstShown).TotalSeconds < InterstitialMinWaitInSeconds) {
				Journal.LogInfo (this, string.Format ("Minimum time for interstitial not met. Last {0} | Current {1}", prevInterstShown.ToShortTimeString (), currTime.ToShortTimeString ()));
				return false;
			}
		}

		if(string.IsNullOrEmpty(nextInterstitialAdUnitID))
		{
			Journal.LogWarning(this, "No interstitial ad available");
			requestInterstitialAd();
			return false;
		}

		// The ready ID is cleared before showing so a unit is never shown twice; the request at
		// the end of the method refills it.
		string curAdUnitID = nextInterstitialAdUnitID;
		nextInterstitialAdUnitID = null;

		Journal.LogDebug(this, "About to show Interstitial for "+curAdUnitID);

		if (Application.isEditor)
		{
			Journal.LogWarning (this, "========= TEST ========== Calling Show Interstitial");
			// With this flag on, the shown callback is skipped, so the cooldown timestamp is not
			// set.
			if (TestinterstotialShowFail)
			{
			}
			else
			{
				onInterstitialShown (curAdUnitID);
			}
		}
		else
		{
			try
			{
				// Set before showing; this class never clears it.
				RatingsManager.DontIncreaseSessionCount = true;
				SuppressAudio();

				MoPub.showInterstitialAd(curAdUnitID);
			}
			catch(Exception e)
			{
				Journal.LogWarning(this, string.Format("Could not show interstitial. Exception: {0}", e.Message));
				UnsuppressAudio();
				requestInterstitialAd();
				return false;
			}
		}

		requestInterstitialAd();
		// True means the show call was made, not that the ad finished; the timestamp is set later
		// in onInterstitialShown.
		return true;
	}

	public bool OpenRewardedVideoAd(bool forceAd = false)
	{
		if (!showingAds)
			return false;

		// Uses the same timestamp and wait as interstitials, so either kind of ad delays both.
		if (interstitialShownTime != DateTime.MinValue && !forceAd) {
			DateTime prevInterstShown = interstitialShownTime;
			DateTime currTime = DateTime.Now;
			if ((currTime - prevInterstShown).TotalSeconds < InterstitialMinWaitInSeconds) {
				Journal.LogInfo (this, string.Format ("Minimum time for interstitial not met. Last {0} | Current {1}", prevInterstShown.ToShortTimeString (), currTime.ToShortTimeString ()));
				return false;
			}
		}

		if(string.IsNullOrEmpty(nextRewardedVideoAdUnitID))
		{
			Journal.LogDebug(this, "No rewarded video ad available, fall back to interstitial.");
			requestVideoAd();
			// The fallback respects the cooldown, and this method returns false whatever the
			// interstitial does.
			OpenInterstitial();
			return false;
		}

		string curAdUnitID = nextRewardedVideoAdUnitID;
		Journal.LogDebug(this, "About to show rewarded video ad for "+curAdUnitID);
		nextRewardedVideoAdUnitID = null;

		if (Application.isEditor)
		{
			Journal.LogWarning (this, "========= TEST ========== Calling Show Reward Video");
			if (TestVideoShowFail)
			{
				// This message does not contain the cleared ID, so onRewardedVideoFailed only logs
				// it.
				onRewardedVideoFailed("Test Video Fail");
			}
			else
			{
				onRewardedVideoShown (curAdUnitID);
			}
		}
		else
		{
			try
			{
				SuppressAudio();
				MoPub.showRewardedVideo(curAdUnitID);
			}
			catch(Exception e)
			{
				Journal.LogWarning(this, string.Format("Could not show rewarded video ad. Exception: {0}", e.Message));
				UnsuppressAudio();
				requestVideoAd();
				OpenInterstitial();
				return false;
			}
		}
		requestVideoAd();
		return true;
	}
		

	private bool isTablet()
	{
		// Converts pixels to inches, e.g. 1080x1920 at 440 dpi gives about 2.45 x 4.36 in.
		float screenWidthInInches = Screen.width / DPIManager.GetDPIW();
		float screenHeightInInches = Screen.height / DPIManager.GetDPIH();

		float screenSize = Mathf.Sqrt (Mathf.Pow(screenWidthInInches, 2) + Mathf.Pow(screenHeightInInches, 2));

		float ratio = screenWidthInInches / screenHeightInInches;

		// The example gives a diagonal of about 5.0 in and a ratio of 0.56, so it counts as a
		// phone. A 1536x2048 screen at 264 dpi gives about 9.7 in and counts as a tablet.
		// Near-square ratios between 0.74 and 1.34, such as 4:3, count as tablets at any size.
		return (screenSize >= 7.5f || (ratio < 1.34 && ratio > .74f));
	}

	public float LoadedAdHeightInPixels ()
	{
		if (!showingAds)
			return 0f;

		// Returns the panel height set by onAdLoaded, or the prefab height if no banner has loaded
		// yet.
		return adBannerBackground.GetComponent<Image> ().rectTransform.rect.height;
	}

	public float LoadedAdHeight ()
	{
		if (!showingAds)
			return 0f;

		// Needs a Canvas among the parents; the result is a fraction, e.g. a 150 px banner on a
		// 1920 px canvas gives about 0.078.
		Canvas canvas = gameObject.GetComponentInParent<Canvas> ();
		RectTransform canvasRect = canvas.GetComponent<RectTransform> ();
		float canvasHeight = canvasRect.rect.height;

		RectTransform bannerRectTransform = adBannerBackground.GetComponent<Image> ().rectTransform;
		float bannerHeight = bannerRectTransform.rect.height;

		return bannerHeight/canvasHeight;
	}

	void onAdLoaded (float height)
	{
		AnalyticsManager.SendEvent (new BannerAdImpression(string.Empty));

		// Scales the reported height by dpi/160, e.g. 50 at 320 dpi gives 100 px. A width delta of
		// 0 keeps the panel as wide as its anchors.
		adBannerBackground.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(0, height * (DPIManager.GetDPIH()/160f));
		// Listeners are called in the order they were added.
		for (int i = 0; i < adLoadedListeners.Count; i++)
			adLoadedListeners [i].AdLoaded ();



		if (Debug.isDebugBuild)
		{
			Journal.LogInfo(this, "Ad Loaded with height: " + height);
		}
	}
		

	void onAdFailed (string errorMsg)
	{
		if (Debug.isDebugBuild)
		{
			Journal.LogWarning(this, "Ad Failed! - " + errorMsg);
		}
	}

	void onAdClicked (string adUnitId)
	{
		AnalyticsManager.SendEvent (new BannerAdClick (adUnitId));
		
	}
	void onAdExpanded (string adUnitId) {}
	void onAdCollapsed (string adUnitId) {}

	/// <summary>
	/// Exceptions are only logged; CheckAndUpdateAds or the next Open call requests again.
	/// </summary>
	void requestInterstitialAd()
	{
		if (!showingAds)
			return;
		
		Journal.LogDebug(this, "Requesting Interstitial Ad");

		if (Application.isEditor)
		{
			if (TestinterstotialNoToken)
			{
				// The editor failure runs synchronously and, like a real failure, leaves no ready
				// unit.
				onInterstitialFailed ("TestinterstotialNoTokenn tiggeered");
			}
			else
			{
				testInterstitialSeqNo++;
				onInterstitialLoaded ("TestInterstitialAdID_" + testInterstitialSeqNo);
			}
		}
		else
		{
			try
			{
				MoPub.requestInterstitialAd(interstitialAdUnitID, string.Empty);
			}
			catch(Exception e)
			{
				Journal.LogWarning (this, "RequestInterstitialAdFailed - " + e);
			}
		}
	}

	void requestVideoAd()
	{
		if (!showingAds)
			return;
		
		Journal.LogDebug(this, "Requesting Video Ad");
		if (Application.isEditor)
		{
			if (TestVideoNoToken)
			{
				onRewardedVideoFailed ("TestVideoNoToken tiggeered");
			}
			else
			{
				testVideoSeqNo++;
				onRewardedVideoLoaded ("TestVideoID_" + testVideoSeqNo);
			}
		}
		else
		{
			try
			{
				MoPub.requestRewardedVideo(rewardedVideoAdUnitID, null, null, 99999, 99999);
			}
			catch(Exception e)
			{
				Journal.LogWarning (this, "RequestVideoAdFailed - " + e);
			}
		}
	}

	void onInterstitialLoaded (string adUnitID)
	{
		Journal.LogInfo(this, "onInterstitialLoaded - " + adUnitID);
		// A later load replaces any ID already waiting.
		nextInterstitialAdUnitID = adUnitID;
	}

	void onInterstitialFailed (string errorMsg)
	{
		Journal.LogWarning(this, "Intersitital Load Failed - " + errorMsg);

		// This is also called when a show attempt fails, so it unsuppresses audio in case
		// SuppressAudio ran.
		UnsuppressAudio();
	}

	void onInterstitialShown (string adUnitID)
	{
		AnalyticsManager.SendEvent (new InterstitialAdImpression(adUnitID));

		Journal.LogInfo(this, "Interstitial Shown - " + adUnitID);

		UnsuppressAudio();

		// Starts the cooldown used by both Open methods.
		interstitialShownTime = DateTime.Now;
	}

	void onRewardedVideoLoaded (string adUnitId)
	{
		Journal.LogInfo(this, "onRewrdedVideoLoaded - " + adUnitId);
		nextRewardedVideoAdUnitID = adUnitId;
	}

	void onRewardedVideoFailed (string errorMsg)
	{
		Journal.LogDebug (this, "RewardedVideo Load Failed - " + errorMsg);
		// Clears the ready ID only when the error text mentions it.
		if (!string.IsNullOrEmpty (nextRewardedVideoAdUnitID) && errorMsg.Contains (nextRewardedVideoAdUnitID)) {
			nextRewardedVideoAdUnitID = null;
			Journal.LogDebug (this, "RewardedVideo nextRewardedVideoAdUnitID cleared");
		}
	}

	void onRewardedVideoShown (string adUnitId)
	{
		Journal.LogInfo(this, "Video Shown - " + adUnitId);
	}

	void onRewardedVideoExpired (string adUnitId)
	{
		Journal.LogWarning (this, "onRewardedVideoExpired -, fall back to interstitial " + adUnitId);
		// The fallback interstitial still goes through the cooldown and premium checks.
		UnsuppressAudio();
		OpenInterstitial();
	}

	void onRewardedVideoClosed (string adUnitId)
	{
		Journal.LogDebug (this, "onRewardedVideoClosed - " + adUnitId);
		// Sets the cooldown after a video too, so an interstitial cannot follow right away.
		interstitialShownTime = DateTime.Now;
		UnsuppressAudio();
	}

	void onRewardedVideoFailedToPlay (string adUnitId)
	{
		Journal.LogWarning (this, "RewardedVideoFailedToPlay, fall back to interstitial id = " + adUnitId);
		UnsuppressAudio();
		OpenInterstitial();
	}

	void onRewardedVideoReceivedReward (string json)
	{
	}

	void onRewardedVideoLeavingApplication (string adUnitId)
	{
		UnsuppressAudio();
	}

	public void AddListener(AdManagerListener newListener)
	{
		// Duplicates are allowed, and each copy is notified; List.Remove removes only the first
		// match.
		adLoadedListeners.Add(newListener);
	}

	public void RemoveListener(AdManagerListener listenerToRemove)
	{
		adLoadedListeners.Remove(listenerToRemove);
	}

	public void WatchInternetConnection()
	{
		// Each call adds another subscription, so DisplayBanner runs once per call whenever the
		// connection returns.
		NetworkManager.Instance.OnInternetConnectionEstablished += this.DisplayBanner;
	}

	public void SuppressAudio()
	{
		Journal.LogDebug(this, "Device audio supressed!");

		if(Application.isEditor)
		{
			return;
		}

		// Reaches the current Android activity through the Unity player class and calls its
		// suppressAudio method; in the editor it only logs.
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");

		unityActivity.Call("suppressAudio");
	}

	public void UnsuppressAudio()
	{
		Journal.LogDebug(this, "Device audio UNsupressed!");

		if(Application.isEditor)
		{
			return;
		}

		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject unityActivity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");

		// Called on every show, close, fail and leave path so audio returns after a full-screen
		// ad.
		unityActivity.Call("unsuppressAudio");
	}
		
}
