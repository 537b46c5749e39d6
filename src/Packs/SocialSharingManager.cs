using System;
using System.IO;
using UnityEngine;
using Pridedex.Logging;

/// <summary>
/// Images handed to the device's share sheet are written to the Share folder first; the sheet
/// itself belongs to the device.
/// </summary>
public static class SocialSharingManager
{
    private static string ShareFolder()
    {
        return Application.persistentDataPath + "/Share/";
    }

    public static void Share(Texture2D image, string subject, string title, string text)
    {
        Directory.CreateDirectory(ShareFolder());
        string path = ShareFolder() + "Share-" + DateTime.UtcNow.Ticks + ".jpg";
        if (image != null)
        {
            File.WriteAllBytes(path, image.EncodeToJPG());
        }
        Journal.LogInfo(null, "Share " + subject + " | " + title + " | " + text + " | " + path);
    }

    /// <summary>
    /// Deletes shared images older than the given number of days.
    /// </summary>
    public static void CleanupFiles(int days)
    {
        if (!Directory.Exists(ShareFolder()))
        {
            return;
        }
        foreach (string file in Directory.GetFiles(ShareFolder()))
        {
            if (File.GetLastWriteTimeUtc(file) < DateTime.UtcNow.AddDays(-days))
            {
                File.Delete(file);
            }
        }
    }

    /// <summary>
    /// Older versions left shared images at the top of the data folder.
    /// </summary>
    public static void CleanUpLegacyFiles()
    {
        foreach (string file in Directory.GetFiles(Application.persistentDataPath, "Share*"))
        {
            Journal.LogInfo(null, "Removing legacy share file " + file);
            File.Delete(file);
        }
    }
}
