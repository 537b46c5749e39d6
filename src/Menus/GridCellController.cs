using EnhancedUI.EnhancedScroller;
using IXTADOR.Core.Data;
using PrideDex.LazyLayout;
using TMPro;
using UnityEngine;

/// <summary>
/// Base of the grid screens (See-All, played puzzles): a vertical scroller of rows of
/// cellsPerContainerCell cells, a saved sort choice with its sort popup, and a delete mode.
/// Subclasses set sortCriteriaDataVar before base.OnEnable and fill the rows.
/// </summary>
public class GridCellController : PanelController, IEnhancedScrollerDelegate, ILazyLayoutControllerEarlyProtocol
{
	// Cards are 0.7538 as wide as they are high.
	protected const float CardAspectRatio = 0.7538462f;

	public EnhancedScroller ScrollView;

	public EnhancedScrollerCellView cellContainerPrefab;

	public TextMeshProUGUI sortText;

	public TextMeshProUGUI titleText;

	protected ImageCache imageCache = new ImageCache();

	protected DataVar<int> sortCriteriaDataVar;

	protected int cellsPerContainerCell = 3;

	protected float cellWidth;

	protected float cellPadding = 20f;

	protected float cellSpacing = 10f;

	protected internal bool isInDeleteMode;

	protected override void Start()
	{
		base.Start();
		ScrollView.Delegate = this;
		ScrollView.cellViewWillRecycle += RecycleCell;
		IsReady = true;
		loadData();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		LazyLayoutController.Instance.AddEarlyListener(this);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		LazyLayoutController.Instance.RemoveEarlyListener(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		ScrollView.cellViewWillRecycle -= RecycleCell;
		imageCache.Cleanup();
	}

	protected virtual void RecycleCell(EnhancedScrollerCellView cellView)
	{
	}

	/// <summary>
	/// Keeps the choice made in the sort popup.
	/// </summary>
	protected virtual void UpdateSorting(int sortCriteria)
	{
		sortCriteriaDataVar.Value = sortCriteria;
	}

	public virtual void OnSetDeleteMode(bool ison)
	{
		isInDeleteMode = ison;
		float position = ScrollView.ScrollPosition;
		ScrollView.ReloadData();
		ScrollView.ScrollPosition = position;
	}

	/// <summary>
	/// Runs once the subclass has added its rows to the open sort popup: marks the current choice
	/// and puts the popup under the sort label.
	/// </summary>
	public virtual void ShowSortOverlay()
	{
		SortPackController.Instance.SetSelectedCell(sortCriteriaDataVar.Value);
		SortPackController.Instance.OffsetFromRectTransform(sortText.rectTransform);
	}

	/// <summary>
	/// Cards per row for the device (phone 3, tablet portrait 4, tablet landscape 5) and their width
	/// from the reference resolution, then the grid is rebuilt.
	/// </summary>
	public void EarlyOrientationChangedFromRotation()
	{
		float width = LazyLayoutController.Instance.referenceResolutionX;
		if (LazyLayoutController.IsTablet())
		{
			cellsPerContainerCell = LazyLayoutController.IsPortrait() ? 4 : 5;
			if (!LazyLayoutController.IsPortrait())
			{
				width = LazyLayoutController.Instance.referenceResolutionY;
			}
		}
		else
		{
			cellsPerContainerCell = 3;
		}
		cellWidth = (width - (cellPadding * 2 + cellSpacing * (cellsPerContainerCell - 1))) / cellsPerContainerCell;
		ScrollView.ReloadData();
	}

	public virtual int GetNumberOfCells(EnhancedScroller scroller)
	{
		return 0;
	}

	public virtual float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return cellWidth / CardAspectRatio + cellSpacing;
	}

	public virtual EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		return null;
	}
}
