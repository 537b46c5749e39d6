using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Jigsaw.UI;
using TMPro;

/// <summary>
/// A category row of the store front: the category's packs, and a button to its category page.
/// </summary>
public class StoreUICategoryElement : StoreUIElement
{
	public TextMeshProUGUI CategoryNameLabel;
	public string CategoryName;

	private StoreData.StoreCategory category;
	private List<PuzzlePack> packs = new List<PuzzlePack>();

	public void SetCategoryObject(StoreData.StoreCategory argCategory)
	{
		category = argCategory;
		packs = category.GetPacks();
	}

	public override int GetNumberOfCells(EnhancedScroller scroller)
	{
		return packs.Count;
	}

	public override EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		StoreCategoryPuzzlePackCell cell = scroller.GetCellView(CellPrefab) as StoreCategoryPuzzlePackCell;
		PuzzlePack pack = packs[dataIndex];
		cell.StoreLocation.SetData(storeLocation.location, pack.DisplayName, pack.ID, dataIndex);
		cell.InitPackData(pack, imageCache);
		return cell;
	}

	/// <summary>
	/// The row's "See All" button.
	/// </summary>
	public void OpenCategory()
	{
		StoreManager.Instance.CurrentCategory = category;
		StoreManager.StoreEntryPath.PushLocation(storeLocation);
		JigsawMenuManager.Instance.PushPanel("Panel_STORE_CATEGORY");
	}
}
