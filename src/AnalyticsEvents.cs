/*
 * Each class here is one tracked action: its constructor sets _eventName and passes a parameter
 * map to the AnalyticsEvent base, or calls the parameterless base when the action carries no data.
 * EventParameters.Of builds the maps from alternating names and values. EventParameters.Purchase
 * fills the seven pack fields that every purchase event reports, always in the same order. A few
 * events add further entries to the inherited _parameters after the base constructor has run.
 * Renaming an event string or a parameter name changes what is reported.
 */
using System.Collections.Generic;

/// <summary>
/// Builds an event's parameters from alternating names and values.
/// </summary>
static class EventParameters
{
	/// <summary>
	/// Pairs items by position: even indices are names and odd indices are their values. With an
	/// odd count the last name has no value and is dropped, so ("A", 1, "B") gives only A=1. A name
	/// that is not a string throws InvalidCastException at the cast, and a repeated name throws
	/// ArgumentException from Dictionary.Add. Null values are kept as entries.
	/// </summary>
	internal static Dictionary<string, object> Of(params object[] namesAndValues)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		// Testing i + 1 rather than i stops the loop before an unpaired trailing name, so it never
		// reads past the end of the array.
		for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
		{
			parameters.Add((string)namesAndValues[i], namesAndValues[i + 1]);
		}
		return parameters;
	}

	/// <summary>
	/// The location may be null, and the entry is still added with a null value. The price is boxed
	/// as a decimal and the pack type as an int, not as strings.
	/// </summary>
	internal static Dictionary<string, object> Purchase(string id, string name, string iapId, decimal price, string packTag, int packType, string location)
	{
		return Of("Pack ID", id, "Pack Name", name, "IAP ID", iapId, "Price", price, "Pack Tag", packTag, "Pack Type", packType, "Location", location);
	}
}

// App
public class AppLaunchEvent : AnalyticsEvent
{
	/// <summary>
	/// The source is sent as its enum member name, so AppEventSource.Notification is reported as
	/// "Notification".
	/// </summary>
	public AppLaunchEvent(JigsawAnalytics.AppEventSource source) : base(EventParameters.Of("Source", source.ToString())) { _eventName = "App Launch"; }
}

public class MWAppExitEvent : AnalyticsEvent
{
	public MWAppExitEvent() { _eventName = "App Exit"; }
}

public class LobbyViewEvent : AnalyticsEvent
{
	public LobbyViewEvent() { _eventName = "Lobby View"; }
}

public class SwapButtonPressedEvent : AnalyticsEvent
{
	public SwapButtonPressedEvent(string buttonName) : base(EventParameters.Of("Button", buttonName)) { _eventName = "Swap Button Pressed"; }
}

public class InAppMessageTriggerPuzzlesView : AnalyticsEvent
{
	public InAppMessageTriggerPuzzlesView() { _eventName = "In App Message Trigger Puzzles View"; }
}

public class ManagePuzzlesClickedEvent : AnalyticsEvent
{
	public ManagePuzzlesClickedEvent() { _eventName = "Manage Puzzles Clicked"; }
}

public class MyPuzzleViewedEvent : AnalyticsEvent
{
	public MyPuzzleViewedEvent() { _eventName = "My Puzzles Viewed"; }
}

// Ads
public class BannerAdImpression : AnalyticsEvent
{
	public BannerAdImpression(string adUnitId) : base(EventParameters.Of("Ad Unit", adUnitId)) { _eventName = "Banner Ad Impression"; }
}

public class BannerAdClick : AnalyticsEvent
{
	public BannerAdClick(string adUnitId) : base(EventParameters.Of("Ad Unit", adUnitId)) { _eventName = "Banner Ad Click"; }
}

public class InterstitialAdImpression : AnalyticsEvent
{
	public InterstitialAdImpression(string adUnitId) : base(EventParameters.Of("Ad Unit", adUnitId)) { _eventName = "Interstitial Ad Impression"; }
}

// Rating prompt
public class RateViewEvent : AnalyticsEvent
{
	public RateViewEvent(JigsawAnalytics.AppEventSource source) : base(EventParameters.Of("Source", source.ToString())) { _eventName = "Rate View"; }
}

public class RateItEvent : AnalyticsEvent
{
	public RateItEvent() { _eventName = "Rate It"; }
}

public class RateNotNowEvent : AnalyticsEvent
{
	public RateNotNowEvent() { _eventName = "Rate Not Now"; }
}

public class RateNoThanksEvent : AnalyticsEvent
{
	public RateNoThanksEvent() { _eventName = "Rate No Thanks"; }
}

// Settings
public class SettingsOpenEvent : AnalyticsEvent
{
	public SettingsOpenEvent() { _eventName = "Settings Open"; }
}

public class SettingsSFXEvent : AnalyticsEvent
{
	public SettingsSFXEvent() { _eventName = "Settings SFX"; }
}

public class SettingsHelpEvent : AnalyticsEvent
{
	public SettingsHelpEvent() { _eventName = "Settings Help"; }
}

public class SettingsPrivacyPolicyEvent : AnalyticsEvent
{
	public SettingsPrivacyPolicyEvent() { _eventName = "Settings Privacy Policy"; }
}

// Puzzle selection and tools
public class PuzzleSelectViewedEvent : AnalyticsEvent
{
	/// <summary>
	/// The pack id goes in as a boxed int, while the puzzle-select click below pairs it with a
	/// puzzle name instead of a pack name.
	/// </summary>
	public PuzzleSelectViewedEvent(int packId, string packName) : base(EventParameters.Of("Pack ID", packId, "Pack Name", packName)) { _eventName = "Puzzle Select Viewed"; }
}

public class PuzzleSelectClickedEvent : AnalyticsEvent
{
	public PuzzleSelectClickedEvent(int packId, string puzzleName) : base(EventParameters.Of("Pack ID", packId, "Puzzle Name", puzzleName)) { _eventName = "Puzzle Select Clicked"; }
}

public class PuzzleToolsScatterEvent : AnalyticsEvent
{
	public PuzzleToolsScatterEvent() { _eventName = "Puzzle Tools Scatter"; }
}

public class PuzzleToolsScrollLockEvent : AnalyticsEvent
{
	/// <summary>
	/// Booleans are stored boxed, so the provider serializes them as JSON true or false.
	/// </summary>
	public PuzzleToolsScrollLockEvent(bool locked) : base(EventParameters.Of("Locked", locked)) { _eventName = "Puzzle Tools Scroll Lock"; }
}

public class PuzzleToolsEdgeOnlyEvent : AnalyticsEvent
{
	public PuzzleToolsEdgeOnlyEvent(bool edgesOnly) : base(EventParameters.Of("Edges Only", edgesOnly)) { _eventName = "Puzzle Tools Edge Only"; }
}

public class PuzzleToolsPreviewEvent : AnalyticsEvent
{
	public PuzzleToolsPreviewEvent(bool previewShown, bool insetActive) : base(EventParameters.Of("Preview Shown", previewShown, "Inset Active", insetActive)) { _eventName = "Puzzle Tools Preview"; }
}

public class PuzzleToolsHint : AnalyticsEvent
{
	public PuzzleToolsHint() { _eventName = "Puzzle Tools Hint"; }
}

public class PuzzleToolsBackgroundToggle : AnalyticsEvent
{
	public PuzzleToolsBackgroundToggle() { _eventName = "Puzzle Tools Background Toggle"; }
}

public class PuzzleToolsPauseEvent : AnalyticsEvent
{
	public PuzzleToolsPauseEvent() { _eventName = "Puzzle Tools Pause"; }
}

// Store and purchases
public class PurchaseStoreOpenEvent : AnalyticsEvent
{
	/// <summary>
	/// StringForStoreEntryPoint returns the enum member name, so Marquee is reported as "Marquee".
	/// </summary>
	public PurchaseStoreOpenEvent(JigsawAnalytics.StoreEntryPoint entryPoint) : base(EventParameters.Of("Entry Point", JigsawAnalytics.StringForStoreEntryPoint(entryPoint))) { _eventName = "Purchase Store Open"; }
}

public class PurchasePackCategoryOpenEvent : AnalyticsEvent
{
	public PurchasePackCategoryOpenEvent(JigsawAnalytics.StoreEntryPoint entryPoint, string categoryName)
		: base(EventParameters.Of("Entry Point", JigsawAnalytics.StringForStoreEntryPoint(entryPoint), "Category", categoryName)) { _eventName = "Purchase Pack Category Open"; }
}

public class PurchaseClickEvent : AnalyticsEvent
{
	/// <summary>
	/// Click events have no location argument, so Purchase always receives null here and "Location"
	/// is present with a null value.
	/// </summary>
	public PurchaseClickEvent(string id, string name, string iapId, decimal price, string packTag, int packType)
		: base(EventParameters.Purchase(id, name, iapId, price, packTag, packType, null)) { _eventName = "Purchase Click"; }
}

public class PurchaseConfirmationEvent : AnalyticsEvent
{
	public PurchaseConfirmationEvent(string id, string name, string iapId, decimal price, string packTag, int packType, string location)
		: base(EventParameters.Purchase(id, name, iapId, price, packTag, packType, location)) { _eventName = "Purchase Confirmation"; }
}

public class PurchaseCancelEvent : AnalyticsEvent
{
	public PurchaseCancelEvent(string id, string name, string iapId, decimal price, string packTag, int packType, string location)
		: base(EventParameters.Purchase(id, name, iapId, price, packTag, packType, location)) { _eventName = "Purchase Cancel"; }
}

public class PurchaseFailedEvent : AnalyticsEvent
{
	/// <summary>
	/// Extends the shared purchase fields with the store's status code and message.
	/// </summary>
	public PurchaseFailedEvent(string id, string name, string iapId, decimal price, string packTag, int packType, int statusCode, string statusMessage, string location)
		: base(EventParameters.Purchase(id, name, iapId, price, packTag, packType, location))
	{
		_eventName = "Purchase Failed";
		// These keys must differ from the seven that Purchase adds, or Dictionary.Add throws
		// before the event is built.
		_parameters.Add("Status Code", statusCode);
		_parameters.Add("Status Message", statusMessage);
	}
}

public class PurchaseUpgradeViewEvent : AnalyticsEvent
{
	/// <summary>
	/// The upgrade events use "Name" rather than "Pack Name" and carry no pack id, tag or type.
	/// </summary>
	public PurchaseUpgradeViewEvent(string name, string iapId, decimal price) : base(EventParameters.Of("Name", name, "IAP ID", iapId, "Price", price)) { _eventName = "Purchase Upgrade View"; }
}

public class PurchaseUpgradeClickEvent : AnalyticsEvent
{
	public PurchaseUpgradeClickEvent(string name, string iapId, decimal price) : base(EventParameters.Of("Name", name, "IAP ID", iapId, "Price", price)) { _eventName = "Purchase Upgrade Click"; }
}

public class PurchaseUpgradeCancelEvent : AnalyticsEvent
{
	public PurchaseUpgradeCancelEvent(string name, string iapId, decimal price, string location)
		: base(EventParameters.Of("Name", name, "IAP ID", iapId, "Price", price, "Location", location)) { _eventName = "Purchase Upgrade Cancel"; }
}

public class PackPurchasedShareClickedEvent : AnalyticsEvent
{
	public PackPurchasedShareClickedEvent(int packId) : base(EventParameters.Of("Pack ID", packId)) { _eventName = "Pack Purchased Share Clicked"; }
}

public class PurchaseCongratulationsScreen : AnalyticsEvent
{
	/// <summary>
	/// The sortOrder argument is passed in the packType position, so it is reported under "Pack
	/// Type".
	/// </summary>
	public PurchaseCongratulationsScreen(string buttonName, string id, string name, string iapId, decimal price, string packTag, int sortOrder, string location)
		: base(EventParameters.Purchase(id, name, iapId, price, packTag, sortOrder, location))
	{
		_eventName = "Purchase Congratulations Screen";
		// "Button" is added after the purchase fields, recording which button closed the screen.
		_parameters.Add("Button", buttonName);
	}
}
