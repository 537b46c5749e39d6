/// <summary>
/// Panel_PACK_DETAILS: the pack chosen in the store (CurrentPuzzleData.StorePreviewPuzzlePack) with
/// its price or state and the one button that fits it, then, once the pack's puzzle list is
/// known, its description and a preview of each puzzle.
/// </summary>
public class PackDetailsController : PanelController
{
	public PackDetailsInfoCell InfoCell;
	public PackDetailsPreviewCellContainer PreviewContainer;

	private PuzzlePack pack;
	private ImageCache imageCache = new ImageCache();

	protected override void OnEnable()
	{
		base.OnEnable();
		pack = CurrentPuzzleData.StorePreviewPuzzlePack;
		InfoCell.SetPackDetailsData(pack);
		pack.CheckAndGetPuzzles(ShowPuzzles);
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// A list still downloading no longer fills a panel that is gone.
		pack.UnregisterPackDetailsDownloadCallback(ShowPuzzles);
		imageCache.Cleanup();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The location the navigation to this panel pushed.
		StoreManager.StoreEntryPath.PopLocation();
	}

	// Square previews as high as their row; without the list (no network) the row stays empty.
	private void ShowPuzzles(PuzzlePack loaded)
	{
		if (!loaded.PuzzleListLoaded())
		{
			return;
		}
		InfoCell.PackDescription.text = loaded.Desc;
		PreviewContainer.InitializePuzzleContainers(loaded.Puzzles.Count, ((UnityEngine.RectTransform)PreviewContainer.transform).rect.height, new LocationNode(), null);
		for (int i = 0; i < loaded.Puzzles.Count; i++)
		{
			PreviewContainer.SetPuzzlePackData(i, i, loaded.Puzzles[i], loaded, imageCache, PuzzleDataManager.Instance.CompletedHistory);
			PreviewContainer.LoadData(i);
		}
	}
}
