using System;
using System.IO;

// Boots the game on a data folder (the first argument, else one in the temp folder) with the
// game-server stand-in, until the main menu is open or a number of frames has run; the game's log
// goes to the console.
public static class Program
{
    const int MaxFrames = 5000;

    public static int Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "jigsaw-data");
        Console.WriteLine("Data folder: " + dataPath);

        GameHost.Setup(dataPath);
        Console.WriteLine("Game server stand-in: " + GameHost.Server.BaseUrl);

        bool open = GameHost.RunUntil(GameHost.MainMenuOpen, MaxFrames);
        Console.WriteLine(open ? "Main menu open: " + GameHost.MainMenuPanel : "Main menu not open after " + MaxFrames + " frames");

        GameHost.Server.Dispose();
        return 0;
    }
}
