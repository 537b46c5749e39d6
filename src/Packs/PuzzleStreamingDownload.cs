using UnityEngine;

/// <summary>
/// An image shipped in StreamingAssets (inside the apk on device, so it is read as a request);
/// ImageCache stores it in the cache folder under FileName.
/// </summary>
public class PuzzleStreamingDownload : DownloadAbstract
{
    public PuzzleStreamingDownload(string argName) : base(argName)
    {
    }

    public override string DownloadWebPath(string argFileName)
    {
        return Application.streamingAssetsPath + "/" + argFileName + ".jpg";
    }

    public override string LocalDownloadPath()
    {
        return CacheManager.Instance.GetCachePath(FileName);
    }
}
