/// <summary>
/// A manager of saved game data that LoadingManager starts once the other managers are up.
/// </summary>
public interface IDataManager
{
	void Initialize();
}
