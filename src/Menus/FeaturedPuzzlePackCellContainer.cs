using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// Last row of a pack's puzzle grid: a horizontal row of the packs recommended with the current
/// pack.
/// </summary>
public class FeaturedPuzzlePackCellContainer : EnhancedScrollerCellView, IEnhancedScrollerDelegate
{
	// Height of the row in reference units.
	private const float PackCellHeight = 450f;

	// Pack cards are 0.7538 as wide as they are high.
	private const float PackAspectRatio = 0.7538462f;

	public EnhancedScroller scroller;

	public PuzzlePackCell CellPrefab;

	private readonly List<PuzzlePack> packs = new List<PuzzlePack>();

	private ImageCache imageCache;

	private LocationNode storeLocation;

	public static float GetPackCellHeight()
	{
		return PackCellHeight;
	}

	public void InitializePuzzleContainers(ImageCache cache, LocationNode location)
	{
		imageCache = cache;
		storeLocation = location;
		packs.Clear();
		PuzzlePack current = CurrentPuzzleData.CurrentPuzzlePack;
		if (current != null && current.Recommended != null)
		{
			packs.AddRange(PuzzlePackManager.Instance.packsForIDs(current.Recommended));
		}
		scroller.Delegate = this;
		scroller.ReloadData();
	}

	public int GetNumberOfCells(EnhancedScroller enhancedScroller)
	{
		return packs.Count;
	}

	public float GetCellViewSize(EnhancedScroller enhancedScroller, int dataIndex)
	{
		return PackCellHeight * PackAspectRatio;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller enhancedScroller, int dataIndex, int cellIndex)
	{
		PuzzlePackCell cell = enhancedScroller.GetCellView(CellPrefab) as PuzzlePackCell;
		PuzzlePack pack = packs[dataIndex];
		cell.StoreLocation.SetData(storeLocation);
		cell.StoreLocation.ID = pack.ID;
		cell.StoreLocation.Index = dataIndex;
		cell.IsOwnedOrEmbedded = pack.IsOwnedPack() || pack.IsEmbeddedPuzzlePack() || pack.IsStreamingAssetPuzzle();
		cell.InitDataWithCache(pack, imageCache);
		return cell;
	}
}
