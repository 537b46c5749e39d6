using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Pridedex.Logging;

/// <summary>
/// Images of finished puzzles, one jpg per completed-image ID in the Completed folder.
/// </summary>
public static class CompletedImageManager
{
    public static string GetFilePath(string imageId)
    {
        return string.Format("{0}/{1}/{2}.jpg", Application.persistentDataPath, JigsawConstants.ResourceFiles.DIR_COMPLETED, imageId);
    }

    public static bool ImageExists(string imageId)
    {
        return File.Exists(GetFilePath(imageId));
    }

    public static void CreateCompletedImage(string imageId, Texture2D texture)
    {
        File.WriteAllBytes(GetFilePath(imageId), texture.EncodeToJPG());
    }

    /// <summary>
    /// Deletes images no completed puzzle refers to and returns the completed puzzles whose image
    /// is missing (embedded and streaming-asset puzzles have none).
    /// </summary>
    public static List<PuzzleData> SyncAndRemoveUnUsed()
    {
        List<PuzzleData> missing = new List<PuzzleData>();
        HashSet<string> used = new HashSet<string>();
        foreach (PuzzleData puzzle in PuzzleDataManager.Instance.CompletedPuzzleData)
        {
            string imageId = puzzle.GetCompletedImagePuzzleID();
            used.Add(Path.GetFileName(GetFilePath(imageId)));
            if (!puzzle.IsEmbeddedPuzzle && !puzzle.IsStreamingAssetPuzzle && !ImageExists(imageId) && !missing.Contains(puzzle))
            {
                missing.Add(puzzle);
            }
        }

        string folder = Path.GetDirectoryName(GetFilePath(string.Empty));
        if (Directory.Exists(folder))
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                if (!used.Contains(Path.GetFileName(file)))
                {
                    Journal.LogInfo(null, "Removing unused completed image " + file);
                    File.Delete(file);
                }
            }
        }
        return missing;
    }
}
