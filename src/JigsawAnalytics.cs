/*
 * Static holder for the enums that analytics events pass as parameters, and for the last event
 * sent and when it was sent. Both last-event fields are public and are never assigned in this
 * class.
 */
using System;

/// <summary>
/// What the analytics events name: where in the app something happened, how the store was
/// entered, and the last event sent.
/// </summary>
public static class JigsawAnalytics
{
	public static AnalyticsEvent LAST_EVENT;
	public static DateTime LAST_EVENT_TIMESTAMP;

	public enum AppEventSource
	{
		Normal,
		Notification,
		MainMenu
	}

	public enum LocationNames
	{
		None,
		CategoryDetail,
		EndGameCustomMarquee,
		EndGameCustomRecommendedPack,
		EndGameDailyMarquee,
		EndGameDailyRecommendedPack,
		EndGameFreeMarquee,
		EndGameFreeRecommendedPack,
		EndGamePaidMarquee,
		EndGamePaidRecommendedPack,
		EndPurchaseRecommendedMarquee,
		EndPurchaseRecommendedPack,
		FreePuzzles,
		FreePuzzlesStore,
		IAM,
		MainMenuFreeStore,
		MainMenuMarquee,
		MainMenuRecommendedCustom,
		MainMenuRecommendedPack,
		MainMenuRecommendedStore,
		MainMenuRecommendedTour,
		MainMenuRecommendedTourament,
		MainMenuRecommendedUpgrade,
		MyPuzzles,
		PackDetailRecommendedPack,
		PackDetailStore,
		PremiumUpgrade,
		PremiumUpgradePack,
		PuzzleDetail,
		RecommendedPack,
		RecommendedStore,
		RecommendedTour,
		RecommendedTourament,
		RecommendedUpgrade,
		StoreCategory,
		StoreMarquee,
		StoreOverridePack
	}

	public enum StoreEntryPoint
	{
		None,
		Icon,
		MainMenuButton,
		SeeAll_Recommended_Button,
		Marquee
	}

	public enum ShareLocation
	{
		PuzzleComplete
	}

	/// <summary>
	/// Returns the member name unchanged: SeeAll_Recommended_Button is reported as
	/// "SeeAll_Recommended_Button". Renaming a member therefore changes the value sent.
	/// </summary>
	public static string StringForStoreEntryPoint(StoreEntryPoint entryPoint)
	{
		return entryPoint.ToString();
	}
}
