using System.Collections.Generic;

public class PlistData {
	public SerializableDictionary<int, PuzzlePack> allPuzzlePacks;
	public SerializableDictionary<int, PremiumBundle> allPremiumBundles;
	public SerializableDictionary<int, StoreData.StoreCategory> storeCategories;
	public SerializableDictionary<int, StoreData.Marquee> marquees;
	public SerializableDictionary<int, StoreData.MarqueeSection> marqueeSections;
	public List<StoreData.StoreSection> storeLayout;
	public List<int> categoryOrder;

	/// <summary>
	/// Loads the data from a JSONdeserialized objec.
	/// </summary>
	/// <param name="plistjsondata">Plistjsondata.</param>
	public void LoadDataFromJSON(PlistJSON plistjsondata) {

		allPuzzlePacks = new SerializableDictionary<int, PuzzlePack>( );
		foreach (PuzzlePack puzzlepack in plistjsondata.Packs) {
			// Add throws on a duplicate ID, so a repeated ID in the downloaded data stops the load
			// partway.
			allPuzzlePacks.Add (puzzlepack.ID, puzzlepack);
		}



		allPremiumBundles = new SerializableDictionary<int, PremiumBundle> ();
		// we need to convert the JSON dictionary to an Int dictionary since we will need that later for searches, also easier in C#
		foreach (PremiumBundle bundle in plistjsondata.UpgradeBundles) {
			allPremiumBundles.Add (bundle.ID, bundle);
		}

		storeCategories = new SerializableDictionary<int, StoreData.StoreCategory> ();
		foreach (StoreData.StoreCategory category in plistjsondata.Categories) {
			storeCategories.Add (category.ID, category);
		}

		marquees = new SerializableDictionary<int, StoreData.Marquee> ();
		foreach (StoreData.Marquee marquee in plistjsondata.Marquees) {
			marquees.Add (marquee.ID, marquee);
		}

		marqueeSections = new SerializableDictionary<int, StoreData.MarqueeSection> ();
		foreach (StoreData.MarqueeSection marqueeSection in plistjsondata.MarqueeSections) {
			marqueeSections.Add (marqueeSection.ID, marqueeSection);
		}

		// we need to convert the Json array into a list since that's what we will actually be using
		storeLayout = new List<StoreData.StoreSection> (plistjsondata.StoreLayout);

		// Without an explicit order, categories follow their order in the store layout.
		if (plistjsondata.CategoryOrder == null) {
			// Populate an empty category order array based on the store layout
			categoryOrder = new List<int> ();
			for (int i = 0; i < storeLayout.Count; i++) {
				if (storeLayout [i].sectionType == StoreData.StoreSection .SectionType.Category) {
					int id = storeLayout [i].ID;
					// Sections with ID 0 are skipped and never appear in the order.
					if (id == 0) {
						// We originally included a serialized variable set a -1 in the store category object, so we should skip those
						continue;
					}
					categoryOrder.Add (id);
				}
			}
		} else {
			categoryOrder = new List<int> (plistjsondata.CategoryOrder);
		}
	}
}
