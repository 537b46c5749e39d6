// The start's set-up: the engine's part and no more. Program and the tests both go through it.
public static partial class GameHost
{
    static partial void RegisterBoot();
    static partial void RegisterPacks();
    static partial void RegisterPuzzle();
    static partial void RegisterMenus();
    static partial void RegisterStore();
    static partial void RegisterCustom();
    static partial void RegisterSettings();

    public static void RegisterAll()
    {
        RegisterBoot();
        RegisterPacks();
        RegisterPuzzle();
        RegisterMenus();
        RegisterStore();
        RegisterCustom();
        RegisterSettings();
    }
}
