/*
 * A rating prompt overlay: it points its link at the store page, logs a view event on each enable,
 * and each of its three buttons logs the choice and records a state with RatingsManager. Rating
 * records Skip, later records RemindLater, and declining records Never.
 */
using Oblebex.UnityComponents;
using Pridedex.Ratings;
using UnityEngine;

public class RateApplicationOverlayController : MonoBehaviour
{
	public OpenExternalLink RateAppExternalLink;

	private void Start()
	{
		RateAppExternalLink.URLToGoTo = JigsawConstants.URLLinks.GOOGLEPLAY_STORE;
	}

	private void OnEnable()
	{
		AnalyticsManager.SendEvent(new RateViewEvent(JigsawAnalytics.AppEventSource.MainMenu));
	}

	private void Update()
	{
	}

	public void RateApplication()
	{
		AnalyticsManager.SendEvent(new RateItEvent());
		UnitySingleton<RatingsManager>.Instance.DidRate(RatingsState.Skip);
	}

	public void RateApplicationLater()
	{
		AnalyticsManager.SendEvent(new RateNotNowEvent());
		UnitySingleton<RatingsManager>.Instance.DidRate(RatingsState.RemindLater);
	}

	public void DeclineToRateApplication()
	{
		AnalyticsManager.SendEvent(new RateNoThanksEvent());
		UnitySingleton<RatingsManager>.Instance.DidRate(RatingsState.Never);
	}
}
