/// <summary>
/// A puzzle's preview (opened or not); ImageCache stores it in the cache folder under FileName.
/// </summary>
public class PuzzlePreviewDownload : DownloadAbstract
{
    public PuzzlePreviewDownload(int argPackId, int argPuzzleIndex, bool argShowOpened) : base(PuzzlePack.PuzzlePreviewFilenameGenerator(argPackId, argPuzzleIndex, argShowOpened))
    {
        TimeoutTime = 30;
    }

    public override string DownloadWebPath(string argFileName)
    {
        return string.Format("{0}://{1}/{2}/previews/{3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName);
    }

    public override string LocalDownloadPath()
    {
        return CacheManager.Instance.GetCachePath(FileName);
    }
}
