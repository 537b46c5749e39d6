/*
 * Keeps the game's catalogue of puzzle packs, the player's owned packs and the packs built into
 * the app, and answers lookups over them by pack ID, puzzle ID, store SKU and ownership state.
 * Initialize must run first: it loads owned packs from a saved JSON string in game globals and
 * parses the embedded packs, while the catalogue stays empty until a ParsePacks overload fills it.
 * Changes to the owned set are written to storage only when UpdateOwnedPackData serializes the
 * whole dictionary back. MigrateData upgrades older saved state in numbered steps recorded in
 * PlayerPrefs. The daily puzzle path downloads a plist, then three images, and raises one ready or
 * failed event once all three have ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Pridedex.Logging;
using IXTADOR.Core.Data;
using Newtonsoft.Json;
using UnityEngine;

public class PuzzlePackManager : UnitySingleton<PuzzlePackManager> {
    /// <summary>
    /// Signature shared by the daily puzzle ready and failed events; neither carries data, so
    /// listeners read DailyFreePuzzle or call GetDailyFreePuzzle afterwards.
    /// </summary>
    public delegate void DailyPuzzleDownloadEvent();


    public bool IsInitialized;
    /// <summary>
    /// Built in ParseEmbeddedPuzzlePacks from the embedded pack with the special tour name, so it
    /// is null until Initialize has run.
    /// </summary>
    public OwnedPuzzlePack OwnedTourPack;
    /// <summary>
    /// Built in ParseEmbeddedPuzzlePacks from the embedded pack with the tournament name, so
    /// IsTouramentPuzzle needs Initialize to have run first.
    /// </summary>
    public OwnedPuzzlePack OwnedTournamentPack;
    /// <summary>
    /// Every embedded pack that is neither tour nor tournament is appended here on each parse;
    /// GetOwnedPuzzlePacks picks the two special free ones out of it by name.
    /// </summary>
    public List<OwnedPuzzlePack> OtherOwnedEmbeddedPacks = new List<OwnedPuzzlePack>();

    /// <summary>
    /// Upgrade, store and create-your-own are in-app placeholder packs made in Initialize, not
    /// catalogue entries; their negative ID means AquirePuzzle refuses them.
    /// </summary>
    public PuzzlePack UpgradePack;
    public PuzzlePack StorePack;
    public PuzzlePack CreateYourOwnPack;

    /// <summary>
    /// Pack IDs granted to every player by AddFreePuzzlePacks; GetUndeletedStartFreePackIDs reads
    /// the entry at index 1.
    /// </summary>
    public int[] StartFreePackIDs = new[] { 1000, 1001, 1002 };

    /// <summary>
    /// Set by ParseDailyFreePuzzlePlist after each successful plist download; GetDailyFreePuzzle
    /// hides it once it has expired.
    /// </summary>
    private DailyFreePuzzle dailyFreePuzzle;

    /// <summary>
    /// Store catalogue keyed by pack ID. Initialize creates it empty and ParsePacks fills or
    /// replaces it, so ID lookups return null before that.
    /// </summary>
    private SerializableDictionary<int, PuzzlePack> allPuzzlePacks;
    /// <summary>
    /// Packs the player holds, keyed by pack ID and saved as JSON under OWNED_PUZZLE_PACKS; an
    /// entry with PackID 0 is treated as damaged by CheckOwnedPacks.
    /// </summary>
    private SerializableDictionary<int, OwnedPuzzlePack> ownedPuzzlePacks;
    /// <summary>
    /// Embedded packs keyed by a string, read from the EmbeddedPuzzlePacks resource;
    /// GetManagedPuzzlePack looks them up by pack name.
    /// </summary>
    private SerializableDictionary<string, PuzzlePack> embeddedPuzzlePacks;

    // puzzle of the day
    private bool fpodPreviewDownloadComplete;
    /// <summary>
    /// Each flag is set when its image download ends, whatever the result, and DownloadCompleted
    /// clears all four before starting a new set.
    /// </summary>
    private bool fpodThumbnailDownloadComplete;
    private bool fpodImageDownloadComplete;
    /// <summary>
    /// Once any image download fails this stays true until the next plist download, so the combined
    /// result is failed.
    /// </summary>
    private bool fpodDownloadFailed;

    /// <summary>
    /// GetPuzzleIndex returning 0 or more means the tournament pack holds the puzzle; the pack must
    /// have been built by Initialize.
    /// </summary>
    public bool IsTouramentPuzzle(string pid) {
        return OwnedTournamentPack.Pack.GetPuzzleIndex(pid) >= 0;
    }


    public bool IsTourPuzzle(string pid) {
        return OwnedTourPack.Pack.GetPuzzleIndex(pid) >= 0;
    }

    public DailyFreePuzzle DailyFreePuzzle {
        get { return dailyFreePuzzle; }
    }

    public event DailyPuzzleDownloadEvent DailyPuzzleReadyEventHandler;
    public event DailyPuzzleDownloadEvent DailyPuzzleFailedEventHandler;

    /// <summary>
    /// Removes every occurrence of header, cuts the rest before the first footer and parses what is
    /// left; text that is not a number gives 0. For "Pack12-3" with "Pack" and "-": "12-3" becomes
    /// "12", so the result is 12.
    /// </summary>
    private int StripAndGetNumbder(string id, string header, string footer) {
        var result = id.Replace(header, string.Empty);
        var footerIndex = result.IndexOf(footer);
        result = result.Substring(0, footerIndex);
        var number = 0;
        if (int.TryParse(result, out number))
            return number;
        return 0;
    }

    /// <summary>
    /// Appends category pack IDs in category order until packs holds count entries or the category
    /// runs out. With one ID already in packs, count 3 and category IDs 20, 21, 22: 20 and 21 are
    /// added, then packs has 3 and the loop breaks.
    /// </summary>
    private List<int> GetRecommendedPacksFromCategory(List<int> packs, PuzzleType ptype, int count = 9999) {
        var packdata = JigsawDataManager.Instance.RecommendedCategory.GetPacks();
        for (var i = 0; i < count; i++) {
            if (packdata.Count > i && packs.Count < count)
                packs.Add(packdata[i].ID);
            else
                break;
        }

        return packs;
    }

    /// <summary>
    /// Tour, tournament, custom and embedded free puzzles, and pack ID 0, get category packs only.
    /// Otherwise the pack's own Recommended list comes first with owned packs left out, then the
    /// category fills any shortfall. Example with count 3 and Recommended 5, 6, 7, 8 where 6 is
    /// owned: 5, 7, 8 are taken and the loop stops at 3.
    /// </summary>
    public List<int> GetRecommendedPacks(PuzzleType ptype, int packID, int count = 9999) {
        var packs = new List<int>();

        if (ptype == PuzzleType.Custom || ptype == PuzzleType.EmbeddedFree || ptype == PuzzleType.Tour || ptype == PuzzleType.Tourament || packID == 0)
            return GetRecommendedPacksFromCategory(packs, ptype, count);

        // A negative pack ID, or a pack missing from the catalogue or with no Recommended list,
        // falls through to the category-only result at the end.
        if (packID > 0) {
            var packData = packForID(packID);
            if (packData != null && packData.Recommended != null && packData.Recommended.Count > 0) {
                for (var i = 0; i < packData.Recommended.Count; i++) {
                    if (!PuzzlePackManager.Instance.IsPackOwned(packData.Recommended[i])) {
                        packs.Add(packData.Recommended[i]);
                        if (packs.Count >= count)
                            break;
                    }
                }

                // Once the loop hit count the category is not consulted; a shortfall is topped up
                // from the category with the same count limit.
                if (packs.Count < count)
                    return GetRecommendedPacksFromCategory(packs, ptype, count);
                return packs;
            }
        }

        return GetRecommendedPacksFromCategory(packs, ptype, count);
    }

    /// <summary>
    /// Returns a one-item list holding only StartFreePackIDs[1], which is 1001 with the default
    /// array.
    /// </summary>
    public List<int> GetUndeletedStartFreePackIDs() {
        var startfreepacks = new List<int>();
        startfreepacks.Add(StartFreePackIDs[1]);
        return startfreepacks;
    }

    /// <summary>
    /// Gets the number completed.
    /// </summary>
    /// <returns>The number completed.</returns>
    /// <param name="pack">Pack data.</param>
    public int GetNumberCompleted(PuzzlePack pack) {
        // Completed records must match the pack on ID, name and both embedded and streaming-asset
        // flags, so packs of the same ID from different sources are counted apart.
        var isEmbeddedPack = pack.IsEmbeddedPuzzlePack();
        var isStreamingAssetPack = pack.IsStreamingAssetPuzzle();

        // Used as a set of puzzle IDs so that repeated completions of one puzzle count once. Three
        // records for puzzle A and one for B give 2.
        var dict = new Dictionary<string, bool>();
        var count = 0;
        var list = PuzzleDataManager.Instance.CompletedPuzzleData;
        foreach (var p in list)
            if (!p.IsDailyPuzzle && !p.IsCustomPuzzle && p.PuzzlePackID == pack.ID && p.IsEmbeddedPuzzle == isEmbeddedPack && p.IsStreamingAssetPuzzle == isStreamingAssetPack && p.PuzzlePackName == pack.Name && !dict.ContainsKey(p.PuzzleID)) {
                dict.Add(p.PuzzleID, true);
                count++;
            }

        return count;
    }

    /// <summary>
    /// Returns the first embedded pack, in dictionary order, that contains the puzzle; null when
    /// none does.
    /// </summary>
    public PuzzlePack GetEmbeddedPackForPuzzleID(string puzzleid) {
        foreach (var p in embeddedPuzzlePacks)
            if (p.Value.ContainsPuzzle(puzzleid))
                return p.Value;
        return null;
    }


    /// <summary>
    /// Downloaded-pack IDs resolve through the catalogue by parsed pack ID; daily and custom IDs
    /// have no pack name; anything else is looked up among embedded packs. Each miss gives an empty
    /// string.
    /// </summary>
    public string ExtractPackNameFromPuzzleID(string puzzleid) {
        Journal.LogDebug(this, "ExtractPackNameFromPuzzleID called for " + puzzleid);

        if (PuzzleData.IsIDDownloadedPack(puzzleid)) {
            var id = ExtractPackIDFromPuzzleID(puzzleid);
            var pd = packForID(id);

            if (pd != null)
                return pd.Name;
            return string.Empty;
        }

        if (PuzzleData.IsIDDaily(puzzleid))
            return string.Empty;

        if (PuzzleData.IsIDCustom(puzzleid))
            return string.Empty;

        var embeddedPack = GetEmbeddedPackForPuzzleID(puzzleid);
        if (embeddedPack != null)
            return embeddedPack.Name;


        return string.Empty;
    }

    public int ExtractPackIDFromPuzzleID(string puzzleid) {
        Journal.LogDebug(this, "ExtractPackIDFromPuzzleID called for " + puzzleid);

        // Downloaded-pack puzzle IDs carry the number between "Pack" and the first "-", as in
        // StripAndGetNumbder's example.
        if (PuzzleData.IsIDDownloadedPack(puzzleid)) {
            return StripAndGetNumbder(puzzleid, "Pack", "-");
        }

        // A daily ID containing "Daily_" carries its pack number before the next "_", so
        // "Daily_7_x" gives 7.
        if (PuzzleData.IsIDDaily(puzzleid)) {
            if (puzzleid.Contains("Daily_"))
                return StripAndGetNumbder(puzzleid, "Daily_", "_");
            return 0; //it must be free component
        }

        if (PuzzleData.IsIDCustom(puzzleid))
            return 0;

        // Embedded puzzles take the ID of the first embedded pack containing them; unknown IDs
        // give 0, the same as daily and custom ones.
        foreach (var p in embeddedPuzzlePacks)
            if (p.Value.ContainsPuzzle(puzzleid))
                return p.Value.ID;
        return 0;
    }


    /// <summary>
    /// Returns the live catalogue dictionary itself, so callers that change it change the manager's
    /// data.
    /// </summary>
    public SerializableDictionary<int, PuzzlePack> AllPuzzlePacks {
        get { return allPuzzlePacks; }
    }


    public SerializableDictionary<int, OwnedPuzzlePack> AllOwnedPuzzlePacks {
        get { return ownedPuzzlePacks; }
    }


    /// <summary>
    /// Check and create directories for puzzle pack.
    /// </summary>
    /// <param name="puzzlePackPath">Puzzle pack path.</param>
    public static void CheckAndCreateDirectoriesForPuzzlePack(string puzzlePackPath) {
        // Makes the thumbnail, full image and wrapped subfolders under the given pack path; the
        // path must already end with a separator because names are appended directly.
        Tools.CheckAndCreateFolder(puzzlePackPath + JigsawConstants.ResourceFiles.DIR_THUMBNAILIMAGES + "/");
        Tools.CheckAndCreateFolder(puzzlePackPath + JigsawConstants.ResourceFiles.DIR_FULLIMAGES + "/");
        Tools.CheckAndCreateFolder(puzzlePackPath + JigsawConstants.ResourceFiles.DIR_WRAPPED + "/");
    }

    /// <summary>
    /// Logs each owned entry whose PackID is 0 and, when fix is true, removes it and saves the
    /// owned set once at the end.
    /// </summary>
    public void CheckOwnedPacks(bool fix) {
        // Keys are copied first because removing from ownedPuzzlePacks while enumerating it would
        // throw.
        var keys = new List<int>();

        foreach (var op in ownedPuzzlePacks)
            keys.Add(op.Key);

        var damaged = false;
        foreach (var key in keys)
            if (ownedPuzzlePacks[key].PackID == 0) {
                Journal.LogError(this, "!! BAD OWNED PACK DATA PackID = 0, status = " + ownedPuzzlePacks[key].DownloadStatus);

                if (fix) {
                    ownedPuzzlePacks.Remove(key);
                    damaged = true;
                }
            }

        if (damaged) {
            UpdateOwnedPackData();
            Journal.LogError(this, "!! BAD OWNED PACK DATA removed ");
        }
    }

    #region IPuzzlePackManager

    /// <summary>
    /// Must run before the other members: it builds the empty catalogue, loads owned packs and
    /// builds the tour, tournament and placeholder packs; IsInitialized is set only at the end.
    /// </summary>
    public void Initialize() {
        //clear old data
        var stringVar = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.ALL_PUZZLE_PACK_DATA);
        // Any leftover catalogue string from older saves is emptied and saved, since the catalogue
        // is no longer stored there.
        if (!string.IsNullOrEmpty(stringVar.Value)) {
            Journal.LogDebug(this, "Old pack list data cleared");
            stringVar.Value = string.Empty;
            DataManager.Instance.Save();
        }


        allPuzzlePacks = new SerializableDictionary<int, PuzzlePack>();

        var ownedPuzzlePacksStr = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.OWNED_PUZZLE_PACKS);
        // A null or empty saved string deserializes to null, which gets a fresh empty dictionary;
        // loaded data is checked and cleaned of zero pack IDs.
        ownedPuzzlePacks = JsonConvert.DeserializeObject<SerializableDictionary<int, OwnedPuzzlePack>>(ownedPuzzlePacksStr.Value);

        if (ownedPuzzlePacks == null)
            ownedPuzzlePacks = new SerializableDictionary<int, OwnedPuzzlePack>();
        else
            CheckOwnedPacks(true);


        Journal.LogDebug(this, "begin parse embedded: " + Tools.GetTime());
        ParseEmbeddedPuzzlePacks();
        Journal.LogDebug(this, "end parse embedded: " + Tools.GetTime());

        //internal packs
        UpgradePack = new PuzzlePack();
        // Placeholder packs sort by SortOrder: create-your-own at -1 before regular packs, upgrade
        // at 10000 and store at 20000 after them.
        UpgradePack.Name = PuzzlesCellType.Upgrade.ToString();
        UpgradePack.ID = -10;
        UpgradePack.SortOrder = 10000;

        CreateYourOwnPack = new PuzzlePack();
        CreateYourOwnPack.Name = PuzzlesCellType.CreateYourOwn.ToString();
        CreateYourOwnPack.ID = -10;
        CreateYourOwnPack.SortOrder = -1;

        StorePack = new PuzzlePack();
        StorePack.Name = PuzzlesCellType.Store.ToString();
        StorePack.ID = -10;
        StorePack.SortOrder = 20000;

        IsInitialized = true;
    }

    /// <summary>
    /// Relies on AddFreePuzzlePack skipping packs already owned, so calling it again adds nothing
    /// twice; a start pack missing from the catalogue is skipped.
    /// </summary>
    public void AddFreePuzzlePacks() {
        foreach (var packID in PuzzlePackManager.Instance.StartFreePackIDs) {
            AddFreePuzzlePack(packID);
        }
    }

    private void AddFreePuzzlePack(int packid) {
        if (ownedPuzzlePacks.ContainsKey(packid)) {
            return;
        }

        var pack = packForID(packid);

        if (pack != null)
            AquirePuzzle(pack);
    }

    public int[] GetStartFreePacks() {
        return StartFreePackIDs;
    }

    public OwnedPuzzlePack GetOwnedPuzzle(int packid) {
        if (ownedPuzzlePacks.ContainsKey(packid))
            return ownedPuzzlePacks[packid];
        return null;
    }

    /// <summary>
    /// Returns null without changing anything for an ID of 0 or below, an ID already owned, or an
    /// ID absent from the catalogue; only a new acquisition returns the created entry.
    /// </summary>
    public OwnedPuzzlePack AquirePuzzle(int id, bool update = true) {
        if (id <= 0) {
            Journal.LogWarning(this, "Bad PackID!! " + id);
            return null;
        }

        if (ownedPuzzlePacks.ContainsKey(id)) {
            Journal.LogWarning(this, "Already owned = " + id);
            return null;
        }

        var pack = packForID(id);
        if (pack != null) {
            return AquirePuzzle(pack, update);
        }

        Journal.LogWarning(this, "Missing pack = " + id);
        return null;
    }

    /// <summary>
    /// Pass update false when acquiring several packs in a row and call UpdateOwnedPackData once
    /// afterwards, as SyncOwnedPacksWithFiles does.
    /// </summary>
    public OwnedPuzzlePack AquirePuzzle(PuzzlePack pack, bool update = true) {
        if (pack == null) {
            Journal.LogWarning(this, "Bad Pack ref");
            return null;
        }

        if (pack.ID <= 0) {
            Journal.LogWarning(this, "Bad PackID!! " + pack.ID);
            return null;
        }


        if (ownedPuzzlePacks.ContainsKey(pack.ID)) {
            Journal.LogWarning(this, "Already owned = " + pack.ID);
            return null;
        }

        var ownedpack = OwnedPuzzlePack.CreateFromPack(pack);

        // A new pack starts as Deleted, with no files yet: GetOwnedPuzzlePacks skips such a paid
        // pack, while GetAllRestorablePuzzlePacks lists it.
        ownedpack.DownloadStatus = PackDownloadStatus.Deleted;
        ownedpack.TimePurchased = DateTime.Now.Ticks;
        ownedpack.PackID = pack.ID;

        ownedPuzzlePacks.Add(pack.ID, ownedpack);

        if (update)
            UpdateOwnedPackData();

        // The recommended category is reset after each acquisition, including unsaved ones made
        // with update false.
        JigsawDataManager.Instance.ResetRecommendedCategory();
        return ownedpack;
    }

    /// <summary>
    /// Restarts each owned pack that was mid-download, queued or failed; an empty string and false
    /// go to DownloadPack for every one.
    /// </summary>
    public void ResumeDownload() {
        foreach (var pack in ownedPuzzlePacks)
            if (pack.Value.DownloadStatus == PackDownloadStatus.Downloading || pack.Value.DownloadStatus == PackDownloadStatus.WaitingForDownload || pack.Value.DownloadStatus == PackDownloadStatus.Failed) {
                Journal.LogWarning(this, "Resuming download for " + pack.Value.PackID);
                pack.Value.DownloadPack(string.Empty, false);
            }
    }


    //this data migration code will tranfer as old packs over to the new packmamanger
    public void MigrateData() {
        // The stored version selects which upgrade steps still run; each step writes its new
        // number when done, so a fresh install at 0 runs all four in order.
        var dataver = PlayerPrefs.GetInt("_PUZZLE_PACK_DATA_VERSION_", 0);

        if (dataver == 0) {
            Journal.LogInfo(this, "Migration triggered from " + dataver);
            // Files on disk are synced into the owned set before unlocked IDs are migrated, so
            // packs found on disk keep their Downloaded status and are not migrated twice.
            SyncOwnedPacksWithFiles();

            // migrate unlocked and mark owned packs owned
            var puzzlesUnlocked = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.PUZZLES_UNLOCKED);
            var plist = JsonConvert.DeserializeObject<List<int>>(puzzlesUnlocked.Value);

            if (plist != null)
                foreach (var packID in plist)
                    if (allPuzzlePacks.ContainsKey(packID) && !ownedPuzzlePacks.ContainsKey(packID)) {
                        Journal.LogInfo(this, "Migrating " + packID);
                        var pd = allPuzzlePacks[packID];

                        var ownedpack = OwnedPuzzlePack.CreateFromPack(pd);
                        ownedPuzzlePacks.Add(packID, ownedpack);

                        // Play, download and purchase state are copied over from the old catalogue
                        // entry so migrated packs keep their progress.
                        ownedpack.LastPlayed = pd.LastPlayed;
                        ownedpack.DownloadStatus = pd.DownloadStatus;
                        ownedpack.DownloadPercentage = pd.DownloadPercentage;
                        ownedpack.TimePurchased = pd.TimePurchased;
                        ownedpack.PackID = pd.ID;
                    }

            dataver = 1;
            PlayerPrefs.SetInt("_PUZZLE_PACK_DATA_VERSION_", dataver);
            UpdateOwnedPackData();
            Journal.LogInfo(this, "Migration Done ");
        }

        if (dataver < 2) {
            //clean puzzle names
            foreach (var op in ownedPuzzlePacks)
                op.Value.CheckAndGetPuzzles();

            //recover daily puzzles from cache
            var files = Directory.GetFiles(PuzzleData.GetLegacyFilePath(), "*.jpg");
            if (files != null && files.Length > 0)
                foreach (var file in files)
                    if (file.Contains("Daily-")) {
                        var name = Path.GetFileName(file);
                        var newfile = Application.persistentDataPath + "/FreeDaily/" + name;
                        Journal.LogInfo(this, "Recovering from " + file + " to " + newfile);

                        // If the target already exists the cached copy is deleted instead; a
                        // failed move is logged and the loop carries on with the next file.
                        if (!File.Exists(newfile)) {
                            try {
                                File.Move(file, newfile);
                            } catch (Exception e) {
                                Journal.LogError(this, "Recoving daily file failed for " + file + " msg = " + e.Message);
                            }
                        } else {
                            Journal.LogInfo(this, "Recoving daily file already exists for " + file);
                            File.Delete(file);
                        }
                    }

            dataver = 2;
            PlayerPrefs.SetInt("_PUZZLE_PACK_DATA_VERSION_", dataver);
        }

        if (dataver < 3) {
            // Step 3 grants the start free packs; the new version is written only after the packs
            // are added.
            dataver = 3;
            PuzzlePackManager.Instance.AddFreePuzzlePacks();

            PlayerPrefs.SetInt("_PUZZLE_PACK_DATA_VERSION_", dataver);
        }

        if (dataver < 4) {
            dataver = 4;
            SocialSharingManager.CleanUpLegacyFiles();
            PlayerPrefs.SetInt("_PUZZLE_PACK_DATA_VERSION_", dataver);
        }
    }

    /// <summary>
    /// Completion callback for the plist download. Any result other than SUCCESS or FAILED is
    /// ignored and raises no event.
    /// </summary>
    private void DownloadCompleted(byte[] argData, DownloadResult argResult) {
        if (argResult == DownloadResult.SUCCESS) {
            fpodImageDownloadComplete = false;
            fpodPreviewDownloadComplete = false;
            fpodThumbnailDownloadComplete = false;
            fpodDownloadFailed = false;

            //I have to do it this way to get all of the images because the array of data from Download is unreliable
            var fpod = ParseDailyFreePuzzlePlist(argData);

            var fullImageDownload = new DailyFreePuzzleImageDownload(DailyFreePuzzleDownloadFileType.FULL_IMAGE, fpod);
            fullImageDownload.RegisterCompleteAction(OnDailyFreePuzzleFullImageComplete);
            // The three image downloads run independently and their callbacks may finish in any
            // order; the all-three check in the fire methods joins them.
            DownloadManager.Instance.Download(fullImageDownload, false, false, false);

            var previewDownload = new DailyFreePuzzleImageDownload(DailyFreePuzzleDownloadFileType.PREVIEW_IMAGE, fpod);
            previewDownload.RegisterCompleteAction(OnDailyFreePuzzlePreviewComplete);
            DownloadManager.Instance.Download(previewDownload, false, false, false);

            var thumbnailDownload = new DailyFreePuzzleImageDownload(DailyFreePuzzleDownloadFileType.THUMB_IMAGE, fpod);
            thumbnailDownload.RegisterCompleteAction(OnDailyFreePuzzleThumbnailComplete);
            DownloadManager.Instance.Download(thumbnailDownload, false, false, false);
        } else if (argResult == DownloadResult.FAILED) {
            // A plist failure raises the failed event directly, without the all-three check used
            // for images.
            if (DailyPuzzleFailedEventHandler != null)
                DailyPuzzleFailedEventHandler();
        }
    }

    /// <summary>
    /// Starts the daily puzzle chain; overwrite is handed to the download manager for the plist
    /// only, as the image downloads always pass false.
    /// </summary>
    public void InitializePuzzleOfTheDay(bool overwrite = false) {
        var plistDownload = new DailyFreePuzzleImageDownload(DailyFreePuzzleDownloadFileType.PLIST, null);
        plistDownload.RegisterCompleteAction(DownloadCompleted);
        DownloadManager.Instance.Download(plistDownload, overwrite, false, false);
    }

    public void OnDailyFreePuzzleFullImageComplete(byte[] data, DownloadResult argResult) {
        // The flag is set before firing so the all-three check counts this download as finished
        // even when it failed.
        fpodImageDownloadComplete = true;

        if (argResult == DownloadResult.SUCCESS)
            FireDailyPuzzleReadyEventHandler();
        else
            FireDailyPuzzleFailedEventHandler();
    }

    public void OnDailyFreePuzzleThumbnailComplete(byte[] data, DownloadResult argResult) {
        fpodThumbnailDownloadComplete = true;

        if (argResult == DownloadResult.SUCCESS)
            FireDailyPuzzleReadyEventHandler();
        else
            FireDailyPuzzleFailedEventHandler();
    }

    public void OnDailyFreePuzzlePreviewComplete(byte[] data, DownloadResult argResult) {
        fpodPreviewDownloadComplete = true;

        if (argResult == DownloadResult.SUCCESS)
            FireDailyPuzzleReadyEventHandler();
        else
            FireDailyPuzzleFailedEventHandler();
    }

    public void FireDailyPuzzleReadyEventHandler() {
        // All three image callbacks call this method, so the event fires only after the third one
        // finishes. Each callback sets its flag whether it succeeded or failed; after an earlier
        // failure the last one raises the failed event instead.
        if (fpodDownloadFailed) {
            FireDailyPuzzleFailedEventHandler();
            return;
        }
        if (fpodImageDownloadComplete && fpodThumbnailDownloadComplete && fpodPreviewDownloadComplete)
            if (DailyPuzzleReadyEventHandler != null)
                DailyPuzzleReadyEventHandler();
    }

    public void FireDailyPuzzleFailedEventHandler() {
        // This follows the same all-three rule as the ready event. A failure is remembered, so the
        // outcome is failed whichever callback comes last.
        fpodDownloadFailed = true;
        if (fpodImageDownloadComplete && fpodThumbnailDownloadComplete && fpodPreviewDownloadComplete)
            if (DailyPuzzleFailedEventHandler != null)
                DailyPuzzleFailedEventHandler();
    }

    /// <summary>
    /// Serializes the whole owned dictionary to JSON and saves it; changes to ownedPuzzlePacks are
    /// not persisted until this runs.
    /// </summary>
    public void UpdateOwnedPackData() {
        var ownedPuzzlePacksVar = DataManager.Instance.gameGlobals.GetString(GameGlobalsStrings.OWNED_PUZZLE_PACKS);
        ownedPuzzlePacksVar.Value = JsonConvert.SerializeObject(ownedPuzzlePacks);
        DataManager.Instance.Save();
    }

    public void ParsePacks(PlistData pd) {
        // Swaps in the catalogue dictionary from the plist data wholesale, dropping any packs that
        // were parsed earlier.
        allPuzzlePacks = pd.allPuzzlePacks;
    }

    /// <summary>
    /// Builds one pack per child of packsArray; a later node with an ID already present replaces
    /// the earlier pack, so the last node wins.
    /// </summary>
    public void ParsePacks(XmlNode packsKey, XmlNode packsArray) {
        for (var i = 0; i < packsArray.ChildNodes.Count; i++) {
            var packNode = packsArray.ChildNodes[i];

            var pack = new PuzzlePack(packNode);
            if (allPuzzlePacks.ContainsKey(pack.ID))
                allPuzzlePacks[pack.ID] = pack;
            else
                allPuzzlePacks.Add(pack.ID, pack);
        }
    }

    /// <summary>
    /// Syncs the owned packs with files.
    /// </summary>
    /// <remarks>now files on disk are authority if it exists, the owned pack will have download status downloaded</remarks>
    public void SyncOwnedPacksWithFiles() {
        var changed = false;
        if (!Directory.Exists(Application.persistentDataPath + "/PuzzlePacks/"))
            return;

        var puzzleFolder = new DirectoryInfo(Application.persistentDataPath + "/PuzzlePacks/");
        var folders = puzzleFolder.GetDirectories();

        for (var i = 0; i < folders.Length; i++) {
            var name = folders[i].Name;

            var packId = 0;
            // A folder name that is not a number leaves packId at 0, and a number missing from the
            // catalogue also falls to the skip warning below.
            int.TryParse(name, out packId);

            if (packId != 0 && allPuzzlePacks.ContainsKey(packId)) {
                if (ownedPuzzlePacks.ContainsKey(packId)) {
                    var ownedpack = ownedPuzzlePacks[packId];

                    if (ownedpack.DownloadStatus == PackDownloadStatus.Downloaded)
                        continue;

                    Journal.LogInfo(this, "Force Changing downloaded state from " + ownedpack.DownloadStatus + "  to downloaded for pack " + ownedpack.PackID);
                    ownedpack.DownloadStatus = PackDownloadStatus.Downloaded;
                    changed = true;
                } else {
                    Journal.LogInfo(this, "Found old puzzle folder and add to owned list = " + packId);
                    changed = true;
                    // update is false so that all changes are saved in one UpdateOwnedPackData
                    // call after the loop, not once per pack. Its files are here, so it is Downloaded.
                    PuzzlePackManager.Instance.AquirePuzzle(packId, false).DownloadStatus = PackDownloadStatus.Downloaded;
                }
            } else {
                Journal.LogWarning(this, "Bad puzzle folder Skipped during Scaning = " + name);
            }
        }

        if (changed)
            UpdateOwnedPackData();
    }

    /// <summary>
    /// Gets the managed puzzle pack.
    /// </summary>
    /// <returns>The managed puzzle pack.</returns>
    /// <param name="argPackId">Argument pack identifier.</param>
    /// <param name="argPackName">Argument pack name.</param>
    /// <param name="isEmbeddedPuzzlePack">If set to <c>true</c> is embedded puzzle pack.</param>
    public PuzzlePack GetManagedPuzzlePack(int argPackId, string argPackName, bool isEmbeddedPuzzlePack) {
        if (isEmbeddedPuzzlePack) {
            if (embeddedPuzzlePacks.ContainsKey(argPackName))
                return embeddedPuzzlePacks[argPackName];
            Journal.LogError(this, "Key for embedded puzzle packs not found: " + argPackName);
            return null;
        }

        if (allPuzzlePacks.ContainsKey(argPackId))
            return allPuzzlePacks[argPackId];
        Journal.LogError(this, "[PuzzlePackManager] Key for generic puzzle packs not found: " + argPackId);
        return null;
    }

    public OwnedPuzzlePack ownedPackForID(int id) {
        if (ownedPuzzlePacks.ContainsKey(id))
            return ownedPuzzlePacks[id];
        return null;
    }

    public string GetEditedDateUTC(int id) {
        if (allPuzzlePacks.ContainsKey(id))
            return allPuzzlePacks[id].EditedDateUTC;
        return string.Empty;
    }

    public PuzzlePack packForID(int id) {
        if (allPuzzlePacks.ContainsKey(id))
            return allPuzzlePacks[id];
        return null;
    }

    /// <summary>
    /// The packs of the IDs, in their order; an ID the catalogue does not hold is left out.
    /// </summary>
    public List<PuzzlePack> packsForIDs(List<int> ids) {
        var found = new List<PuzzlePack>();
        foreach (var id in ids) {
            var pack = packForID(id);
            if (pack != null)
                found.Add(pack);
        }
        return found;
    }

    /// <summary>
    /// Finds and returns the matching pack for the app store purchase bundle id.
    /// </summary>
    /// <param name="argBundleId">Arg bundle identifier.</param>
    public PuzzlePack packForBundleId(string argBundleId) {
        // Returns the first pack in dictionary order whose Sku equals the bundle ID, or null when
        // none matches.
        foreach (var item in allPuzzlePacks) {
            var pd = item.Value;
            if (pd.Sku.Equals(argBundleId))
                return pd;
        }

        return null;
    }

    /// <summary>
    /// The SKUs come out in the catalogue dictionary's value order, one per pack.
    /// </summary>
    public string[] allPuzzlePackSkus() {
        var skus = new string[allPuzzlePacks.Count];
        var packs = new PuzzlePack[allPuzzlePacks.Count];

        allPuzzlePacks.Values.CopyTo(packs, 0);

        for (var i = 0; i < packs.Length; i++) {
            var pack = packs[i];
            skus[i] = pack.Sku;
        }

        return skus;
    }

    public List<PuzzlePack> GetAllPuzzlePacks() {
        var ret = new List<PuzzlePack>();
        foreach (var item in allPuzzlePacks) {
            var packData = item.Value;
            ret.Add(packData);
        }

        return ret;
    }

    /// <summary>
    /// Collects at most 100 packs that are shown in the store, not free and not owned, in
    /// dictionary order, and only then sorts them by FeaturePriority ascending, so the cap decides
    /// which packs are kept before sorting.
    /// </summary>
    public List<PuzzlePack> GetSortedRecommendedPacks() {
        var ret = new List<PuzzlePack>();
        var max = 100;
        foreach (var item in allPuzzlePacks) {
            var packData = item.Value;
            if (!packData.HideInStore && !packData.IsFree && !AllOwnedPuzzlePacks.ContainsKey(packData.ID)) {
                ret.Add(item.Value);

                if (ret.Count >= max)
                    break;
            }
        }

        ret.Sort((a, b) => a.FeaturePriority.CompareTo(b.FeaturePriority));
        return ret;
    }

    /// <summary>
    /// Gets all restorable puzzle packs.
    /// </summary>
    /// <returns>The all restorable puzzle packs.</returns>
    public List<OwnedPuzzlePack> GetAllRestorablePuzzlePacks() {
        var ret = new List<OwnedPuzzlePack>();
        foreach (var item in ownedPuzzlePacks) {
            var packData = item.Value;
            if (packData.DownloadStatus == PackDownloadStatus.FreeDeleted || packData.DownloadStatus == PackDownloadStatus.Deleted || packData.DownloadStatus == PackDownloadStatus.Failed || packData.DownloadStatus == PackDownloadStatus.PartiallyDownloaded)
                ret.Add(packData);
        }

        return ret;
    }

    /// <summary>
    /// Unowned IDs give false; owned ones defer to the entry's own owned or owned-and-downloaded
    /// check.
    /// </summary>
    public bool IsPackOwned(int packID, bool andDownloaded = false) {
        if (ownedPuzzlePacks.ContainsKey(packID)) {
            if (andDownloaded)
                return ownedPuzzlePacks[packID].IsOwnedAndDownloadedPack();

            return ownedPuzzlePacks[packID].IsOwnedPack();
        }

        return false;
    }

    /// <summary>
    /// The purpose of this is to return all packs that have been purchased or free packs
    /// that have been downloaded from the puzzle motif server.
    /// </summary>
    /// <returns>The owned puzzle packs.</returns>
    /// <param name="isFree">If set to <c>true</c> is free.</param>
    public List<PuzzlePack> GetOwnedPuzzlePacks(bool isFree) {
        var ret = new List<PuzzlePack>();

        foreach (var item in ownedPuzzlePacks) {
            var op = item.Value;
            var pd = op.Pack;

            if (pd != null) {
                if (pd.IsFree == isFree && op.DownloadStatus != PackDownloadStatus.Failed && op.DownloadStatus != PackDownloadStatus.PartiallyDownloaded) {
                    if (isFree) {
                        if (op.DownloadStatus == PackDownloadStatus.FreeDeleted)
                            continue;
                        if (op.DownloadStatus == PackDownloadStatus.Deleted && !pd.IsStartFree())
                            continue;
                    } else {
                        if (op.DownloadStatus == PackDownloadStatus.Deleted)
                            continue;
                    }

                    ret.Add(pd);
                }
            } else {
                Journal.LogError(item.Value.PackID + " you own this pack but it doesn't exist?");
            }
        }

        // Free lists end with the two special free embedded packs, chosen by name; paid lists end
        // with the tournament and tour packs only when premium is unlocked.
        if (isFree) {
            foreach (var op in PuzzlePackManager.Instance.OtherOwnedEmbeddedPacks) {
                if (op.Pack.Name.Equals(JigsawConstants.SpecialPackNames.FREE_POPULAR) || op.Pack.Name.Equals(JigsawConstants.SpecialPackNames.FREE_ANIMAL))
                    ret.Add(op.Pack);
            }
        } else {
            if (StoreManager.IsPremiumUnlocked()) {
                ret.Add(OwnedTournamentPack.Pack);
                ret.Add(OwnedTourPack.Pack);
            }
        }

        return ret;
    }

    /// <summary>
    /// Filters like GetOwnedPuzzlePacks but adds no embedded, tour or tournament packs, and for
    /// paid packs it keeps Deleted ones.
    /// </summary>
    public List<PuzzlePack> GetFreeStartFreePacks(bool isFree) {
        var ret = new List<PuzzlePack>();

        foreach (var item in ownedPuzzlePacks) {
            var op = item.Value;
            var pd = op.Pack;

            if (pd != null) {
                if (pd.IsFree == isFree && op.DownloadStatus != PackDownloadStatus.Failed && op.DownloadStatus != PackDownloadStatus.PartiallyDownloaded) {
                    if (isFree) {
                        if (op.DownloadStatus == PackDownloadStatus.FreeDeleted)
                            continue;
                        if (op.DownloadStatus == PackDownloadStatus.Deleted && !pd.IsStartFree())
                            continue;
                    }

                    ret.Add(pd);
                }
            } else {
                Journal.LogError(item.Value.PackID + " you own this pack but it doesn't exist?");
            }
        }

        return ret;
    }

    /// <summary>
    /// With downloadonly set, deleted, free-deleted and failed packs are dropped; entries failing
    /// IsOwnedPack are never returned.
    /// </summary>
    public List<OwnedPuzzlePack> GetAllOwnedPuzzlePacks(bool downloadonly = false) {
        var ret = new List<OwnedPuzzlePack>();
        foreach (var item in ownedPuzzlePacks) {
            var op = ownedPuzzlePacks[item.Key];
            if (op.IsOwnedPack())
                if (downloadonly) {
                    if (op.DownloadStatus != PackDownloadStatus.Deleted && op.DownloadStatus != PackDownloadStatus.FreeDeleted && op.DownloadStatus != PackDownloadStatus.Failed)
                        ret.Add(op);
                } else {
                    ret.Add(op);
                }
        }

        return ret;
    }

    /// <summary>
    /// Gets the dailly puzzle image.
    /// </summary>
    /// <returns>The dailly puzzle image.</returns>
    /// <param name="argDownloadType">Arg download type.</param>
    public Texture2D GetDailyFreePuzzleImage(DailyFreePuzzleDownloadFileType argDownloadType) {
        // An expired or missing daily puzzle gives null before any file is looked for.
        var daily = GetDailyFreePuzzle();
        if (daily == null)
            return null;
        var fileName = string.Empty;
        switch (argDownloadType) {
            case DailyFreePuzzleDownloadFileType.FULL_IMAGE:
                // The file name is built from the pack ID and the puzzle date as two-digit month,
                // day and year, so it must match the name used when the image was saved.
                fileName = string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_PUZZLE_LOCAL, daily.PuzzlePackId, daily.DailyFreePuzzleDate.ToString("MM-dd-yy"));
                break;

            case DailyFreePuzzleDownloadFileType.PREVIEW_IMAGE:
                fileName = string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_PREVIEW_LOCAL, daily.PuzzlePackId, daily.DailyFreePuzzleDate.ToString("MM-dd-yy"));
                break;

            case DailyFreePuzzleDownloadFileType.THUMB_IMAGE:
            default:
                fileName = string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_THUMBNAIL_LOCAL, daily.PuzzlePackId, daily.DailyFreePuzzleDate.ToString("MM-dd-yy"));
                break;
        }


        var path = Application.persistentDataPath + "/FreeDaily/" + fileName;

        if (!File.Exists(path)) {
            Journal.LogWarning(this, "Miising daily file " + path);
            return null;
        }


        // A missing file is logged and gives null; otherwise ImageScrambler builds the texture
        // from the file path and name.
        return ImageScrambler.CreateTextureFromFile(path, fileName);
    }

    /// <summary>
    /// Gets the daily free puzzle with details.
    /// </summary>
    /// <returns>The daily free puzzle.</returns>
    public DailyFreePuzzle GetDailyFreePuzzle() {
        if (dailyFreePuzzle == null)
            return null;
        // Expiry is compared against the current UTC time, so a puzzle whose expiration has passed
        // reads as null even though the field is still set.
        if (DateTime.UtcNow > dailyFreePuzzle.ExpirationDate)
            return null;
        return dailyFreePuzzle;
    }

    /// <summary>
    /// Reads the plist saved on disk, not argData. When the file is missing the defaults stand:
    /// pack 0, and date and expiration both set to now, so GetDailyFreePuzzle returns null as soon
    /// as the clock moves past that moment.
    /// </summary>
    private DailyFreePuzzle ParseDailyFreePuzzlePlist(byte[] argData) {
        var packId = 0;
        var puzzleDescription = string.Empty;
        var date = DateTime.UtcNow;
        var expirationDate = DateTime.UtcNow;

        var doc = new XmlDocument();
        // Without a resolver XmlDocument does not fetch external resources named in the document.
        doc.XmlResolver = null;
        var filename = string.Format("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_DAILY_PUZZLE, JigsawConstants.ResourceFiles.PLIST_DAILY_PUZZLE);

        if (File.Exists(filename))
            using (var reader = new StreamReader(filename)) {
                var plistText = reader.ReadToEnd();
                // These replacements turn the DOCTYPE declaration into other text and make an
                // array element the root, so LoadXml parses a plain element tree.
                plistText = plistText.Replace("DOCTYPE", "--");
                plistText = plistText.Replace(".dtd\"", "--");
                plistText = plistText.Replace("<plist version=\"1.0\">", "<array>");
                plistText = plistText.Replace("</plist>", "</array>");
                doc.LoadXml(plistText);

                var node = doc.DocumentElement;

                for (var i = 0; i < node.ChildNodes.Count; ++i) {
                    var childNode = node.ChildNodes[i];
                    // Children are read as key and value pairs: each node whose text is one of the
                    // four known keys takes its value from the node after it.
                    for (var j = 0; j < childNode.ChildNodes.Count; ++j) {
                        var key = childNode.ChildNodes[j];
                        var value = childNode.ChildNodes[j + 1];

                        if (key.InnerText == "PackID")
                            int.TryParse(value.InnerText, out packId);
                        else if (key.InnerText == "PuzzleDescription")
                            puzzleDescription = value.InnerText;
                        else if (key.InnerText == "Date")
                            date = Convert.ToDateTime(value.InnerText);
                        else if (key.InnerText == "Expiration")
                            expirationDate = Convert.ToDateTime(value.InnerText);
                    }
                }

                reader.Close();
                reader.Dispose();
            }

        // A new object is built on every parse, replacing the previous daily puzzle; the pack ID
        // also serves as the referral pack.
        dailyFreePuzzle = new DailyFreePuzzle();
        dailyFreePuzzle.PuzzlePackId = packId;
        dailyFreePuzzle.Description = puzzleDescription;
        dailyFreePuzzle.DailyFreePuzzleDate = date;
        dailyFreePuzzle.isDailyFreePuzzle = true;
        dailyFreePuzzle.ReferralPackID = packId;

        dailyFreePuzzle.ExpirationDate = expirationDate;
        return dailyFreePuzzle;
    }

    public Dictionary<string, PuzzlePack> GetEmbeddedPuzzlePacks() {
        return embeddedPuzzlePacks;
    }

    /// <summary>
    /// Matches embedded packs by their Name property, so every pack with that name adds its
    /// puzzles, in dictionary order.
    /// </summary>
    public List<Puzzle> GetEmbeddedPuzzles(string packname) {
        var ret = new List<Puzzle>();

        foreach (var p in embeddedPuzzlePacks) {
            var pp = p.Value;
            if (pp.Name == packname)
                foreach (var pz in pp.Puzzles)
                    ret.Add(pz);
        }

        return ret;
    }

    private void ParseEmbeddedPuzzlePacks() {
        // The embedded pack list ships as JSON text in the EmbeddedPuzzlePacks resource, keyed by
        // a string.
        var allPacks = Resources.Load<TextAsset>("EmbeddedPuzzlePacks").text;

        embeddedPuzzlePacks = JsonConvert.DeserializeObject<SerializableDictionary<string, PuzzlePack>>(allPacks);

        foreach (var pack in embeddedPuzzlePacks.Values) {
            // The tour pack sorts at 9000 and the tournament at 9001, after regular packs and
            // before the upgrade placeholder; all other embedded packs sort at 0 and become
            // embedded free puzzles.
            if (pack.Name.Equals(JigsawConstants.SpecialPackNames.PUZZLE_PACK)) {
                pack.SetDisplayName(JigsawConstants.SpecialPackNames.JIGSAW_TOUR);
                OwnedTourPack = OwnedPuzzlePack.CreateFromPack(pack);
                pack.SortOrder = 9000;
                pack.InitPuzzleData(PuzzleType.Tour);
            } else if (pack.Name.Equals(JigsawConstants.SpecialPackNames.TOURNAMENT)) {
                OwnedTournamentPack = OwnedPuzzlePack.CreateFromPack(pack);
                pack.SortOrder = 9001;
                pack.InitPuzzleData(PuzzleType.Tourament);
            } else {
                OtherOwnedEmbeddedPacks.Add(OwnedPuzzlePack.CreateFromPack(pack));
                pack.SortOrder = 0;
                pack.InitPuzzleData(PuzzleType.EmbeddedFree);
            }
        }
    }

    #endregion
}
