/// <summary>
/// Scene changes the menus ask for, through the LoadingManager.
/// </summary>
public static class JigsawGameActions
{
    public static void LoadSceneStatic(string sceneName)
    {
        IXTADOR.Core.LoadingManager.Instance.LoadLevelByName(sceneName);
    }
}
