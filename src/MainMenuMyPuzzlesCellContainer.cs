/*
 * Lists the packs from GetOwnedPuzzlePacks(false), sorted with MyPuzzlesDefault. It uses the base
 * cell count, so there is one cell per pack and no extra tiles.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System;
using Pridedex.Logging;
using IXTADOR.Core.Data;

public class MainMenuMyPuzzlesCellContainer : PackCellScrollContainer
{
    public override void Initialize()
    {
        // The list is replaced on each call rather than added to.
        PuzzlePackList = PuzzlePackManager.Instance.GetOwnedPuzzlePacks(false);
        PackSorter.SortList( PuzzlePackList, PackSortCriteria.MyPuzzlesDefault );
    }

    public override void OpenSeeAllView()
    {
        SeeAllController.CurrentSeeAllType = SeeAllController.PackageType.MY_PUZZLES;
    }

    public override EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        PuzzlePackCell cellView = scroller.GetCellView(CellPrefab) as PuzzlePackCell;

        if (dataIndex < PuzzlePackList.Count)
        {
            cellView.InitDataWithCache(PuzzlePackList[dataIndex], imageCache);
        }
        else
        {
            // An index past the list hides the recycled view instead of leaving old content in it.
            cellView.gameObject.SetActive(false);
            Debug.LogWarning("Dataindex out of range = " + dataIndex + " max = " + (PuzzlePackList.Count));
        }

        return cellView;
    }
}
