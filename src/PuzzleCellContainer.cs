/*
 * A scroller row that holds a pool of PuzzleCell children which only grows, filling each slot from
 * a pack puzzle or a custom file path. InitializePuzzleContainers comes first on each use. It adds
 * cells up to the requested count, shows only that many, and gives each one the selection callback
 * and width. The Set methods then fill slots by index, and LoadData forces a slot to load. The
 * row's StoreLocation is passed down into the cells so their analytics location follows the row.
 * PuzzleCellSelected records a pack puzzle, sends an analytics event and navigates to a new game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Pridedex.Logging;

public class PuzzleCellContainer : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
    protected bool initialized = false;
    protected bool isLoading = false;
    /// <summary>
    /// Cells are never removed. When fewer are needed, the extra ones are only hidden.
    /// </summary>
    protected List<PuzzleCell> puzzleSelectionControllers = new List<PuzzleCell>();
    public LocationNode StoreLocation = new LocationNode();

    /// <summary>
    /// Unlike the Set methods, this has no bounds check, so the index must be below the pool size
    /// or the list throws.
    /// </summary>
    public void LoadData(int index)
    {
        puzzleSelectionControllers[index].ForceLoadData();
    }

    public virtual void InitializePuzzleContainers(int argNumOfContainers, float argContainerWidth, LocationNode storeLocation, Action<CellBase> selectedCallack)
    {
        // The prefab is loaded from Resources by name on every call.
        PuzzleCell prefab = Resources.Load<PuzzleCell>("PuzzleCell");

        // SetData is used instead of assignment, so the row keeps its own LocationNode instance.
        StoreLocation.SetData(storeLocation);

        //add needed items
        for (int i = puzzleSelectionControllers.Count; i < argNumOfContainers; i++)
        {
            PuzzleCell newView = GameObject.Instantiate(prefab, transform);
            // Cells are square, which matches the row height set to the width below.
            newView.AspectRatio = 1;
            newView.transform.localScale = Vector3.one;

            puzzleSelectionControllers.Add(newView);
        }

        for (int i = 0; i < puzzleSelectionControllers.Count; i++)
        {
            // Pooled cells beyond the request are hidden. A pool of 4 with 3 requested hides slot
            // 3.
            puzzleSelectionControllers[i].gameObject.SetActive((i < argNumOfContainers));
            puzzleSelectionControllers[i].SelectedCallack = selectedCallack;
            puzzleSelectionControllers[i].SetDimensionByWidth(argContainerWidth);
        }

        LayoutElement le = gameObject.GetComponent<LayoutElement>();
        if (le != null)
        {
            // The row is as tall as one cell is wide, so each cell is square.
            le.preferredHeight = argContainerWidth;
        }
    }

    public void SetPuzzlePackData(int argContainerIndex, int puzzleIndex, Puzzle argPuzzle, PuzzlePack pack, ImageCache argImageCache, SerializableDictionary<string, int> serializedDictionary)
    {
        // An out-of-range slot is ignored without an error.
        if (argContainerIndex >= puzzleSelectionControllers.Count)
        {
            return;
        }

        PuzzleCell currentController = puzzleSelectionControllers[argContainerIndex];

        if (currentController == null)
        {
            return;
        }

        // A null puzzle hides the slot. A non-null one doesn't reactivate it here, so visibility
        // comes from InitializePuzzleContainers.
        if (argPuzzle == null)
        {
            currentController.gameObject.SetActive(false);
            return;
        }

        currentController.StoreLocation.SetData(StoreLocation);
        // Index and ID both take the puzzle's position, and Name takes the puzzle name.
        currentController.StoreLocation.Index = puzzleIndex;
        currentController.StoreLocation.Name = argPuzzle.Name;
        currentController.StoreLocation.ID = puzzleIndex;

        currentController.SetPackPuzzleData(argPuzzle, pack, argImageCache, serializedDictionary);
    }

    public void SetCustomPuzzleData(int argContainerIndex, string argFilePath, ImageCache argImageCache)
    {
        if (argContainerIndex >= puzzleSelectionControllers.Count)
        {
            return;
        }

        // The "as" cast gives null for any cell that isn't a CustomHistoryImageButton, and such a
        // slot is left unchanged by the return below.
        CustomHistoryImageButton currentController = puzzleSelectionControllers[argContainerIndex] as CustomHistoryImageButton;

        if (currentController == null)
        {
            return;
        }

        if (argFilePath == null)
        {
            currentController.gameObject.SetActive(false);
            return;
        }

        // The location is set to None, and the slot is shown again even if it was hidden earlier.
        currentController.StoreLocation.location = JigsawAnalytics.LocationNames.None;
        currentController.gameObject.SetActive(true);
        currentController.SetPackPuzzleData(argFilePath, argImageCache);
    }

    public void SetStoreButton(int argContainerIndex, LocationNode storeLocation)
    {
        if (argContainerIndex >= puzzleSelectionControllers.Count)
            return;

        PuzzleCell currentController = puzzleSelectionControllers[argContainerIndex];
        if (currentController != null)
        {
            currentController.StoreLocation.SetData(storeLocation);
            // The reset flag is set before SetStoreButton so the cell sees it when it configures
            // itself.
            currentController.ResetStoreEntryPath = true;
            currentController.SetStoreButton();
        }
    }

    public void disableContainer(int argContainerIndex)
    {
        if (argContainerIndex >= puzzleSelectionControllers.Count)
            return;

        PuzzleCell currentController = puzzleSelectionControllers[argContainerIndex];

        if (currentController == null)
        {
            return;
        }

        currentController.gameObject.SetActive(false);
    }

    public void PuzzleCellSelected(Puzzle currentPuzzle)
    {
        if(currentPuzzle == null)
        {
            return;
        }

        // The choice goes into shared static state that the new game reads, and is set before the
        // analytics event and the navigation.
        CurrentPuzzleData.CurrentSelectedPuzzle = currentPuzzle;
        AnalyticsManager.SendEvent(new PuzzleSelectClickedEvent(
                                                                currentPuzzle.PuzzlePackId,
                                                                currentPuzzle.Name
                                                                ));

        // The NavigationHelper is added only for this one navigation. Unity's Destroy takes effect
        // at the end of the frame, after NavigateToDestination has returned.
        var navHelper = gameObject.AddComponent<NavigationHelper>();
        navHelper.Destination = NavigationHelper.NavigationDestination.NewGame;
        navHelper.NavigateToDestination();
        Destroy(navHelper);
    }


}
