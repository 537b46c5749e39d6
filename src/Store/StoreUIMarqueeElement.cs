/*
 * Feeds the scroller one marquee cell per ID in its section, capped at DisplayMax. Each cell is
 * tagged with its store location and position and filled from the marquee's store data through the
 * shared image cache.
 */
using EnhancedUI.EnhancedScroller;

/// <summary>
/// A marquee row of the store front: the section's banners, at most DisplayMax.
/// </summary>
public class StoreUIMarqueeElement : StoreUIElement
{
	public StoreData.MarqueeSection MarqueeSectionObject;

	public override int GetNumberOfCells(EnhancedScroller scroller)
	{
		if (MarqueeSectionObject == null)
		{
			return 0;
		}
		// For example, 5 marquee IDs with DisplayMax 3 show only the first 3 marquees.
		return System.Math.Min(MarqueeSectionObject.GetMarqueeIDs().Count, MarqueeSectionObject.DisplayMax);
	}

	public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		StoreMarqueeCell cell = scroller.GetCellView(CellPrefab) as StoreMarqueeCell;
		// The scroller asks only for indices below the count above, so dataIndex stays inside the
		// ID list.
		int marqueeId = MarqueeSectionObject.GetMarqueeIDs()[dataIndex];
		cell.StoreLocation.SetData(storeLocation.location, string.Empty, marqueeId, dataIndex);
		cell.SetData(JigsawDataManager.Instance.GetMarqueeStoreDataForId(marqueeId), imageCache);
		return cell;
	}
}
