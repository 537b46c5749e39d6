/// <summary>
/// A store marquee's image; ImageCache stores it in the cache folder under FileName.
/// </summary>
public class MarqueeImageDownload : DownloadAbstract
{
    public MarqueeImageDownload(int argMarqueeId, StoreData.Marquee.MarqueeType argMarqueeType) : base(GenerateMarqueeFileName(argMarqueeId, argMarqueeType))
    {
        TimeoutTime = 30;
    }

    public static string GenerateMarqueeFileName(int argMarqueeId, StoreData.Marquee.MarqueeType argMarqueeType)
    {
        // The enum member's name goes into the file name. For example, id 7 gives "Marquee-7-<type
        // name>.jpg". This one name serves both the URL and the cache file.
        return "Marquee-" + argMarqueeId + "-" + argMarqueeType + ".jpg";
    }

    public override string DownloadWebPath(string argFileName)
    {
        return string.Format("{0}://{1}/{2}/marquees/{3}", JigsawConstants.protocol, JigsawConstants.hostUrl, JigsawConstants.buildEnvironment, argFileName);
    }

    public override string LocalDownloadPath()
    {
        // The local copy lives in the cache folder under the same FileName that ends the download
        // URL, so ImageCache can find it again by that name.
        return CacheManager.Instance.GetCachePath(FileName);
    }
}
