/// <summary>
/// Outcome of a store inventory query, handed to IQueryInventoryListener.QueryInventoryFinished.
/// </summary>
public enum QueryInventoryResult
{
    Succeeded,
    Failed
}

public interface IQueryInventoryListener
{
    void QueryInventoryFinished(QueryInventoryResult result);
}
