using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using GameServerStandIn;
using Jigsaw.UI;

// The start's set-up: the engine's part and no more. Program and the tests both go through it.
public static partial class GameHost
{
    static partial void RegisterBoot();
    static partial void RegisterPuzzle();
    static partial void RegisterMenus();
    static partial void RegisterStore();
    static partial void RegisterCustom();
    static partial void RegisterSettings();

    public const string BootScene = "Boot";
    public const string LoadingScene = "Loading";
    public const string MainMenuPanel = "Panel_MAIN_MENU";

    static bool registered;
    static bool running;

    /// <summary>The game-server stand-in the game talks to.</summary>
    public static GameServer Server { get; private set; }

    public static void RegisterAll()
    {
        RegisterBoot();
        RegisterPuzzle();
        RegisterMenus();
        RegisterStore();
        RegisterCustom();
        RegisterSettings();
    }

    /// <summary>
    /// A fresh start on dataPath: the stand-in reset, the screen, the server stand-in started on
    /// serverPort (0: a free one) from serverData (null: its own files), the game pointed at it, and
    /// the boot scene loaded on the next frame.
    /// </summary>
    public static void Setup(string dataPath, int serverPort = 0, string serverData = null)
    {
        Reset(dataPath);

        if (Server != null)
        {
            Server.Dispose();
        }
        Server = GameServer.Start(serverData, serverPort);
        JigsawConstants.hostUrl = Server.HostAndPort;
        JigsawConstants.apiServerURL = Server.BaseUrl;

        if (!registered)
        {
            RegisterAll();
            registered = true;
        }
        SceneManager.LoadScene(BootScene);
    }

    /// <summary>
    /// The stand-in reset on dataPath as for a new process: a run going quits first, as the app does,
    /// and the statics pointing into it are forgotten. No scene is loaded.
    /// </summary>
    public static void Reset(string dataPath)
    {
        if (running)
        {
            Application.Quit();
            StandIn.RunFrames(1);
        }
        running = true;
        StandIn.Reset(dataPath, Path.Combine(AppContext.BaseDirectory, "Resources"));
        ForgetLastRun();
        Screen.SetResolution(1080, 1920, true);
    }

    // A new start in one process is as in a new process for the statics of the game and the plug-ins
    // that point into the last run: its objects (some made while it was torn down), the plug-ins' event
    // handlers and the game's handlers on its objects are forgotten, and its singletons may be made again.
    static void ForgetLastRun()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        Assembly plugins = typeof(MoPubManager).Assembly;
        foreach (Type type in typeof(JigsawMenuManager).Assembly.GetTypes().Concat(plugins.GetTypes()))
        {
            if (type.ContainsGenericParameters)
            {
                continue;
            }
            foreach (FieldInfo f in type.GetFields(statics))
            {
                if (f.IsInitOnly || f.IsLiteral)
                {
                    continue;
                }
                if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) || f.FieldType == type)
                {
                    f.SetValue(null, null);
                }
                else if (f.GetValue(null) is Delegate && type.Assembly == plugins)
                {
                    f.SetValue(null, null);
                }
                else if (f.GetValue(null) is Delegate handlers)
                {
                    f.SetValue(null, Delegate.Combine(handlers.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object)).ToArray()));
                }
            }
            if (typeof(MonoBehaviour).IsAssignableFrom(type) && !type.IsAbstract && type.Assembly != plugins)
            {
                Type singleton = typeof(UnitySingleton<>).MakeGenericType(type);
                singleton.GetField("_instance", statics).SetValue(null, null);
                singleton.GetField("applicationIsQuitting", statics).SetValue(null, false);
            }
        }
    }

    /// <summary>
    /// Runs frames until condition holds or maxFrames have run (a frame waits for the web requests in
    /// flight).
    /// </summary>
    public static bool RunUntil(Func<bool> condition, int maxFrames = 5000)
    {
        return StandIn.RunUntil(condition, maxFrames);
    }

    /// <summary>The menu scene's start panel is the one open.</summary>
    public static bool MainMenuOpen()
    {
        JigsawMenuManager jmm = UnityEngine.Object.FindObjectOfType<JigsawMenuManager>();
        return jmm != null && jmm.CurrentMenu == MainMenuPanel && jmm.CurrentMenuObject != null
            && jmm.CurrentMenuObject.gameObject.activeInHierarchy;
    }
}
