/*
 * Shows up to 30 packs from RecommendedCategory with generic tiles around them. If premium is not
 * unlocked, a CreateYourOwn tile comes first and an Upgrade tile second to last. A Store tile is
 * always last. GetCellView turns the scroller index into a pack index, subtracting one when the
 * leading tile is present. Premium status is read again on every call, so the count and the index
 * mapping follow it as it is at that moment.
 */
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using EnhancedUI;
using System;
using System.Collections.Generic;
using Pridedex.Logging;
using IXTADOR.Core.Data;

public class MainMenuRecommendedContainer : PackCellScrollContainer
{
    PuzzlePack TourPack = null;
    PuzzlePack TournamentPack = null;

    int numCells = 0;

    public override void Initialize()
    {
        List<PuzzlePack> packs = JigsawDataManager.Instance.RecommendedCategory.GetPacks();

        // The row holds at most 30 packs. With only 12 available, numCells becomes 12 and a
        // warning is logged.
        numCells = 30;
        if (packs.Count < numCells)
        {
            numCells = packs.Count;
            Journal.LogWarning(this, "not enought packs for recommending " + packs.Count);
        }

        // Clearing first lets Initialize run again without adding the packs twice.
        PuzzlePackList.Clear();

        for (int i = 0; i < numCells; i++)
        {
            PuzzlePackList.Add(packs[i]);
        }
    }

    public override void OpenSeeAllView()
    {
        StoreManager.Instance.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.SeeAll_Recommended_Button;
    }

    public override int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
    {
        // When premium is unlocked, only the Store tile is added: 30 packs give 31 cells, and
        // index 30 is the Store.
        if( StoreManager.IsPremiumUnlocked() )
            return numCells+1;

        //// CreateYourOwn + Upgrade + StoreCareItem
        return numCells + 3;
    }

    public override EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        PuzzlePackCell cellView = scroller.GetCellView(CellPrefab) as PuzzlePackCell;
        cellView.ResetStoreEntryPath = true;

        bool isstandardPack = true;
        int newIndex = dataIndex;

        if (!StoreManager.IsPremiumUnlocked())
        {
            // Subtracting one accounts for the leading tile. On index 0 this gives -1, but that
            // cell is marked as non-pack and never reads the list.
            --newIndex;
            if (dataIndex == 0)
            {
                cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedCustom, string.Empty, -1, -1);
                cellView.InitGeneric(PuzzlesCellType.CreateYourOwn);
                cellView.gameObject.SetActive(true);
                isstandardPack = false;
            }
            else if (dataIndex == GetNumberOfCells(scroller) - 2)
            {
                cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedUpgrade, string.Empty, -1, -1);
                cellView.InitGeneric(PuzzlesCellType.Upgrade);
                cellView.gameObject.SetActive(true);
                isstandardPack = false;
            }
        }

        // This check runs in both premium states, so the last index is always the Store tile.
        if (dataIndex == GetNumberOfCells(scroller) - 1)
        {
            isstandardPack = false;
            cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedStore, string.Empty, -1, -1);
            cellView.InitGeneric(PuzzlesCellType.Store);
            cellView.gameObject.SetActive(true);
            isstandardPack = false;
        }

        if (isstandardPack)
        {
            cellView.cellIdentifier = "Pack";
            // Before the list is read, the shifted index is checked against numCells.
            if (newIndex < numCells)
            {
                if (PuzzlePackList[newIndex].GetCellType() == PuzzlesCellType.Tournament)
                {
                    cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedTourament, string.Empty, -1, -1);
                }
                else if (PuzzlePackList[newIndex].GetCellType() == PuzzlesCellType.JigsawTour)
                {
                    cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedTour, string.Empty, -1, -1);
                }
                else
                {
                    // Only plain packs record a position, and that position is the scroller index,
                    // not the pack index. Tournament and tour cells use -1.
                    cellView.StoreLocation.SetData(JigsawAnalytics.LocationNames.MainMenuRecommendedPack, string.Empty, -1, dataIndex);
                }
                cellView.IsOwnedOrEmbedded = false;
                cellView.InitDataWithCache(PuzzlePackList[newIndex], imageCache);
            }
            else
            {
                cellView.gameObject.SetActive(false);
                Debug.LogWarning("Dataindex out of range = " + dataIndex + " max = " + (numCells));
            }
        }
        return cellView;
    }
}
