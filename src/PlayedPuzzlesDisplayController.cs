/*
 * Shows the player's in-progress or completed puzzles as rows of a scrolling grid, with
 * PlayedPuzzleDisplayType choosing which saved list is used. OnEnable reads the stored sort choice
 * for that list type. loadData then fetches the list from the puzzle data manager, sorts it in
 * place and reloads the scroller, which calls GetNumberOfCells and GetCellView to fill each row
 * with cellsPerContainerCell puzzle cells. Delete mode shows the delete-all button and refreshes
 * every cell created so far. A single delete goes through a prompt that holds the chosen cell in
 * playedPuzzleToBeDeleted until it is confirmed, and both deletes and sort changes end by
 * reloading the scroller.
 */
using System.Collections.Generic;
using System.IO;
using EnhancedUI.EnhancedScroller;
using Jigsaw.UI;
using IXTADOR.Core.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayedPuzzlesDisplayController : GridCellController
{
  /// <summary>
  /// Selects which saved list the panel works on; the value also picks the stored sort setting, the
  /// default sort order, the delete calls and the wording of the confirm prompt.
  /// </summary>
  public enum PlayedPuzzleType
  {
    InProgress = 0,
    Completed = 1,
  }

  public PlayedPuzzlesDisplayController.PlayedPuzzleType PlayedPuzzleDisplayType;
  public Button DeleteAllButton;
  public GameObject DeleteAllPrompt;
  public GameObject DeletePlayedPuzzlePrompt;
  /// <summary>
  /// Fetched in loadData and sorted in place; GetCellView indexes into it by row and slot, so it
  /// must be loaded before the scroller asks for cells.
  /// </summary>
  private List<PuzzleData> puzzles;
  /// <summary>
  /// Every PlayedPuzzleCell this controller has instantiated, kept so that delete-mode changes can
  /// refresh them; cells are added here but never removed.
  /// </summary>
  private List<PlayedPuzzleCell> puzzleCells = new List<PlayedPuzzleCell>();
  /// <summary>
  /// Set by PromptForDeletePuzzleRecord and cleared after a confirmed delete; null means no delete
  /// is pending.
  /// </summary>
  private PlayedPuzzleCell playedPuzzleToBeDeleted;
  public EnhancedScrollerCellView playedPuzzleScrollerCell;
  public PlayedPuzzleCell completedPuzzleContainer;

  public override void loadData()
  {
    base.loadData();
    // In-progress games come from the manifest and completed ones from the completed list; a null
    // result is logged and replaced by an empty list, and sorting, layout and the delete-mode
    // reset are then skipped.
    this.puzzles = this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress ? UnitySingleton<PuzzleDataManager>.Instance.GetPuzzleDataManifest() : UnitySingleton<PuzzleDataManager>.Instance.CompletedPuzzleData;
    if (this.puzzles == null)
    {
      UnityEngine.Debug.LogError("Missing puzzle data list");
      this.puzzles = new List<PuzzleData>();
    }
    else
    {
      // sortCriteriaDataVar is assigned in OnEnable, so loadData depends on OnEnable having run
      // first.
      this.sortPuzzles(this.sortCriteriaDataVar.Value);
      this.EarlyOrientationChangedFromRotation();
      this.OnSetDeleteMode(false);
    }
  }

  private void sortPuzzles(int insortCriteria)
  {
    PuzzleSortCriteria puzzleSortCriteria = (PuzzleSortCriteria) insortCriteria;
    this.sortText.text = PuzzleSorter.StringForSortOption(puzzleSortCriteria);
    // Default is resolved per list, e.g. an in-progress panel sorts by InProgressDefault and a
    // completed panel by CompletedDefault, while the label still shows the Default option's text.
    if (puzzleSortCriteria == PuzzleSortCriteria.Default)
    {
      if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress)
        PuzzleSorter.SortList(this.puzzles, PuzzleSortCriteria.InProgressDefault);
      else
        PuzzleSorter.SortList(this.puzzles, PuzzleSortCriteria.CompletedDefault);
    }
    else
      PuzzleSorter.SortList(this.puzzles, puzzleSortCriteria);
    // The scroller rebuilds its rows from the newly ordered list.
    this.ScrollView.ReloadData();
  }

  protected override void RecycleCell(EnhancedScrollerCellView cellView)
  {
    // Inactive cells are included so that hidden slots also release their images when the row is
    // recycled.
    foreach (PlayedPuzzleCell cell in cellView.gameObject.GetComponentsInChildren<PlayedPuzzleCell>(true))
      cell.ReleaseImage();
  }

  protected override void OnEnable()
  {
    // Each list type keeps its own saved sort setting, and it is fetched before base.OnEnable so
    // it is already in place if loadData runs.
    if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress)
      this.sortCriteriaDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SORT_CRITERIA_INPROGRESS);
    else
      this.sortCriteriaDataVar = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt(GameGlobalsInts.PUZZLE_SORT_CRITERIA_COMPLETED);
    base.OnEnable();
    // Data is loaded only once the base class reports that it is ready.
    if (!this.IsReady)
      return;
    this.loadData();
  }

  protected override void UpdateSorting(int sortCriteria)
  {
    base.UpdateSorting(sortCriteria);
    this.sortPuzzles(sortCriteria);
  }

  protected override void OnDisable()
  {
    base.OnDisable();
    // Leaving the panel drops delete mode and hides both confirm prompts so they are not still
    // open on return.
    this.DoneButtonPressed();
    if (this.DeleteAllPrompt != null)
      this.DeleteAllPrompt.gameObject.SetActive(false);
    if (this.DeletePlayedPuzzlePrompt == null)
      return;
    this.DeletePlayedPuzzlePrompt.gameObject.SetActive(false);
  }

  public override void OnSetDeleteMode(bool ison)
  {
    base.OnSetDeleteMode(ison);
    if (this.DeleteAllButton != null)
      this.DeleteAllButton.gameObject.SetActive(ison);
    // Each cell works out its own look in UpdateUIStates; only the cells recorded in puzzleCells,
    // that is, those created by GetCellView, are refreshed.
    using (List<PlayedPuzzleCell>.Enumerator enumerator = this.puzzleCells.GetEnumerator())
    {
      while (enumerator.MoveNext())
        enumerator.Current.UpdateUIStates();
    }
  }

  public void ManageButtonPressed() => this.OnSetDeleteMode(true);

  public void DoneButtonPressed() => this.OnSetDeleteMode(false);

  public void DeleteAllButtonPressed() => this.DeleteAllPrompt.SetActive(true);

  /// <summary>
  /// After everything is deleted the controller leaves delete mode and pops this panel, adding a
  /// NavigationHelper at run time when none is attached.
  /// </summary>
  public void DeleteAllConfirmButtonPressed()
  {
    this.DeleteAllPrompt.SetActive(false);
    if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress)
      UnitySingleton<PuzzleDataManager>.Instance.DeleteAllPuzzlesInProgress();
    else
      UnitySingleton<PuzzleDataManager>.Instance.DeleteAllCompletedPuzzles();
    this.ScrollView.ReloadData();
    this.DoneButtonPressed();
    NavigationHelper navigationHelper = this.GetComponent<NavigationHelper>();
    if (navigationHelper == null)
      navigationHelper = this.gameObject.AddComponent<NavigationHelper>();
    navigationHelper.Destination = NavigationHelper.NavigationDestination.PopPanel;
    navigationHelper.NavigateToDestination();
  }

  public void DeleteAllCancelButtonPressed() => this.DeleteAllPrompt.SetActive(false);

  public void PromptForDeletePuzzleRecord(PlayedPuzzleCell data)
  {
    // The message label is found by object name; if no label matches, the prompt opens with
    // whatever text it already had.
    foreach (TextMeshProUGUI label in this.DeletePlayedPuzzlePrompt.GetComponentsInChildren<TextMeshProUGUI>(true))
    {
      if (label.name.Equals("TXT_DELETE_SAVED"))
      {
        if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress)
          label.text = string.Format("Are you sure you would like to abandon the {0} piece game last played on {1} {2}, {3}?", data.PuzzleData.NumberOfPieces, data.Month, data.Day, data.Year);
        else
          label.text = string.Format("Are you sure you would like to delete the {0} piece game completed on {1} {2}, {3}?", data.PuzzleData.NumberOfPieces, data.Month, data.Day, data.Year);
        break;
      }
    }
    this.DeletePlayedPuzzlePrompt.SetActive(true);
    // The confirm handler later acts on this stored cell, not on anything read back from the
    // prompt.
    this.playedPuzzleToBeDeleted = data;
  }

  private void deletePuzzleRecord(PlayedPuzzleCell data)
  {
    // In-progress games are deleted by their PuzzleData object, completed ones are removed by ID.
    if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress)
      UnitySingleton<PuzzleDataManager>.Instance.DeletePuzzleInProgress(data.PuzzleData);
    else
      UnitySingleton<PuzzleDataManager>.Instance.RemoveCompletedPuzzle(data.PuzzleData.ID);
    this.ScrollView.ReloadData();
  }

  public void DeletePuzzleRecordConfirmButtonPressed()
  {
    this.DeletePlayedPuzzlePrompt.SetActive(false);
    // Confirming with nothing pending only closes the prompt.
    if (this.playedPuzzleToBeDeleted == null)
      return;
    this.deletePuzzleRecord(this.playedPuzzleToBeDeleted);
    this.playedPuzzleToBeDeleted = null;
  }

  public void DeletePuzzleRecordCancelButtonPressed() => this.DeletePlayedPuzzlePrompt.SetActive(false);

  public override int GetNumberOfCells(EnhancedScroller scroller)
  {
    // Rows are rounded up, e.g. 7 puzzles at 3 per row gives ceil(7 / 3) = 3 rows, the last
    // holding one puzzle.
    return (int) Mathf.Ceil((float) this.puzzles.Count / this.cellsPerContainerCell);
  }

  public override EnhancedScrollerCellView GetCellView(
    EnhancedScroller scroller,
    int dataIndex,
    int cellIndex)
  {
    EnhancedScrollerCellView cellView = scroller.GetCellView(this.playedPuzzleScrollerCell);
    // Existing puzzle cells are collected, including inactive ones, before any are added, so
    // slot < existingCount reuses them and only the shortfall is instantiated.
    PlayedPuzzleCell[] cells = cellView.transform.GetComponentsInChildren<PlayedPuzzleCell>(true);
    if (cellView == null)
      return null;
    // A view without a HorizontalLayoutGroup is returned as it is, without puzzle data.
    HorizontalLayoutGroup layoutGroup = cellView.GetComponent<HorizontalLayoutGroup>();
    if (layoutGroup == null)
      return cellView;
    layoutGroup.padding.left = (int) this.cellPadding;
    layoutGroup.padding.right = (int) this.cellPadding;
    layoutGroup.spacing = this.cellSpacing;
    this.GetCellViewSize(scroller, dataIndex);
    int existingCount = cells.Length;
    // Every cell is hidden first so that only the slots given data below end up visible.
    foreach (Component cell in cells)
      cell.gameObject.SetActive(false);
    for (int slot = 0; slot < this.cellsPerContainerCell; ++slot)
    {
      PlayedPuzzleCell playedPuzzleCell;
      if (slot >= existingCount)
      {
        // New cells are copied from the completedPuzzleContainer prefab for both list types and
        // recorded in puzzleCells for delete-mode refreshes.
        playedPuzzleCell = UnityEngine.Object.Instantiate<PlayedPuzzleCell>(this.completedPuzzleContainer);
        playedPuzzleCell.AspectRatio = CardAspectRatio;
        playedPuzzleCell.transform.SetParent(cellView.transform);
        this.puzzleCells.Add(playedPuzzleCell);
      }
      else
        playedPuzzleCell = cells[slot];
      playedPuzzleCell.gameObject.SetActive(true);
      playedPuzzleCell.SetDimensionByWidth(this.cellWidth);
    }
    // Collected again after the new cells are added, inactive ones too (the whole panel is inactive
    // while OnDisable reloads it); the loop above made the first cellsPerContainerCell active.
    cells = cellView.transform.GetComponentsInChildren<PlayedPuzzleCell>(true);
    for (int childIndex = 0; childIndex < layoutGroup.transform.childCount; ++childIndex)
    {
      GameObject child = layoutGroup.transform.GetChild(childIndex).gameObject;
      child.transform.SetParent(layoutGroup.transform);
    }
    for (int slot = 0; slot < this.cellsPerContainerCell; ++slot)
    {
      // Each slot of row cellIndex maps to puzzle cellIndex * cellsPerContainerCell + slot,
      // e.g. row 2 slot 1 at 3 per row is puzzle 7; slots past the end are hidden.
      if (this.puzzles.Count > slot + this.cellsPerContainerCell * cellIndex)
      {
        if (!cells[slot].gameObject.activeSelf)
          cells[slot].gameObject.SetActive(true);
        PuzzleData puzzleData = this.puzzles[slot + this.cellsPerContainerCell * cellIndex];
        // An in-progress game that is neither embedded nor a streaming-asset puzzle needs its
        // full-size image file on disk to resume; without the file the slot is hidden and the
        // puzzle's IDs are logged.
        if (this.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.InProgress && !puzzleData.IsEmbeddedPuzzle && !puzzleData.IsStreamingAssetPuzzle && !File.Exists(puzzleData.GetFullSizeFileName()))
        {
          cells[slot].gameObject.SetActive(false);
          UnityEngine.Debug.LogError("Missing full size image for resuming, name = " + puzzleData.GetFullSizeFileName() + " ID = " + puzzleData.PuzzleID + " PackID " + puzzleData.PuzzlePackID + "PackName " + puzzleData.PuzzlePackName);
        }
        else if (!cells[slot].setPuzzleData(puzzleData, this.imageCache, this))
        {
          cells[slot].gameObject.SetActive(false);
          UnityEngine.Debug.LogError("Unable to successfully assign puzzle data for cell " + puzzleData.PuzzlePackName);
        }
      }
      else
        cells[slot].gameObject.SetActive(false);
    }
    return cellView;
  }

  /// <summary>
  /// Adds one entry to the sort overlay; picking it calls UpdateSorting with the criteria's int
  /// value, which re-sorts and reloads the list.
  /// </summary>
  private void AddSortItem(PuzzleSortCriteria criteria)
  {
    SortPackController.Instance.AddSortCell(PuzzleSorter.StringForSortOption(criteria), (int) criteria, this.UpdateSorting);
  }

  /// <summary>
  /// Five sort options are registered before the base class shows the overlay.
  /// </summary>
  public override void ShowSortOverlay()
  {
    this.AddSortItem(PuzzleSortCriteria.Default);
    this.AddSortItem(PuzzleSortCriteria.RecentlyPlayedFirst);
    this.AddSortItem(PuzzleSortCriteria.RecentlyPlayedLast);
    this.AddSortItem(PuzzleSortCriteria.PuzzleSizeHTL);
    this.AddSortItem(PuzzleSortCriteria.PuzzleSizeLTH);
    base.ShowSortOverlay();
  }
}
