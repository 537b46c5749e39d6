/*
 * Describes a store puzzle pack, built either from a key/value XML node or by JSON
 * deserialization, and loads its puzzle list on demand. CheckAndGetPuzzles first tries the locally
 * stored list through LoadPuzzlesFromFile and otherwise downloads it. Callers' callbacks are
 * queued until DetailsDownloadedCallback runs them once. The pack is linked to an OwnedPuzzlePack
 * record, which it gets from PuzzlePackManager when a purchase, free download or unowned download
 * needs one. Download work is then handed to that record. Static helpers build the local paths,
 * file names and store identifiers keyed by pack ID.
 */
using System;
using System.IO;
using System.Xml;                   // Needed for XML access (i.e. XmlNode)
using System.Collections.Generic;   // Needed for generic lists (i.e. List<int>)
using UnityEngine;
using UnityEngine.UI;
using Pridedex.Logging;
using Jigsaw.UI;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

/// <summary>
/// Shape of a downloaded puzzle-list file. String fields missing from the JSON keep their
/// empty-string defaults, and LoadPuzzlesFromFile rejects a file with an empty packid or no
/// puzzles.
/// </summary>
[Serializable]
public class PuzzlePackDataJSON
{
    public List<Puzzle> puzzles;
    public string editdate = string.Empty;
    public string packid = string.Empty;
    public string packname = string.Empty;
    public string description = string.Empty;
}

/// <summary>
/// Members marked JsonIgnore or NonSerialized stay out of saved pack data. The owned-pack link and
/// puzzle type are set again at runtime through OwnedPack and InitPuzzleData.
/// </summary>
[Serializable]
public class PuzzlePack : PurchasableItem
{
    public int ID;                  // Unique ID used for deterministically referring to a particular pack
    public string Keywords;         // List of comma-separated keywords associated with this pack of puzzles
    /// <summary>
    /// PuzzlePackResourcesLoaded uses this to work out how many images to expect on disk.
    /// </summary>
    public int Count;               // number of puzzles in the pack
    public string EditedDateUTC = string.Empty; // attribute representing datetime in en-EN this pack was edited on the server
    public List<int> Recommended;   // other packs likely to be of interest given current pack
    
    [JsonIgnore]
    private string displayName;
    [JsonIgnore]
    public int SortOrder;           // desired order for displaying 
    public List<Puzzle> Puzzles;    // list of individual puzzles in pack
    public string StoreTag;
    [JsonIgnore]
    public PackDownloadStatus DownloadStatus;
    [NonSerialized]
    [JsonIgnore]
    private PuzzleType puzzleType;
    [NonSerialized]
    [JsonIgnore]
    // we keep a reference to that owned puzzlepack that references the same purchasable pack, this will be set when we own the pack
    private OwnedPuzzlePack _ownedPack;
    
    public bool HideInStore;
    public bool IsAdvent;
    public bool PremiumLocked;      // Is it locked out with premium unlock popup?

    public enum StoreTagTypes
    {
        None = 0,
        New = 1,
        Free = 2,
        Sale = 3,
        Hot = 4,

    }

    private const string puzzlePackIdentifierFormat = ".iap.pack_{0}";

    public PuzzlePack()
    {
    }

    public PuzzlePack(XmlNode packDictionary)
    {
        Puzzles = new List<Puzzle>();
        StoreTag = string.Empty;
        UpdateDataWithXML(packDictionary);
    }

    /// <summary>
    /// Non-null only while a puzzle-list fetch is running; CheckAndGetPuzzles uses it to join that
    /// fetch instead of starting another.
    /// </summary>
    private PuzzlePackPuzzlelistDownload packDetailsDownload = null;

    [JsonIgnore]
    public string DisplayName
    {
        get
        {
            // Null or empty falls back to Name, so calling SetDisplayName with an empty string
            // restores the default.
            if (string.IsNullOrEmpty(displayName))
            {
                return Name;
            }
            return displayName;
        }
    }

    [JsonIgnore]
    public long? LastPlayed { get; set; }
    [JsonIgnore]
    public float? DownloadPercentage { get; set; }
    [JsonIgnore]
    public PuzzleType PackPuzzleType
    {
        get
        {
            return puzzleType;
        }
        // Setting the type also pushes it to every puzzle already in the list, so Puzzles must be
        // assigned first for new puzzles to receive it.
        set
        {
            this.puzzleType = value;
            if (Puzzles != null)
            {
                foreach(Puzzle p in this.Puzzles)
                {
                    p.SetPuzzleType(value);
                }
            }
        }        
    }

    [JsonIgnore]
    public OwnedPuzzlePack OwnedPack
    {
        get
        {
            // An ID of 0 or less never has an owned record. A null manager result is not cached,
            // so the lookup repeats on each read.
            if (_ownedPack == null)
            {
                if (ID <= 0)
                {
                    return null;
                }

                _ownedPack = PuzzlePackManager.Instance.ownedPackForID(ID);
            }

            return _ownedPack;
        }              
    }

    /// <summary>
    /// Each puzzle gets its back-reference to this pack before the type is applied through the
    /// setter.
    /// </summary>
    public void InitPuzzleData(PuzzleType pt)
    {
        if(Puzzles != null)
        {
            foreach (Puzzle p in Puzzles)
            {
                p.SetPack(this);
            }
        }

        PackPuzzleType = pt;
    }

    public PuzzlesCellType GetCellType()
    {
        // Names are tested in order and the first match wins; any other name is an ordinary pack.
        if(this.Name == JigsawConstants.SpecialPackNames.PUZZLE_PACK)
        {
            return PuzzlesCellType.JigsawTour;
        }
        if (this.Name == JigsawConstants.SpecialPackNames.TOURNAMENT)
        {
            return PuzzlesCellType.Tournament;
        }
        if (this.Name == PuzzlesCellType.Upgrade.ToString())
        {
            return PuzzlesCellType.Upgrade;
        }
        if (this.Name == PuzzlesCellType.Store.ToString())
        {
            return PuzzlesCellType.Store;
        }
        if (this.Name == PuzzlesCellType.CreateYourOwn.ToString())
        {
            return PuzzlesCellType.CreateYourOwn;
        }

        return PuzzlesCellType.PuzzlePack;
    }

    public void SetOwnedPack(OwnedPuzzlePack op)
    {
        _ownedPack = op;
    }

    /// <summary>
    /// For ID 7 this is the app identifier followed by ".iap.pack_7", the same string
    /// GetInAppPurchaseID returns.
    /// </summary>
    public override string Sku
    {
        get { return Application.identifier + string.Format(puzzlePackIdentifierFormat, ID.ToString()); }
    }

    ~PuzzlePack()
    {
        // Detaches the completion handler from a fetch still pending when the pack is finalized.
        if (packDetailsDownload != null)
        {
            packDetailsDownload.UnregisterCompleteAction(DetailsDownloadedCallback);
            packDetailsDownload = null;
        }
    }

    public void SetDisplayName(string newDisplayName)
    {
        displayName = newDisplayName;
    }

    /// <summary>
    /// Linear scan of the manager's start-free ID list.
    /// </summary>
    public bool IsStartFree()
    {
        foreach (int id in PuzzlePackManager.Instance.StartFreePackIDs)
        {
            if (id == ID)
            {
                return true;
            }
        }
        return false;
    }

    public bool ContainsPuzzle(string puzzlename)
    {
        foreach (Puzzle p in Puzzles)
        {
            if (p.Name == puzzlename)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// For ID 12 this gives persistentDataPath plus "/PuzzlePacks/12/", the directory
    /// OwnedPuzzlePack.DeletePack removes recursively.
    /// </summary>
    public static string PuzzlePackLocalDataPath(int argPackId)
    {
        // this is the packID, which is unique, so create a directory for it on the device and store all images in it
        return Application.persistentDataPath + "/PuzzlePacks/" + argPackId.ToString() + "/";
    }

    public static string PuzzlePackThumbLocalDataPath(int argPackId)
    {
        // this is the packID, which is unique, so create a directory for it on the device and store all images in it
        return Application.persistentDataPath + "/PuzzlePacks/" + argPackId.ToString() + "/ThumbnailImages/";
    }

    public static string PuzzlePackThumbFilenameGenerator(int argPackId)
    {
        return PuzzleThumbFilenameGenerator(argPackId, 1);
    }

    /// <summary>
    /// ID 12 with index 3 gives "Thumb-Pack12-3.jpg"; the pack thumbnail uses index 1.
    /// </summary>
    public static string PuzzleThumbFilenameGenerator(int argPackId, int argPuzzleIndex)
    {
        return "Thumb-Pack" + argPackId.ToString() + "-" + argPuzzleIndex.ToString() + ".jpg";
    }

    public static string PuzzlePreviewFilenameGenerator(int argPackId, int argPuzzleIndex, bool showopened)
    {
        if (showopened)
        {
            return "Preview-Open-Pack" + argPackId.ToString() + "-" + argPuzzleIndex.ToString() + ".jpg";
        }

        return "Preview-Pack" + argPackId.ToString() + "-" + argPuzzleIndex.ToString() + ".jpg";
    }

    /// <summary>
    /// ID 12 gives "Pack12.zip", the same name OwnedPuzzlePack.DeletePack deletes from the
    /// PuzzlePackZip folder.
    /// </summary>
    public static string PuzzlePackFilenameGenerator(int argPackId)
    {
        return "Pack" + argPackId.ToString() + ".zip";
    }

    public static string PuzzlePackPuzzlesFilenameGenerator(int argPackId)
    {
        return "Pack" + argPackId.ToString() + ".json";
    }

    /// <summary>
    /// Only these four exact, case-sensitive strings load a banner; any other string returns null
    /// without calling Resources.
    /// </summary>
    public static Image GetImageForTag(string tagId)
    {
        string tagimage = string.Empty;

        switch (tagId)
        {
            case "Free": tagimage = "images/bannerFree"; break;
            case "Hot": tagimage = "images/bannerHot"; break;
            case "Sale": tagimage = "images/bannerSale"; break;
            case "New": tagimage = "images/bannerNew"; break;
        }

        if (tagimage == string.Empty)
        {
            return null;
        }

        return Resources.Load<Image>(tagimage);
    }

    public static Image GetImageForTag(int tagId)
    {
        string tagimage = string.Empty;
        // The number is cast to StoreTagTypes, so 1 loads New, 2 Free, 3 Sale and 4 Hot, while 0
        // returns null.
        switch ((StoreTagTypes)tagId)
        {
            case StoreTagTypes.None: return null;
            case StoreTagTypes.Free: tagimage = "images/bannerFree"; break;
            case StoreTagTypes.Hot: tagimage = "images/bannerHot"; break;
            case StoreTagTypes.Sale: tagimage = "images/bannerSale"; break;
            case StoreTagTypes.New: tagimage = "images/bannerNew"; break;
        }
               
        return Resources.Load<Image>(tagimage);
    }

    public bool PuzzleListLoaded()
    {
        // A null list and an empty list both count as not loaded, which matches
        // LoadPuzzlesFromFile refusing a file with no puzzles.
        if (this.Puzzles != null && this.Puzzles.Count > 0)
        {
            return true;
        }
        return false;
    }

    private List<Action<PuzzlePack>> packDetailsDownloadCallbackList = new List<Action<PuzzlePack>>();

    public void RegisterPackDetailsDownloadCallback(Action<PuzzlePack> callback)
    {        
        // Duplicates are logged and dropped, so each delegate runs once per fetch; a second null
        // callback is rejected the same way.
        if (packDetailsDownloadCallbackList.Contains(callback))
        {
            Journal.LogError(this, "PackDetailsDownloadCallback already exist for pack " + this.Name);
            return;
        }
        packDetailsDownloadCallbackList.Add(callback);        
    }

    public void UnregisterPackDetailsDownloadCallback(Action<PuzzlePack> callback)
    {        
        if (packDetailsDownloadCallbackList.Contains(callback))
        {
            packDetailsDownloadCallbackList.Remove(callback);
        }
    }

    private void CallPackDetailsDownloadCallback()
    {
        int count = packDetailsDownloadCallbackList.Count;
        // Runs the newest registration first and skips null entries. The list is then emptied, so
        // every waiting callback fires once per fetch.
        for (int i = count - 1; i >= 0; i--)
        {
            packDetailsDownloadCallbackList[i]?.Invoke(this);
        }        
        packDetailsDownloadCallbackList.Clear();
    }

    public void DetailsDownloadedCallback(byte[] data, DownloadResult result)
    {
        // Loads without the edit-date check, since this file was just downloaded. Callbacks run on
        // every path, whether the load succeeded or not, so waiting callers must test
        // PuzzleListLoaded themselves.
        if ((!PuzzleListLoaded()) && (result == DownloadResult.SUCCESS))
        {
            if (packDetailsDownload.FileExists())
            {
                LoadPuzzlesFromFile(packDetailsDownload.LocalDownloadPath(), packDetailsDownload, false);
                CallPackDetailsDownloadCallback();
                packDetailsDownload = null;
                return;
            }
        }
        else
        {
            Journal.LogError(this, "Download failed for " + this.Name);
        }
        packDetailsDownload = null;
        CallPackDetailsDownloadCallback();
    }

    public void CheckAndGetPuzzles(Action<PuzzlePack> callback)
    {
        // ID 0 is answered at once without any loading; IsStreamingAssetPuzzle treats that ID as a
        // streaming-asset pack.
        if (ID == 0)
        {
            if (callback != null)
            {
                callback(this);
            }
            return;
        }

        if (!PuzzleListLoaded())
        {
            // If already downloading
            if (packDetailsDownload != null)
            {
                // A request while a fetch is running joins it and does not start a second one.
                RegisterPackDetailsDownloadCallback(callback);
                return;
            }

            packDetailsDownload = new PuzzlePackPuzzlelistDownload(ID);
            if (packDetailsDownload.FileExists())
            {
                // A local copy that parses answers the caller at once. That load also compares
                // edit dates and may start a background refresh.
                if (LoadPuzzlesFromFile(packDetailsDownload.LocalDownloadPath(), packDetailsDownload, true))
                {
                    packDetailsDownload = null;
                    if (callback != null)
                    {
                        callback(this);
                    }
                    return;
                }
                else
                {
                    // A file that fails to load falls through to a fresh download below.
                    Debug.LogError("Found corrupted puzzle pack file = " + packDetailsDownload.LocalDownloadPath());
                }
            }

            // The caller is registered before the download starts so DetailsDownloadedCallback
            // finds it; a null callback is stored and skipped later.
            RegisterPackDetailsDownloadCallback(callback);            

            packDetailsDownload.RegisterCompleteAction(DetailsDownloadedCallback);
            DownloadManager.Instance.Download(packDetailsDownload, true, false, false);
        }
        else
        {
            if (callback != null)
            {
                callback(this);
            }
        }
    }

    /// <summary>
    /// Returns the position of the first puzzle whose Name matches, or -1 when none does or the
    /// list is null.
    /// </summary>
    public int GetPuzzleIndex(string puzzleID)
    {
        if (Puzzles != null)
        {
            for (int i = 0; i < Puzzles.Count; i++)
            {
                if (Puzzles[i].Name == puzzleID)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    public bool LoadPuzzlesFromFile(string filename, PuzzlePackPuzzlelistDownload download, bool checkupdate)
    {
        try
        {
            // Any exception, such as a missing file or malformed JSON, is caught below and
            // reported as false.
            string txt = System.IO.File.ReadAllText(filename);
            PuzzlePackDataJSON data = JsonConvert.DeserializeObject<PuzzlePackDataJSON>(txt);

            if (string.IsNullOrEmpty(data.packid) || (data.puzzles == null) || (data.puzzles.Count == 0))
            {
                return false;
            }

            // The list is replaced before PackPuzzleType is set so the setter reaches the new
            // puzzles.
            this.Puzzles = data.puzzles;
            this.Desc = data.description;

            // Start-free takes precedence over IsFree, and anything else counts as a paid
            // download.
            if (this.IsStartFree())
            {
                this.PackPuzzleType = PuzzleType.StartFree;
            }
            else if (this.IsFree)
            {
                this.PackPuzzleType = PuzzleType.FreeDownload;
            }
            else
            {
                this.PackPuzzleType = PuzzleType.PaidDownload;
            }


            foreach (Puzzle p in this.Puzzles)
            {
                p.PuzzlePackId = this.ID;
                p.SetPack(this);
            }
            
            
            if (checkupdate)
            {
                // check if a new file is available on the server ( and date is newer ) then trigger the download.
                string editeddateutc = PuzzlePackManager.Instance.GetEditedDateUTC(this.ID);
                // This is plain string inequality, so any different edit date, older or newer,
                // triggers the download again.
                if (data.editdate != editeddateutc)
                {
                    Journal.LogInfo(this, "New version PuzzlePackDetails downloaded triggered, old = " + data.editdate + " new = " + editeddateutc);
                    DownloadManager.Instance.Download(download, true, false, false);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("[PuzzlePack:LoadPuzzlesFromFile] Failed load from file e= " + e.Message);
            return false;
        }

        return true;
    }
    
    public PuzzlePackDownload DownloadPack(string argPopToPanel, bool argRedownload)
    {
        // no ownedpuzzle found for this pack? add it now
        if (OwnedPack == null)
        {
            UnityEngine.Debug.LogWarning("Downloading a not owned pack " + ID);
            // The new record is stored directly, so the OwnedPack read below returns it without a
            // manager lookup.
            _ownedPack = PuzzlePackManager.Instance.AquirePuzzle(this, true);
        }
        return OwnedPack.DownloadPack(argPopToPanel, argRedownload);
    }

    /// <summary>
    /// True as soon as the manager holds any owned record for this ID, whatever its download
    /// status.
    /// </summary>
    public bool IsPackPurchased()
    {
        OwnedPuzzlePack ownedPuzzlePack = PuzzlePackManager.Instance.GetOwnedPuzzle(this.ID);
        if (ownedPuzzlePack != null)
        {
            return true;
        }

        return false;
    }

    public bool PuzzlePackResourcesLoaded()
    {
        // Streaming-asset packs are reported as loaded without checking the disk.
        if (this.IsEmbeddedPuzzlePack() || this.IsStreamingAssetPuzzle())
        {
            return true;
        }

        string pack_localdatapath = PuzzlePackLocalDataPath(this.ID);
        if (!System.IO.Directory.Exists(PuzzlePackLocalDataPath(this.ID)))
        {
            UnityEngine.Debug.LogWarning("Dir missing  " + PuzzlePackLocalDataPath(this.ID));
            return false;
        }

        // Expects two matching .jpg files per puzzle, doubled when any Wrapped- image exists. With
        // Count 10 that is exactly 20 files, or 40 with wrapped images. Subdirectories are
        // searched too, and any other total, higher or lower, returns false.
        int totalimagecheck = this.Count * 2;
        int foundimages = 0;
        DirectoryInfo dir = new DirectoryInfo(pack_localdatapath);
        FileInfo[] info = dir.GetFiles("*", SearchOption.AllDirectories);
        bool usewrappedimages = false;
        foreach (FileInfo f in info)
        {
            if (f.Extension == ".jpg")
            {
                if (f.Name.StartsWith("Thumb-"))
                {
                    foundimages++;
                }
                else if (f.Name.StartsWith("Pack"))
                {
                    foundimages++;
                }
                else if (f.Name.StartsWith("Wrapped-"))
                {
                    usewrappedimages = true;
                    foundimages++;
                }
                else if (f.Name.StartsWith("Thumb-Wrapped-"))
                {
                    usewrappedimages = true;
                    foundimages++;
                }
            }
        }

        if (usewrappedimages)
        {
            totalimagecheck +=  this.Count * 2;
        }

        if (totalimagecheck == foundimages)
        {
            return true;
        }
        return false;
    }


    public static bool IsDownloaded(string packname)
    {
        // Only a name starting with "Pack", such as "Pack12-Animals", counts as a downloaded pack.
        if ((!string.IsNullOrEmpty(packname)) && packname.IndexOf("Pack") == 0)
        {
            return true;
        }
        return false;
    }

    public static int ExtractPackIDFromPackName(string packname)
    {
        if (!string.IsNullOrEmpty(packname))
        {
            if (packname.IndexOf("Pack") == 0)
            {
                // Downloaded pack -> Pack12-PackName		   
                int index = packname.IndexOf("-");
                // For "Pack12-Animals" the dash is at 6, so the text after "Pack" up to the dash
                // is "12" and parses to 12. "Pack-Animals" (dash at 4), a name with no dash, or
                // non-numeric digits all give 0.
                if (index > 4)
                {
                    string sub = packname.Substring(4, index - 4);
                    int packid = 0;
                    if (int.TryParse(sub, out packid))
                    {
                        return packid;
                    }
                }
            }
        }
        return 0;
    }

    private void ParseSourceImagesXML(XmlNode sourceImages)
    {
        // Replaces the whole list, and each child node becomes one puzzle tagged with this pack's
        // ID. The ID key must therefore come before Source Images in the XML.
        Puzzles.Clear();
        for (int i = 0; i < sourceImages.ChildNodes.Count; i++)
        {
            XmlNode puzzleDictionary = sourceImages.ChildNodes[i];
            Puzzle puzzle = new Puzzle(puzzleDictionary, ID);
            Puzzles.Add(puzzle);
        }
    }

    public static bool IsStreamingAssetPuzzle(int packid, string packname)
    {
        // ID 0 always counts. IDs 1, 2, 4 and 5 count only with one of the four special names, so
        // ID 4 with another name, or ID 3 with any name, returns false.
        bool isstreamingasset = (packid == 0) ;
        if (isstreamingasset == false)
        {
            if (packid == 1 || packid == 4 || packid == 5 || packid == 2)
            {
                if (packname.Equals(JigsawConstants.SpecialPackNames.PUZZLE_PACK)
                    || packname.Equals(JigsawConstants.SpecialPackNames.TOURNAMENT)
                    || packname.Equals(JigsawConstants.SpecialPackNames.FREE_ANIMAL)
                    || packname.Equals(JigsawConstants.SpecialPackNames.FREE_POPULAR)
                    )
                {
                    isstreamingasset = true;
                }
            }
        }
        return isstreamingasset;
    }

    public bool IsStreamingAssetPuzzle()
    {
        return IsStreamingAssetPuzzle(this.ID, this.Name);
    }

    public static bool IsEmbeddedPuzzlePack(int packid, string packname)
    {
        // Returns false for every input, so embedded checks elsewhere reduce to the
        // streaming-asset test.
        return false;
    }

    public bool IsEmbeddedPuzzlePack()
    {
        return IsEmbeddedPuzzlePack(this.ID, this.Name);
    }

    public void UpdateDataWithXML(XmlNode packDictionary)
    {
        // A small state machine here.  Basically either we're looking for a key (state = ""), or we're expecting to consume a value (state = <key>)
        string state = "";
        // Stays int.MaxValue when the XML has no FeaturePriority key.
        FeaturePriority = int.MaxValue;

        for (int i = 0; i < packDictionary.ChildNodes.Count; i++)
        {
            XmlNode childNode = packDictionary.ChildNodes[i];
            // For example, a node with text ID followed by a node with text 12 sets ID to 12; a
            // value is only consumed after a key has been read.
            if (state == null || state == "")
            {
                state = childNode.InnerText;
            }
            else
            {
                switch (state)
                {
                    // int.Parse throws on a malformed number, which stops parsing and leaves later
                    // keys unset.
                    case "ID":
                        ID = int.Parse(childNode.InnerText);
                        break;
                    case "Name":
                        Name = childNode.InnerText;
                        break;
                    case "Description":
                        Desc = childNode.InnerText;
                        break;
                    case "Keywords":
                        Keywords = childNode.InnerText;
                        break;
                    case "Count":
                        Count = int.Parse(childNode.InnerText);                        
                        break;
                    case "IsFree":
                        // The boolean comes from the value element's name, not its text, so that
                        // element must be named true or false.
                        IsFree = bool.Parse(childNode.Name);
                        break;
                    case "CurrentPriceTier":
                        CurrentPriceTier = int.Parse(childNode.InnerText);
                        break;
                    case "OriginalPriceTier":
                        OriginalPriceTier = int.Parse(childNode.InnerText);
                        break;
                    case "ReleaseDate":
                        ReleaseDate = childNode.InnerText;
                        break;
                    case "Source Images":
                        ParseSourceImagesXML(childNode);
                        break;
                    case "FeaturePriority":
                        FeaturePriority = int.Parse(childNode.InnerText);
                        break;
					case "StoreTag":
                        this.StoreTag = childNode.InnerText;
						break;
                    case "HideInStore":
                        HideInStore = bool.Parse(childNode.Name);
                        break;
                    case "IsAdvent":
                        IsAdvent = bool.Parse(childNode.Name);
                        break;
                    default:                        
                        // An unknown key is logged and its value node skipped, keeping the
                        // key/value pairing intact.
                        UnityEngine.Debug.LogWarning("Unknown = " + state + " PackID = " + ID);
                        break;
                }

                state = "";
            }
        }
    }

    public void DownloadFreePack()
    {
        // Free packs go through the same acquire-and-download path as a paid purchase, then an
        // analytics event is sent.
        OnSuccessfulPurchase(true);
        AnalyticsManager.SendEvent(new DownloadFreePuzzleEvent(this));
    }


    public void RedownloadPuzzlePack()
    {
        // Requires an existing owned record, then redownloads with the redownload flag and returns
        // to the main menu panel.
        OwnedPuzzlePack owned = PuzzlePackManager.Instance.GetOwnedPuzzle(ID);
        if (owned == null)
        {
            Debug.LogError("You don't own " + ID);
            return;
        }
        MainMenu.DataNeedSync = true;
        owned.DownloadPack("Panel_MAIN_MENU", true);
    }

    public override bool OnSuccessfulPurchase(bool gotomypuzzles)
    {
        // Returns false when the manager gives no owned record. With gotomypuzzles set, it starts
        // the download without popping a panel, shows the purchase-completed overlay for this
        // pack, then pops one panel.
        OwnedPuzzlePack op = PuzzlePackManager.Instance.AquirePuzzle(this, true);
        if (op == null)
        {
            return false;
        }

        if (gotomypuzzles)
        {
            MainMenu.DataNeedSync = true;        
            op.DownloadPack(null, false);        

            JigsawMenuManager jmm = JigsawMenuManager.Instance;
            if (jmm != null)
            {        
                GameObject go = jmm.PushOverlay("Overlay_PURCHASE_COMPLETED", true, string.Empty);                
                PurchaseCompleteOverlayController controller = go.GetComponent<PurchaseCompleteOverlayController>();
                if (controller)
                {
                    controller.SetPack(this);
                }
                jmm.PopPanel(1);    
            }     
        }
        return true;
    }

    public string GetPackTag()
    {
        return this.StoreTag;
    }

    public override void PurchaseItem()
    {
        // The click is reported before the billing check, so it is logged even when the purchase
        // is refused.
        AnalyticsManager.SendEvent(new PurchaseClickEvent("" + ID, Name, GetInAppPurchaseID(), Price, GetPackTag(), 0));
        StoreManager storeManager = StoreManager.Instance;
        if (!storeManager.IsBillingSupported)
        {
            JigsawMenuManager.Instance.ShowAlertPopup("Purchase Failed", null, "Please ensure you are logged in to a valid Google Play account to purchase items.", "Ok");
            return;
        }

        base.PurchaseItem();
    }

    public override string ToString()
    {
        return "Puzzle Pack " + ID + ": " + Name + ".  " + Count + " Images";
    }

    public override string GetInAppPurchaseID()
    {
        return Application.identifier + string.Format(puzzlePackIdentifierFormat, ID);
    }

    public bool IsOwnedAndDownloadedPack()
    {
        // A pack with no owned record is neither owned nor downloaded.
        if (this.OwnedPack != null)
        {
            return OwnedPack.IsOwnedAndDownloadedPack();
        }
        return false;
    }

    public bool IsOwnedPack()
    {
        if (this.OwnedPack == null)
        {
            return false;
        }
        return OwnedPack.IsOwnedPack();
    }
}
