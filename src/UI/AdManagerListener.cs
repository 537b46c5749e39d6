/// <summary>
/// Receives notice that an ad has finished loading.
/// </summary>
public interface AdManagerListener
{
    void AdLoaded();
}
