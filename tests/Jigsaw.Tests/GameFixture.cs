using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jigsaw.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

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

    /// <summary>The first active T (that matches, if match is given), or null.</summary>
    public static T Shown<T>(Func<T, bool> match = null) where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy && (match == null || match(c)));
    }

    /// <summary>The back key held for one frame and let go.</summary>
    public static void PressBack()
    {
        StandIn.SetKey(KeyCode.Escape, true);
        StandIn.RunFrames(1);
        StandIn.SetKey(KeyCode.Escape, false);
    }

    /// <summary>
    /// The sample pack's first puzzle chosen as a new puzzle, for the puzzle scene to start. The sample
    /// pack's pictures come with the app, in its streaming assets.
    /// </summary>
    public static void ChooseSamplePuzzle()
    {
        PuzzlePack pack = UnitySingleton<PuzzlePackManager>.Instance.GetEmbeddedPuzzlePacks()[JigsawConstants.SpecialPackNames.SAMPLE_PACK];
        Puzzle puzzle = pack.Puzzles[0];
        CurrentPuzzleData.SetCurrentPack(null, pack, false);
        CurrentPuzzleData.CurrentSelectedPuzzle = puzzle;
        CurrentPuzzleData.NewPuzzleNameID = puzzle.FullImagePath();
    }

    /// <summary>
    /// Once the new-game overlay shows and has run a few frames: choose (if given) makes the player's
    /// choices on it, then Play; runs until the puzzle scene has its puzzle.
    /// </summary>
    public static void PlayFromNewGameOverlay(Action<NewGameOverlayController> choose = null)
    {
        Assert.True(GameHost.RunUntil(() => Shown<NewGameOverlayController>() != null));
        GameHost.RunUntil(() => false, 5);
        NewGameOverlayController overlay = Shown<NewGameOverlayController>();
        if (choose != null)
        {
            choose(overlay);
        }
        StandIn.Click(overlay.transform.Find("PlayButton").gameObject);
        Assert.True(GameHost.RunUntil(() => SceneManager.GetActiveScene().name == JigsawConstants.Scenes.PUZZLE
            && CurrentPuzzleData.CurrentPuzzle != null));
    }

    /// <summary>An analytics provider that keeps the events sent to it.</summary>
    public class Recorder : IAnalyticsProvider
    {
        public List<AnalyticsEvent> Events = new List<AnalyticsEvent>();
        public void SendEvent(AnalyticsEvent e) { Events.Add(e); }
    }
}
