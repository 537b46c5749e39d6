/// <summary>
/// A puzzle's thumbnail; ImageCache stores it in the cache folder under FileName.
/// </summary>
public class PuzzleThumbnailDownload : DownloadAbstract
{
    public PuzzleThumbnailDownload(int argPackId, int argPuzzleIndex) : base(PuzzlePack.PuzzleThumbFilenameGenerator(argPackId, argPuzzleIndex))
    {
        TimeoutTime = 30;
    }

    public override string DownloadWebPath(string argFileName)
    {
        return string.Format("{0}://{1}/{2}/thumbs/{3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName);
    }

    public override string LocalDownloadPath()
    {
        return CacheManager.Instance.GetCachePath(FileName);
    }
}
