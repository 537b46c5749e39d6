/*
 * A store category row of pack cells loaded from a Resources prefab. Each pack becomes either a
 * generic Store or Upgrade tile or an ordinary pack tile, and each gets its own analytics
 * location. InitializePuzzleContainers records how many slots are visible and grows the pool.
 * SetPacks then fills those slots from the pack list, starting at indexoffset, and sizes each one
 * by height. itemControllers is null until InitializePuzzleContainers runs, so ReleaseImages and
 * SetPacks need it called first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;

public class StoreCategoryPuzzlePackCellContainer : EnhancedScrollerCellView
{
	List<StoreCategoryPuzzlePackCell> itemControllers;
	/// <summary>
	/// Caps how many slots SetPacks fills, even when the pool holds more cells from earlier use.
	/// </summary>
	int numOfContainers;
    public LocationNode StoreLocation;
    public bool ResetStoreEntryPath = false;

    public void ReleaseImages()
	{
		foreach (StoreCategoryPuzzlePackCell cell in itemControllers)
		{
			cell.ReleaseImage();
		}
	}

	public void InitializePuzzleContainers (int argNumOfContainers, float argContainerWidth, LocationNode storeLocation, bool resetStorePath, Action<CellBase> selectedCallack = null)
	{
        StoreLocation = storeLocation;
        ResetStoreEntryPath = resetStorePath;
        numOfContainers = argNumOfContainers;

        if (itemControllers == null) 
		{
			itemControllers = new List<StoreCategoryPuzzlePackCell>();
		}

        // The prefab is loaded from Resources on every call.
        StoreCategoryPuzzlePackCell prefab = Resources.Load<StoreCategoryPuzzlePackCell>("Store/StoreCategoryPuzzlePackCell");

        //add needed items
        for (int i = itemControllers.Count; i < argNumOfContainers; i++)
		{
            StoreCategoryPuzzlePackCell newView = GameObject.Instantiate(prefab, transform);
            // A fixed width-to-height ratio for category tiles, different from the see-all tiles.
            newView.AspectRatio = 0.63846153f;
			newView.transform.localScale = Vector3.one;
			
			itemControllers.Add (newView);
            // Location, reset flag and callback go only to new cells. Reused cells keep those from
            // when they were created.
            newView.StoreLocation.SetData(storeLocation);
            newView.ResetStoreEntryPath = ResetStoreEntryPath;
            newView.SelectedCallack = selectedCallack;
        }

        //enable/disable items accordingly
        for (int i = 0; i < itemControllers.Count; i++) 
		{
			// Extra cells are hidden, and SetPacks leaves them hidden.
			itemControllers [i].gameObject.SetActive ((i < argNumOfContainers));
        }
    }

    /// <summary>
    /// The data is filled before sizing, and the same order is kept for generic tiles.
    /// </summary>
    void SetCellPackData (StoreCategoryPuzzlePackCell cell, PuzzlePack pack, float cellHeight, ImageCache imageCache)
    {
        cell.InitPackData(pack, imageCache);
        cell.SetDimensionByHeight(cellHeight);
    }

    void SetCellAsGeneric(StoreCategoryPuzzlePackCell cell, PuzzlesCellType celltype, float cellHeight)
    {
        cell.InitGeneric(celltype);
        cell.SetDimensionByHeight(cellHeight);
    }

    public void SetPacks (List<PuzzlePack> puzzlePacks, float cellHeight, ImageCache imageCache, int indexoffset)
	{
		for (int i = 0; i < itemControllers.Count; i++) 
		{
			StoreCategoryPuzzlePackCell cell = itemControllers [i];

			// Slots must be visible and inside the list. With offset 4, 10 packs and 3 slots,
			// packs 4 to 6 are shown; with offset 9 only slot 0 is filled.
			if (i < numOfContainers && indexoffset + i < puzzlePacks.Count) 
			{
				PuzzlePack pack = puzzlePacks [indexoffset + i];
				// The pack's cell type decides between a generic tile and a pack tile.
				PuzzlesCellType celltype = pack.GetCellType ();

                cell.gameObject.SetActive(true);

                if (celltype == PuzzlesCellType.Store)
                {
                    //configure store button
                    cell.StoreLocation.SetData(JigsawAnalytics.LocationNames.RecommendedStore, string.Empty, -1, -1);
                    SetCellAsGeneric(cell, PuzzlesCellType.Store, cellHeight);
                }
                else if (celltype == PuzzlesCellType.Upgrade)
                {
                    cell.StoreLocation.SetData(JigsawAnalytics.LocationNames.RecommendedUpgrade, string.Empty, -1, -1);
                    SetCellAsGeneric(cell, PuzzlesCellType.Upgrade, cellHeight);
                }
                else
                {
                    if(celltype == PuzzlesCellType.Tournament)
                        cell.StoreLocation.SetData(JigsawAnalytics.LocationNames.RecommendedTourament, string.Empty, -1, -1);
                    else if(celltype == PuzzlesCellType.JigsawTour)
                        cell.StoreLocation.SetData(JigsawAnalytics.LocationNames.RecommendedTour, string.Empty, -1, -1);
                    else
                        cell.StoreLocation.SetData(StoreLocation);

                    SetCellPackData(cell, pack, cellHeight, imageCache);

                    // After filling, the location set above gets the pack name, ID and overall index.
                    cell.StoreLocation.SetData(cell.StoreLocation.location, pack.DisplayName, pack.ID, i + indexoffset);
                }
            }
			else
			{
				cell.gameObject.SetActive(false);
			}
		}	
	}
}
