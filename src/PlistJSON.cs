/// <summary>
/// Raw arrays deserialized from JSON. PlistData.LoadDataFromJSON turns them into ID-keyed
/// dictionaries and lists.
/// </summary>
public class PlistJSON {
	public PuzzlePack[] Packs;
	public PremiumBundle[] UpgradeBundles;
	public StoreData.StoreCategory[] Categories;
	public StoreData.Marquee[] Marquees;
	public StoreData.MarqueeSection[] MarqueeSections;
	public StoreData.StoreSection[] StoreLayout;
	public int[] CategoryOrder;
}
