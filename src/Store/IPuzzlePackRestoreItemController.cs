/// <summary>
/// Told when a row of the restore list is checked or unchecked.
/// </summary>
public interface IPuzzlePackRestoreItemController
{
	void RestoreStateChanged(bool shouldRestore);
}
