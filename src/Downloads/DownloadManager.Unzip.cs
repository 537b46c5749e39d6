using System;
using System.IO;
using UnityEngine;
using ICSharpCode.SharpZipLib.Zip;
using Pridedex.Logging;

public partial class DownloadManager
{
    /// <summary>
    /// Extracts the pack's zip into its folder as the zip lays it out, removes the zip, marks the
    /// pack Downloaded and calls argDone.
    /// </summary>
    public void UnzipPuzzlePack(OwnedPuzzlePack argPack, Action argDone)
    {
        string zipPath = Application.persistentDataPath + "/PuzzlePackZip/" + PuzzlePack.PuzzlePackFilenameGenerator(argPack.PackID);
        Journal.LogInfo(this, "Unzip " + zipPath);
        new FastZip().ExtractZip(zipPath, PuzzlePack.PuzzlePackLocalDataPath(argPack.PackID), null);
        File.Delete(zipPath);

        argPack.DownloadStatus = PackDownloadStatus.Downloaded;
        PuzzlePackManager.Instance.UpdateOwnedPackData();

        if (argDone != null)
        {
            argDone();
        }
    }
}
