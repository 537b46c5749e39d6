using System;
using System.Collections.Generic;
using System.Xml;

/// <summary>
/// The store's catalogue entries: categories of packs, marquee banners, marquee rows and the
/// store's layout. Each is read from the catalogue JSON or from a dict of the legacy plist.
/// </summary>
public class StoreData
{
	public class StoreCategory
	{
		public int ID;
		public string Name;
		public string ShortName;
		public List<int> PackIDs = new List<int>();

		List<PuzzlePack> packs;

		public StoreCategory()
		{
		}

		public StoreCategory(XmlNode dict)
		{
			Dictionary<string, XmlNode> values = ReadDict(dict);
			ID = ReadInt(values, "ID");
			Name = ReadText(values, "Name");
			ShortName = ReadText(values, "ShortName");
			PackIDs = ReadInts(values, "PackIDs");
		}

		public StoreCategory(int id, string name, string shortName, List<int> packIDs)
		{
			ID = id;
			Name = name;
			ShortName = shortName;
			PackIDs = packIDs;
		}

		/// <summary>
		/// Fixes the packs shown, in place of those named by PackIDs.
		/// </summary>
		public void SetPacks(List<PuzzlePack> puzzlePacks)
		{
			packs = puzzlePacks;
		}

		/// <summary>
		/// IDs of packs the catalogue does not hold are left out.
		/// </summary>
		public List<PuzzlePack> GetPacks()
		{
			if (packs != null)
			{
				return packs;
			}
			return UnitySingleton<PuzzlePackManager>.Instance.packsForIDs(PackIDs);
		}
	}

	public class Marquee
	{
		public enum MarqueeType
		{
			App,
			PuzzlePack
		}

		public int ID;
		public int TargetID;
		public string URL_Android;
		public MarqueeType marqueeType;

		public Marquee()
		{
		}

		public Marquee(XmlNode dict)
		{
			Dictionary<string, XmlNode> values = ReadDict(dict);
			ID = ReadInt(values, "ID");
			TargetID = ReadInt(values, "TargetID");
			URL_Android = ReadText(values, "URL_Android");
			Enum.TryParse(ReadText(values, "Type"), true, out marqueeType);
		}
	}

	public class MarqueeSection
	{
		public int ID;
		public int DisplayMax;
		public List<int> MarqueeIDs = new List<int>();

		List<int> showingIDs;

		public MarqueeSection()
		{
		}

		public MarqueeSection(XmlNode dict)
		{
			Dictionary<string, XmlNode> values = ReadDict(dict);
			ID = ReadInt(values, "ID");
			DisplayMax = ReadInt(values, "DisplayMax");
			MarqueeIDs = ReadInts(values, "MarqueeIDs");
		}

		/// <summary>
		/// The banners shown: those of MarqueeIDs the catalogue holds, as of the last
		/// UpdateShowingIDs.
		/// </summary>
		public List<int> GetMarqueeIDs()
		{
			if (showingIDs == null)
			{
				UpdateShowingIDs();
			}
			return showingIDs;
		}

		public void UpdateShowingIDs()
		{
			showingIDs = MarqueeIDs.FindAll(id => UnitySingleton<JigsawDataManager>.Instance.GetMarqueeStoreDataForId(id) != null);
		}
	}

	public class StoreSection
	{
		public enum SectionType
		{
			Category,
			Marquee
		}

		public SectionType sectionType;
		public int ID;

		public StoreSection()
		{
		}

		public StoreSection(XmlNode dict)
		{
			Dictionary<string, XmlNode> values = ReadDict(dict);
			ID = ReadInt(values, "ID");
			Enum.TryParse(ReadText(values, "Type"), true, out sectionType);
		}

		public StoreSection(SectionType type, int id)
		{
			sectionType = type;
			ID = id;
		}
	}

	/// <summary>
	/// A plist dict's children alternate as key node then value node.
	/// </summary>
	static Dictionary<string, XmlNode> ReadDict(XmlNode dict)
	{
		Dictionary<string, XmlNode> values = new Dictionary<string, XmlNode>();
		for (int i = 0; i + 1 < dict.ChildNodes.Count; i += 2)
		{
			values[dict.ChildNodes[i].InnerText] = dict.ChildNodes[i + 1];
		}
		return values;
	}

	static string ReadText(Dictionary<string, XmlNode> values, string key)
	{
		XmlNode node;
		return values.TryGetValue(key, out node) ? node.InnerText : string.Empty;
	}

	static int ReadInt(Dictionary<string, XmlNode> values, string key)
	{
		int value;
		int.TryParse(ReadText(values, key), out value);
		return value;
	}

	static List<int> ReadInts(Dictionary<string, XmlNode> values, string key)
	{
		List<int> ints = new List<int>();
		XmlNode array;
		if (values.TryGetValue(key, out array))
		{
			foreach (XmlNode item in array.ChildNodes)
			{
				ints.Add(int.Parse(item.InnerText));
			}
		}
		return ints;
	}
}
