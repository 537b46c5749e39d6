/*
 * A component configured with a destination and store fields. NavigateToDestination discards the
 * result of DoNavigateToDestination, which turns the destination into one push or pop on
 * JigsawMenuManager using the panel or overlay name. The store and pack-details destinations first
 * update StoreManager's entry point and entry path, so the panel sees where the player came from.
 */
using Jigsaw.UI;
using UnityEngine;

/// <summary>
/// Opens a screen of the menus: a panel, an overlay, or a step back. The store screens first record
/// where the player came from (entry point and store entry path).
/// </summary>
public class NavigationHelper : MonoBehaviour
{
	public enum NavigationDestination
	{
		PopPanel,
		Store,
		PuzzlePackDetails,
		NewGame,
		SamplePack,
		JigsawTour,
		TournamentPack,
		RestorePurchases,
		SelectBackground,
		GameTableSettings,
		SettingsMusicOverlay,
		WhatsNew,
		EndGameOverlay,
		SeeAll,
		PuzzlesInProgress,
		CompletedPuzzles,
		PopOverlay,
		SortOverlay
	}

	public NavigationDestination Destination;
	/// <summary>
	/// Initialized here, so the path always receives a node unless the field is reassigned to null.
	/// </summary>
	public LocationNode StoreLocation = new LocationNode();
	public bool ResetStoreEntryPath;
	public JigsawAnalytics.StoreEntryPoint StoreEntryPoint;

	public void NavigateToDestination()
	{
		DoNavigateToDestination();
	}

	/// <summary>
	/// Returns the panel or overlay opened; null after a step back.
	/// </summary>
	public GameObject DoNavigateToDestination()
	{
		JigsawMenuManager menu = JigsawMenuManager.Instance;
		switch (Destination)
		{
			case NavigationDestination.PopPanel:
				menu.PopPanel();
				return null;
			case NavigationDestination.Store:
			case NavigationDestination.PuzzlePackDetails:
				// None leaves the manager's current entry point as it is, so a later hop keeps the
				// first entry point that was recorded.
				if (StoreEntryPoint != JigsawAnalytics.StoreEntryPoint.None)
				{
					StoreManager.Instance.StoreEntryPoint = StoreEntryPoint;
				}
				// The location is pushed before the panel opens, so the new panel can already read
				// the path.
				StoreManager.StoreEntryPath.PushLocation(StoreLocation, ResetStoreEntryPath);
				return menu.PushPanel(Destination == NavigationDestination.Store ? "Panel_STORE" : "Panel_PACK_DETAILS");
			case NavigationDestination.SamplePack:
			// These three share the select-image panel; nothing here tells that panel which of
			// them opened it.
			case NavigationDestination.JigsawTour:
			case NavigationDestination.TournamentPack:
				return menu.PushPanel("Panel_SELECT_IMAGE");
			case NavigationDestination.RestorePurchases:
				return menu.PushPanel("Panel_RESTORE_PURCHASES");
			case NavigationDestination.SelectBackground:
				return menu.PushPanel("Panel_SELECT_BACKGROUND");
			case NavigationDestination.NewGame:
				return menu.PushOverlay("Overlay_NEW_GAME");
			case NavigationDestination.GameTableSettings:
				return menu.PushOverlay("Overlay_TABLE_SETTINGS");
			case NavigationDestination.SettingsMusicOverlay:
				return menu.PushOverlay("Overlay_SELECT_MUSIC");
			case NavigationDestination.WhatsNew:
				return menu.PushOverlay("Overlay_WHATS_NEW");
			case NavigationDestination.SeeAll:
				return menu.PushPanel("Panel_SEE_ALL");
			case NavigationDestination.PuzzlesInProgress:
				return menu.PushPanel("Panel_PUZZLES_IN_PROGRESS");
			case NavigationDestination.CompletedPuzzles:
				return menu.PushPanel("Panel_COMPLETED_PUZZLES");
			case NavigationDestination.SortOverlay:
				return menu.PushOverlay("Overlay_SORT");
			case NavigationDestination.PopOverlay:
				menu.PopOverlay();
				return null;
			// EndGameOverlay, and any value without its own case, open the puzzle-solved overlay.
			default:
				return menu.PushOverlay("Overlay_PUZZLE_SOLVED");
		}
	}
}
