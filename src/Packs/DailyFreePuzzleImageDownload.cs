/*
 * A download of one of the daily puzzle's four files. The constructor turns the file type and
 * puzzle into the base FileName. DownloadWebPath builds the server URL from fixed remote names,
 * except for the plist, which uses the name passed in. On success the bytes are written under
 * persistent data before listeners are told.
 */
using System.IO;
using UnityEngine;

public enum DailyFreePuzzleDownloadFileType
{
    PLIST,
    FULL_IMAGE,
    PREVIEW_IMAGE,
    THUMB_IMAGE
}

/// <summary>
/// The daily puzzle's plist or one of its three images. The server names them the same every
/// day; locally the images are named by pack and date, so each day's files stay apart.
/// </summary>
public class DailyFreePuzzleImageDownload : DownloadAbstract
{
    /// <summary>
    /// Indexed by the enum's int value, so the order must match DailyFreePuzzleDownloadFileType.
    /// The PLIST slot is null because the plist uses argFileName instead.
    /// </summary>
    private static readonly string[] remoteFileNames = { null, "Daily.jpg", "Preview-Daily.jpg", "Thumb-Daily.jpg" };

    private DailyFreePuzzleDownloadFileType fileType;

    public DailyFreePuzzleImageDownload(DailyFreePuzzleDownloadFileType argFileType, DailyFreePuzzle argPuzzle) : base(LocalFileName(argFileType, argPuzzle))
    {
        fileType = argFileType;
        // Every daily file gets a 30-second timeout.
        TimeoutTime = 30;
    }

    private static string LocalFileName(DailyFreePuzzleDownloadFileType argFileType, DailyFreePuzzle argPuzzle)
    {
        switch (argFileType)
        {
            case DailyFreePuzzleDownloadFileType.FULL_IMAGE:
                // The pack id and the puzzle date, with two-digit month, day and year, fill the
                // name format.
                return string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_PUZZLE_LOCAL, argPuzzle.PuzzlePackId, argPuzzle.DailyFreePuzzleDate.ToString("MM-dd-yy"));
            case DailyFreePuzzleDownloadFileType.PREVIEW_IMAGE:
                return string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_PREVIEW_LOCAL, argPuzzle.PuzzlePackId, argPuzzle.DailyFreePuzzleDate.ToString("MM-dd-yy"));
            case DailyFreePuzzleDownloadFileType.THUMB_IMAGE:
                return string.Format(JigsawConstants.ResourceFiles.JPG_DAILY_THUMBNAIL_LOCAL, argPuzzle.PuzzlePackId, argPuzzle.DailyFreePuzzleDate.ToString("MM-dd-yy"));
            default:
                // The plist has one fixed local name, so each day's plist replaces the previous
                // one.
                return JigsawConstants.ResourceFiles.PLIST_DAILY_PUZZLE;
        }
    }

    public override string DownloadWebPath(string argFileName)
    {
        string remote = fileType == DailyFreePuzzleDownloadFileType.PLIST ? argFileName : remoteFileNames[(int)fileType];
        return string.Format("{0}://{1}/{2}/daily/{3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, remote);
    }

    public override string LocalDownloadPath()
    {
        return string.Format("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_DAILY_PUZZLE, FileName);
    }

    protected override void BroadcastDownloadSuccess()
    {
        // Writing before the base broadcast means listeners find the file already on disk. If the
        // write throws, for example because the directory is missing, no listener or complete
        // action is told.
        File.WriteAllBytes(LocalDownloadPath(), downloadedData);
        base.BroadcastDownloadSuccess();
    }
}
