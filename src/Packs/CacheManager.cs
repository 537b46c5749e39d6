using System.IO;
using UnityEngine;

/// <summary>
/// The folder of downloaded thumbnails and previews that are not part of a downloaded pack.
/// </summary>
public class CacheManager
{
    private static CacheManager instance;

    public static CacheManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new CacheManager();
            }
            return instance;
        }
    }

    public string GetCachePath(string fileName)
    {
        return string.Format("{0}/{1}/{2}", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_CACHE, fileName);
    }

    public void DeleteFile(string fileName)
    {
        File.Delete(GetCachePath(fileName));
    }

    /// <summary>
    /// A downloaded pack's preview stays where it is: the cache folder is never cleared, and it is
    /// where ImageCache looks for the preview of a pack by id (and PuzzleData looks first).
    /// </summary>
    public void MovePreviewImageToPermenantStorage(string fileName, int packId)
    {
    }
}
