/// <summary>
/// The store place an in-app message's accept button opens: "store_main", "store_category" or
/// "store_pack", with the category or pack it names (-1 when none).
/// </summary>
public struct OpenLocationAction
{
    private string location;
    public int CategoryID;
    public int PackID;

    public OpenLocationAction(string argLocation)
    {
        location = argLocation;
        CategoryID = -1;
        PackID = -1;
    }

    public string Destination()
    {
        return location.Trim();
    }
}
