using UnityEngine;
using UnityEngine.UI;
using Jigsaw.UI;
using System;
using System.IO;
using System.Linq;
using Pridedex.Ratings;

/// <summary>
/// Home screen panel that builds the scrolling lobby: marquee, navigation, owned, free and
/// recommended pack rows, gallery and footer, rebuilt on SyncData.
/// </summary>
public class MainMenu : PanelController, PrideDex.LazyLayout.ILazyLayoutControllerProtocol
{

	/// <summary>
	/// Set from outside to request a rebuild; Update polls it every frame and SyncData clears it
	/// first, so one request triggers exactly one rebuild.
	/// </summary>
	public static bool DataNeedSync = false;

    public PanelFadeOutTransition LoadingBackgroundTransition = null;
    public GameObject MainNavigationButtons;
    public GameObject NavigationDivider;
    public GameObject MyGallery;
    public GameObject MyGalleryDivider;
    public GameObject Footers;
    public ScrollRect parentScrollView;
    public Transform scrollContent;
    public DailyFreePuzzleCell DailyFreePuzzleCell = null;
    public PuzzlesInProgressMainMenuCell PuzzlesInProgressMainMenuCell = null;

    [Header("Featured Banner Settings", order = 0)]
    public int TabletPortraitCycles;
    public int TabletLandscapeCycles;
    public int PhonePortraitCycles;
    [Space(5f, order = 1)]
    public int TabletPortraitCells;
    public int TabletLandscapeCells;
    public int PhonePortraitCells;
    public float padding;

    public GameObject VIPButton;
    public GameObject UpgradeButton;
    public GameObject CustomPuzzleButton;
    public PackCellScrollContainer marqueePrefab = null;
    public PackCellScrollContainer freePuzzlesPrefab = null;
    public PackCellScrollContainer myPuzzlesPrefab = null;
    public PackCellScrollContainer recommendedPuzzlesPrefab = null;

    private bool started = false;
    private bool loaded = false;
    private bool noConnection = false;
    private bool reloadDailyPuzzle = false;
    private bool featureIsDown = false;
    private ImageCache imgCache = new ImageCache();
    ImageCache imgCacheMarquee = new ImageCache();
    GameObject marqueeObj;
    GameObject myPuzzlesObj;
    GameObject dividerMyPuzzlesObj;
    GameObject freePuzzlesObj;
    GameObject dividerFreePuzzlesObj;
    GameObject recommendedPuzzlesObj;
    GameObject dividerRecommendedPuzzlesObj;

    bool showMarquee = true;
    float spacing = 10f;
    int currentElementIndex;
    float currentContentHeight = 0;

    public static MainMenu Instance = null;

    // Use this for initialization
    protected override void Awake()
    {
        base.Awake();
        //targets FPS to 300 to ensure propper web preload
        Application.targetFrameRate = 300;

        TraceStep("Awaken");
    }

    protected override void Start()
    {
        base.Start();

        // Two separate caches so marquee images (capacity 6) do not evict pack thumbnails
        // (capacity 40); both are cleaned up in OnDisable.
        imgCache.Init("MainMenu", 40, 0, false);
        imgCacheMarquee.Init("MainMenuMarquee", 6, 0, false);

        Instance = this;

        //Start by hidding the VIP button its active status will be updated on SyncPackData
        if (VIPButton != null)
            VIPButton.SetActive(false);

        TraceStep("Start Begins");
        // The pack list is refetched only when the last download is more than 8 minutes old, so
        // quick returns to the menu reuse the stored list.
        if (PlayerPrefsAdditions.GetDateTime("PUZZLE_PACK_PLIST_LAST_DOWNLOADED").AddMinutes(8.0f) < System.DateTime.UtcNow)
        {
            JigsawDataManager.Instance.downloadPuzzlesPlist();
        }

        float fadeOutTimeInSeconds = 0f;
        IXTADOR.Core.Data.DataVar<bool> newSessionVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetBool(IXTADOR.Core.Data.GameGlobalsBools.NEW_SESSION, true);
        // The loading background fades out over half a second only on a new session; otherwise it
        // is hidden at once.
        if (newSessionVar.Value)
        {
            TraceStep("Fade loading");
            fadeOutTimeInSeconds = 0.5f;
            LoadingBackgroundTransition.fadeOutTimeInSeconds = fadeOutTimeInSeconds;
            LoadingBackgroundTransition.BeginTransition(false);
        }
        else
        {
            LoadingBackgroundTransition.gameObject.SetActive(false);
        }

        AdManager.Instance.UnsuppressAudio();
        // With a connection the banner is shown now; without one the ad manager waits for the
        // connection to return instead.
        if (!NetworkManager.Instance.internetNotAvailable) //Means that we have internet no need to listen if the connection is apply an action
        {
            AdManager.Instance.DisplayBanner();
        }
        else
        {
            AdManager.Instance.WatchInternetConnection();
        }
        AdManager.Instance.CheckAndUpdateAds();

        // Data already loaded from the network skips the download callbacks; data loaded from
        // bundled resources still waits for a fresh pack list.
        if (JigsawDataManager.Instance.dataLoaded && !JigsawDataManager.PListFromResource)
        {   
            TraceStep("Data Loaded Path");
            loaded = true;
            NewPackgeCounter.SetNumPackages(PuzzlePackManager.Instance.GetAllPuzzlePacks().Count);
        }
        else
        {
            TraceStep("Start Data Loading Path");
            JigsawDataManager.Instance.OnPlistDownloadCompleted += OnPlistDownloadCompleted;  // this is to handle post sync datamanager calls.
            JigsawDataManager.Instance.OnPlistDownloadFailed += OnPlistDownloadFailed;
        }

        AudioManager audioManager = AudioManager.Instance;

        IXTADOR.Core.Data.DataVar<bool> queueOverrideVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetBool(IXTADOR.Core.Data.GameGlobalsBools.OVERRIDE_PANEL, true);
        // A queued override opens the store and the preview pack details in place of the menu,
        // then clears the flag so it happens only once.
        if (queueOverrideVar.Value == true)
        {
            TraceStep("OVERRIDE_PANEL Goto Store");
            JigsawMenuManager.Instance.HideAllPanels(1);
            JigsawMenuManager.Instance.PushPanel("Panel_STORE");
            StoreManager.StoreEntryPath.PushLocation(new LocationNode(JigsawAnalytics.LocationNames.StoreOverridePack, CurrentPuzzleData.StorePreviewPuzzlePack.DisplayName, CurrentPuzzleData.StorePreviewPuzzlePack.ID, 0));
            JigsawMenuManager.Instance.PushPanel("Panel_PACK_DETAILS", true);
            queueOverrideVar.Value = false;
        }


        if( showMarquee )
        {
            // The marquee container is created once here, while the pack rows are recreated on
            // every SyncData.
            MainMenuMarqeeCellContainer marqueeContainer = createScrollContainer(marqueePrefab, 100f) as MainMenuMarqeeCellContainer;
            marqueeContainer.imageCache = imgCacheMarquee;
            marqueeContainer.Initialize(1);
            marqueeObj = marqueeContainer.gameObject;

            //// KLUDGE this must be calculated without the spacing on a ipad or there would be 270 pixels of empty space on a tablet
            marqueeContainer.ScrollerView.cellSize -= PrideDex.LazyLayout.LazyLayoutController.IsTablet() ? 210f : 0f;
        }
        // Set before SyncData so that OnEnable calls after the first Start also resync; on the
        // very first enable it is still false and Start does the sync.
        started = true;

        SyncData();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        //// Reset the current puzzle data whenever we get to the main menu so we don't send stale values by accident.
        CurrentPuzzleData.Clear();

        AnalyticsManager.SendEvent(new LobbyViewEvent());
        PuzzlesInProgressMainMenuCell.UpdateData();
        CheckPrompt();
        // These handlers are removed in OnDisable; adding them on each enable without that removal
        // would fire the preview update more than once.
        PuzzlePackManager.Instance.DailyPuzzleReadyEventHandler += OnPuzzleOfTheDaySuccess;
        PuzzlePackManager.Instance.DailyPuzzleFailedEventHandler += OnPuzzleOfTheDayFailed;
        InitializePuzzleOfTheDay();

        if (CheckinData.CurCheckinData.FromResource)
        {
            AppBehaviorDownload behavior = new AppBehaviorDownload();
            DownloadManager.Instance.Download(behavior);
        }

        if (started)
        {
            SyncData();
        }
    }

    protected override void Update()
    {
        base.Update();

        //// This was added to support calling SyncData in response to a lockstate change but this should
        //// not be a full data resync as a single lock state change does not warrant it.   It looks like data manager
        //// is not calling events when this occurs.
        if (DataNeedSync)
        {
            SyncData();
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // On quit, the handlers are not removed; the caches are cleaned up in both cases.
        if (!isApplicationQuitting)
        {
            TraceStep("Mainmenu Disabled");
            IXTADOR.Core.LoadingManager.Instance.HideIndicator(true);

            //Remember to subscribe to events to get more feedback about what happened
            PuzzlePackManager.Instance.DailyPuzzleReadyEventHandler -= OnPuzzleOfTheDaySuccess;
            PuzzlePackManager.Instance.DailyPuzzleFailedEventHandler -= OnPuzzleOfTheDayFailed;

            //// remove our downloading data callbacks so we don't hold onto stale references
            JigsawDataManager.Instance.OnPlistDownloadCompleted -= OnPlistDownloadCompleted;
            JigsawDataManager.Instance.OnPlistDownloadFailed -= OnPlistDownloadFailed;
        }

        imgCache.Cleanup();
        imgCacheMarquee.Cleanup();
    }

    protected override void OnApplicationPause(bool pauseState)
    {
        base.OnApplicationPause(pauseState);
        if (!pauseState) //Means that the game went back to focus so lets check the status of the puzzle of the day to see if it has changed
        {
            PuzzlePackManager.Instance.InitializePuzzleOfTheDay(true);
        }
    }

    private GameObject AddDivider()
    {
        // Same divider prefab is also placed directly in OrderContainers, so it is used both as a
        // template and as a layout element.
        GameObject divider = (GameObject)Instantiate(NavigationDivider, scrollContent, false);
        return divider;
    }

    /// <summary>
    /// Clones a row prefab into the scroll content, sets its width to the layout reference width
    /// and, on phones only, adds adjustSize to its height. Example: a 300 high row with adjustSize
    /// 250 becomes 550 on a phone and stays 300 on a tablet.
    /// </summary>
    private CellContainer createScrollContainer( PackCellScrollContainer prefab, float adjustSize = 0f )
    {
        GameObject containerObj = (GameObject)Instantiate(prefab.gameObject, scrollContent, false);

		RectTransform rectTransform = containerObj.GetComponent<RectTransform>();
		if (!PrideDex.LazyLayout.LazyLayoutController.IsTablet()) {
			rectTransform.sizeDelta = new Vector2(PrideDex.LazyLayout.LazyLayoutController.Instance.referenceResolutionX, rectTransform.sizeDelta.y + adjustSize);
		} else {
			rectTransform.sizeDelta = new Vector2(PrideDex.LazyLayout.LazyLayoutController.Instance.referenceResolutionX, rectTransform.sizeDelta.y);
		}

        ScrollCellContainer container = containerObj.GetComponent<ScrollCellContainer>();
        container.imageCache = imgCache;
        SecondScrollRect inheritScrollComponent = container.ScrollerView.GetComponent<SecondScrollRect>();

        // Links the horizontal row to the vertical parent scroll view when the row has a
        // SecondScrollRect, so it can pass drags on to that parent.
        if (inheritScrollComponent != null)
        {
            inheritScrollComponent.OtherScrollRect = this.parentScrollView;
        }

        return container;
    }

    /// <summary>
    /// Upgrade and custom puzzle buttons are mutually exclusive; returns the premium flag so
    /// SyncData reads it once.
    /// </summary>
    private bool UpdatePremiumStatus()
    {
        bool premiumStatus = StoreManager.IsPremiumUnlocked();

        if (premiumStatus == true)
        {
            UpgradeButton.SetActive(false);
            CustomPuzzleButton.SetActive(true);
        }
        else
        {
            UpgradeButton.SetActive(true);
            CustomPuzzleButton.SetActive(false);
        }
        return premiumStatus;
    }

    void OnPlistDownloadCompleted()
    {
        TraceStep("OnPlistDownloadCompleted");
        if (false == StoreManager.Instance.isRestoringPurchases)
            IXTADOR.Core.LoadingManager.Instance.HideIndicator(true);

        //Maintain track of her the panel is alive, doing this beacuse if we subscribe and deactivate in a given time out darn code
        loaded = true;

        NewPackgeCounter.SetNumPackages(PuzzlePackManager.Instance.GetAllPuzzlePacks().Count);

        if (this.gameObject.activeInHierarchy)
        {
            TraceStep("OnPlistDownloadCompleted Show Featured");
        }
    }

    void OnPlistDownloadFailed()
    {
        TraceStep("OnPlistDownloadFailed");
    }

	public override void OrientationChangedFromRotation(){
        base.OrientationChangedFromRotation();
		OrderContainers ();
	}

    public override void OnInternetConnectionEstablished()
    {
        //This method is called after  an event has being raised that there in internet available but we just triggered it, so first lest check if the
        base.OnInternetConnectionEstablished();
        // Puzzle of the day is rechecked half a second after reconnecting instead of right away.
        base.Invoke("PostpondedCheck", 0.5f);

        JigsawDataManager.Instance.downloadPuzzlesPlist(); //We need to call this call, if we don't have internet.
        if (CheckinData.CurCheckinData.FromResource)
        {
            Pridedex.Logging.Journal.LogDebug(this, "New download triggered from internet reconnect");
            AppBehaviorDownload behavior = new AppBehaviorDownload();
            DownloadManager.Instance.Download(behavior);
        }
    }

    public void SwapButtonPressed(string buttonName)
    {
        AnalyticsManager.SendEvent(new SwapButtonPressedEvent(buttonName));
    }

    private void PostpondedCheck()
    {
        PuzzlePackManager.Instance.InitializePuzzleOfTheDay(true);
    }

    /// <summary>
    /// Will Initialize the Render of the Puzzle of the Day In Case there is one Available and will Init the Puzzle Of the Day Manager.
    /// </summary>
    private void InitializePuzzleOfTheDay()
    {
        DailyFreePuzzle potdData = PuzzlePackManager.Instance.DailyFreePuzzle;

        if (potdData != null)
        {
            // An expired puzzle forces a reload; the preview is shown only for a puzzle that is
            // still valid.
            if (DateTime.UtcNow.CompareTo(potdData.ExpirationDate) > 0)
            {
                PuzzlePackManager.Instance.InitializePuzzleOfTheDay(true);
            }
            else
            {
                this.DailyFreePuzzleCell.SetPuzzlePreview( imgCache );
            }
        }
        else if(potdData == null)
        {
            // With no puzzle yet the cell shows its default state, and the fetch is forced only
            // when the internet is available.
            this.DailyFreePuzzleCell.Initialize();
            PuzzlePackManager.Instance.InitializePuzzleOfTheDay(NetworkManager.Instance.IsInternetAvailable());
        }
    }

    public void OnPuzzleOfTheDaySuccess()
    {
        this.DailyFreePuzzleCell.SetPuzzlePreview( imgCache );
    }

    public void OnPuzzleOfTheDayFailed()
    {
        this.DailyFreePuzzleCell.SetNoNetwork();
    }

    private void TraceStep(string title)
    {
    }

    /// <summary>
    /// Shows at most one overlay per enable: the upgrade offer first, and if it shows, the rating
    /// prompt is skipped.
    /// </summary>
    void CheckPrompt()
    {
        //do rating/bundle
        if (PurchaseCompleteOverlayController.Instance != null)
            return;
        
        bool premiumUser = StoreManager.IsPremiumUnlocked();

        //show upgrade on every boot up for IAP users every random 2-10 boots
        if (loaded && !premiumUser)
        {
            IXTADOR.Core.Data.DataVar<string> lastBundleOfferShowTime = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetString(IXTADOR.Core.Data.GameGlobalsStrings.LAST_BUNDLE_OFFER_SHOWING, true);
            DateTime mostRecentBundleShowing = DateTime.UtcNow;

            try
            {
                mostRecentBundleShowing = System.DateTime.Parse(lastBundleOfferShowTime.Value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            catch (Exception)
            {
                // A stored value that cannot be parsed is replaced with the current time, which
                // makes the elapsed time about zero and skips the offer this time.
                lastBundleOfferShowTime.Value = mostRecentBundleShowing.ToString("o");
            }

            DateTime timeNow = DateTime.UtcNow;
            TimeSpan timeSinceLastShowing = timeNow - mostRecentBundleShowing;

            const int OFFER_COOLDOWN_IN_SECONDS = 1;

            //dont show twice in a row
            if (timeSinceLastShowing.TotalSeconds > OFFER_COOLDOWN_IN_SECONDS)
            {
                IXTADOR.Core.Data.DataVar<int> randomCycleNumber = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt(IXTADOR.Core.Data.GameGlobalsInts.NUM_BUNDLE_OFFER_SHOWINGS, true);

                // Chance halves with each showing and has a floor of 0.02. Example: after 3
                // showings 0.5^3 = 0.125; after 6, 0.0156 is raised to 0.02.
                float prob = Mathf.Pow(.5f, randomCycleNumber.Value);
                const float minProb = 0.02f;
                if (prob < minProb)
                {
                    prob = minProb;
                }

                float maxV = 1000f;
                // Gives a value between 0 and 1.001, so even a chance of 1 can miss in rare cases.
                float randomVal = UnityEngine.Random.Range(0f, maxV + 1) / maxV;

                if (randomVal <= prob) //shows at 2,4,8,16 launches
                {
                    GameObject overlay = JigsawMenuManager.Instance.PushOverlay("Overlay_UPGRADE");

                    randomCycleNumber.Value += 1;
                    // Date and time are both kept, so a showing late on one day still counts as
                    // past on the next.
                    lastBundleOfferShowTime.Value = timeNow.ToString("o");
                    return; //return here so we don't show rating or mission
                }
            }
        }

        //show rate app in addition to bundle
        RatingsManager ratingsManager = RatingsManager.Instance;
        if (ratingsManager.ShouldAllowRating())
        {
            JigsawMenuManager.Instance.PushOverlay("Overlay_RATE_APP");
            return;
        }

        bool didShowMission = false;

        //Fix - iap messages weren't showing on boots with completed sessions and upgrade screen.
        //So disabled showing iap message when bundle gets shown... and now it works.
        if (didShowMission == false)//if we cut off during the session stuff, the modal overlays wont show
        {
            AnalyticsManager.SendEvent(new InAppMessageTriggerPuzzlesView());

            if (Application.isEditor)
            {
                TestShowIAM();
            }
        }
    }
    void TestShowIAM()
    {
        GameObject leanplumProvider = GameObject.Find("LeanplumAnalyticsProvider");
        leanplumProvider.SendMessage("OpenPromoModuleGeneric", System.IO.File.ReadAllText(InAppMessageController.GetEditorTestPath() + "/IAMTest.txt"));
    }

    /// <summary>
    /// This method is in charge of chosing what packages will be shown, by the UI.
    /// </summary>
    public void SyncData()
    {
        // Cleared before rebuilding, so a request set during the rebuild is handled on the next
        // Update.
        MainMenu.DataNeedSync = false;

        bool premiumStatus = UpdatePremiumStatus();

        if (freePuzzlesObj != null)
        {
            GameObject.Destroy(freePuzzlesObj);
        }
        PackCellScrollContainer freePuzzleCont = createScrollContainer(freePuzzlesPrefab, 250f) as PackCellScrollContainer;
        freePuzzleCont.Initialize();
        freePuzzlesObj = freePuzzleCont.gameObject;

        if( recommendedPuzzlesObj != null )
        {
            GameObject.Destroy(recommendedPuzzlesObj);
        }
        PackCellScrollContainer recommended_puzzles = createScrollContainer(recommendedPuzzlesPrefab, 250f) as PackCellScrollContainer;
        recommended_puzzles.Initialize();
        recommendedPuzzlesObj = recommended_puzzles.gameObject;
        

        // The owned row is built only for premium users or users who own packs; once built, it
        // stays until the panel is destroyed, even if that condition later turns false.
        if (premiumStatus || PuzzlePackManager.Instance.GetOwnedPuzzlePacks(false).Count > 0)
        {
            if( myPuzzlesObj != null )
            {
                GameObject.Destroy(myPuzzlesObj);
            }
            PackCellScrollContainer myPuzzles = createScrollContainer(myPuzzlesPrefab, 250f) as PackCellScrollContainer;
            myPuzzles.Initialize();
            myPuzzlesObj = myPuzzles.gameObject;
        }        

        if (PuzzleDataManager.Instance.CompletedPuzzleData.Count > 0)
        {
            MyGallery.SetActive(true);
        }
        else
        {
            MyGallery.SetActive(false);
        }

        OrderContainers();
    }

    /// <summary>
    /// Places the object at the next sibling index and adds its height plus spacing to the content
    /// height. Example: rows of 300 and 50 give 370.
    /// </summary>
    private void AddElement( GameObject obj )
    {
        obj.transform.SetSiblingIndex( currentElementIndex );
        currentElementIndex++;

        RectTransform rect = obj.GetComponent<RectTransform>();
        currentContentHeight += rect.sizeDelta.y + spacing;
    }

    private void OrderContainers()
    {
        // Dividers are created once and kept; only their order is set again on each call.
        if( dividerFreePuzzlesObj == null )
        {
            dividerFreePuzzlesObj = AddDivider();
        }

        if( dividerRecommendedPuzzlesObj == null )
        {
            dividerRecommendedPuzzlesObj = AddDivider();
        }

        if ( myPuzzlesObj != null && dividerMyPuzzlesObj == null)
        {
            dividerMyPuzzlesObj = AddDivider();
        }

        // Resets the counters so each call reorders everything from the top; the visual order
        // follows the order of the AddElement calls below.
        currentElementIndex = 0;
        currentContentHeight = 0f;

        if ( marqueeObj != null )
        {
            AddElement(marqueeObj);
        }
        
        AddElement(MainNavigationButtons);
        AddElement(NavigationDivider);

        if (myPuzzlesObj != null)
        {
            AddElement(myPuzzlesObj);
            AddElement(dividerMyPuzzlesObj);
        }
        
        AddElement(freePuzzlesObj);
        AddElement(dividerFreePuzzlesObj);

        AddElement(recommendedPuzzlesObj);
        AddElement(dividerRecommendedPuzzlesObj);

        if (MyGallery.activeInHierarchy)
        {
            AddElement(MyGallery);
            AddElement(MyGalleryDivider);
        }
        AddElement(Footers);

        // update scroll container height
        RectTransform rectTransform = scrollContent.GetComponent<RectTransform>();
        // Content height is set to the total added up, so the parent scroll range fits every
        // visible element.
        rectTransform.sizeDelta = new Vector2( rectTransform.sizeDelta.x, currentContentHeight ); 
    }
}
