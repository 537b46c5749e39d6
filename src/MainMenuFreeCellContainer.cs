/*
 * Shows the packs returned by GetOwnedPuzzlePacks(true), sorted with FreePuzzlesDefault, in a
 * horizontal scroller with one Store tile after them. Initialize must fill the list before the
 * scroller asks for cells. GetNumberOfCells adds one slot for that tile, and GetCellView sends the
 * last index to it.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System;
using Pridedex.Logging;
using IXTADOR.Core.Data;


public class MainMenuFreeCellContainer : PackCellScrollContainer
{
    public override void Initialize()
    {
        // A new list replaces the old one on each call, so rebuilding the row picks up the current
        // ownership.
        PuzzlePackList = PuzzlePackManager.Instance.GetOwnedPuzzlePacks(true);
        PackSorter.SortList( PuzzlePackList, PackSortCriteria.FreePuzzlesDefault );
    }

    public override void OpenSeeAllView()
    {
        SeeAllController.CurrentSeeAllType = SeeAllController.PackageType.FREE_PUZZLES;
    }

    public override int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
    {
        // The extra slot is the Store tile: with 4 packs there are 5 cells, where indices 0 to 3
        // are packs and index 4 is the Store.
        return PuzzlePackList.Count + 1;
    }

   public override EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        PuzzlePackCell cellView = scroller.GetCellView(CellPrefab) as PuzzlePackCell;
        // Views are recycled, so each branch sets its own location and active state instead of
        // keeping what the view had before.
        cellView.ResetStoreEntryPath = true;

        if (dataIndex == PuzzlePackList.Count)
        {
            cellView.StoreLocation = new LocationNode(JigsawAnalytics.LocationNames.MainMenuFreeStore, string.Empty, -1, -1);
            cellView.InitGeneric(PuzzlesCellType.Store);
            cellView.gameObject.SetActive(true);
        }
        else if (dataIndex < PuzzlePackList.Count)
        {
            cellView.StoreLocation = new LocationNode(JigsawAnalytics.LocationNames.None, string.Empty, -1, -1);
            cellView.gameObject.SetActive(true);
            if (dataIndex < PuzzlePackList.Count)
            {
                cellView.InitDataWithCache(PuzzlePackList[dataIndex], imageCache);
            }
        }
        else
        {
            // An index past the Store slot hides the recycled view so no stale pack shows.
            cellView.gameObject.SetActive(false);
            Debug.LogWarning("Dataindex out of range = " + dataIndex + " max = " + (PuzzlePackList.Count));
        }

        return cellView;
    }
}
