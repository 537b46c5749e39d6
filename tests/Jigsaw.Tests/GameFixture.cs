using System;
using System.IO;
using Jigsaw.UI;
using UnityEngine;

// What the tests share: fresh folders, a copy of the server stand-in's data to change, and a start of the
// game as the host makes it (server stand-in on a free port).
public static class GameFixture
{
    /// <summary>A new empty folder under the temp folder.</summary>
    public static string NewFolder(string name)
    {
        string path = Path.Combine(Path.GetTempPath(), "jigsaw-tests", name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>A copy of the server stand-in's data files, for a test that changes what it answers.</summary>
    public static string CopyServerData()
    {
        string source = Path.Combine(AppContext.BaseDirectory, "GameServerData");
        string copy = NewFolder("server");
        foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(copy, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return copy;
    }

    /// <summary>Sets the game up as the host does; the boot scene loads on the first frame run.</summary>
    public static string Start(string dataPath = null, string serverData = null)
    {
        dataPath = dataPath ?? NewFolder("data");
        GameHost.Setup(dataPath, 0, serverData);
        return dataPath;
    }

    /// <summary>Starts the game and runs it until until() holds or maxFrames have run.</summary>
    public static bool Boot(Func<bool> until, string dataPath = null, string serverData = null, int maxFrames = 5000)
    {
        Start(dataPath, serverData);
        return GameHost.RunUntil(until, maxFrames);
    }

    /// <summary>The panel is the current one and its transition has ended, so the menus take taps.</summary>
    public static bool Settled(string panel)
    {
        JigsawMenuManager menu = JigsawMenuManager.Instance;
        return menu.CurrentMenu == panel && menu.GetComponentInParent<CanvasGroup>().interactable;
    }
}
