// Stand-in for Unity's Application, Screen, SystemInfo and QualitySettings as an Android phone reports them.
// Never the editor: isEditor stays false. The data folders come from the stand-in's reset; the streaming
// assets are the ones the app carries (src/StreamingAssets, copied beside the build output).
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    public enum DeviceType
    {
        Unknown,
        Handheld,
        Console,
        Desktop
    }

    public static class Application
    {
        static string dataFolder = Path.Combine(Path.GetTempPath(), "standin-data");
        internal static bool quitRequested;

        public static bool isEditor { get { return false; } }
        /// <summary>
        /// Fixed at Android here, whatever the host is; Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static string persistentDataPath { get { return dataFolder; } }
        public static string dataPath { get { return dataFolder + "/Data"; } }
        public static string streamingAssetsPath { get { return Path.Combine(System.AppContext.BaseDirectory, "StreamingAssets"); } }
        public static string version { get { return "3.6.0"; } }
        public static string identifier { get { return "com.cyvovel.jigsawpuzzle"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
        public static int targetFrameRate { get; set; } = -1;

        // Logs the address; nothing is opened.
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }

        public static void Quit()
        {
            // Only raises quitRequested; Unity closes the player instead.
            quitRequested = true;
        }

        internal static void ResetForStandIn(string persistentDataPath)
        {
            dataFolder = persistentDataPath;
            Directory.CreateDirectory(dataFolder);
            quitRequested = false;
            targetFrameRate = -1;
        }
    }

    public static class Screen
    {
        static int w = 1080, h = 1920;
        // Set while a component is constructed: as in Unity, its constructor or field initializers may not read the screen.
        internal static bool constructing;
        public static int width { get { return Read(w, "get_width"); } }
        public static int height { get { return Read(h, "get_height"); } }
        public static float dpi { get { return 480f; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // The new size reads back at once here; in Unity the switch happens when the current
            // frame ends.
            w = width;
            h = height;
        }

        static int Read(int value, string name)
        {
            // Thrown here as InvalidOperationException, where Unity throws UnityException with
            // this message.
            if (constructing) throw new InvalidOperationException(name + " is not allowed to be called from a MonoBehaviour constructor (or instance field initializer), call it in Awake or Start instead.");
            return value;
        }
    }

    public static class SystemInfo
    {
        public static int systemMemorySize { get { return 4096; } }
        public static int processorCount { get { return 8; } }
        public static string deviceModel { get { return "StandIn Phone"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string deviceUniqueIdentifier { get { return "5a7d1e0c9b3f4e21a6c8d2f0b1e3a957"; } }
        public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
    }

    public static class QualitySettings
    {
        static int level;

        public static void SetQualityLevel(int index)
        {
            // Only stored; Unity applies that level's quality settings.
            level = index;
        }
    }
}
