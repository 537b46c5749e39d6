/*
 * Downloads one pack's zip from the server's packs folder. On success it writes the bytes to
 * PuzzlePackZip before running the base success broadcast, so anything reacting to that broadcast
 * finds the file already on disk.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// A pack's zip, kept at PuzzlePackZip/Pack&lt;id&gt;.zip until DownloadManager.UnzipPuzzlePack
/// extracts it.
/// </summary>
public class PuzzlePackDownload : DownloadAbstract
{
    public PuzzlePackDownload(int argPackId) : base(PuzzlePack.PuzzlePackFilenameGenerator(argPackId))
    {
    }

    public override string DownloadWebPath(string argFileName)
    {
        return string.Format("{0}://{1}/{2}/packs/{3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName);
    }

    public override string LocalDownloadPath()
    {
        return Application.persistentDataPath + "/PuzzlePackZip/" + FileName;
    }

    protected override void BroadcastDownloadSuccess()
    {
        // WriteAllBytes replaces any earlier zip of the same pack.
        File.WriteAllBytes(LocalDownloadPath(), downloadedData);
        base.BroadcastDownloadSuccess();
    }
}
