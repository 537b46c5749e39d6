using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "You may also like" under a finished puzzle or a purchase: a row of recommended packs and a
/// marquee banner of one pack, sliding in from below. A tap on the empty area runs onTap.
/// </summary>
public class UpsellContainer : MonoBehaviour
{
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI MarqueeTitleText;
	public StoreCategoryPuzzlePackCellContainer PackRow;
	public StoreMarqueeCell MarqueeCell;
	public Button BackgroundButton;
	public UIPosTransitionController ShowTweener;

	public LocationNode StoreLocation = new LocationNode();
	public LocationNode MarqueeStoreLocation = new LocationNode();

	private ImageCache imageCache = new ImageCache();

	/// <summary>
	/// marqueePackId -1 hides the marquee; spacing is the gap between the pack cells.
	/// </summary>
	public void Initialize(List<int> packIds, int marqueePackId, string title, string marqueeTitle, float spacing, Action<CellBase> onMarqueeClicked, Action<CellBase> onPackClicked, Action onTap)
	{
		TitleText.text = title;
		MarqueeTitleText.text = marqueeTitle;

		List<PuzzlePack> packs = UnitySingleton<PuzzlePackManager>.Instance.packsForIDs(packIds);
		PackRow.GetComponent<HorizontalLayoutGroup>().spacing = spacing;
		PackRow.InitializePuzzleContainers(packs.Count, 0, StoreLocation, true, onPackClicked);
		PackRow.SetPacks(packs, PackRow.GetComponent<RectTransform>().rect.height, imageCache, 0);

		StoreData.Marquee marquee = marqueePackId == -1 ? null : JigsawDataManager.Instance.GetMarqueeStoreDataForPackId(marqueePackId);
		MarqueeTitleText.gameObject.SetActive(marquee != null);
		MarqueeCell.gameObject.SetActive(marquee != null);
		if (marquee != null)
		{
			MarqueeCell.StoreLocation.SetData(MarqueeStoreLocation);
			MarqueeCell.SelectedCallack = onMarqueeClicked;
			MarqueeCell.SetData(marquee, imageCache);
		}

		BackgroundButton.onClick.AddListener(() =>
		{
			if (onTap != null)
			{
				onTap();
			}
		});
	}

	public void SetTweenEndPosition(Vector2 position)
	{
		ShowTweener.EndVector = position;
	}

	public void PlayShowAnim()
	{
		ShowTweener.PlayTransition(true);
	}

	void OnDestroy()
	{
		imageCache.Cleanup();
	}
}
