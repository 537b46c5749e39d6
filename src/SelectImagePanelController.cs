/*
 * Drives a scrolling grid of puzzle thumbnails for the pack held in CurrentPuzzleData, acting as
 * the delegate of its EnhancedScroller. Start, and every later enable once the panel is ready,
 * runs loadData. That copies the pack, fills the header and store links, and sends a viewed event.
 * It then recomputes the per-device layout and reloads the scroller. The scroller asks for rows
 * that hold every puzzle plus one store slot, then one final featured row. Each slot loads its
 * puzzle through the pack asynchronously, and a failed load raises a flag that Update turns into a
 * single network alert whose OK goes back.
 */
using System;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using Jigsaw.UI;
using static JigsawAnalytics;
using PrideDex.LazyLayout;
using Pridedex.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Main & Premium Selection
public class SelectImagePanelController : PanelController, ILazyLayoutControllerEarlyProtocol, IEnhancedScrollerDelegate {
	public EnhancedScroller ScrollView;
	public TextMeshProUGUI HeaderPackName;

	public PuzzleCellContainer puzzleCellContainer;
	public FeaturedPuzzlePackCellContainer featuredCellContainer;
	public Button StoreButton;

	#region Layout Variables

	/// <summary>
	/// Copied from CurrentPuzzleData.CurrentPuzzlePack in setupData and read by the row count and
	/// every slot fill.
	/// </summary>
	protected PuzzlePack currentPuzzlePack;

	protected bool loaded = false;
	protected float puzzleContainerWidth = 0f;
	protected float puzzleContainerHeight = 0f;

	/// <summary>
	/// Raised from the puzzle-list callback in setUpPackCell; alertShown is never cleared here, so
	/// the popup appears at most once per controller.
	/// </summary>
	protected bool showAlert = false;
	protected bool alertShown = false;

	[Header("Phone")]
	public int PhoneTopPadding;
	public int PhoneLeftPadding;

	public int PhoneHorizontalSpacing;
	public int PhoneVerticalSpacing;

	[Header("Tablet Portrait")]
	public int TabletPortraitTopPadding;
	public int TabletPortraitLeftPadding;

	public int TabletPortraitHorizontalSpacing;
	public int TabletPortraitVerticalSpacing;

	[Header("Tablet Landscape")]
	public int TabletLandscapeTopPadding;
	public int TabletLandscapeLeftPadding;

	public int TabletLandscapeHorizontalSpacing;
	public int TabletLandscapeVerticalSpacing;

	/// <summary>
	/// Working copies chosen by SetLayoutVariables from the inspector sets above for the current
	/// device class and orientation.
	/// </summary>
	private int topPadding;
	private int leftPadding;

	private int horizontalSpacing;
	private int verticalSpacing;

#endregion


	/// <summary>
	/// The featured row last handed to the scroller, kept so an orientation change can reload its
	/// inner scroller too.
	/// </summary>
	private FeaturedPuzzlePackCellContainer featureCell;

	/// <summary>
	/// Puzzles per row; starts at 2 and is overwritten by SetLayoutVariables with 1, 2 or 3.
	/// </summary>
	protected int puzzlesPerContainerCell = 2;

	/// <summary>
	/// Shared by the puzzle cells and the featured row, and emptied in OnDisable.
	/// </summary>
	protected ImageCache imageCache = new ImageCache();

	public LocationNode StoreLocation = new LocationNode();

	public virtual void OnPackDescReady(string desc) {
	}


	protected override void Start() {
		base.Start();
		ScrollView.Delegate = this;
		RectTransform scrollViewRect = ScrollView.GetComponent<RectTransform>();
		// Runs before SetLayoutVariables, so it divides by the initial 2: a view 1080 wide gives
		// 540.
		puzzleContainerHeight = (scrollViewRect.rect.width / puzzlesPerContainerCell);

		SetLayoutVariables();
		loadData();
	}

	protected override void OnEnable() {
		base.OnEnable();
		// Paired with RemoveEarlyListener in OnDisable, so orientation notices reach the panel
		// only while it is enabled.
		LazyLayoutController.Instance.AddEarlyListener(this);
		// Unity calls OnEnable before Start, so Start does the first load; this branch reloads on
		// later enables once the base panel reports ready.
		if (IsReady) {
			loadData();
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		LazyLayoutController.Instance.RemoveEarlyListener(this);
		imageCache.Cleanup();
	}

	protected virtual void setupData() {

		// Get the Current Selected Pack
		if (CurrentPuzzleData.CurrentPuzzlePack == null) {
			Journal.LogError(this, "Please set CurrentPuzzleData.CurrentPuzzlePack before calling SelectImagePanelController");
		} else {
			currentPuzzlePack = CurrentPuzzleData.CurrentPuzzlePack;
		}

		if (StoreButton != null) {
			NavigationHelper nav = StoreButton.GetComponent<NavigationHelper>();
			// Points the store button's navigation at this pack.
			nav.StoreLocation.ID = currentPuzzlePack.ID;
			nav.StoreLocation.Name = currentPuzzlePack.DisplayName;
			nav.StoreLocation.Index = -1; // No consumable would display here, and no right side of store entries exist.
		}

		// StoreLocation is handed to every puzzle slot and to the featured row, so their store
		// navigation is tagged with this location.
		StoreLocation.location = LocationNames.PackDetailRecommendedPack;

		HeaderPackName.text = currentPuzzlePack.DisplayName;

		// Track the PuzzlePack being selected
		AnalyticsManager.SendEvent(new PuzzleSelectViewedEvent(currentPuzzlePack.ID, currentPuzzlePack.Name));
	}

	/// <summary>
	/// setupData must run before the layout reload, because the row count and slot fill read
	/// currentPuzzlePack.
	/// </summary>
	public override void loadData() {
		base.loadData();

		setupData();

		loaded = true;
		EarlyOrientationChangedFromRotation();
	}


	/// <summary>
	/// Tablet portrait and phone portrait use 2 per row and tablet landscape uses 3, each with its
	/// own padding and spacing; phone landscape falls to 1 per row.
	/// </summary>
	public void SetLayoutVariables() {
		if (LazyLayoutController.IsTablet()) {
			if (LazyLayoutController.IsPortrait()) {
				puzzlesPerContainerCell = 2;
			
				leftPadding = TabletPortraitLeftPadding;
				topPadding = TabletPortraitTopPadding;

				horizontalSpacing = TabletPortraitHorizontalSpacing;
				verticalSpacing = TabletPortraitVerticalSpacing;
				
			} else {
				puzzlesPerContainerCell = 3;
				
				leftPadding = TabletLandscapeLeftPadding;
				topPadding = TabletLandscapeTopPadding;
				
				horizontalSpacing = TabletLandscapeHorizontalSpacing;
				verticalSpacing = TabletLandscapeVerticalSpacing;
			}
		} else if (LazyLayoutController.IsPortrait()) {
			puzzlesPerContainerCell = 2;
			
			leftPadding = PhoneLeftPadding;
			topPadding = PhoneTopPadding;
			
			horizontalSpacing = PhoneHorizontalSpacing;
			verticalSpacing = PhoneVerticalSpacing;
		} else {
			//assert, device is horrible.
			puzzlesPerContainerCell = 1;
			// In this branch padding and spacing keep whatever values the previous call left.
			Journal.LogError(this, "Unsupported Orientation (Phone Landscape). Is the device misreporting DPI?");
		}
	}

	/// <summary>
	/// Layout values are recomputed before the reloads so the scroller asks for row counts and
	/// sizes under the new orientation.
	/// </summary>
	public void EarlyOrientationChangedFromRotation() {
		SetLayoutVariables();
		
		ScrollView.ReloadData();

		if (featureCell != null) {
			featureCell.scroller.ReloadData();
		}
	}
	
	#region EnhancedScrollerDelegate
	public virtual int GetNumberOfCells(EnhancedScroller scroller) {
		// Puzzles plus the store slot, divided into rows and rounded up, plus the featured row.
		// With 7 puzzles and 2 per row: ceil(8 / 2) = 4 puzzle rows, plus 1, gives 5.
		return Mathf.CeilToInt((currentPuzzlePack.Count + 1.0f) / puzzlesPerContainerCell) + 1;
	}

	protected float GetRegularCellViewSize() {
		//LazyLayoutController.Instance.referenceResolutionX will be the size of the scroll view
		if (LazyLayoutController.IsPortrait()) {
			// Available width minus both side paddings and the gaps between cells, split evenly;
			// the result also serves as row height. With width 1080, padding 40, spacing 20 and 2
			// per row: (1080 - 100) / 2 = 490. Landscape uses referenceResolutionY as the width.
			return ((LazyLayoutController.Instance.referenceResolutionX) - (leftPadding * 2 + horizontalSpacing * (puzzlesPerContainerCell - 1))) / puzzlesPerContainerCell;
		}
		return ((LazyLayoutController.Instance.referenceResolutionY) - (leftPadding * 2 + horizontalSpacing * (puzzlesPerContainerCell - 1))) / puzzlesPerContainerCell;
	}

	public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex) {
		//last cell is always the featured
		if (dataIndex == GetNumberOfCells(scroller) - 1) {
			return FeaturedPuzzlePackCellContainer.GetPackCellHeight();
		}

		return GetRegularCellViewSize();
	}

	public void OwnedPuzzleCellSelected(CellBase cellBase) {
		PuzzleCell cell = cellBase as PuzzleCell;
		if (cell.currentPuzzle == null) {
			return;
		}
		
		CurrentPuzzleData.CurrentSelectedPuzzle = cell.currentPuzzle;

		AnalyticsManager.SendEvent(new PuzzleSelectClickedEvent(cell.currentPuzzle.PuzzlePackId, cell.currentPuzzle.Name));
		
		cell.NavHelper.StoreLocation.location = LocationNames.None;
		cell.NavHelper.Destination = NavigationHelper.NavigationDestination.NewGame;
		cell.NavHelper.NavigateToDestination();
	}

	public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex) {
		// Every row index below the last is a puzzle row; the last index falls through to the
		// featured row.
		if (cellIndex < GetNumberOfCells(scroller) - 1) {
		
			PuzzleCellContainer cellView = (PuzzleCellContainer) scroller.GetCellView(puzzleCellContainer);

			//Change padding to match horizontal padding and spacing
			var layoutGroup = cellView.GetComponent<HorizontalLayoutGroup>();
			if (layoutGroup != null) {
				layoutGroup.padding.left = leftPadding;
				layoutGroup.padding.right = leftPadding;

				layoutGroup.spacing = horizontalSpacing;
			}

			//Change sizes to match vertical padding and spacing
			var layoutElement = cellView.GetComponent<LayoutElement>();
			if (layoutElement != null) {
				// minHeight adds the vertical spacing on top of the preferred size, so each row
				// reserves that gap below its cells.
				layoutElement.minHeight = GetCellViewSize(scroller, dataIndex) + verticalSpacing;
				layoutElement.preferredHeight = GetCellViewSize(scroller, dataIndex);
			}
			
			cellView.InitializePuzzleContainers(puzzlesPerContainerCell, GetCellViewSize(scroller, dataIndex), StoreLocation, OwnedPuzzleCellSelected);

			// Set Cell Data, in order, for each container, left to right

			// Get Global Puzzle Index
			for (var i = 0; i < puzzlesPerContainerCell; i++) {
				// Row times cells per row plus column. Row 3, column 1 with 2 per row gives 7; for
				// a 7-puzzle pack that equals Count and becomes the store button. Indices past
				// Count reach setUpPackCell and are disabled.
				var puzzleIndex = cellIndex * (puzzlesPerContainerCell) + i;

				if (puzzleIndex == currentPuzzlePack.Count) {
					cellView.SetStoreButton(i,
						new LocationNode(LocationNames.PackDetailStore,
							currentPuzzlePack.DisplayName,
							currentPuzzlePack.ID,
							-1));
				} else {
					// Get puzzle data
					setUpPackCell(cellView, puzzleIndex, i);
				}
			}

			return cellView;
		}
		
		// Cast and remembered so EarlyOrientationChangedFromRotation can reload its scroller.
		featureCell = (FeaturedPuzzlePackCellContainer) scroller.GetCellView(featuredCellContainer);
		featureCell.InitializePuzzleContainers(imageCache, StoreLocation);
		return featureCell;
	}

	protected void setUpPackCell(PuzzleCellContainer cell, int puzzleIndex, int containerIdx) {

		// A missing pack, or an index past the last puzzle, such as the trailing empty slots of
		// the final row, disables the slot.
		if (currentPuzzlePack != null && puzzleIndex < currentPuzzlePack.Count) {
			// The slot is filled inside the callback once the pack's puzzle list has been checked.
			// If the list is not loaded, the slot is disabled and showAlert is raised for Update.
			currentPuzzlePack.CheckAndGetPuzzles((pack) => {
				if(pack.PuzzleListLoaded()) {
					cell.SetPuzzlePackData(containerIdx, puzzleIndex, pack.Puzzles[puzzleIndex], pack, imageCache, PuzzleDataManager.Instance.CompletedHistory);
				 OnPackDescReady(pack.Desc);
					cell.LoadData(containerIdx);
					} else {
						showAlert = true;
						Journal.LogWarning(this, "Missing puzzle info in puzzle pack");
						cell.disableContainer(containerIdx);
					}
			});
		} else {
			cell.disableContainer(containerIdx);
		}
	}
	#endregion
	
	
	
	protected override void Update() {
		base.Update();

		// Polled each frame because showAlert is set from the load callback rather than from UI
		// code.
		if (showAlert == true && alertShown == false) {
			alertShown = true;
			JigsawMenuManager.Instance.ShowAlertPopup("Network Unavailable", NoPuzzleDataOK, "Please connect to the internet to open this puzzle pack.", "Ok");
		}
	}

	public void NoPuzzleDataOK() {
		// Acknowledging the alert leaves the panel the same way the back button does.
		OnBackButtonPressed();
	}
	
	protected virtual void OnPuzzleInfoReady(PuzzlePack pack) {
	}
}
