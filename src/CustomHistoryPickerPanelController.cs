/*
 * Lists the files saved under the persistent data folder "CustomHistory" whose names contain
 * "Preview", and shows them in a scroller grid with several per row. Choosing one stores its full
 * path as the next puzzle and pops the panel. setupData builds filePaths, which GetNumberOfCells
 * and GetCellView both read, so the list is null until setupData has run. If the folder can't be
 * read, setupData logs an error and returns with an empty list, so the grid has zero rows and the
 * store location is left as it was.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using Jigsaw.UI;
using System;
using System.IO;
using Pridedex.Logging;

public class CustomHistoryPickerPanelController : SelectImagePanelController, IEnhancedScrollerDelegate 
{
    /// <summary>
    /// Full paths of the preview files, in the order GetFiles returned them; a cell's overall index
    /// maps straight into this list.
    /// </summary>
    List<string> filePaths;

    protected override void setupData()
	{
        // Gives a path with a trailing slash, such as "<persistentDataPath>/CustomHistory/".
        string dirPath = string.Format("{0}/{1}/", Application.persistentDataPath, "CustomHistory");
        DirectoryInfo dir;
        FileInfo[] info;
        filePaths = new List<string>();

        try
        {
            dir = new DirectoryInfo(dirPath);
            // GetFiles throws when the folder is missing, and the bare catch also takes any other
            // I/O or permission error.
            info = dir.GetFiles();
        }
        catch
        {
            Journal.LogError(this, "Directory " + dirPath + " not exists");
            return;
        }

        foreach (FileInfo file in info)
        {
            // Contains is a case-sensitive ordinal match, so only names with exactly "Preview" are
            // listed and every other file in the folder is skipped.
            if (file.Name.Contains("Preview"))
            {
                filePaths.Add(file.FullName);
            }
        }
        
        StoreLocation.location = JigsawAnalytics.LocationNames.None;
    }

    public override float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return GetRegularCellViewSize();
    }

    public override int GetNumberOfCells(EnhancedScroller scroller)
    {
        // Rows are rounded up, with a float cast so the division isn't integer: 7 files at 3 per
        // row gives ceil(2.33) = 3 rows.
        return (int)Mathf.Ceil((float)filePaths.Count / puzzlesPerContainerCell);
    }

    // Create cell containing required ammount puzzles.
    public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        PuzzleCellContainer cellView = (PuzzleCellContainer)scroller.GetCellView (puzzleCellContainer);

        // The panel's location (None, from setupData) is passed; custom cells set their own to None too.
        cellView.InitializePuzzleContainers(puzzlesPerContainerCell, GetCellViewSize(scroller, dataIndex), StoreLocation, SetCurrentPuzzleSelection);

        // подготовка данных для рендеринга отрисовки.
        for (int i = 0; i < puzzlesPerContainerCell; i++)
        {
            // отдаем данные всем cells, которые могут быть:
            int puzzleIndex = cellIndex * puzzlesPerContainerCell + i;

            // Slots past the last file are hidden. With 7 files at 3 per row, row 2 covers indices
            // 6 to 8, so only slot 0 is filled.
            if (puzzleIndex < filePaths.Count)
            {
                cellView.SetCustomPuzzleData(i, filePaths[puzzleIndex], imageCache);
                cellView.LoadData(i);
            }
            else
            {
                cellView.disableContainer(i);
            }
        }

        return cellView;
	}

    public void SetCurrentPuzzleSelection(CellBase cellBase)
    {
        PuzzleCell cell = cellBase as PuzzleCell;

        // The file path itself becomes the puzzle name ID, and the custom-history flag below is
        // set alongside it.
        CurrentPuzzleData.NewPuzzleNameID = cell.customPuzzlePath;
        Debug.Log("<color=cyan>" + cell.customPuzzlePath + "</color>");
        CustomPuzzleConfigurator.CustomHistorySelected = true;
        JigsawMenuManager.Instance.PopPanel(1);
    }

}
