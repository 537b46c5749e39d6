using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Pridedex.Logging;
#if I_UNITY_PURCHASING
using UnityEngine.Purchasing;
using Pridedex.IAP;
#endif

using Newtonsoft.Json;
using Pridedex;

using IXTADOR.Core.Data;

public class JigsawDataManager : UnitySingleton<JigsawDataManager>,IDownloadListener 
{
#region Constants
	public static string PACKS_PLIST_ELEMENT = "Packs";
	public static string UPGRADEBUNDLES_PLIST_ELEMENT = "UpgradeBundles";
	public static string CATEGORIES_PLIST_ELEMENT = "Categories";
	public static string MARQUEES_PLIST_ELEMENT = "Marquees";
	public static string MARQUEESECTIONS_PLIST_ELEMENT = "MarqueeSections";
	public static string STORELAYOUT_PLIST_ELEMENT = "StoreLayout";
#endregion

    public delegate void OnPlistDownloadCompletedHandler();
    public event OnPlistDownloadCompletedHandler OnPlistDownloadCompleted;
    public event OnPlistDownloadCompletedHandler OnPlistDownloadFailed;


#region Member Variables
	//StoreLayout and categories
	private SerializableDictionary<int, StoreData.StoreCategory> storeCategories;
	private SerializableDictionary<int, StoreData.Marquee> marquees;
	private SerializableDictionary<int, StoreData.MarqueeSection> marqueeSections;
	private List<StoreData.StoreSection> storeLayout;
	private List<int> categoryOrder;
    private int NumberRecommendedPacks = 30;
					
	public bool dataLoaded = false;

	static public bool PListFromResource = false;

    StoreData.StoreCategory cachedRecommendedCategory = null;
    #endregion

    public StoreData.StoreCategory RecommendedCategory
    {
        get
        {
            if (cachedRecommendedCategory == null)
            {
                Journal.LogInfo(this, "Calculating cachedRecommendedCategory");
                cachedRecommendedCategory = new StoreData.StoreCategory();
                cachedRecommendedCategory.Name = "Recommended";
                cachedRecommendedCategory.ShortName = "Recommended";
                cachedRecommendedCategory.ID = -1;
                cachedRecommendedCategory.PackIDs = new List<int>();
                cachedRecommendedCategory.SetPacks(UnitySingleton<PuzzlePackManager>.Instance.GetSortedRecommendedPacks());
            }
            return cachedRecommendedCategory;
        }
    }

    public void Initialize()
    {
        storeCategories = new SerializableDictionary<int, StoreData.StoreCategory>();
        marquees = new SerializableDictionary<int, StoreData.Marquee>();
        marqueeSections = new SerializableDictionary<int, StoreData.MarqueeSection>();
        storeLayout = new List<StoreData.StoreSection>();

        parsePuzzlesPlist();
        downloadPuzzlesPlist(); //this calls update packs which can update store layout on success / failure
    }

    public void downloadPuzzlesPlist()
    {
        string serverHash = CheckinData.CurCheckinData.AppBehavior.PuzzlePlistHash;
        DataVar<string> localHashVar = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.PLIST_VERSION_HASH, true);
        string localHashStr = localHashVar.Value;

        bool cached = (serverHash == localHashStr);
        if(String.IsNullOrEmpty(serverHash))
        {   
            cached = false;
        }

        if(!UnitySingleton<NetworkManager>.Instance.IsInternetAvailable())
        {
            cached = true;
        }
        

        Journal.LogInfo(this, "server: " + serverHash + " | local: " + localHashStr + " " + cached.ToString());

        DownloadAbstract existingDownload = UnitySingleton<DownloadManager>.Instance.FindDownload(JigsawConstants.API.PUZZLE_PACKS_PLIST_PHP);
        if(existingDownload == null)
        {
            existingDownload = new PuzzlePackPlistDownload();
            existingDownload.RegisterDownloadListener(this);
            UnitySingleton<DownloadManager>.Instance.Download(existingDownload, !cached, false, false);            
        }   
        else
        {
            existingDownload.RegisterDownloadListener(this);
        }     
    }

    public bool GeneratePlistFileFromXML(string xmldatastring)
    {
        string filename = PuzzlePackPlistDownload.GetPuzzlePackPlistJSONFullPath();

        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        //hack to get title down for loadxml (Would be better to add google dtd or parse specfic tags
        xmldatastring = xmldatastring.Replace("DOCTYPE", "--");
        xmldatastring = xmldatastring.Replace(".dtd\"", "--");

        //hack - want to include the plist in the dtd and important but adding for now, will remove when formatted to parse correctly via dtd
        xmldatastring = xmldatastring.Replace("<plist version=\"1.0\">", "<array>");
        xmldatastring = xmldatastring.Replace("</plist>", "</array>");

        try { xmlDocument.LoadXml(xmldatastring); }
        catch(System.Exception ex) { Journal.LogError(this, "Failed to load plist xml file" + ex); return false;         }

        PlistData plistData = new PlistData();
        try
        {

            //load from xml and create json
            for (int i = 0; i < xmlDocument.DocumentElement.ChildNodes.Count; i++)
            {
                //Node is <array>
                XmlNode arrayNode = xmlDocument.DocumentElement.ChildNodes[i];
                if (arrayNode.Name == "array")
                {
                    for (int j = 0; j < arrayNode.ChildNodes.Count; j++)
                    {
                        XmlNode dictNode = arrayNode.ChildNodes[j];

                        for (int k = 0; k < dictNode.ChildNodes.Count - 1; k++)
                        {
                            XmlNode keyNode = dictNode.ChildNodes[k];
                            if (keyNode.InnerText == PACKS_PLIST_ELEMENT)
                            {
                                UnitySingleton<PuzzlePackManager>.Instance.ParsePacks(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.allPuzzlePacks = UnitySingleton<PuzzlePackManager>.Instance.AllPuzzlePacks;
                            }

                            else if (keyNode.InnerText == UPGRADEBUNDLES_PLIST_ELEMENT)
                            {
                                UnitySingleton<PremiumBundleManager>.Instance.ParsePremiumBundles(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.allPremiumBundles = UnitySingleton<PremiumBundleManager>.Instance.allPremiumBundles;
                            }

                            else if (keyNode.InnerText == CATEGORIES_PLIST_ELEMENT)
                            {
                                parseStoreCategories(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.storeCategories = storeCategories;
                            }
                            else if (keyNode.InnerText == MARQUEES_PLIST_ELEMENT)
                            {
                                parseMarquees(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.marquees = marquees;
                            }
                            else if (keyNode.InnerText == MARQUEESECTIONS_PLIST_ELEMENT)
                            {
                                parseMarqueeSections(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.marqueeSections = marqueeSections;
                            }
                            else if (keyNode.InnerText == STORELAYOUT_PLIST_ELEMENT)
                            {
                                parseStoreLayout(keyNode, dictNode.ChildNodes[k + 1]);
                                plistData.storeLayout = storeLayout;
                                plistData.categoryOrder = categoryOrder;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception ex) { Journal.LogError(this, "Failed to parse plist xml file" + ex); return false; }

        File.WriteAllText(filename, JsonConvert.SerializeObject(plistData, Newtonsoft.Json.Formatting.Indented));
        Journal.LogInfo(this, "writing xml plist data to  " + filename);
        return true;
    }

    public bool GeneratePlistFileFromJSON(string jsondatastring)
    {
        string filename = PuzzlePackPlistDownload.GetPuzzlePackPlistJSONFullPath();

        try
        {
            PlistJSON plistJSON = JsonConvert.DeserializeObject<PlistJSON>(jsondatastring);
            PlistData plistData = new PlistData();
            plistData.LoadDataFromJSON(plistJSON);

            File.WriteAllText(filename, JsonConvert.SerializeObject(plistData));
            Journal.LogInfo(this, "writing json plist data to  " + filename);
        }
        catch(System.Exception ex) { Journal.LogError(this, "Error parsing downloaded json plist data " + ex.Message); return false; }
        return true;
    }

    public void ResetRecommendedCategory()
    {
        cachedRecommendedCategory = null;
    }

    public void parsePuzzlesPlist()
    {
        ResetRecommendedCategory();

        PListFromResource = false;

        string plistdatastring = string.Empty;
        string filename = PuzzlePackPlistDownload.GetPuzzlePackPlistJSONFullPath();
        string xmlfilename = PuzzlePackPlistDownload.GetPuzzlePackPlistFullPath();
        //always do JSON but partial support for XML
        if (File.Exists(filename))
        {
            Journal.LogInfo(this, "Loading plist data from  " + filename);
            plistdatastring = File.ReadAllText(filename);
        }
        else if (File.Exists(xmlfilename))
        {
            Journal.LogInfo(this, "converting xml plist data from  " + xmlfilename);
            //cleanup all files, we are downloading one, or not
            string xmldatastring = File.ReadAllText(xmlfilename);
            if (GeneratePlistFileFromXML(xmldatastring))
            {
                File.Delete(xmlfilename);
                addAllStoreCategory();
                dataLoaded = true;
                return;
            }
        }

        //we didnt have a saved file, load from resources
        if (String.IsNullOrEmpty(plistdatastring))
        {
            Journal.LogInfo(this, "Loading plist data from resources");
            plistdatastring = Resources.Load<TextAsset>("PuzzlePacksJSON").text;
            PListFromResource = true;
            File.WriteAllText(filename, plistdatastring);
        }

        PlistData plistData = JsonConvert.DeserializeObject<PlistData>(plistdatastring);
        
        UnitySingleton<PuzzlePackManager>.Instance.ParsePacks(plistData);
        UnitySingleton<PremiumBundleManager>.Instance.ParsePremiumBundles(plistData);
        storeCategories = plistData.storeCategories;
        marquees = plistData.marquees;
        marqueeSections = plistData.marqueeSections;
        storeLayout = plistData.storeLayout;
        categoryOrder = plistData.categoryOrder;


        addAllStoreCategory();

        dataLoaded = true;
    }
	
#region Parse bundles



	private void parseBundles(XmlNode bundleKey, XmlNode bundlesArray)
	{	
	}
#endregion

#region Parse Store Categories

	void parseStoreCategories(XmlNode categoriesKey, XmlNode categoriesArray)
	{
		for(int i = 0; i < categoriesArray.ChildNodes.Count; i++) 
		{
			XmlNode categoryNode = categoriesArray.ChildNodes[i];
			StoreData.StoreCategory category = new StoreData.StoreCategory(categoryNode);
			
			int id = category.ID;
			if(!storeCategories.ContainsKey(id))
				storeCategories.Add(id, category);
			else
				storeCategories[id] = category;
		}
	}

	void addAllStoreCategory()
	{
		List<int> allPackIDs = new List<int>();

		for(int c = 0; c < categoryOrder.Count; c++)
		{
			int id = categoryOrder[c];
			if(id == 0 /*RECOMMENDED_CATEGORY_ID*/) //skip the recommended cat
				continue;

			StoreData.StoreCategory cat = storeCategories[id];
		
			for(int i = 0; i < cat.PackIDs.Count; i++)
			{
				if(!allPackIDs.Contains(cat.PackIDs[i]))
					allPackIDs.Add(cat.PackIDs[i]);
			}
		}

		// this could be additional, unasigned packs (from a firebase update / hotfix)
        List<PuzzlePack> allPacks = UnitySingleton<PuzzlePackManager>.Instance.GetAllPuzzlePacks();
        for(int i = 0; i < allPacks.Count; i++)
        {
            if(allPacks[i].HideInStore)
            {
                continue;
            }
            if(!allPackIDs.Contains(allPacks[i].ID))
            {
                allPackIDs.Add(allPacks[i].ID);
            }
        }



        StoreData.StoreCategory allCategory = new StoreData.StoreCategory(int.MaxValue, "All Puzzles", "All Puzzles", allPackIDs);
        
		int allCategoryId = allCategory.ID;
		if(!storeCategories.ContainsKey(allCategoryId))
			storeCategories.Add(allCategoryId, allCategory);
		else
			storeCategories[allCategoryId] = allCategory;

		StoreData.StoreSection layoutSection = new StoreData.StoreSection(StoreData.StoreSection.SectionType.Category, int.MaxValue);
		storeLayout.Add(layoutSection);
	}

#endregion
	
#region StoreMarquees

	void parseMarquees(XmlNode marqueesKey, XmlNode marqueesArray)
	{
		for(int i = 0; i < marqueesArray.ChildNodes.Count; i++) 
		{
			XmlNode marqueeNode = marqueesArray.ChildNodes[i];
			StoreData.Marquee newMarquee = new StoreData.Marquee(marqueeNode);
			
                if(newMarquee.marqueeType == StoreData.Marquee.MarqueeType.App)
                {
                    if(String.IsNullOrEmpty(newMarquee.URL_Android))
                        continue;
                }

			int id = newMarquee.ID;
			if(!marquees.ContainsKey(id))
				marquees.Add(id, newMarquee);
			else
				marquees[id] = newMarquee;
		}
	}

	void parseMarqueeSections(XmlNode marqueeSectionsKey, XmlNode marqueeSectionsArray)
	{
		for(int i = 0; i < marqueeSectionsArray.ChildNodes.Count; i++) 
		{
			XmlNode sectionNode = marqueeSectionsArray.ChildNodes[i];
			StoreData.MarqueeSection marqueeSection = new StoreData.MarqueeSection(sectionNode);
			
			int id = marqueeSection.ID;
			if(!marqueeSections.ContainsKey(id))
				marqueeSections.Add(id, marqueeSection);
			else
				marqueeSections[id] = marqueeSection;

			//Remove any invalid marquees (e.g. app marquees non valid for the current build) 
			for(int m = 0; m < marqueeSections[id].MarqueeIDs.Count; m++)
			{
				int marqueeID = marqueeSections[id].MarqueeIDs[m];
				if(!marquees.ContainsKey(marqueeID))
				{
					marqueeSections[id].MarqueeIDs.Remove(marqueeID);
					m--;
				}
			}
		}
	}
	
	void parseStoreLayout(XmlNode storeLayoutKey, XmlNode storeLayoutArray)
	{
		storeLayout.Clear();
		
		if(categoryOrder == null)
			categoryOrder = new List<int>();
		else
			categoryOrder.Clear();

		for(int i = 0; i < storeLayoutArray.ChildNodes.Count; i++) 
		{
			XmlNode layoutNode = storeLayoutArray.ChildNodes[i];
			StoreData.StoreSection storeElement = new StoreData.StoreSection(layoutNode);
			storeLayout.Add(storeElement);

			if(storeElement.sectionType == StoreData.StoreSection.SectionType.Category)
			{
				int id = storeElement.ID;

				//condition added because recommended cats are no longer coming down. See if we can remove from list now
				if(id == 0 /*RECOMMENDED_CATEGORY_ID*/) //skip the recommended cat
					continue;

				categoryOrder.Add(id);
			}
		}
	}

#endregion

	public SerializableDictionary<int, StoreData.StoreCategory> storeCategoriesDictionary()
	{
		return storeCategories;
	}

	//=====================MARQUEES=====================
	public SerializableDictionary<int, StoreData.Marquee> marqueesDictionary()
	{
		return marquees;
	}
	
	public StoreData.Marquee GetMarqueeStoreDataForId(int id)
	{
		if (marquees.ContainsKey(id))
			return marquees[id];

		return null;
	}
    public StoreData.Marquee GetMarqueeStoreDataForPackId(int packid)
    {
        foreach (KeyValuePair<int,StoreData.Marquee> kvp in marquees)
        {
            if (kvp.Value.TargetID == packid)
            {
                return kvp.Value;
            }
        }
        return null;
    }
    public SerializableDictionary<int, StoreData.MarqueeSection> marqueeSectionsDictionary()
	{
		return marqueeSections;
	}
	
	public List<StoreData.StoreSection> storeLayoutList()
	{
		return storeLayout;
	}
	
	void fileNotFound(string filename)
	{
		Journal.LogInfo(this, string.Format("Resource file not found: {0}", filename));
	}
	
	string GetiPhoneDocumentsPath() 
	{
        string dataPath = Application.dataPath.Substring(0, Application.dataPath.Length - 5);
        dataPath = dataPath.Substring(0, dataPath.LastIndexOf('/'));
		return (dataPath + "/Documents");
	}

    public void OnDownloadFailure(DownloadAbstract argDownload, DownloadResult argResult, string argMessage)
    {
        if (OnPlistDownloadFailed != null) OnPlistDownloadFailed();
    }

    public void OnDownloadProgress(float argProgress)
    {
        //Nothing to do here
    }

    public void OnDownloadSuccesss(DownloadAbstract argDownload, DownloadResult argResult, byte[] argData)
    {
        Journal.LogDebug(this, "PList downloaded or loaded from file");
        PlayerPrefsAdditions.SetDateTime("PUZZLE_PACK_PLIST_LAST_DOWNLOADED", DateTime.UtcNow);

        DataVar<string> localHashVar = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.PLIST_VERSION_HASH, true); 
        localHashVar.Value = CheckinData.CurCheckinData.AppBehavior.PuzzlePlistHash;

        parsePuzzlesPlist();
        UnitySingleton<PuzzlePackManager>.Instance.SyncOwnedPacksWithFiles();

        StoreManager.Instance.Initialize();

        if (OnPlistDownloadCompleted != null) OnPlistDownloadCompleted();
    }
}
