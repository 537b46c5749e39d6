using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One puzzle of the played-puzzles grid: its image (the saved preview of a game in progress, the
/// finished picture of a completed one) and the day it was last played. A tap resumes a game in
/// progress; in delete mode the delete button asks to delete the record.
/// </summary>
public class PlayedPuzzleCell : CellBase
{
	public Button DeleteButton;

	private GridCellController controller;

	public PuzzleData PuzzleData { get; private set; }

	public string Month { get; private set; }

	public int Day { get; private set; }

	public int Year { get; private set; }

	public bool setPuzzleData(PuzzleData puzzleData, ImageCache cache, GridCellController gridController)
	{
		if (puzzleData == null)
		{
			return false;
		}
		PuzzleData = puzzleData;
		imageCache = cache;
		controller = gridController;
		DateTime played = new DateTime(puzzleData.LastPlayedTicks);
		Month = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(played.Month);
		Day = played.Day;
		Year = played.Year;
		LoadData();
		UpdateUIStates();
		return true;
	}

	protected override void LoadData()
	{
		base.LoadData();
		if (IsCompletedList())
		{
			imageCacheInfo = imageCache.GetPuzzleCompletedImage(PuzzleData, SetImage);
		}
		else
		{
			imageCacheInfo = imageCache.GetPuzzlePreviewImage(PuzzleData, false, SetImage);
		}
	}

	public override void UpdateUIStates()
	{
		DeleteButton.gameObject.SetActive(controller != null && controller.isInDeleteMode);
	}

	public void DeleteSelected()
	{
		(controller as PlayedPuzzlesDisplayController).PromptForDeletePuzzleRecord(this);
	}

	public void PuzzleSelected()
	{
		if (controller.isInDeleteMode || IsCompletedList())
		{
			return;
		}
		CurrentPuzzleData.SetCurrentPack(PuzzleData, PuzzleData.GetPack(), false);
		JigsawGameActions.LoadSceneStatic(JigsawConstants.Scenes.PUZZLE);
	}

	private bool IsCompletedList()
	{
		PlayedPuzzlesDisplayController played = controller as PlayedPuzzlesDisplayController;
		return played != null && played.PlayedPuzzleDisplayType == PlayedPuzzlesDisplayController.PlayedPuzzleType.Completed;
	}
}
