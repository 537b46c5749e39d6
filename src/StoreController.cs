/*
 * Builds the store page inside a vertical ScrollRect from the layout, category and marquee data
 * held by JigsawDataManager. Awake loads the prefabs and caches. Start then runs parseStoreLayout,
 * which places each section at a running y offset and pushes that offset down by the section's
 * height plus padding. After that, Start sizes the scroll content to the total and runs a first
 * visibility pass. Scrolling switches sections on and off depending on whether they are on screen.
 * OnEnable, rotation and Update reuse the same offset to resize the content, move the footer or
 * jump to the Free category.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Jigsaw.UI;


public class StoreController : PanelController
{
    /// <summary>
    /// Category cells and marquee cells use separate caches, and both are released in OnDestroy.
    /// </summary>
    ImageCache imageCache = new ImageCache();
    ImageCache imageCacheMarquee = new ImageCache();

    /// <summary>
    /// Holds the section GameObjects only, not the footer. It is created in Start, so OnEnable
    /// skips its work until Start has run.
    /// </summary>
    ArrayList _storeElements;
    SerializableDictionary<int, StoreData.StoreCategory> categoriesDict;
    SerializableDictionary<int, StoreData.MarqueeSection> marqueeSectionsDict;
    List<StoreData.StoreSection> storeLayout;

    // resource pool - could use object pool if it needed to be dynamic and had a memory issue
    private StoreUICategoryElement CategoryPrefab;
    private StoreUIMarqueeElement marqueePrefab;
    private StoreCategoryPuzzlePackCell thumbCellPrefab;
    private StoreMarqueeCell marqueeCellPrefab;

    /// <summary>
    /// Static request flag: the next Update clears it and scrolls to the Free category.
    /// </summary>
    public static bool GotoFree = false;

    public ScrollRect parentScrollView;
    public Transform StoreScrollViewContentTransform;
    public RectTransform Footer;

    public float padding;

    private int sectionCount;
    /// <summary>
    /// Starts at 0 and only decreases, so it is the negative y of the next free slot. Mathf.Abs
    /// turns it into a content height.
    /// </summary>
    private float dynamicContentHeight;
    private float freeCategoryPos;

    protected override void Awake()
    {
        base.Awake();

        imageCache.Init("Store", 95);
        imageCacheMarquee.Init("StoreMarquee", 15);

        sectionCount = 0;
        dynamicContentHeight = 0.0f;

        CategoryPrefab = Resources.Load<StoreUICategoryElement>("Store/StoreCategoryCellContainer");
        marqueePrefab = Resources.Load<StoreUIMarqueeElement>("Store/StoreMarqueeCellContainer");
        thumbCellPrefab = Resources.Load<StoreCategoryPuzzlePackCell>("Store/StoreCategoryPuzzlePackCell");
        marqueeCellPrefab = Resources.Load<StoreMarqueeCell>("Store/StoreMarqueeCell");
        
        parentScrollView.onValueChanged.AddListener(scrollViewDidScroll);

    }

    protected override void Start() {

        base.Start();

        _storeElements = new ArrayList();
        parseStoreLayout();

        // Runs after parseStoreLayout, because that call loads marqueeSectionsDict.
        foreach (StoreData.MarqueeSection section in marqueeSectionsDict.Values) {
            section.UpdateShowingIDs();
        }

        RectTransform r = parentScrollView.content.GetComponent<RectTransform>();
        // Example: one phone category of 1020, a footer of 200 and padding 20 give -(1040 + 220) =
        // -1260, so the content is 1280 tall.
        r.sizeDelta = new Vector2(r.sizeDelta.x, Mathf.Abs(dynamicContentHeight) + padding);



        // The vector is ignored. This call only sets the first active states.
        this.scrollViewDidScroll(Vector2.one);

    }

    protected override void OnEnable()
    {
		base.OnEnable();
		NewPackgeCounter.UpdatedViewedPackgeNumber();
		AnalyticsManager.SendEvent(new PurchaseStoreOpenEvent(StoreManager.Instance.StoreEntryPoint));

        if (_storeElements == null || _storeElements.Count == 0)
            return;

        foreach (GameObject o in _storeElements){

            // Explicitly need to call update in here because components belonging to an inactive ScrollRect do not run update when the ScrollRect is not active.
            if (o.activeInHierarchy)
                o.GetComponent<StoreUIElement>().ScrollerView.UpdateVisibleCellViews();
        }

        // After going through the settings menu, updating the scrollview could also require an update.
        RectTransform r = parentScrollView.content.GetComponent<RectTransform>();
        r.sizeDelta = new Vector2(r.sizeDelta.x, Mathf.Abs(dynamicContentHeight) + padding);

        this.updateFooter();

    }

    protected override void OnDisable() {
        base.OnDisable();
        StopAllCoroutines();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        imageCache.Cleanup();
        imageCacheMarquee.Cleanup();
        // Pops the store entry location when the page is destroyed.
        StoreManager.StoreEntryPath.PopLocation();
    }

    protected override void Update()
    {
        base.Update();
        if (GotoFree)
        {
            GotoFree = false;
            // A y of 1 is the top. Both values are negative, so with Free at -2080 and a total of
            // -4160 this gives 1 - 0.5 = 0.5. With no Free category, freeCategoryPos stays 0 and
            // the page scrolls to the top.
            this.parentScrollView.normalizedPosition = new Vector2(0, 1 - (freeCategoryPos / dynamicContentHeight));
        }
    }

    private void updateFooter() {
        if (Footer != null) {
            // Puts the footer at the current end offset, the same place parseStoreLayout gave it.
            Footer.transform.localPosition = new Vector3(Footer.transform.localPosition.x, dynamicContentHeight);
        }
    }

    public override void OrientationChangedFromRotation() {
        base.OrientationChangedFromRotation();

        RectTransform r = parentScrollView.content.GetComponent<RectTransform>();
        r.sizeDelta = new Vector2(r.sizeDelta.x, Mathf.Abs(dynamicContentHeight) + padding);
        this.updateFooter();

    }

    /// <summary>
    /// A section is active when its top point or its bottom point (top minus its rect height) lies
    /// inside the screen rectangle.
    /// </summary>
    private void scrollViewDidScroll(Vector2 v) {

        Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);

        foreach(GameObject o in _storeElements){
            RectTransform r = o.GetComponent<RectTransform>();
            Vector2 belowBottom = new Vector2(o.transform.position.x, o.transform.position.y + (-r.rect.height));
            Vector2 aboveTop = new Vector2(o.transform.position.x, o.transform.position.y);

            bool oShouldBeVisible = screenRect.Contains(aboveTop) || screenRect.Contains(belowBottom);

            o.SetActive(oShouldBeVisible);
        }
    }

    /// <summary>
    /// Sizes and places the section before newElementGenerated, which reads its height and moves
    /// the offset past it. order is the section's index in the layout and is logged as the
    /// LocationNode Index.
    /// </summary>
    private GameObject createStoreCategory(StoreData.StoreCategory category,int order) {

        Transform contentTran = this.parentScrollView.transform.Find("Viewport/Content");
        StoreUICategoryElement o = Instantiate<StoreUICategoryElement>(this.CategoryPrefab, contentTran);

        o.GetComponent<RectTransform>().sizeDelta = new Vector2(o.GetComponent<RectTransform>().sizeDelta.x, this.GetCategoryContainerSize());
        o.transform.localPosition = new Vector3(o.transform.localPosition.x, this.dynamicContentHeight);
        o.name = category.Name + "_StoreCategory";
        o.imageCache = imageCache;
        o.SetCategoryObject(category);
        o.CategoryNameLabel.SetText(category.Name);
        o.CategoryName = category.Name;
        o.SetStoreLocation(new LocationNode(JigsawAnalytics.LocationNames.StoreCategory, category.ShortName, category.ID, order));
        // Connects the inner horizontal scroller to the page ScrollRect when the component is
        // present.
        SecondScrollRect scr = o.ScrollerView.GetComponent<SecondScrollRect>();
        if (scr != null)
        {
            scr.OtherScrollRect = parentScrollView;            
        }
        this.newElementGenerated(o.gameObject);
        // freeCategoryPos holds the top of the Free category. The match is exact and
        // case-sensitive, and if several categories match, the last one wins.
        if(category.Name == "Free")
            this.freeCategoryPos = o.transform.localPosition.y;
        return o.gameObject;
    }

    /// <summary>
    /// Tablet sections are 635 tall and phone sections are 1020.
    /// </summary>
    private float GetCategoryContainerSize() {

        if (PrideDex.LazyLayout.LazyLayoutController.IsTablet()) {
            return (381 + 254);
        } else {
            return (600 + 420);
        }

    }

    private GameObject createMarquee(StoreData.MarqueeSection marqueeSection) {

        Transform contentTran = this.parentScrollView.transform.Find("Viewport/Content");
     
        StoreUIMarqueeElement o = Instantiate<StoreUIMarqueeElement>(this.marqueePrefab, contentTran);

        o.transform.localPosition = new Vector3(o.transform.localPosition.x, this.dynamicContentHeight);
        o.name = marqueeSection.ID + "_Marquee";

        // With an empty name and index 0 this prints as, for example, "StoreMarquee<7>[0]".
        o.SetStoreLocation(new LocationNode(JigsawAnalytics.LocationNames.StoreMarquee, string.Empty, marqueeSection.ID, 0));

        // Tablets shrink the marquee cells by 210, and phones make the container 100 taller. Both
        // happen before newElementGenerated reads the height.
        if (PrideDex.LazyLayout.LazyLayoutController.IsTablet()) {
            o.ScrollerView.cellSize -= 210;
        } else {
            RectTransform r = o.GetComponent<RectTransform>();
            r.sizeDelta = new Vector2(r.sizeDelta.x, r.sizeDelta.y + 100);
        }

        o.imageCache = imageCacheMarquee;
        o.MarqueeSectionObject = marqueeSection;

        SecondScrollRect scr = o.ScrollerView.GetComponent<SecondScrollRect>();
        if (scr != null)
        {
            scr.OtherScrollRect = parentScrollView;
        }

        this.newElementGenerated(o.gameObject);
        return o.gameObject;
    }

    private void newElementGenerated(GameObject go) {
        RectTransform r = go.GetComponent<RectTransform>();
        // Example: a section 1020 tall with padding 20 moves the offset from 0 to -1040.
        this.dynamicContentHeight -= (r.rect.height + this.padding);
        this.sectionCount++;
    }

    private void parseStoreLayout() {
        
        categoriesDict = JigsawDataManager.Instance.storeCategoriesDictionary();
        marqueeSectionsDict = JigsawDataManager.Instance.marqueeSectionsDictionary();
        storeLayout = JigsawDataManager.Instance.storeLayoutList();

        // Layout IDs missing from their dictionary are skipped, but i still counts them, so order
        // keeps the layout position. Any type other than Category is treated as a marquee.
        for (int i = 0; i < storeLayout.Count; i++) {
            StoreData.StoreSection s = storeLayout[i];

            if (s.sectionType == StoreData.StoreSection.SectionType.Category) {
                if (categoriesDict.ContainsKey(s.ID)) {
                    StoreData.StoreCategory c = categoriesDict[s.ID];
                    _storeElements.Add(createStoreCategory(c, i));
                }

            } else {
                if (marqueeSectionsDict.ContainsKey(s.ID)) {
                    StoreData.MarqueeSection m = marqueeSectionsDict[s.ID];
                    _storeElements.Add(createMarquee(m));
                }
            }
        }

        if (Footer != null) {
            // The footer adds to the total height but is not put in _storeElements, so scrolling
            // never deactivates it.
            newElementGenerated(Footer.gameObject);
            Footer.transform.localPosition = new Vector3(Footer.transform.localPosition.x, this.dynamicContentHeight);
        }
    }

    public override void OnInternetConnectionLost()
    {
        base.OnInternetConnectionLost();
        // The alert appears only while the store is visible. Pressing Ok hides all panels, passing
        // 1.
        if (this.gameObject.activeInHierarchy)
            JigsawMenuManager.Instance.ShowAlertPopup("Network Unavailable", delegate { JigsawMenuManager.Instance.HideAllPanels(1); }, "The Puzzle Store is currently unavailable. Please check your network connection.", "Ok");
    }
}
