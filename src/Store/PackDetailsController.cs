/// <summary>
/// Panel_PACK_DETAILS: the pack chosen in the store (CurrentPuzzleData.StorePreviewPuzzlePack) with
/// its price or state and the one button that fits it.
/// </summary>
public class PackDetailsController : PanelController
{
	public PackDetailsInfoCell InfoCell;

	protected override void OnEnable()
	{
		base.OnEnable();
		InfoCell.SetPackDetailsData(CurrentPuzzleData.StorePreviewPuzzlePack);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		// The location the navigation to this panel pushed.
		StoreManager.StoreEntryPath.PopLocation();
	}
}
