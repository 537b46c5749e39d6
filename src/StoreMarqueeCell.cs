using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A marquee banner: the banner image of a pack or of an app. A tap opens the pack's store page
/// or the app's store link, unless a SelectedCallack takes it.
/// </summary>
public class StoreMarqueeCell : CellBase
{
	public Button MarqueeButton;
	public RawImage MarqueeImage;
	public StoreData.Marquee.MarqueeType MarqueeType;
	public int TargetId;

	private string url;

	public void SetData(StoreData.Marquee marquee, ImageCache imageCache)
	{
		MarqueeType = marquee.marqueeType;
		TargetId = marquee.TargetID;
		url = marquee.URL_Android;
		gameObject.SetActive(true);
		imageCache.GetMarqueeImages(marquee.ID, marquee.marqueeType, texture => MarqueeImage.texture = texture);
	}

	/// <summary>
	/// The MarqueeButton's click.
	/// </summary>
	public void MarqueeClicked()
	{
		if (SelectedCallack != null)
		{
			SelectedCallack(this);
		}
		else
		{
			DefaultMarqueeClicked();
		}
	}

	public void DefaultMarqueeClicked()
	{
		if (MarqueeType == StoreData.Marquee.MarqueeType.App)
		{
			Application.OpenURL(url);
			return;
		}
		PuzzlePack pack = UnitySingleton<PuzzlePackManager>.Instance.packForID(TargetId);
		if (pack == null)
		{
			return;
		}
		CurrentPuzzleData.StorePreviewPuzzlePack = pack;
		NavigationHelper navHelper = MarqueeButton.GetComponent<NavigationHelper>();
		navHelper.StoreLocation = StoreLocation;
		navHelper.ResetStoreEntryPath = ResetStoreEntryPath;
		navHelper.StoreEntryPoint = JigsawAnalytics.StoreEntryPoint.Marquee;
		navHelper.Destination = NavigationHelper.NavigationDestination.PuzzlePackDetails;
		navHelper.NavigateToDestination();
	}
}
