/*
 * PuzzleData holds the saved state of one jigsaw play: identity, piece count, options, elapsed
 * time, completion and the board layout as a JSON string. It sorts each record into daily, custom,
 * embedded, streaming-asset or downloaded by matching text in PuzzleID and PuzzlePackName, with
 * different rules when Legacy is set or Ver is below 2. That classification picks how every image
 * path is built and which pack GetPack resolves. GetPuzzle finds the matching Puzzle
 * asynchronously: callbacks are queued, the pack is asked to load its list, and PackPuzzlesReady
 * hands the match to every queued callback. CheckAndMigrateToV2 rewrites version-1 identifiers and
 * moves image files, so it must capture old paths before changing any field.
 */
using Pridedex.Logging;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using IXTADOR.Core.Data;

/// <summary>
/// Mutable record for one puzzle play; the static generators and manifest helpers build and copy
/// instances, and the classification properties are recomputed from its fields on every read.
/// </summary>
[Serializable]
public class PuzzleData
{
    // WARNING - DO NOT REMOVE.....ENTITY CLASS THAT SHOULD BE SUBCLASSED INSTEAD
    public PuzzleData() { }

    /// <summary>
    /// Creates a record for a new play: rotation, full size and table size come from the global
    /// settings in DataManager.Instance.gameGlobals, and a true forceCanRotate turns rotation on
    /// whatever the global says.
    /// </summary>
    public PuzzleData(string puzzleID, int numberOfPieces, string desc, bool forceCanRotate = false)
    {
        this.PuzzleID = puzzleID;
        this.NumberOfPieces = numberOfPieces;
        // A fresh GUID per record, so two records for the same image still have distinct IDs.
        this.ID = Guid.NewGuid();
        this.CanRotatePieces = forceCanRotate || IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetBool(IXTADOR.Core.Data.GameGlobalsBools.ROTATE_PIECES, true).Value;
        this.FullSized = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetBool(IXTADOR.Core.Data.GameGlobalsBools.TABLET_FULL_SIZE, true).Value;
        this.TableSize = IXTADOR.Core.Data.DataManager.Instance.gameGlobals.GetInt(IXTADOR.Core.Data.GameGlobalsInts.TABLE_SIZE, true).Value;
        this.Desc = desc;
    }

    /// <summary>
    /// Json.NET matches these parameter names to JSON property names when loading; Completed,
    /// LastPlayedTicks and the other public fields are filled in after construction.
    /// CreatePuzzleDataForManifest also uses it to copy records.
    /// </summary>
    [JsonConstructor]
    public PuzzleData(int ver, string puzzleID, int numberOfPieces, Guid id, float timeElapsed, int puzzlePackID, bool canRotatePieces, bool isEmbeddedPuzzle, bool legacy, bool showingEdgesOnly, bool fullSized, int tableSize, string puzzlePackName, string desc)
    {
        this.Ver = ver;
        this.PuzzleID = puzzleID;
        this.NumberOfPieces = numberOfPieces;
        // ID has a private setter, so passing it here is how a loaded record keeps its saved
        // identity.
        this.ID = id;
        // Assigns the backing field directly, bypassing the TimeElapsed setter that only lets the
        // value grow, so a loaded time can be any value.
        this.TimeElapsed = timeElapsed;
        this.PuzzlePackName = puzzlePackName;
        this.PuzzlePackID = puzzlePackID;
        this.CanRotatePieces = canRotatePieces;
        this.Legacy = legacy;
        this.ShowingEdgesOnly = showingEdgesOnly;
        this.FullSized = fullSized;
        this.TableSize = tableSize;
        this.Desc = desc;
    }

    // ID is unique for every puzzle data and instance
    public Guid ID { get; private set; }

    // PuzzleID should identify the image, not unique for every puzzle data instance
    public string PuzzleID { get; protected set; }

    /// <summary>
    /// DeserializePuzzleGroups takes the square root of this as the board side, so it is expected
    /// to be a perfect square; for example 100 gives a 10 by 10 grid.
    /// </summary>
    public int NumberOfPieces { get; protected set; }

    // rotation state.  Save as part of puzzle in progress.
    public bool CanRotatePieces { get; protected set; }

    public string Desc { get; protected set; }

    public bool EdgesComplete;
    /// <summary>
    /// Cached classification; Unknown means GetPuzzleType has not settled it yet. It is left out of
    /// JSON, so every loaded record classifies itself again.
    /// </summary>
    [NonSerialized, JsonIgnore]
    protected PuzzleType puzzleType;
    /// <summary>
    /// Starts at 1; CheckAndMigrateToV2 raises it to 2, after which GetAllVersionsPuzzleID and
    /// GetAllVersionsPackName return the stored fields unchanged.
    /// </summary>
    public int Ver = 1;

    public string PuzzlePackName;
    /// <summary>
    /// Holds DateTime ticks, as the random generator shows by storing DateTime.Now shifted back by
    /// some seconds.
    /// </summary>
    public long LastPlayedTicks;
    public bool Completed;
    public bool ShowingEdgesOnly;
    public bool FullSized;
    public int TableSize;
    /// <summary>
    /// When true, classification, path building and completed-image naming all follow the older
    /// naming rules; migration clears it.
    /// </summary>
    public bool Legacy;
    /// <summary>
    /// Backing field for PuzzlePackID; several methods read it directly instead of through the
    /// property.
    /// </summary>
    private int puzzlePackID;
    private float timeElapsed;
    /// <summary>
    /// JSON text of the group list produced by SerializePuzzleGroups and parsed by
    /// DeserializePuzzleGroups; null or empty means no saved layout.
    /// </summary>
    public string SerializedListData;
    /// <summary>
    /// Working list reused by SerializePuzzleGroups and replaced each time DeserializePuzzleGroups
    /// parses.
    /// </summary>
    private List<SerializablePuzzleGroup> serializablePuzzleGroups;
    /// <summary>
    /// Static, so the Android files directory is looked up once and shared by every instance.
    /// </summary>
    private static string nativeDataPath = string.Empty;

    /// <summary>
    /// Callbacks waiting for GetPuzzle's result; CallGetPuzzleCallback empties it after each
    /// delivery.
    /// </summary>
    private List<Action<Puzzle>> getPuzzleCallbackList = new List<Action<Puzzle>>();
    [NonSerialized, JsonIgnore]
    private PuzzlePack puzzlePack;
    [NonSerialized, JsonIgnore]
    private bool getPuzzleInProgress;

    /// <summary>
    /// Rejects a callback already in the list and logs an error. A null callback counts too: after
    /// one GetPuzzle(null) is queued, a second one while the load is pending logs this error
    /// instead of being added.
    /// </summary>
    public void RegisterGetPuzzleCallback(Action<Puzzle> callback)
    {
        if (getPuzzleCallbackList.Contains(callback))
        {
            Journal.LogError(this, "PackDetailsDownloadCallback already exist for pack " + puzzlePackID);
            return;
        }

        getPuzzleCallbackList.Add(callback);
    }

    /// <summary>
    /// Removing a callback that was never registered does nothing.
    /// </summary>
    public void UnregisterGetPuzzleCallback(Action<Puzzle> callback)
    {
        if (getPuzzleCallbackList.Contains(callback) == true)
        {
            getPuzzleCallbackList.Remove(callback);
        }
    }

    private void CallGetPuzzleCallback(Puzzle p)
    {
        int count = getPuzzleCallbackList.Count;
        // Callbacks are invoked in reverse order of registration, skipping a null one (GetPuzzle
        // without a callback). The list is cleared afterwards, so each registration fires at most
        // once.
        for (int i = count - 1; i >= 0; i--)
        {
            getPuzzleCallbackList[i]?.Invoke(p);
        }

        getPuzzleCallbackList.Clear();
    }

    /// <summary>
    /// If the object is finalized while a pack load is pending, PackPuzzlesReady is unregistered
    /// from the pack so the pack is no longer asked to call back into this record.
    /// </summary>
    ~PuzzleData()
    {
        if(getPuzzleInProgress==true&&puzzlePack!=null)
        {
            puzzlePack.UnregisterPackDetailsDownloadCallback(PackPuzzlesReady);
            getPuzzleInProgress = false;
        }            
    }

    /// <summary>
    /// Overrides the cached classification; GetPuzzleType returns any value other than Unknown as
    /// is.
    /// </summary>
    public void SetPuzzleType( PuzzleType pt )
    {
        this.puzzleType = pt;
    }


    /// <summary>
    /// Invoked by the pack when its puzzle list is ready. With no queued callbacks it only clears
    /// the pending flag.
    /// </summary>
    private void PackPuzzlesReady(PuzzlePack pack)
    {
        // Cleared first, so a callback that calls GetPuzzle again starts a new load instead of
        // merely queuing.
        getPuzzleInProgress = false;
        if (getPuzzleCallbackList.Count > 0)
        {
            Puzzle puzzle = null;
            if (pack.PuzzleListLoaded() == true)
            {
                // The loop does not stop at the first match, so if several puzzles share the name,
                // the last one wins.
                foreach (Puzzle p in pack.Puzzles)
                {
                    if (p.Name == PuzzleID)
                    {
                        puzzle = p;
                    }
                }

                if (puzzle == null)
                {
                    Journal.LogWarning(this, "Missing puzzle in puzzle detail info");
                }
            }
            else
            {
                Journal.LogWarning(this, "Missing puzzle info in puzzle pack");
            }


            // Callbacks get null when the list did not load or no puzzle has PuzzleID as its name,
            // so every callback must handle null.
            CallGetPuzzleCallback(puzzle);
        }
    }
#pragma warning disable 0219,0414
    /// <summary>
    /// Always returns null; the Puzzle reaches the caller only through the callback. A daily puzzle
    /// returns at once without invoking the callback, while a missing pack calls it with null right
    /// away.
    /// </summary>
    public virtual Puzzle GetPuzzle(Action<Puzzle> callback)
    {
        if (IsDailyPuzzle == true)
        {
            return (null);
        }

        if (puzzlePack == null)
        {
            puzzlePack = GetPack();
            if (puzzlePack == null)
            {
                if (callback != null)
                {
                    callback(null); // this is for error handling
                }
                return null;
            }
        }
        else
        {
            // A load already started for the cached pack, so this caller just waits on the same
            // result.
            if(getPuzzleInProgress==true)
            {
                RegisterGetPuzzleCallback(callback);
                return null;
            }
        }

        RegisterGetPuzzleCallback(callback);
        // The flag is raised before CheckAndGetPuzzles, so if the pack answers at once, the reset
        // in PackPuzzlesReady is the one that remains.
        getPuzzleInProgress = true;
        puzzlePack.CheckAndGetPuzzles(PackPuzzlesReady);
        return (null);
    }
#pragma warning restore 0219,0414

    /// <summary>
    /// Resolves and caches the pack from the puzzle type. Custom puzzles have no pack and get null.
    /// A null from a manager lookup is not cached, so the next call tries again.
    /// </summary>
    public PuzzlePack GetPack()
    {
        if (puzzlePack != null)
        {
            return (puzzlePack);
        }

        PuzzleType ptype = GetPuzzleType();
        if (ptype == PuzzleType.Custom)
        {
            return (null);
        }
        else
        if (ptype == PuzzleType.Tour)
        {
            // Tour and tournament puzzles come from the owned special packs, regardless of
            // puzzlePackID.
            puzzlePack = PuzzlePackManager.Instance.OwnedTourPack.Pack;
        }
        else
        if (ptype == PuzzleType.Tourament)
        {
            puzzlePack = PuzzlePackManager.Instance.OwnedTournamentPack.Pack;
        }
        else
        if (ptype == PuzzleType.EmbeddedFree)
        {
            // Embedded free puzzles are found by PuzzleID, the others by puzzlePackID.
            puzzlePack = PuzzlePackManager.Instance.GetEmbeddedPackForPuzzleID(PuzzleID);
        }
        else
        {
            puzzlePack = PuzzlePackManager.Instance.packForID(puzzlePackID);
        }

        return (puzzlePack);
    }


    /// <summary>
    /// Classifies once and caches the result. The checks run in a fixed order, daily then custom
    /// then embedded or streaming then downloaded, because each later property assumes the earlier
    /// ones are false. An error branch leaves Unknown, so the work is repeated on the next call.
    /// </summary>
    public virtual PuzzleType GetPuzzleType()
    {
        if (puzzleType == PuzzleType.Unknown)
        {
            if (IsDailyPuzzle == true)
            {
                puzzleType = PuzzleType.DailyFree;
            }
            else
            if (this.IsCustomPuzzle == true)
            {
                puzzleType = PuzzleType.Custom;
            }
            else
            if ((this.IsEmbeddedPuzzle == true)||(this.IsStreamingAssetPuzzle == true))
            {

                // An embedded or streaming puzzle is further split by asking the manager whether
                // its ID belongs to the tournament or tour sets.
                if (PuzzlePackManager.Instance.IsTouramentPuzzle(PuzzleID) == true)
                {
                    puzzleType = PuzzleType.Tourament;
                }
                else
                if (PuzzlePackManager.Instance.IsTourPuzzle(PuzzleID) == true)
                {
                    puzzleType = PuzzleType.Tour;
                }
                else
                {
                    puzzleType = PuzzleType.EmbeddedFree;
                }
            }
            else
            if (PuzzlePackID > 0)
            {
                PuzzlePack pp = PuzzlePackManager.Instance.packForID(puzzlePackID);
                if (pp != null)
                {
                    if (pp.IsStartFree() == true)
                    {
                        puzzleType = PuzzleType.StartFree;
                    }
                    else
                    if (pp.IsFree == true)
                    {
                        puzzleType = PuzzleType.FreeDownload;
                    }
                    else
                    {
                        puzzleType = PuzzleType.PaidDownload;
                    }
                }
                else
                {
                    Journal.LogError(this, "Bad PuzzleData PuzzleType = " + PuzzleID + " PuzzlePackID = " + PuzzlePackID);
                }
            }
            else
            {
                Journal.LogError(this, "Bad PuzzleData PuzzleType = " + PuzzleID);
            }
        }

        return (puzzleType);
    }

    public void LogMigrationActivity(string message)
    {
    }

    // This function is mostly used to generate a huge number of random puzzle data entries for testing.
    // DO NOT USE THIS IN PRODUCTION
    public static PuzzleData GenerateRandomInProgressPuzzleData(int maxindex)
    {
        // Picks a saved entry at a random index from 0 to maxindex minus 1, since the integer
        // Random.Range excludes its upper bound; the index is not clamped, so maxindex must not
        // exceed the number of saved entries.
        List<PuzzleData> pdlist = PuzzleDataManager.Instance.GetSavedData();
        if (pdlist.Count == 0)
        {
            return (null);
        }
        PuzzleData exitem = pdlist[UnityEngine.Random.Range(0, maxindex)];
        PuzzleData pd = PuzzleDataManager.Instance.LoadPuzzleData(exitem);

        // A fresh ID before saving, so the copy carries an identity different from its source.
        pd.ID = Guid.NewGuid();
        PuzzleDataManager.Instance.SavePuzzle(pd, false);
        return (pd);
    }
#pragma warning disable 0219
    /// <summary>
    /// Always returns null; the finished record reaches the caller only through the callback, after
    /// the chosen pack's puzzle list loads. With no owned packs it returns null and the callback is
    /// never called.
    /// </summary>
    public static PuzzleData GenerateRandomCompletedDownloadedPuzzleData(Action<PuzzleData> callback=null)
    {
        PuzzleData pd = GenerateRandomPuzzleData();
        pd.Completed = true;
        
        List<OwnedPuzzlePack> opplist = PuzzlePackManager.Instance.GetAllOwnedPuzzlePacks(true);
        if (opplist.Count == 0)
        {
            return (null);
        }
        OwnedPuzzlePack pp = opplist[UnityEngine.Random.Range(0, opplist.Count)];
        PuzzlePack pack=PuzzlePackManager.Instance.packForID(pp.PackID);
        pack.CheckAndGetPuzzles(
            (loadedPack) =>
        {
            if (loadedPack.PuzzleListLoaded() == true)
            {
                // The random puzzle's name, pack ID and pack name overwrite the placeholder values
                // set by GenerateRandomPuzzleData.
                Puzzle pz = pack.Puzzles[UnityEngine.Random.Range(0, loadedPack.Puzzles.Count)];
                pd.PuzzleID = pz.Name;
                pd.PuzzlePackID = pack.ID;
                pd.PuzzlePackName = pack.Name;
                if(callback!=null)
                {
                    callback(pd);
                }
            }
            else
            {
                Journal.LogError(PuzzleDataManager.Instance, "Miising puzzle info in puzzle pack");
            }
        }
        );
        
        return (null);
    }
#pragma warning restore 0219
    /// <summary>
    /// The puzzle is always drawn from the embedded sample pack, while packname and packid are
    /// stored exactly as passed.
    /// </summary>
    public static PuzzleData GenerateRandomCompletedEmbeddedPuzzleData(string packname,int packid)
    {
        PuzzleData pd = GenerateRandomPuzzleData();
        pd.Completed = true;

        List<Puzzle> pzlist = PuzzlePackManager.Instance.GetEmbeddedPuzzles(JigsawConstants.SpecialPackNames.SAMPLE_PACK);
        Puzzle pz = pzlist[UnityEngine.Random.Range(0, pzlist.Count)];
        pd.PuzzleID = pz.Name;
        pd.puzzlePackID = packid;
        pd.PuzzlePackName = packname;
        return (pd);
    }

    
    public static PuzzleData GenerateRandomPuzzleData()
    {
        int maxgridsize = 0;
        // The side limit is 32 on tablets (square root of 1024) and 20 elsewhere.
        if (JigsawConstants.IsTablet)
        {
            maxgridsize = Mathf.RoundToInt(Mathf.Sqrt(1024));
        }
        else
        {
            maxgridsize = Mathf.RoundToInt(Mathf.Sqrt(400));            
        }

        // Random.Range excludes the upper bound, so the side runs from 2 to one less than the
        // limit; for example, a side of 10 gives 100 pieces.
        int gridSize = UnityEngine.Random.Range(2, maxgridsize);
        int numberOfPieces = (gridSize * gridSize);

        PuzzleData pd = new PuzzleData();
        pd.ID = Guid.NewGuid();

        pd.NumberOfPieces = numberOfPieces;
        pd.FullSized = pd.NumberOfPieces == (maxgridsize * maxgridsize);
        pd.CanRotatePieces = UnityEngine.Random.Range(0, 2) == 1 ? true : false;
        pd.timeElapsed = UnityEngine.Random.Range(20.0f, 30000.0f);
        pd.Legacy = false;
        pd.ShowingEdgesOnly = false;
        pd.TableSize =1;

        pd.SerializedListData = null;
        // Last played is set between about 100 seconds and about 11.6 days (1,000,000 seconds)
        // before now.
        pd.LastPlayedTicks = System.DateTime.Now.AddSeconds(-UnityEngine.Random.Range(100.0f, 1000000.0f)).Ticks;
        pd.Completed = false;
        pd.ShowingEdgesOnly = UnityEngine.Random.Range(0, 2) == 1 ? true : false;
        pd.PuzzlePackName = JigsawConstants.SpecialPackNames.SAMPLE_PACK;
        pd.puzzlePackID = 0;
        pd.PuzzleID = "Racecar";

        pd.Desc = "Test Description";

        return pd;
    }

    /// <summary>
    /// Copies a record for the manifest with the same ID and progress fields, but with
    /// SerializedListData set to null, so the copy carries no board layout. The cached type, pack
    /// and callbacks are not copied.
    /// </summary>
    public static PuzzleData CreatePuzzleDataForManifest(PuzzleData puzzleData)
    {
        return new PuzzleData(puzzleData.Ver,puzzleData.PuzzleID, puzzleData.NumberOfPieces, puzzleData.ID, puzzleData.timeElapsed, puzzleData.puzzlePackID, puzzleData.CanRotatePieces,
                              puzzleData.IsEmbeddedPuzzle, puzzleData.Legacy,
            puzzleData.ShowingEdgesOnly, puzzleData.FullSized, puzzleData.TableSize,puzzleData.PuzzlePackName, puzzleData.Desc)
        {
            Completed = puzzleData.Completed,
            LastPlayedTicks = puzzleData.LastPlayedTicks,
            SerializedListData = null
        };

    }

    /// <summary>
    /// Refreshes only the progress fields of a manifest copy; identity, pack and options stay as
    /// they were. timeElapsed is written directly, so unlike the TimeElapsed setter it can go down.
    /// </summary>
    public static void UpdatePuzzleDataForManifest(PuzzleData puzzleDataRaw, PuzzleData puzzleDataForManifest)
    {
        puzzleDataForManifest.timeElapsed = puzzleDataRaw.timeElapsed;
        puzzleDataForManifest.ShowingEdgesOnly = puzzleDataRaw.ShowingEdgesOnly;
        puzzleDataForManifest.Completed = puzzleDataRaw.Completed;
        puzzleDataForManifest.LastPlayedTicks = puzzleDataRaw.LastPlayedTicks;
    }


    /// <summary>
    /// Moves only when the source is non-empty, differs from the destination, exists, and the
    /// destination does not exist; an existing destination is never overwritten. Having nothing to
    /// move counts as success, and false comes back only when File.Move throws, which is logged.
    /// </summary>
    bool MoveFile(string src, string dst,string debuginfo)
    {
        if(string.IsNullOrEmpty(src)==false&&src!=dst&&File.Exists(src)==true&&File.Exists(dst)==false)
        {
            try
            {
                File.Move(src,dst);
            }
            catch (Exception)
            {
                Journal.LogError(this, "[CheckAndMigrateToV2] Failed to move "+debuginfo+" from "+src+" to "+dst);
                return (false);
            }
        }
        return (true);
    }

    /// <summary>
    /// Recomputes the pack ID from PuzzleID through the manager. If it differs and the ID does not
    /// contain "Daily-", it rewrites both PuzzlePackID and PuzzlePackName and returns true;
    /// otherwise it changes nothing and returns false.
    /// </summary>
    public bool CheckFixBadData346()
    {
        int pid = PuzzlePackManager.Instance.ExtractPackIDFromPuzzleID(PuzzleID);
        if (pid != PuzzlePackID && PuzzleID.Contains("Daily-") == false)
        {
            Journal.LogInfo(this, "Fixing Puzzle "+PuzzleID+" packid from "+PuzzlePackID+" to = "+pid);
            Journal.LogInfo(this, ">>>>>>>>>>Migrating Puzzle Data BEFORE id = "+PuzzleID+" PuzzlePackName = "+PuzzlePackName+" packID = "+PuzzlePackID);
            PuzzlePackID = pid;
            PuzzlePackName = PuzzlePackManager.Instance.ExtractPackNameFromPuzzleID(PuzzleID);
            Journal.LogInfo(this, "<<<<<<<<<<<<Migrating Puzzle Data AFTER id = "+PuzzleID+" PuzzlePackName = "+PuzzlePackName+" packID = "+PuzzlePackID);
        
            return (true);
        }
        return (false);
    }


    /// <summary>
    /// Returns false for records already at version 2, so running it twice has no further effect.
    /// </summary>
    public bool CheckAndMigrateToV2()
    {
        if (Ver >= 2)
        {
            return (false);
        }

        Journal.LogInfo(this,">>>>>>>>>>Migrating Puzzle Data BEFORE id = "+PuzzleID+" PuzzlePackName = "+PuzzlePackName);

        // Before we informed puzzledata as v2, store files for update
        string oldfullsizepath = GetFullSizeFileName();
        string oldthumbpath = GetThumbnailFileName(false);
        string oldpreviewpath = GetPreviewFileName(false);

        // set as v2
        string puzzleidmigration = GetAllVersionsPuzzleID();            
        // Both migrated values are computed before either field changes, because the pack-name
        // rules read the classification, and that depends on the current PuzzleID.
        string packnamemigration = GetAllVersionsPackName();

        PuzzleID=puzzleidmigration;
        PuzzlePackName=packnamemigration;
        // With Ver at 2 and Legacy cleared, the path getters below use the non-legacy rules and
        // produce the destination names.
        Ver = 2;
        Legacy = false;

        // on v2, store files
        string newfullsizepath = GetFullSizeFileName();
        string newthumbpath = GetThumbnailFileName(false);
        string newpreviewpath = GetPreviewFileName(false);

        // Embedded and streaming puzzles are skipped because their path getters return empty
        // strings. MoveFile results are not checked, so a failed move is only logged and migration
        // still returns true.
        if(IsEmbeddedPuzzle==false&&IsStreamingAssetPuzzle==false)
        {
            MoveFile(oldfullsizepath, newfullsizepath, "Full");
            MoveFile(oldthumbpath, newthumbpath, "Thumb");
            MoveFile(oldpreviewpath,newpreviewpath,"Preview");

            // Custom puzzles then rebuild their preview and thumbnail from the full-size image at
            // its new location.
            if (IsCustomPuzzle==true)
            {
                PuzzleDataManager.CreateCustomPuzzlePreviewImage(GetCustomFullSizeFileName(),false);
                PuzzleDataManager.CreateCustomPuzzleThumbnailImage(GetCustomFullSizeFileName(),false);
            }
        }
        Journal.LogInfo(this,"<<<<<<<<<<<<Migrating Puzzle Data AFTER id = "+PuzzleID+" PuzzlePackName = "+PuzzlePackName);
        return (true);
    }

    /// <summary>
    /// For example, "Pack12-Animals" has its dash at index 6, so Substring(4, 2) gives "12" and the
    /// result is 12. A name not starting with "Pack", with no digits before the dash, or with text
    /// that does not parse gives 0.
    /// </summary>
    public static int ExtractPackIDFromPackName(string pname)
    {
        if(pname.IndexOf("Pack")==0)
        {
            int dash = pname.IndexOf("-");
            // dash must be greater than 4 so at least one character lies between "Pack" and the dash.
            if(dash>4)
            {
                string packidstr = pname.Substring(4, dash - 4);
                int packid;
                if(int.TryParse(packidstr,out packid)==true)
                {
                    return (packid);
                }
            }
        }

        return (0);
    }
    /// <summary>
    /// Always computed, and assigning to it has no effect. Daily beats custom. Legacy records use
    /// GUID checks: a name starting with "Pack" means not custom; an unfinished record is custom
    /// when PuzzleID is a GUID; a completed one mostly when PuzzlePackName is a GUID. Non-legacy
    /// records test PuzzleID for "Custom_Image".
    /// </summary>
    public bool IsCustomPuzzle
    {
        get
        {
            if (IsDailyPuzzle == true)
            {
                return (false);
            }

            if(Legacy==true)
            {
                if (string.IsNullOrEmpty(PuzzlePackName) == false)
                {
                    if(PuzzlePackName.IndexOf("Pack")==0||PuzzleID.IndexOf("Pack")==0)
                    {
                        return (false);
                    }                    
                }

                if (Completed == true)
                {

                    if (Tools.IsGuid(PuzzleID) == true && PuzzlePackID == 0)
                    {
                        if (String.IsNullOrEmpty(PuzzlePackName) == true || PuzzlePackName == JigsawConstants.SpecialPackNames.SAMPLE_PACK)
                        {
                            // Reached only when PuzzleID is already a GUID, so this returns true
                            // for a completed sample-pack or unnamed-pack record with pack ID 0.
                            return Tools.IsGuid(PuzzleID);
                        }                        
                    }

                    return Tools.IsGuid(PuzzlePackName);
                }
                else
                {
                    return Tools.IsGuid(PuzzleID); ;
                }

            }
            else
            {
                return IsIDCustom(PuzzleID);
            }
        }
        set
        {
        }
    }

    // Extended to IDs such as packname as well or just ID for testing.
    public static bool IsIDDaily(string id)
    {
        // Matches "Daily" anywhere in the text and is case-sensitive, so a pack name as well as a
        // puzzle ID can be tested.
        if (String.IsNullOrEmpty(id) == true)
        {
            return (false);
        }
        return id.Contains("Daily");
    } 

    // should only be called if not daily or embedded puzzle
    public static bool IsIDDownloadedPack(string id)
    {
        // True when the text starts with "Pack" and has a dash anywhere, for example
        // "Pack12-Animals".
        if (String.IsNullOrEmpty(id) == true)
        {
            return (false);
        }
        return (id.IndexOf("Pack") == 0 && id.Contains("-"));

    }

    public static bool IsIDCustom(string id)
    {
        // Matches "Custom_Image" anywhere; legacy custom IDs get this text during migration
        // through GetAllVersionsPuzzleID.
        if (String.IsNullOrEmpty(id) == true)
        {
            return (false);
        }
        return id.Contains("Custom_Image");
    }
    

    public bool IsDailyPuzzle
    {
        // PuzzleID is always checked, but PuzzlePackName is checked only for legacy records, whose
        // daily marker could sit in the pack name.
        get
        {
            if (IsIDDaily(PuzzleID) == true)
            {
                return (true);
            }
            if (Legacy == true)
            {
                if (IsIDDaily(PuzzlePackName) == true)
                {
                    return (true);
                }
            }
            return (false);
        }
        set
        {
        }
    }

    public bool IsStreamingAssetPuzzle
    {
        // Daily and custom are excluded first; the remaining decision is delegated to PuzzlePack
        // using the pack ID and pack name.
        get
        {
            if (IsDailyPuzzle == true)
            {
                return false;
            }

            if (IsCustomPuzzle == true)
            {
                return false;
            }
            return PuzzlePack.IsStreamingAssetPuzzle(puzzlePackID,PuzzlePackName);
        }
        set
        {
        }
    }

    public bool IsEmbeddedPuzzle
    {
        // Also excludes streaming-asset puzzles, so IsEmbeddedPuzzle and IsStreamingAssetPuzzle
        // are never both true.
        get
        {
            if (IsDailyPuzzle == true)
            {
                return false;
            }

            if (IsCustomPuzzle == true)
            {
                return false;
            }
            if(IsStreamingAssetPuzzle==true)
            {
                return (false);
            }

            return PuzzlePack.IsEmbeddedPuzzlePack(puzzlePackID, PuzzlePackName);

        }
        set
        {
        }
    }

    // Handle vestigial full path names. Extracts the actual ID from a full path.
    // If a full path not provide, it just returns the id.
    public static string ExtractIDFromFullPath(string fullpath)
    {
        // Only "/" counts as a path separator. For example, "a/b/Racecar.jpg" gives "Racecar", and
        // every ".jpg" in the file name is removed.
        if (fullpath.Contains("/") == true)
        {
            return Path.GetFileName(fullpath).Replace(".jpg", string.Empty);
        }
        return (fullpath);
    }

#pragma warning disable 0219

    // The goal of this is to return the original puzzleid for custom puzzles, completed packs, and daily puzzles.
    // For custom puzzles, original puzzleid is simply the id.
    // For completed packs and daily puzzles it is the packname.
    private string GetAllVersionsPuzzleID()
    {
        // Version 2 records are already migrated and return PuzzleID unchanged.
        if (Ver >= 2)
        {
            return PuzzleID;
        }

        if (Legacy == true)
        {
            if (IsDailyPuzzle == true)
            {
                // A legacy daily record whose pack name carries the daily ID and whose PuzzleID is
                // a GUID takes the pack name; any other PuzzleID is kept, and a warning is logged
                // when it lacks "Daily".
                if (IsIDDaily(PuzzlePackName) == true && Tools.IsGuid(PuzzleID) == true)
                {
                    return PuzzlePackName;
                }
                else
                if (IsIDDaily(PuzzleID) == false)
                {
                    Journal.LogError(this, "UNKNOWN PuzzleID for Daily PuzzleID = " + PuzzleID);
                }

                return PuzzleID;
            }
            else
            if (IsCustomPuzzle == true)
            {
                // For example, a legacy custom ID "abc" becomes "Custom_Image-abc", which
                // IsIDCustom recognises once Legacy is cleared.
                return ("Custom_Image-" + PuzzleID);
            }
            else
            {
                if (Tools.IsGuid(PuzzleID) == true)
                {
                    return (PuzzlePackName);
                }
                else
                {
                    return PuzzleID;
                }
            }
        }
        else
        {
            // Non-legacy version 1 records keep embedded and streaming IDs as they are, and have a
            // full path reduced to its bare file name.
            if(IsStreamingAssetPuzzle==true||IsEmbeddedPuzzle==true)
            {
                return PuzzleID;
            }

            return (ExtractIDFromFullPath(PuzzleID));
        }
    }

    private string GetAllVersionsPackName()
    {

        // Counterpart of GetAllVersionsPuzzleID for the pack name, with the same early return for
        // version 2.
        if (Ver >= 2)
        {
            return PuzzlePackName;
        }
        if (Legacy == true)
        {
            if ((IsEmbeddedPuzzle == true)||IsStreamingAssetPuzzle==true)
            {
                // legacy strongarmed type 1 sample pack
                if (string.IsNullOrEmpty(PuzzlePackName)==false)
                {
                    // A legacy embedded or streaming record that already names one of the five
                    // special packs keeps that name.
                    if(PuzzlePackName==JigsawConstants.SpecialPackNames.SAMPLE_PACK||PuzzlePackName==JigsawConstants.SpecialPackNames.PUZZLE_PACK
                       ||PuzzlePackName==JigsawConstants.SpecialPackNames.TOURNAMENT||PuzzlePackName==JigsawConstants.SpecialPackNames.FREE_ANIMAL||PuzzlePackName==JigsawConstants.SpecialPackNames.FREE_POPULAR)
                        {
                        return PuzzlePackName;
                        }

                }
                // Otherwise the pack ID picks a special pack: 0 sample, 1 puzzle pack, 2
                // tournament, 4 free animal, 5 free popular. Any other ID is logged and falls back
                // to the sample pack.
                switch(PuzzlePackID)
                {
                    case(1):
                        {
                            return JigsawConstants.SpecialPackNames.PUZZLE_PACK;
                        }
                    case (0):
                        {
                            return JigsawConstants.SpecialPackNames.SAMPLE_PACK;
                        }
                    case (2):
                        {
                            return JigsawConstants.SpecialPackNames.TOURNAMENT;
                        }
                    case (4):
                        {
                            return JigsawConstants.SpecialPackNames.FREE_ANIMAL;
                        }
                    case (5):
                        {
                            return JigsawConstants.SpecialPackNames.FREE_POPULAR;
                        }

                    default:
                        {
                            Journal.LogError(this, "UNKNOWN PACK NAME for EMBEDDED PuzzlePackID = " + PuzzlePackID);
                            return JigsawConstants.SpecialPackNames.SAMPLE_PACK;
                        }

                }
            }
            else
            if (IsDailyPuzzle == true)
            {
                return string.Empty;
            }
            else
            if (IsCustomPuzzle == true)
            {
                return string.Empty;
            }
            else
            {
                // Downloaded records take the name of the pack the manager finds for their ID; ID
                // 0 or a pack that cannot be found gives an empty name, the latter with a warning.
                if (PuzzlePackID == 0)
                {
                    return string.Empty;
                }
                PuzzlePack pp = PuzzlePackManager.Instance.packForID(PuzzlePackID);
                if (pp != null)
                {
                    return (pp.Name);
                }

                Journal.LogWarning(this, "MISSING PACK NAME DURINg MIGRATION PuzzlePackID = " + PuzzlePackID);
                return (string.Empty);
            }
        }
        else
        {
            return (PuzzlePackName);
        }
    }

    // Depricated, should not be used.
    public int PuzzlePackID
    {
        get
        {
            return (puzzlePackID); ;
        }
        set
        {
            puzzlePackID = value;
        }
    }

    public float TimeElapsed
    {
        // The setter only ever raises the value: with 120 stored, setting 90 is ignored and
        // setting 150 stores 150.
        get
        {
            return (timeElapsed);
        }
        set
        {
            if (value > this.timeElapsed)
                this.timeElapsed = value;
        }
    }

    // Depricated, puzzledata will no longer be responsible for this.
    public static string GetLegacyFilePath()
    {
        // In the editor, the test path comes from LoadingManager on every call and is not cached.
        // Elsewhere the Android activity's files directory is read through JNI once, given a
        // trailing slash, and kept in nativeDataPath.
        if (Application.isEditor)
        {
            return IXTADOR.Core.LoadingManager.GetEditorNativeTestFilePath();
        }

        if (String.IsNullOrEmpty(nativeDataPath))
        {
            AndroidJavaClass jniCls = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = jniCls.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jniFile = currentActivity.Call<AndroidJavaObject>("getFilesDir");
            nativeDataPath = jniFile.Call<string>("getAbsolutePath") + "/";
            Journal.LogInfo(0, "Android Native dataPath: " + nativeDataPath);
        }
        return (nativeDataPath);
    }

    /// <summary>
    /// Embedded and streaming puzzles have no preview file path and return empty. The showopened
    /// flag only affects downloaded puzzles.
    /// </summary>
    public string GetPreviewFileName(bool showopened=false)
    {
        if (IsStreamingAssetPuzzle == true)
        {
            return (string.Empty);
        }

        if (IsEmbeddedPuzzle == true)
        {
            return (string.Empty);
        }

        if (IsDailyPuzzle == true)
        {
            return GetDailyPreviewFileName();
        }
        else
        if (this.IsCustomPuzzle == true)
        {
            return GetCustomPreviewFileName();
        }
        else
        {
            return GetDownloadedPreviewFileName(showopened);
        }
    }

    /// <summary>
    /// Prefers a cached copy if one exists on disk. Otherwise it returns the pack's previews path
    /// without checking it; for example, "Racecar" in pack 12 with showopened gives
    /// ".../PuzzlePacks/12/&lt;previews dir&gt;/Preview-Open-Racecar.jpg".
    /// </summary>
    private string GetDownloadedPreviewFileName(bool showopened=false)
    {
        string fullPath = string.Empty;
        string imageID = ExtractIDFromFullPath(PuzzleID);
        string prefix = "Preview-";
        if (showopened == true)
        {
            prefix += "Open-";
        }

        fullPath = Application.persistentDataPath + "/" + JigsawConstants.ResourceFiles.DIR_CACHE + "/" + prefix + imageID + ".jpg";
        if (File.Exists(fullPath) == true)
        {
            return (fullPath);
        }

        fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/" + JigsawConstants.ResourceFiles.DIR_PREVIEWS + "/" + prefix + imageID + ".jpg";
        return (fullPath);

    }

    /// <summary>
    /// Legacy dailies live under the legacy file path, named after the pack name when that holds
    /// the daily ID. A non-legacy ID containing "/" is a full path whose file name gets the
    /// "Preview-" prefix; a bare ID goes under FreeDaily.
    /// </summary>
    private string GetDailyPreviewFileName()
    {
        string fullPath = string.Empty;
        if (Legacy == true)
        {
            if (IsIDDaily(PuzzlePackName) == true)
            {
                fullPath = GetLegacyFilePath() + "Preview-" + PuzzlePackName + ".jpg";
            }
            else
            {
                fullPath = GetLegacyFilePath() + "Preview-" + PuzzleID + ".jpg";
            }
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID.Replace(Path.GetFileName(PuzzleID), "Preview-" + Path.GetFileName(PuzzleID));
        }
        else
        {
            fullPath = Application.persistentDataPath + "/FreeDaily/Preview-" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }


    private string GetCustomPreviewFileName()
    {
        string fullPath = string.Empty;

        // Legacy custom puzzles have no preview path and get an empty string.
        if (Legacy == true)
        {
            fullPath = string.Empty;
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID.Replace(Path.GetFileName(PuzzleID), "Preview-" + Path.GetFileName(PuzzleID));
        }
        else
        {
            fullPath = Application.persistentDataPath + "/CustomHistory/Preview-" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }


#pragma warning restore 0219

    /// <summary>
    /// Without fallback the chosen path is returned whether or not the file exists.
    /// </summary>
    public string GetThumbnailFileName(bool fallback=false)
    {
        if (this.IsStreamingAssetPuzzle == true)
        {
            return string.Empty;
        }

        if (this.IsEmbeddedPuzzle == true)
        {
            return string.Empty;
        }
        string fullPath = string.Empty;

        if (this.IsDailyPuzzle)
        {

            fullPath = GetDailyThumbnailFileName();
        }
        else if (this.IsCustomPuzzle)
        {
            fullPath = GetCustomThumbnailFileName();
        }
        else
        {
            fullPath = GetDownloadedThumbnailFileName();
        }
        if(fallback==false)
        {
            return (fullPath);
        }
        // With fallback, a missing thumbnail of a completed puzzle is replaced by the
        // completed-image path; an unfinished puzzle keeps the missing path.
        if (File.Exists(fullPath) == false)
        {
            // this may happen if the thumbnail file was deleted, but the files are supposed to be there.
            // (it is possible that if someone copies the file addons files off of device using explorer they might copy a quality thumbnail
            // file, but delete the thumbnail file).  In any case, use this solution of grabbing the full size completed image on file not found.
            // it is a workaround.
            if (this.Completed == true)
            {
                fullPath = GetCompletedImageFileName();
            }
        }

        return (fullPath);
    }
    
    private string GetDownloadedThumbnailFileName()
    {
        string fullPath = string.Empty;

        // Legacy downloads name the thumbnail after the pack name when one is set, or after
        // PuzzleID when it is not.
        if (Legacy == true)
        {
            if (String.IsNullOrEmpty(this.PuzzlePackName) == false)
            {
                fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/" + JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES + "/Thumb-" + PuzzlePackName + ".jpg";
            }
            else
            {
                fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/" + JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES + "/Thumb-" + PuzzleID + ".jpg";
            }
        }
        else if (this.PuzzleID.Contains("/"))
        {
            // A full-path ID is turned into its thumbnail path by swapping the full-images folder
            // name for the thumbnails folder and prefixing the file name with "Thumb-".
            fullPath = PuzzleID.Replace(JigsawConstants.ResourceFiles.DIR_FULLIMAGES, JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES).Replace(Path.GetFileName(PuzzleID), "Thumb-" + Path.GetFileName(PuzzleID));
        }
        else
        {
            fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/" + JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES + "/Thumb-" + PuzzleID + ".jpg";
        }

        return (fullPath);
    }

    private string GetDailyThumbnailFileName()
    {
        string fullPath = string.Empty;


        // Same rules as GetDailyPreviewFileName, with a "Thumb-" prefix.
        if (Legacy == true)
        {
            if (IsIDDaily(PuzzlePackName) == true)
            {
                fullPath = GetLegacyFilePath() + "Thumb-" + PuzzlePackName + ".jpg";
            }
            else
            {
                fullPath = GetLegacyFilePath() + "Thumb-" + PuzzleID + ".jpg";
            }
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID.Replace(Path.GetFileName(PuzzleID), "Thumb-" + Path.GetFileName(PuzzleID));
        }
        else
        {
            fullPath = Application.persistentDataPath + "/FreeDaily/Thumb-" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }

    private string GetCustomThumbnailFileName()
    {
        string fullPath = string.Empty;


        // Unlike the custom preview, a legacy custom thumbnail does have a path, under the legacy
        // file path.
        if (Legacy == true)
        {
            fullPath = GetLegacyFilePath() + "Thumb-" + PuzzleID + ".jpg";
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID.Replace(Path.GetFileName(PuzzleID), "Thumb-" + Path.GetFileName(PuzzleID));
        }
        else
        {
            fullPath = Application.persistentDataPath + "/CustomHistory/Thumb-" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }

    public string GetFullSizeFileName()
    {
        // Uses the same classification order as the preview and thumbnail getters, so all three
        // agree on the folder family.
        if (this.IsStreamingAssetPuzzle == true)
        {
            return string.Empty;
        }

        if (this.IsEmbeddedPuzzle == true)
        {
            return string.Empty;
        }
        if (this.IsDailyPuzzle)
        {
            return GetDailyFullSizeFileName();
        }
        else if (this.IsCustomPuzzle)
        {
            return GetCustomFullSizeFileName();
        }
        else
        {
            return GetDownloadedFullSizeFileName();
        }
    }

    // When embedding is done, this is the actual resource name in the project that will be loaded.
    public string GetEmbeddedResourceName()
    {
        string resname=string.Empty;

        // Legacy records whose PuzzleID is a GUID use the pack name as the resource name; every
        // other record uses PuzzleID.
        if(Legacy==true)
        {
            if(Tools.IsGuid(PuzzleID)==true)
            {
                resname = PuzzlePackName;
            }
            else
            {
                resname = PuzzleID;
            }
        }
        else
        {
            resname = PuzzleID;
        }

        return (resname);
    }

    private string GetDownloadedFullSizeFileName()
    {
        string fullPath = String.Empty;

        // Downloaded full images sit in the literal "FullImages" folder of the pack, unlike
        // thumbnails, which use a constant folder name.
        if (Legacy == true)
        {
            if (String.IsNullOrEmpty(this.PuzzlePackName) == false)
            {
                fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/FullImages/" + PuzzlePackName + ".jpg";
            }
            else
            {
                fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/FullImages/" + PuzzleID + ".jpg";
            }
        }
        else if (this.PuzzleID.Contains("/"))
        {
            // A non-legacy full-path ID already names the image file.
            fullPath = PuzzleID;
        }
        else
        {
            fullPath = Application.persistentDataPath + "/PuzzlePacks/" + PuzzlePackID + "/FullImages/" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }

    private string GetDailyFullSizeFileName()
    {
        string fullPath = string.Empty;

        // Legacy dailies follow the same pack-name-or-ID choice as their preview and thumbnail.
        if (Legacy == true)
        {
            if (IsIDDaily(PuzzlePackName) == true)
            {
                fullPath = GetLegacyFilePath() + PuzzlePackName + ".jpg";
            }
            else
            {
                fullPath = GetLegacyFilePath() + PuzzleID + ".jpg";
            }
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID;
        }
        else
        {
            fullPath = Application.persistentDataPath + "/FreeDaily/" + PuzzleID + ".jpg";
        }

        return (fullPath);

    }

    private string GetCustomFullSizeFileName()
    {
        String fullPath = String.Empty;

        if (Legacy == true)
        {
            // Legacy custom images are named after PuzzleID in the legacy folder with no prefix.
            fullPath = GetLegacyFilePath() + PuzzleID + ".jpg";
        }
        else if (this.PuzzleID.Contains("/"))
        {
            fullPath = PuzzleID;
        }
        else
        {
            fullPath = Application.persistentDataPath + "/CustomHistory/" + PuzzleID + ".jpg";
        }
        return (fullPath);

    }

    public string GetCompletedImageFileName()
    {
        // The file location comes from CompletedImageManager, keyed by the "Completed-" ID built
        // below.
        return CompletedImageManager.GetFilePath(GetCompletedImagePuzzleID());
    }

    public string GetCompletedImagePuzzleID()
    {
        // Legacy records name the completed image after the pack name wherever that name stood in
        // for the image (dailies with a pack name, embedded with a GUID ID, downloads with a pack
        // name). Non-legacy records use the bare ID; for example, ".../Racecar.jpg" gives
        // "Completed-Racecar".
        string puzzleid = string.Empty;
        if (Legacy == true)
        {
            if (IsDailyPuzzle == true)
            {
                if (string.IsNullOrEmpty(PuzzlePackName))
                {
                    puzzleid = this.PuzzleID;
                }
                else
                {
                    puzzleid = PuzzlePackName;
                }
            }
            else if (IsCustomPuzzle == true)
            {
                puzzleid = PuzzleID;
            }
            else if (IsEmbeddedPuzzle == true || IsStreamingAssetPuzzle == true)
            {
                if (Tools.IsGuid(PuzzleID) == true)
                {
                    puzzleid = PuzzlePackName;
                }
                else
                {
                    puzzleid = PuzzleID;
                }
            }
            else if (string.IsNullOrEmpty(PuzzlePackName))
            {
                puzzleid = PuzzleID;
            }
            else
            {
                puzzleid = PuzzlePackName;
            }
        }
        else
        {
            if (PuzzleID.Contains("/"))
            {
                puzzleid = Path.GetFileName(PuzzleID).Replace(".jpg", string.Empty);
            }
            else
            {
                puzzleid = PuzzleID;
            }
        }

        puzzleid = "Completed-"+puzzleid;
        return (puzzleid);
    }


    public void GenerateCompletedImage()
    {
        // Embedded and streaming puzzles are skipped.
        if(IsEmbeddedPuzzle==true||IsStreamingAssetPuzzle==true)
        {
            return;
        }

        Journal.LogInfo(this, "Regenerate completed image file = "+this.GetCompletedImagePuzzleID()+" at "+Time.time);

        // The cache is cleaned up inside the callback, whether or not a texture arrived, so it
        // lives until the callback runs.
        ImageCache ic = new ImageCache();
        ic.GetPuzzleCompletedImage(this,
            (texture) =>
        {
            if (texture == null)
            {
                Journal.LogWarning(this, "[GenerateCompletedImageAction]  Bad texture");
            }
            ic.Cleanup();      
        }
        );
    }


    /// <summary>
    /// Flat copy of one PuzzleGroup's layout that Json.NET can write and read, together with the
    /// pieces it contains.
    /// </summary>
    [System.Serializable]
    class SerializablePuzzleGroup
    {
        public string name;
        public float xPosition;
        public float yPosition;
        public float heightPerPiece;
        public float widthPerPiece;
        public int orientation;
        public float xOffset;
        public float yOffset;
        public float leftOverhang;
        public float rightOverhang;
        public float topOverhang;
        public float bottomOverhang;
        public int leftMostIndex;
        public int rightMostIndex;
        public int topMostIndex;
        public int bottomMostIndex;
        public int originalXIndex;
        public int originalYIndex;
        public int piecesWide;
        public int piecesHigh;
        public int _sortingOrder;
        public bool isLocked;
        public bool isEdgeGroup;
        public bool isRotating;
        public bool canRotate;
        public List<SerializablePuzzlePiece> SerializablePuzzlePieces;

        public SerializablePuzzleGroup(PuzzleGroup group)
        {
            name = group.gameObject.name;

            // The group's rotation is set to identity while its local position is read, then
            // restored, so the live group ends up unchanged.
            Quaternion rot = group.transform.localRotation;
            group.transform.localRotation = Quaternion.identity;
            xPosition = group.transform.localPosition.x;
            yPosition = group.transform.localPosition.y;
            group.transform.localRotation = rot;

            heightPerPiece = group.heightPerPiece;
            widthPerPiece = group.widthPerPiece;
            orientation = (int)group.rotation;

            // The remaining layout values come from the group through out parameters, in the same
            // order DeserializePuzzleGroup passes them back.
            group.GetDataForSerializing(out xOffset, out yOffset,
                out leftOverhang, out rightOverhang, out topOverhang, out bottomOverhang,
                out leftMostIndex, out rightMostIndex, out topMostIndex, out bottomMostIndex,
                out originalXIndex, out originalYIndex, out piecesWide, out piecesHigh,
                out _sortingOrder, out isLocked, out isEdgeGroup, out isRotating, out canRotate
            );

            SerializablePuzzlePieces = new List<SerializablePuzzlePiece>();
            foreach (PuzzlePiece p in group.piecesInGroup)
            {
                SerializablePuzzlePiece piece = new SerializablePuzzlePiece(p);
                SerializablePuzzlePieces.Add(piece);
                // Each piece records its group's original offset; on load, a piece whose own index
                // differs from this offset was merged in from another group.
                piece.groupX = (int)group.originalOffset().x;
                piece.groupY = (int)group.originalOffset().y;
            }
        }

        /// <summary>
        /// Parameterless constructor for Json.NET, which fills the public fields afterwards.
        /// </summary>
        [JsonConstructor]
        public SerializablePuzzleGroup() {}

        public void DeserializePuzzleGroup(PuzzleGroup group)
        {
            group.Deserialize(name, xPosition, yPosition, heightPerPiece, widthPerPiece, orientation,
                xOffset, yOffset, leftOverhang, rightOverhang, topOverhang, bottomOverhang,
                leftMostIndex, rightMostIndex, topMostIndex, bottomMostIndex,
                originalXIndex, originalYIndex, piecesWide, piecesHigh,
                _sortingOrder, isLocked, isEdgeGroup, isRotating, canRotate
            );
        }
	}

    /// <summary>
    /// Rebuilds the whole snapshot from the live groups and overwrites SerializedListData; an empty
    /// list gives "[]".
    /// </summary>
    public void SerializePuzzleGroups(List<PuzzleGroup> puzzleGroups)
    {
        if (serializablePuzzleGroups == null)
        {
            serializablePuzzleGroups = new List<SerializablePuzzleGroup>();
        }
        else
        {
            serializablePuzzleGroups.Clear();
        }
        foreach (PuzzleGroup g in puzzleGroups)
        {
            SerializablePuzzleGroup spg = new SerializablePuzzleGroup(g);
            serializablePuzzleGroups.Add(spg);
        }
        SerializedListData = JsonConvert.SerializeObject(serializablePuzzleGroups);
    }

    /// <summary>
    /// Expects puzzleGroups to be a fresh board, one group per piece at its original offset, and
    /// merges groups to match the saved layout. Groups absorbed into others are removed from the
    /// caller's list and destroyed.
    /// </summary>
    public void DeserializePuzzleGroups(List<PuzzleGroup> puzzleGroups)
    {
        if (string.IsNullOrEmpty(SerializedListData))
        {
            Journal.LogWarning(this, "NULL serializablePuzzleGroups");
            return;
        }

        serializablePuzzleGroups = JsonConvert.DeserializeObject<List<SerializablePuzzleGroup>>(SerializedListData);
        if (serializablePuzzleGroups == null)
        {
            Journal.LogWarning(this, "Failed DeserializeObject serializablePuzzleGroups");
            return;
        }

        // The cast truncates, so a piece count that is not a perfect square gives a smaller grid;
        // for example, 100 gives 10.
        int gridsize = (int)Mathf.Sqrt(this.NumberOfPieces);
        PuzzleGroup[,] lookup = new PuzzleGroup[gridsize, gridsize];
        // Indexes each fresh group by its original grid offset, so saved indices can find both the
        // target group and each piece's starting group.
        foreach (PuzzleGroup pg in puzzleGroups)
        {
            lookup[(int)pg.originalOffset().x, (int)pg.originalOffset().y] = pg;
        }

        foreach (SerializablePuzzleGroup spg in serializablePuzzleGroups)
        {
            PuzzleGroup pg = lookup[spg.originalXIndex, spg.originalYIndex];
            foreach (SerializablePuzzlePiece spp in spg.SerializablePuzzlePieces)
            {
                PuzzleGroup originalPG = lookup[spp.xIndex, spp.yIndex];
                PuzzlePiece piece = originalPG.GetComponentInChildren<PuzzlePiece>();
                // The piece is moved into the saved group and its now-empty starting group is
                // removed and destroyed.
                if (spp.groupX != spp.xIndex || spp.groupY != spp.yIndex) // piece is not in originalPG
                {
                    piece.transform.SetParent(pg.transform);
                    pg.piecesInGroup.Add(piece);
                    puzzleGroups.Remove(originalPG);
                    UnityEngine.Object.Destroy(originalPG.gameObject);
                }
                // Piece data is applied after any move, and the group's own data last, once it
                // holds all its pieces.
                spp.DeserializePuzzlePiece(piece);    
            }
            spg.DeserializePuzzleGroup(pg);
        }
    }

    /// <summary>
    /// Flat copy of one piece: its four edge values as integers, lock state, hidden count, local
    /// position, offsets and grid index.
    /// </summary>
    [System.Serializable]
    class SerializablePuzzlePiece
    {
        public int groupX;
        public int groupY;
        public int hiddenCount;
        public int up;
        public int left;
        public int right;
        public int down;
        public bool locked;
        public float xPosition;
        public float yPosition;
        public float xOffset;
        public float yOffset;
        public int xIndex;
        public int yIndex;

        public SerializablePuzzlePiece(PuzzlePiece piece)
        {
            hiddenCount = piece.HiddenCount;
            up = (int)piece.Top;
            left = (int)piece.Left;
            right = (int)piece.Right;
            down = (int)piece.Bottom;
            locked = piece.Locked;
            // The position is local, relative to the parent group at the time of saving.
            xPosition = piece.transform.localPosition.x;
            yPosition = piece.transform.localPosition.y;
            xOffset = piece.XOffset;
            yOffset = piece.YOffset;
            xIndex = piece.XIndex;
            yIndex = piece.YIndex;
        }

        [JsonConstructor]
        public SerializablePuzzlePiece() {}

        /// <summary>
        /// Passes the values back in the same order the constructor read them.
        /// </summary>
        public void DeserializePuzzlePiece(PuzzlePiece piece)
        {
            piece.Deserialize(hiddenCount, up, left, right, down, locked,
                xPosition, yPosition, xOffset, yOffset, xIndex, yIndex);
        }
    }
}
