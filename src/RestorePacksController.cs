/*
 * A restore screen listing restorable owned packs as checkable rows in an EnhancedScroller.
 * OnEnable rebuilds one data item per pack, all checked, and links each to this controller. Items
 * report changes through RestoreStateChanged, which keeps toggledOffCount, the number of unchecked
 * rows; that count drives both the Check All label and ToggleCheckAll. RestoreSelectedPacks starts
 * downloads for checked rows, closes the overlay, and refreshes either the see-all list or the
 * main menu.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;

public class PuzzlePackRestoreItemData
{
	public OwnedPuzzlePack RestorePack;

	/// <summary>
	/// Items start checked, which is why the controller's unchecked count starts at 0.
	/// </summary>
	public bool ShouldRestore = true;

	public IPuzzlePackRestoreItemController controller;

	public void SetShouldRestore(bool shouldRestore)
	{
		// The controller is told only on a real change, so setting an already-checked item to
		// checked does not throw the count off.
		if (ShouldRestore == shouldRestore)
		{
			return;
		}
		ShouldRestore = shouldRestore;
		if (controller != null)
		{
			controller.RestoreStateChanged(ShouldRestore);
		}
	}
}
public class RestorePacksController : MonoBehaviour, IPuzzlePackRestoreItemController, IEnhancedScrollerDelegate
{
	public TextMeshProUGUI ToggleAllTMPro;

	public EnhancedScroller EnhancedScrollView;

	public SeeAllController MyPuzzlesController;

	private List<OwnedPuzzlePack> restorablePacks;

	private List<PuzzlePackRestoreItemData> restoreItems;

	private EnhancedScrollerCellView restoreItemPrefab;

	private int toggledOffCount;

	private void OnEnable()
	{
		restorablePacks = UnitySingleton<PuzzlePackManager>.Instance.GetAllRestorablePuzzlePacks();
		if (restoreItems == null)
		{
			restoreItems = new List<PuzzlePackRestoreItemData>();
		}
		else
		{
			restoreItems.Clear();
		}
		for (int i = 0; i < restorablePacks.Count; i++)
		{
			PuzzlePackRestoreItemData puzzlePackRestoreItemData = new PuzzlePackRestoreItemData();
			puzzlePackRestoreItemData.RestorePack = restorablePacks[i];
			puzzlePackRestoreItemData.controller = this;
			restoreItems.Add(puzzlePackRestoreItemData);
		}
		toggledOffCount = 0;
		restoreItemPrefab = Resources.Load<EnhancedScrollerCellView>("PuzzlePackRestoreItem");
		EnhancedScrollView.Delegate = this;
		GameObject panelInHistory = Jigsaw.UI.JigsawMenuManager.Instance.GetPanelInHistory("Panel_SEE_ALL");
		if (panelInHistory != null)
		{
			MyPuzzlesController = panelInHistory.GetComponent<SeeAllController>();
		}
	}

	public void ToggleCheckAll()
	{
		// Any unchecked row makes this check all; otherwise all are unchecked. For example, with 5
		// rows and 2 unchecked, the 2 flip and the count returns to 0.
		bool checkAll = toggledOffCount > 0;
		for (int i = 0; i < restoreItems.Count; i++)
		{
			restoreItems[i].SetShouldRestore(checkAll);
		}
	}

	public void RestoreSelectedPacks()
	{
		for (int i = 0; i < restoreItems.Count; i++)
		{
			if (restoreItems[i].ShouldRestore)
			{
				OwnedPuzzlePack restorePack = restoreItems[i].RestorePack;
				restorePack.DownloadPack(string.Empty, false);
			}
		}
		// Owned pack data is refreshed only when there was at least one row.
		if (restoreItems.Count > 0)
		{
			UnitySingleton<PuzzlePackManager>.Instance.UpdateOwnedPackData();
		}
		Jigsaw.UI.JigsawMenuManager.Instance.PopOverlay();
		// Outside the see-all panel the main menu is flagged to resync and panels are hidden;
		// inside it, the see-all list reloads directly.
		if (Jigsaw.UI.JigsawMenuManager.Instance.CurrentMenu != "Panel_SEE_ALL")
		{
			MainMenu.DataNeedSync = true;
			Jigsaw.UI.JigsawMenuManager.Instance.HideAllPanels(1);
		}
		else if (MyPuzzlesController != null)
		{
			MyPuzzlesController.loadData();
		}
	}

	private void Update()
	{
		ToggleAllTMPro.text = ((toggledOffCount > 0) ? "Check All" : "Uncheck All");
	}

	public void RestoreStateChanged(bool shouldRestore)
	{
		if (shouldRestore)
		{
			toggledOffCount--;
		}
		else
		{
			toggledOffCount++;
		}
	}

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return (restoreItems == null) ? 0 : restoreItems.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		// Row height is a tenth of the scroller's width; for example, 800 wide gives 80.
		return scroller.gameObject.GetComponent<RectTransform>().rect.width / 10f;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		EnhancedScrollerCellView cellView = scroller.GetCellView(restoreItemPrefab);
		PuzzlePackRestoreItem restoreItem = cellView.GetComponent<PuzzlePackRestoreItem>();
		if (restoreItem != null)
		{
			restoreItem.SetPuzzlePack(restoreItems[dataIndex]);
		}
		else
		{
			UnityEngine.Debug.Log("Could not find Puzzle Pack Restore Item on cell view");
		}
		return cellView;
	}
}
