using System;
using UnityEngine;

/// <summary>
/// One ImageCache entry. Downloader is set while the image is still being fetched.
/// </summary>
public class ImageCacheInfo
{
    public string Name;
    public int RefCount;
    public bool IsResource;
    public Texture2D CachedTexture;
    public long Size;
    public DownloadAbstract Downloader;
    public Action<Texture2D> DownloadedAction;

    /// <summary>
    /// Frees the texture; resource textures belong to Resources and are only let go. Returns true
    /// for resource entries, which also leave the shared resource cache.
    /// </summary>
    public bool Clear()
    {
        if (CachedTexture != null && !IsResource)
        {
            UnityEngine.Object.Destroy(CachedTexture);
        }
        CachedTexture = null;
        return IsResource;
    }
}
