/// <summary>
/// An analytics service that AnalyticsManager hands every event to.
/// </summary>
public interface IAnalyticsProvider
{
	void SendEvent(AnalyticsEvent e);
}
