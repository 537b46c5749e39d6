/*
 * Shows one store category's puzzle packs as rows in an EnhancedScroller, with each scroller cell
 * being a container holding packsPerContainerCell packs. loadData picks the recommended or current
 * category, copies its packs and stamps their SortOrder with their position. For recommended lists
 * it then appends the upgrade and store packs, sorts by the persisted criterion and rebuilds the
 * layout. The delegate methods size rows from device-specific padding and spacing, and hand each
 * container the whole list plus its start offset. The sort overlay writes the chosen criterion
 * back to game globals and re-sorts, and orientation changes re-read the layout before reloading.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using PrideDex.LazyLayout;
using Pridedex.Logging;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StoreCategoryController : PanelController, ILazyLayoutControllerEarlyProtocol, IEnhancedScrollerDelegate
{
    /// <summary>
    /// This multiplier turns a pack's computed width (or its height, in landscape) into the row
    /// size the scroller uses.
    /// </summary>
    private const float minAspect = 1.5662651f;

    [Header("Config")] 
    public EnhancedScroller ScrollView;
    public EnhancedScrollerCellView containerCellPrefab;
    public StoreCategoryPuzzlePackCell packItemPrefab;
    public GameObject prefabOrganizer;
    public TextMeshProUGUI SortOptionText;
    public TextMeshProUGUI CategoryName;
    public Button SortButton;
    public Image[] Dimmers;
    public bool IsRecommended;

    [Space(10)]
    [Header("Phone")]
    public int PhoneTopPadding;
    public int PhoneLeftPadding;
    public int PhoneHorizontalSpacing;
    public int PhoneVerticalSpacing;

    [Space(5)]
    [Header("Tablet Portrait")]
    public int TabletPortraitTopPadding;
    public int TabletPortraitLeftPadding;
    public int TabletPortraitHorizontalSpacing;
    public int TabletPortraitVerticalSpacing;

    [Space(5)]
    [Header("Tablet Landscape")]
    public int TabletLandscapeTopPadding;
    public int TabletLandscapeLeftPadding;
    public int TabletLandscapeHorizontalSpacing;
    public int TabletLandscapeVerticalSpacing;
    
    private int topPadding;
    private int leftPadding;
    private int horizontalSpacing;
    private int verticalSpacing;
    /// <summary>
    /// This is the divisor in GetNumberOfCells and GetCellViewSize. SetLayoutVariables sets it to
    /// 1, 3, 4 or 5, so it must run before the scroller asks for cells.
    /// </summary>
    private int packsPerContainerCell;
    private bool isShowingSortOverlay;

    private StoreData.StoreCategory category;

    /// <summary>
    /// A working copy that is sorted in place. loadData rebuilds it by copying, so sorting never
    /// reorders the category's own collection.
    /// </summary>
    private List<PuzzlePack> puzzlePacks = new List<PuzzlePack>();
    private ImageCache imageCache = new ImageCache();

    protected override void Start()
    {
        base.Start();
        imageCache.Init("StoreCategory", 50, 0);
        
        ScrollView.Delegate = this;
        
        // Recycled containers release their images, which come from imageCache, before they are
        // reused.
        ScrollView.cellViewWillRecycle += RecycleCell;
        
        SetLayoutVariables();
        
        loadData();
    }
    
    public void RecycleCell(EnhancedScrollerCellView cellView)
    {
        var packContainer = cellView as StoreCategoryPuzzlePackCellContainer;
        // Every cell comes from containerCellPrefab through GetCellView, so this cast is expected
        // to yield a container.
        packContainer.ReleaseImages();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        LazyLayoutController.Instance.AddEarlyListener(this);
        // Start does the first load; later enables reload only when the base panel reports it is
        // ready.
        if (IsReady)
        {
            loadData();
        }
        // The analytics event names the same category that loadData picks.
        AnalyticsManager.SendEvent(new PurchasePackCategoryOpenEvent(StoreManager.Instance.StoreEntryPoint, IsRecommended ? JigsawDataManager.Instance.RecommendedCategory.Name : StoreManager.Instance.CurrentCategory.Name));
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        LazyLayoutController.Instance.RemoveEarlyListener(this);
        imageCache.Cleanup();
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Pop the "Store"/"Recommended" location off because we were just in the puzzles while loading, not option selection
        StoreManager.StoreEntryPath.PopLocation();
    }

    public override void loadData()
    {
        base.loadData();
        
        // Using the Shuffle algorithm will change the order of Recommended packs... don't attach to the StoreManager.Instance
        if (IsRecommended)
        {
            category = JigsawDataManager.Instance.RecommendedCategory;
        }
        else
        {
            category = StoreManager.Instance.CurrentCategory;
        }

        CategoryName.text = category.Name;

        puzzlePacks.Clear();
        puzzlePacks.AddRange(category.GetPacks());

        // apply default order on puzzles Default SortCriteria is based on this order.
        for (int i = 0; i < puzzlePacks.Count; i++)
        {
            // SortOrder is stamped before the upgrade and store packs are appended, so those two
            // keep whatever SortOrder they already had.
            puzzlePacks[i].SortOrder = i;
        }

        if (IsRecommended)
        {
            if (!StoreManager.IsPremiumUnlocked())
            {
                // The upgrade pack is added only while premium is locked, but the store pack is
                // always added to recommended lists; sorting may then move both.
                puzzlePacks.Add(PuzzlePackManager.Instance.UpgradePack);
            }

            puzzlePacks.Add(PuzzlePackManager.Instance.StorePack);
        }

        DataVar<int> sortCriteriaVar = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PACK_SORT_CRITERIA);
        // This is the persisted choice shared with the sort overlay. sortPacks reloads the
        // scroller, then EarlyOrientationChangedFromRotation reloads it again with fresh layout
        // values.
        sortPacks(sortCriteriaVar.Value);

        EarlyOrientationChangedFromRotation();
    }
    
    public void SetLayoutVariables()
    {
        if (LazyLayoutController.IsTablet())
        {
            if (LazyLayoutController.IsPortrait()) //Tablet Portrait
            {
                packsPerContainerCell = 4;
                leftPadding = TabletPortraitLeftPadding;
                topPadding = TabletPortraitTopPadding;
                horizontalSpacing = TabletPortraitHorizontalSpacing;
                verticalSpacing = TabletPortraitVerticalSpacing;
            }
            else //Tablet Landscape
            {
                packsPerContainerCell = 5;
                leftPadding = TabletLandscapeLeftPadding;
                topPadding = TabletLandscapeTopPadding;
                horizontalSpacing = TabletLandscapeHorizontalSpacing;
                verticalSpacing = TabletLandscapeVerticalSpacing;
            }

        }
        else
        {
            if (LazyLayoutController.IsPortrait()) //Phone Portrait
            {
                packsPerContainerCell = 3;
                leftPadding = PhoneLeftPadding;
                topPadding = PhoneTopPadding;
                horizontalSpacing = PhoneHorizontalSpacing;
                verticalSpacing = PhoneVerticalSpacing;

            }
            else //Phone Landscape
            {
                // Phone landscape sets only the pack count. Padding and spacing keep their
                // previous values, and that topPadding is still written to the scroller below.
                packsPerContainerCell = 1;
                Journal.LogError(this, "Unsupported Orientation (Phone Landscape). Is the device misreporting DPI?");
            }
        }

        ScrollView.padding.top = topPadding;
    }

    #region IEnhancedScrollerDelegate 

    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        int dataSize = puzzlePacks.Count;
        // Rows are rounded up: 10 packs at 3 per row gives ceil(3.33) = 4 rows, with one pack in
        // the last row. No packs gives 0 rows.
        return (int)Mathf.Ceil((float)dataSize / packsPerContainerCell);
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        if (LazyLayoutController.IsPortrait())
        {
            // The row width, minus both side paddings and the gaps between packs, is split per
            // pack. Example: 1080 wide, padding 30, spacing 20 and 4 per row gives (1080 - (60 +
            // 60)) / 4 = 240, which is then multiplied by minAspect.
            float width = (LazyLayoutController.Instance.referenceResolutionX - (leftPadding * 2 + horizontalSpacing * (packsPerContainerCell - 1)))/packsPerContainerCell;
            return minAspect * width;
        }
        else
        {
            // Landscape uses the reference height but the same left padding and horizontal spacing
            // as portrait.
            float height = (LazyLayoutController.Instance.referenceResolutionY - (leftPadding * 2 + horizontalSpacing * (packsPerContainerCell - 1)))/packsPerContainerCell;
            return minAspect * height;
        }
    }

    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        StoreCategoryPuzzlePackCellContainer packContainer = scroller.GetCellView(containerCellPrefab) as StoreCategoryPuzzlePackCellContainer;

        // Putting the cell and data index in the name tells reused containers apart in the
        // hierarchy.
        packContainer.name = "CategoryContainer_" + cellIndex + "_" + dataIndex;


        JigsawAnalytics.LocationNames location = JigsawAnalytics.LocationNames.CategoryDetail;
        // Changes the location of the click that takes you to the gallery
        if (IsRecommended)
        {
            location = JigsawAnalytics.LocationNames.RecommendedPack;
        }
        
        packContainer.InitializePuzzleContainers(packsPerContainerCell,40, new LocationNode(location, 
            category.ShortName, category.ID, -1), false);

        LayoutElement element = packContainer.GetComponent<LayoutElement>();
        if (element != null)
        {
            // minHeight adds verticalSpacing as the gap below the row, while preferredHeight is
            // the bare row size.
            element.minHeight = GetCellViewSize(scroller, dataIndex) + verticalSpacing;
            element.preferredHeight = GetCellViewSize(scroller, dataIndex);
        }

        // The container gets the whole list plus the index of its first pack, so row 2 at 3 per
        // row starts at pack 6.
        packContainer.SetPacks(puzzlePacks, GetCellViewSize(scroller, dataIndex), imageCache, dataIndex * packsPerContainerCell);

        return packContainer;
    }

    #endregion

    #region LazyLayoutController.ILazyLayoutControllerEarlyProtocol

    public void EarlyOrientationChangedFromRotation()
    {
        SetLayoutVariables();
        // Layout values depend on orientation, so cell sizes are re-queried. An open sort overlay
        // is also moved so it stays by the sort button.
        ScrollView.ReloadData(0.0f);
        if (isShowingSortOverlay)
        {
            SortPackController.Instance.OffsetFromRectTransform(SortButton.GetComponent<RectTransform>());
        }
    }

    #endregion
    
    private void AddSortItem(PackSortCriteria criteria)
    {
        // The enum value doubles as the cell id that is passed back to UpdateSorting.
        SortPackController.Instance.AddSortCell(PackSorter.StringForSortOption(criteria), (int) criteria,
            UpdateSorting);
    }

    public void ShowSortOverlay()
    {
        isShowingSortOverlay = true;

        // Options appear in this order, and SetSelectedCell below marks the persisted one.
        AddSortItem(PackSortCriteria.Default);
        AddSortItem(PackSortCriteria.Alphabetic);
        AddSortItem(PackSortCriteria.ZtoA);
        AddSortItem(PackSortCriteria.PriceHighToLow);
        AddSortItem(PackSortCriteria.PriceLowToHigh);
        AddSortItem(PackSortCriteria.PuzzleCountHighToLow);
        AddSortItem(PackSortCriteria.RecentlyReleasedFirst);

        SortPackController.Instance.SetCloseCallback(sortingOverlayClosed);

        DataVar<int> sortCriteriaVar = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PACK_SORT_CRITERIA);
        SortPackController.Instance.SetSelectedCell(sortCriteriaVar.Value);

        SortPackController.Instance.OffsetFromRectTransform(SortButton.GetComponent<RectTransform>());

        toggleDimmers(true);
    }

    private void toggleDimmers(bool state)
    {
        foreach (Image dimmer in Dimmers)
        {
            dimmer.gameObject.SetActive(state);
        }
    }

    public void UpdateSorting(int sortCriteria)
    {
        DataVar<int> sortCriteriaVar = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PACK_SORT_CRITERIA);
        // The choice is stored before sorting, so loadData and the overlay later see the new
        // value.
        sortCriteriaVar.Value = sortCriteria;
        sortPacks(sortCriteria);
    }

    private void sortingOverlayClosed()
    {
        isShowingSortOverlay = false;
        toggleDimmers(false);
    }

    private void sortPacks(int sortCriteriaValue)
    {
        PackSortCriteria sortCriteria = (PackSortCriteria)sortCriteriaValue;
        
        Journal.LogInfo(this, "Sort changed to " + sortCriteria.ToString());
        SortOptionText.text = PackSorter.StringForSortOption(sortCriteria);

        if (sortCriteria == PackSortCriteria.Default)
        {
            // Default means the recommended order for recommended lists but the category-detail
            // order everywhere else. The label text stays the Default one in both cases.
            if (IsRecommended)
            {
                PackSorter.SortList(puzzlePacks, PackSortCriteria.Default);
            }
            else
            {
                PackSorter.SortList(puzzlePacks, PackSortCriteria.CategoryDetailsDefault);
            }
        }
        else
        {
            PackSorter.SortList(puzzlePacks, sortCriteria);
        }

        // Reloading makes GetCellView hand out the re-sorted packs.
        ScrollView.ReloadData(0.0f);
    }
}
