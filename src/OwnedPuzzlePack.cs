/*
 * Keeps one owned-pack record per PackID and runs that pack's download lifecycle. DownloadPack
 * registers the record as listener on a PuzzlePackDownload. The listener callbacks then move
 * DownloadStatus from WaitingForDownload to Downloading and on to Downloaded_Zipped or Failed.
 * DeletePack removes the local files and sets Deleted or FreeDeleted. Status changes ask
 * PuzzlePackManager to save owned-pack data, and play times for streaming-asset packs go to
 * PlayerPrefs instead. The matching PuzzlePack is found lazily by PackID, and CreateFromPack also
 * links that pack back to this record.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;
using System.Collections.Generic;    // Needed for generic lists (i.e. List<int>)
using Pridedex.Logging;

using Jigsaw.UI;
using Newtonsoft.Json.Converters;

/// <summary>
/// The cached _pack is left out of both Unity and Json.NET serialization and is rebuilt through
/// Pack after loading.
/// </summary>
[System.Serializable]
public class OwnedPuzzlePack : IDownloadListener
{
    public int PackID;
    public long TimePurchased;            // (OPTIONAL) time this pack was acquired
    [NonSerialized]
    [JsonIgnore]
    private PuzzlePack _pack;             // we keep a reference to that purchasable puzzlepack that references the same owned pack
    /// <summary>
    /// A record with no stored status reads as Deleted.
    /// </summary>
    public PackDownloadStatus DownloadStatus = PackDownloadStatus.Deleted;         // we need to keep the downloadstatus whether we have it locally or not
    public OwnedPuzzlePack()
    {
    }

    public long? LastPlayed { get; set; }
    public float? DownloadPercentage { get; set; }

    [JsonIgnore]
    public PuzzlePack Pack
    {
        get
        {
            // A null lookup result is not cached, so the manager is asked again on the next read.
            if (_pack == null)
            {
                _pack = PuzzlePackManager.Instance.packForID(PackID);
            }

            return _pack;
        }
    }

    /// <summary>
    /// Builds a record for a pack that needs no download, with status Downloaded at 100 percent and
    /// purchase time 0. Last-played time comes from the PlayerPrefs key that PuzzleInPackStarted
    /// writes. A missing or unparsable value leaves it at 0.
    /// </summary>
    public static OwnedPuzzlePack CreateFromPack(PuzzlePack pack)
    {
        OwnedPuzzlePack op = new OwnedPuzzlePack();
        if(pack != null)
        {
            // Links both ways, so pack.OwnedPack returns this record without asking the manager.
            pack.SetOwnedPack(op);
        }
        op._pack = pack;
        op.TimePurchased = 0;

        op.LastPlayed = 0;
        op.DownloadPercentage = 1f;
        op.DownloadStatus = PackDownloadStatus.Downloaded;      // default pack are downloaded by definition

        string lastplayed = pack != null ? PlayerPrefs.GetString("PLAYEDTIME_" + pack.Name, "0") : "0";
        long lastplayedlong = 0;
        if (long.TryParse(lastplayed, out lastplayedlong))
        {
            op.LastPlayed = lastplayedlong;
        }
        return op;
    }

    /// <summary>
    /// Starts the puzzle-list fetch with no callback, so nothing waits for it. The pack is looked
    /// up by PackID rather than through the cached Pack.
    /// </summary>
    public void CheckAndGetPuzzles()
    {
        PuzzlePack pack = PuzzlePackManager.Instance.packForID(PackID);
        if (pack != null)
        {
            pack.CheckAndGetPuzzles(null);
        }
    }      

    public PuzzlePackDownload DownloadPack(string argPopToPanel, bool argRedownload)
    {
        CheckAndGetPuzzles();
        PuzzlePackDownload download = new PuzzlePackDownload(PackID);
        
        // The listener is registered and the status set before Download starts, so the first
        // progress callback finds WaitingForDownload and switches it to Downloading.
        download.RegisterDownloadListener(this);        
        DownloadStatus = PackDownloadStatus.WaitingForDownload;
        DownloadManager.Instance.Download(download, argRedownload, false, true);

        var jmm = JigsawMenuManager.Instance;
        // The Unity boolean test also treats a destroyed menu manager as absent. The download is
        // returned whether or not a panel is popped.
        if (!jmm || string.IsNullOrEmpty(argPopToPanel))
        {
            return download;
        }
        
        jmm.PopToPanel(argPopToPanel, 1, null);
        return download;
    }


    public bool IsOwnedAndDownloadedPack()
    {
        return (DownloadStatus == PackDownloadStatus.Downloaded || DownloadStatus == PackDownloadStatus.Downloaded_Zipped);
    }

    public bool IsOwnedPack()
    {
        return (DownloadStatus == PackDownloadStatus.WaitingForDownload || DownloadStatus == PackDownloadStatus.Downloading
            || DownloadStatus == PackDownloadStatus.Downloaded_Zipped || DownloadStatus == PackDownloadStatus.Downloaded
            || DownloadStatus == PackDownloadStatus.Failed || DownloadStatus == PackDownloadStatus.FreeDeleted
            || DownloadStatus == PackDownloadStatus.Deleted);
    }

    public void OnDownloadProgress(float argProgress)
    {
        // Only the first progress report changes the status and saves. Later reports just update
        // the percentage, and a late report never pulls a finished pack back to Downloading.
        if (DownloadStatus != PackDownloadStatus.Downloading && DownloadStatus != PackDownloadStatus.Downloaded 
            && DownloadStatus != PackDownloadStatus.Downloaded_Zipped)
        {
            DownloadStatus = PackDownloadStatus.Downloading;
            PuzzlePackManager.Instance.UpdateOwnedPackData();
        }
        DownloadPercentage = argProgress;
    }


    public void OnDownloadSuccesss(DownloadAbstract argDownload, DownloadResult argResult, byte[] argData)
    {
        // The pack now exists as the zip file that DeletePack removes under PuzzlePackZip. The
        // percentage is cleared so no progress shows.
        DownloadStatus = PackDownloadStatus.Downloaded_Zipped;
        PuzzlePackManager.Instance.UpdateOwnedPackData();
        DownloadPercentage = null;
    }

    public void OnDownloadFailure(DownloadAbstract argDownload, DownloadResult argResult, string argMessage)
    {
        DownloadStatus = PackDownloadStatus.Failed;
        PuzzlePackManager.Instance.UpdateOwnedPackData();
        DownloadPercentage = null;
    }

    public void DeletePack()
    {
        // An active or queued download is left alone, and this return also skips clearing
        // DownloadPercentage at the end.
        if (DownloadStatus == PackDownloadStatus.Downloading || DownloadStatus == PackDownloadStatus.WaitingForDownload)
        {
            return;
        }
        else if (DownloadStatus == PackDownloadStatus.Downloaded)
        {
            string pack_localdatapath = PuzzlePack.PuzzlePackLocalDataPath(PackID);

            // A failed delete is only logged; the status below still changes.
            try
            {
                System.IO.Directory.Delete(pack_localdatapath, true);
            }
            catch (Exception e)
            {
                Debug.LogError("Directore Delete failed " + e.Message);
            }

            // Start-free packs go to FreeDeleted rather than Deleted.
            if (Pack != null && Pack.IsStartFree())
            {
                DownloadStatus = PackDownloadStatus.FreeDeleted;
            }
            else
            {
                DownloadStatus = PackDownloadStatus.Deleted;
            }
            PuzzlePackManager.Instance.UpdateOwnedPackData();
        }
        else if (DownloadStatus == PackDownloadStatus.Downloaded_Zipped)
        {
            // Delete whe zipped pack file
            string zippath = Application.persistentDataPath + "/PuzzlePackZip/Pack" + PackID + ".zip";
            try
            {
                System.IO.File.Delete(zippath);
            }
            catch (Exception e)
            {
                Debug.LogError("File Delete failed " + e.Message);
            }

            if (Pack != null && Pack.IsStartFree())
            {
                DownloadStatus = PackDownloadStatus.FreeDeleted;
            }
            else
            {
                DownloadStatus = PackDownloadStatus.Deleted;
            }
            PuzzlePackManager.Instance.UpdateOwnedPackData();
        }
        else if (DownloadStatus == PackDownloadStatus.Deleted)
        {
            // A Deleted start-free pack is moved to FreeDeleted without a save to the manager.
            if (Pack != null && Pack.IsStartFree())
            {
                DownloadStatus = PackDownloadStatus.FreeDeleted;
            }
        }
        DownloadPercentage = null;
    }


    public void PuzzleInPackStarted()
    {
        // The time is stored as DateTime.Now ticks. For streaming-asset packs it is kept under
        // PLAYEDTIME_ plus the pack name, the key CreateFromPack reads back; other packs save it
        // through the manager.
        LastPlayed = DateTime.Now.Ticks;

        // store this locally if it is a default pack so we don't trigger a server side save
        if (Pack != null && (Pack.IsEmbeddedPuzzlePack() || Pack.IsStreamingAssetPuzzle()))
        {
            if (Pack != null)
            {
                PlayerPrefs.SetString("PLAYEDTIME_" + Pack.Name, LastPlayed.ToString());
            }
        }
        else
        {
            PuzzlePackManager.Instance.UpdateOwnedPackData();
        }
    }
}
