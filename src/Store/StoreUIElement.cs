/// <summary>
/// A row of the store front: a horizontal scroller of cells; the store deactivates rows off screen.
/// </summary>
public class StoreUIElement : ScrollCellContainer
{
	protected LocationNode storeLocation = new LocationNode();

	public void SetStoreLocation(LocationNode location)
	{
		storeLocation = location;
	}
}
