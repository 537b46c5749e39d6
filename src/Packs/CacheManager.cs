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
    /// Moves a cached preview into the pack's Previews folder, where PuzzleData looks next.
    /// </summary>
    public void MovePreviewImageToPermenantStorage(string fileName, int packId)
    {
        string folder = PuzzlePack.PuzzlePackLocalDataPath(packId) + JigsawConstants.ResourceFiles.DIR_PREVIEWS + "/";
        Directory.CreateDirectory(folder);
        File.Delete(folder + fileName);
        File.Move(GetCachePath(fileName), folder + fileName);
    }
}
