/*
 * A scroller row of owned-pack cells, kept in a pool of prefab copies that only grows, with an
 * optional store tile placed after the last pack. InitializePuzzleContainers creates and sizes the
 * cells. It has to run before SetPacks, ReleaseImages or ToggleDeleteMode, because itemControllers
 * stays null until then. SetPacks maps slot i to pack startidx + i, then applies delete mode to
 * every slot.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System;

public class SeeAllPuzzlePackCellContainer : EnhancedScrollerCellView
{
	public PuzzlePackCell puzzlePackPrefab;
	/// <summary>
	/// Created lazily by InitializePuzzleContainers and never shrunk.
	/// </summary>
	List<PuzzlePackCell> itemControllers;
    public LocationNode StoreLocation;
    public bool ResetStoreEntryPath = false;

    public void ReleaseImages()
	{
		foreach (PuzzlePackCell cell in itemControllers)
		{
			cell.ReleaseImage();
		}
	}

	public void ToggleDeleteMode(bool deleteMode)
	{
		for (int i = 0; i < itemControllers.Count; i++) 
		{
			itemControllers [i].ToggleDeleteMode (deleteMode);
		}
	}

	public void InitializePuzzleContainers (int argNumOfContainers, float cellWidth, Action<PuzzlePackCell> deletecallback, LocationNode storeLocation, bool resetStorePath)
	{
        StoreLocation = storeLocation;
        ResetStoreEntryPath = resetStorePath;

        if (itemControllers == null) 
		{
			itemControllers = new List<PuzzlePackCell>();
		}

		//add needed items
		for (int i = itemControllers.Count; i < argNumOfContainers; i++)
		{
			PuzzlePackCell newView = GameObject.Instantiate(puzzlePackPrefab, transform);
			// A fixed width-to-height ratio for pack tiles.
			newView.AspectRatio = 0.75384617f;
            // Location, reset flag and delete callback are given only to new cells. Reused cells
            // keep the values from when they were created.
            newView.StoreLocation.SetData(storeLocation);
            newView.ResetStoreEntryPath = resetStorePath;
            newView.transform.localScale = Vector3.one;

			itemControllers.Add (newView);

			newView.PackDeleteCallback = deletecallback;
		}

        //enable/disable items accordingly
        for (int i = 0; i < itemControllers.Count; i++) 
		{
			itemControllers [i].gameObject.SetActive ((i < argNumOfContainers));
            itemControllers[i].SetDimensionByWidth(cellWidth);
		}
	}

	public void SetPacks (List<OwnedPuzzlePack> puzzlePacks, int startidx, ImageCache imageCache, bool showdeletebutton, bool showStore)
	{
		for (int i = 0; i < itemControllers.Count; i++) 
		{
			PuzzlePackCell cell = itemControllers [i];

			// The store tile takes the first slot after the last pack. With 5 packs, startidx 3
			// and showStore, slots 0 and 1 show packs 3 and 4, slot 2 is the store, and the rest
			// are hidden.
			if (i == puzzlePacks.Count - startidx && showStore)
			{
				//configure store button
				cell.gameObject.SetActive(true);
                // The store tile gets a fixed location with an empty name and zero index and ID,
                // replacing whatever the cell held.
                cell.StoreLocation.SetData(JigsawAnalytics.LocationNames.FreePuzzlesStore, string.Empty, 0, 0);
                cell.InitGeneric(PuzzlesCellType.Store);
			}
			else if (i < puzzlePacks.Count - startidx) 
			{
				OwnedPuzzlePack pack = puzzlePacks [i + startidx];

				cell.gameObject.SetActive(true);
				cell.InitDataWithCache (pack.Pack, imageCache);
			}
			else
			{
				cell.gameObject.SetActive(false);
			}

			// Delete mode is applied to every slot, including the store tile and hidden cells.
			cell.ToggleDeleteMode (showdeletebutton);	
		}
	}
}
