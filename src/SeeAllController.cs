/*
 * Shows the player's puzzle packs as rows of a grid scroller, in one of two listings chosen by the
 * static CurrentSeeAllType. OnEnable reads the stored sort criteria, syncs owned packs, sets the
 * title and restore button, and calls loadData when ready. loadData takes the packs from
 * PuzzlePackManager, copies each one's OwnedPack into puzzlePacks, sorts that list and reloads the
 * scroller. A choice in the sort overlay goes through UpdateSorting to the same sort. Restore
 * registers this object as an inventory listener before asking the store, and unregisters when the
 * result arrives or the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using Jigsaw.UI;
using IXTADOR.Core.Data;

public class SeeAllController : GridCellController, IQueryInventoryListener
{
	public enum PackageType
	{
		MY_PUZZLES,
		FREE_PUZZLES,
	}
	
	/// <summary>
	/// Static, so it is shared by every instance and must be set before the panel is enabled, since
	/// OnEnable, loadData, sorting and cell building all read it.
	/// </summary>
	public static PackageType CurrentSeeAllType = PackageType.MY_PUZZLES;

    public Button RestoreButton;
	
	/// <summary>
	/// The list the scroller shows; it is rebuilt by DuplicatePackList, so sorting it or removing a
	/// deleted pack leaves originalPuzzlePacks as it was.
	/// </summary>
	private List<OwnedPuzzlePack> puzzlePacks = new List<OwnedPuzzlePack>();
	private List<PuzzlePack> originalPuzzlePacks = new List<PuzzlePack>();

	protected override void RecycleCell (EnhancedScrollerCellView cellView)
	{
		// The cast assumes every recycled view is a SeeAllPuzzlePackCellContainer, the type
		// GetCellView hands out.
		SeeAllPuzzlePackCellContainer cellContainer = cellView as SeeAllPuzzlePackCellContainer;
		cellContainer.ReleaseImages();
	}

	protected override void OnDestroy ()
	{
		base.OnDestroy();
		StoreManager.Instance.RemoveQueryInventoryListener ( this );
	}

	protected override void OnEnable()
	{
		// Set before base.OnEnable runs; loadData later sorts by its Value.
		sortCriteriaDataVar = DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PACK_SORT_CRITERIA_MYPACKS);
		base.OnEnable();
		PuzzlePackManager.Instance.SyncOwnedPacksWithFiles();
		CurrentPuzzleData.Clear();
		
		if (CurrentSeeAllType == PackageType.FREE_PUZZLES)
		{
			titleText.text = "Free Puzzles";
            RestoreButton.gameObject.SetActive(false);
        }
		else
		{
			titleText.text = "My Puzzles";
            RestoreButton.gameObject.SetActive(true);
        }
		
		Resources.UnloadUnusedAssets();
		
		// When not ready, no data is loaded here.
		if (IsReady)
		{
			loadData();
		}
	}
	
	protected override void UpdateSorting(int sortCriteria)
	{
		base.UpdateSorting(sortCriteria);
		sortOwnedPacks(sortCriteria);
	}
	
	public override void loadData()
	{
		AnalyticsManager.SendEvent(new MyPuzzleViewedEvent());
		base.loadData();


        // The argument is true only for the free listing.
        originalPuzzlePacks = PuzzlePackManager.Instance.GetOwnedPuzzlePacks(CurrentSeeAllType == PackageType.FREE_PUZZLES);

		DuplicatePackList();

		
		// sortOwnedPacks also reloads the scroller, so the layout update and the jump to the top
		// act on the freshly sorted rows.
		sortOwnedPacks(sortCriteriaDataVar.Value);
		EarlyOrientationChangedFromRotation();
		ScrollView.ScrollPosition = 0;
	}

	private void DuplicatePackList()
	{
		puzzlePacks.Clear();
		foreach(PuzzlePack pack in originalPuzzlePacks)
		{
			puzzlePacks.Add(pack.OwnedPack);
		}
	}

	
	/// <summary>
	/// Passed to each cell as its delete callback. It drops the pack from the displayed list only,
	/// and saves the scroll position around ReloadData so the view stays where it was.
	/// </summary>
	public void PackDeleted(PuzzlePackCell deletedPack)
	{
		puzzlePacks.Remove(deletedPack.GetOwnedPack());
		float position = ScrollView.ScrollPosition;
		ScrollView.ReloadData();
		ScrollView.ScrollPosition = position;
	}

	/// <summary>
	/// Besides sorting, it sets the sort label and reloads the scroller. Default is replaced by the
	/// listing's own default: Default in the free listing sorts by FreePuzzlesDefault, any other
	/// option is used as given.
	/// </summary>
	private void sortOwnedPacks(int insortCriteria)
	{
		PackSortCriteria sortCriteria = (PackSortCriteria) insortCriteria;
		sortText.text = PackSorter.StringForSortOption(sortCriteria);

		if (sortCriteria == PackSortCriteria.Default)
		{
			if (CurrentSeeAllType == PackageType.FREE_PUZZLES)
			{
				PackSorter.SortList(puzzlePacks, PackSortCriteria.FreePuzzlesDefault);
			}
			else
			{
				PackSorter.SortList(puzzlePacks, PackSortCriteria.MyPuzzlesDefault);
			}
		}
		else
		{
			PackSorter.SortList(puzzlePacks, sortCriteria);
		}
		
		ScrollView.ReloadData();
	}

	public void OnRestore()
	{
		StoreManager manager = StoreManager.Instance;
		// Registered before the restore request so QueryInventoryFinished reaches this object.
		manager.AddQueryInventoryListener ( this );


		manager.RestorePurchases(true);
	}

	/// <summary>
	/// On success it navigates to the restore purchases destination, adding a NavigationHelper when
	/// none is attached; otherwise it shows an alert. The listener is removed in both cases, so
	/// another restore has to go through OnRestore again.
	/// </summary>
	public void QueryInventoryFinished ( QueryInventoryResult result)
	{

		if (result == QueryInventoryResult.Succeeded)
		{
			NavigationHelper helper = this.GetComponent<NavigationHelper>();
			if(helper == null)
			{
				helper = gameObject.AddComponent<NavigationHelper>();
			}
			helper.Destination = NavigationHelper.NavigationDestination.RestorePurchases;
			helper.NavigateToDestination();
		}
		else
		{
			JigsawMenuManager.Instance.ShowAlertPopup("Restore Failed", null, "Please ensure you are logged in to a valid Google Play account to restore items.", "Ok");
		}

		StoreManager.Instance.RemoveQueryInventoryListener ( this );
	}

	#region EnhancedScrollerDelegate
	
	public override int GetNumberOfCells (EnhancedScroller scroller)
	{
		// The free listing reserves one extra slot. With 7 packs and 3 per row: free gives (7 + 1)
		// / 3 = 2.67, rounded up to 3 rows; my puzzles gives 7 / 3, also 3 rows; with 6 packs it
		// is 3 rows against 2.
		int storeCellCount = 0;
		if (CurrentSeeAllType == PackageType.FREE_PUZZLES)
		{
			storeCellCount = 1;
		}

		return (int)Mathf.Ceil((float)(puzzlePacks.Count + storeCellCount) / cellsPerContainerCell);
	}

	public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		SeeAllPuzzlePackCellContainer cellView =
			scroller.GetCellView(cellContainerPrefab) as SeeAllPuzzlePackCellContainer;

		HorizontalLayoutGroup layoutGroup = cellView.GetComponent<HorizontalLayoutGroup>();
		layoutGroup.padding.left = (int)cellPadding;
		layoutGroup.padding.right = (int)cellPadding;
		layoutGroup.spacing = cellSpacing;
		
		// Starts as the free puzzles location and is switched for the my puzzles listing.
		LocationNode pathNode = new LocationNode(JigsawAnalytics.LocationNames.FreePuzzles, string.Empty, -1, -1);
		if(CurrentSeeAllType == PackageType.MY_PUZZLES)
		{
			pathNode.location = JigsawAnalytics.LocationNames.MyPuzzles;
		}

		cellView.InitializePuzzleContainers(cellsPerContainerCell, cellWidth, PackDeleted, pathNode, true);
		
		// The row's first pack is dataIndex times the row size: row 2 with 3 per row starts at
		// pack 6.
		cellView.SetPacks(puzzlePacks, dataIndex * cellsPerContainerCell, imageCache, isInDeleteMode, CurrentSeeAllType == PackageType.FREE_PUZZLES);

		return cellView;
	}

    public override void OnSetDeleteMode(bool ison)
    {
        base.OnSetDeleteMode(ison);
        // The restore button is hidden while delete mode is on, and the analytics event is sent on
        // each toggle, on or off.
        RestoreButton.gameObject.SetActive(!ison);
        AnalyticsManager.SendEvent(new ManagePuzzlesClickedEvent());
    }


    #endregion //EnhancedScrollerDelegate
    #region SortMenu
    private void AddSortItem(PackSortCriteria criteria)
	{
		SortPackController.Instance.AddSortCell(PackSorter.StringForSortOption(criteria), (int)criteria,UpdateSorting);
	}
	
	/// <summary>
	/// Seven options are added before the base shows the overlay; picking one calls UpdateSorting
	/// with its int value.
	/// </summary>
	public override void ShowSortOverlay()
	{
	
		AddSortItem(PackSortCriteria.Default);
		AddSortItem(PackSortCriteria.Alphabetic);
		AddSortItem(PackSortCriteria.ZtoA);
		AddSortItem(PackSortCriteria.MostRecentDownload);
		AddSortItem(PackSortCriteria.LeastRecentDownload);
		AddSortItem(PackSortCriteria.MostRecentPlayed);
		AddSortItem(PackSortCriteria.LeastRecentlyPlayed);

		base.ShowSortOverlay();
	}
	#endregion //Sortmenu
}
