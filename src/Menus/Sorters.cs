/*
 * Sorts pack lists and played-puzzle lists in place by a chosen criterion, and gives each
 * criterion its menu label. For packs, each criterion maps to a Comparison over PuzzlePack,
 * applied through OrderBy with a key selector. That lets OwnedPuzzlePack lists reuse the same
 * rules through the pack they wrap. Puzzles are sorted with List.Sort directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The orders a pack list can be shown in. The three list defaults differ per screen.
/// </summary>
public enum PackSortCriteria
{
	Default,
	FreePuzzlesDefault,
	MyPuzzlesDefault,
	CategoryDetailsDefault,
	Alphabetic,
	ZtoA,
	MostRecentDownload,
	LeastRecentDownload,
	MostRecentPlayed,
	LeastRecentlyPlayed,
	PriceHighToLow,
	PriceLowToHigh,
	PuzzleCountHighToLow,
	RecentlyReleasedFirst
}

/// <summary>
/// The orders a played-puzzle list can be shown in.
/// </summary>
public enum PuzzleSortCriteria
{
	Default,
	InProgressDefault,
	CompletedDefault,
	RecentlyPlayedFirst,
	RecentlyPlayedLast,
	PuzzleSizeHTL,
	PuzzleSizeLTH
}

/// <summary>
/// Sorts pack lists in place.
/// </summary>
public static class PackSorter
{
	public static void SortList(List<PuzzlePack> packs, PackSortCriteria criteria)
	{
		Sort(packs, p => p, criteria);
	}

	public static void SortList(List<OwnedPuzzlePack> packs, PackSortCriteria criteria)
	{
		Sort(packs, p => p.Pack, criteria);
	}

	/// <summary>
	/// Criteria without a case here, including the three screen defaults, are labelled "Default".
	/// </summary>
	public static string StringForSortOption(PackSortCriteria criteria)
	{
		switch (criteria)
		{
		case PackSortCriteria.Alphabetic: return "A to Z";
		case PackSortCriteria.ZtoA: return "Z to A";
		case PackSortCriteria.MostRecentDownload: return "Recently Downloaded";
		case PackSortCriteria.LeastRecentDownload: return "Oldest Downloaded";
		case PackSortCriteria.MostRecentPlayed: return "Recently Played";
		case PackSortCriteria.LeastRecentlyPlayed: return "Least Recently Played";
		case PackSortCriteria.PriceHighToLow: return "Price: High to Low";
		case PackSortCriteria.PriceLowToHigh: return "Price: Low to High";
		case PackSortCriteria.PuzzleCountHighToLow: return "Most Puzzles";
		case PackSortCriteria.RecentlyReleasedFirst: return "Newest";
		default: return "Default";
		}
	}

	private static void Sort<T>(List<T> list, Func<T, PuzzlePack> pack, PackSortCriteria criteria)
	{
		// OrderBy is stable: equal packs keep their order.
		List<T> sorted = list.OrderBy(pack, Comparer<PuzzlePack>.Create(Comparison(criteria))).ToList();
		// Clearing and refilling the same list keeps the caller's reference valid while changing
		// its order.
		list.Clear();
		list.AddRange(sorted);
	}

	private static Comparison<PuzzlePack> Comparison(PackSortCriteria criteria)
	{
		switch (criteria)
		{
		case PackSortCriteria.Alphabetic:
			return (a, b) => string.Compare(a.DisplayName, b.DisplayName, StringComparison.OrdinalIgnoreCase);
		case PackSortCriteria.ZtoA:
			return (a, b) => string.Compare(b.DisplayName, a.DisplayName, StringComparison.OrdinalIgnoreCase);
		// MyPuzzlesDefault shares the newest-download order. Default, FreePuzzlesDefault and
		// CategoryDetailsDefault fall to the SortOrder rule at the end.
		case PackSortCriteria.MyPuzzlesDefault:
		case PackSortCriteria.MostRecentDownload:
			// Putting b before a reverses the order: purchase times 5 and 9 sort as 9, then 5.
			return (a, b) => Purchased(b).CompareTo(Purchased(a));
		case PackSortCriteria.LeastRecentDownload:
			return (a, b) => Purchased(a).CompareTo(Purchased(b));
		case PackSortCriteria.MostRecentPlayed:
			return (a, b) => Played(b).CompareTo(Played(a));
		case PackSortCriteria.LeastRecentlyPlayed:
			return (a, b) => Played(a).CompareTo(Played(b));
		case PackSortCriteria.PriceHighToLow:
			// Compares the price tier, not a price amount.
			return (a, b) => b.CurrentPriceTier.CompareTo(a.CurrentPriceTier);
		case PackSortCriteria.PriceLowToHigh:
			return (a, b) => a.CurrentPriceTier.CompareTo(b.CurrentPriceTier);
		case PackSortCriteria.PuzzleCountHighToLow:
			return (a, b) => b.Count.CompareTo(a.Count);
		case PackSortCriteria.RecentlyReleasedFirst:
			return (a, b) => Released(b).CompareTo(Released(a));
		default:
			return (a, b) => a.SortOrder.CompareTo(b.SortOrder);
		}
	}

	private static long Purchased(PuzzlePack pack)
	{
		// Unowned packs count as 0, so they sort last when newest comes first and first when
		// oldest comes first.
		return pack.OwnedPack != null ? pack.OwnedPack.TimePurchased : 0;
	}

	private static long Played(PuzzlePack pack)
	{
		// A pack that is owned but was never played also counts as 0.
		return pack.OwnedPack != null && pack.OwnedPack.LastPlayed.HasValue ? pack.OwnedPack.LastPlayed.Value : 0;
	}

	private static DateTime Released(PuzzlePack pack)
	{
		DateTime date;
		// DateTime.TryParse follows the current culture. Dates that are unparseable or missing
		// become MinValue and sort last under RecentlyReleasedFirst.
		return DateTime.TryParse(pack.ReleaseDate, out date) ? date : DateTime.MinValue;
	}
}

/// <summary>
/// Sorts played-puzzle lists in place.
/// </summary>
public static class PuzzleSorter
{
	/// <summary>
	/// List.Sort is not stable, so puzzles with equal keys may swap places between sorts.
	/// </summary>
	public static void SortList(List<PuzzleData> puzzles, PuzzleSortCriteria criteria)
	{
		switch (criteria)
		{
		case PuzzleSortCriteria.RecentlyPlayedLast:
			puzzles.Sort((a, b) => a.LastPlayedTicks.CompareTo(b.LastPlayedTicks));
			break;
		case PuzzleSortCriteria.PuzzleSizeHTL:
			puzzles.Sort((a, b) => b.NumberOfPieces.CompareTo(a.NumberOfPieces));
			break;
		case PuzzleSortCriteria.PuzzleSizeLTH:
			puzzles.Sort((a, b) => a.NumberOfPieces.CompareTo(b.NumberOfPieces));
			break;
		// Default, InProgressDefault, CompletedDefault and RecentlyPlayedFirst all sort the most
		// recently played puzzle first.
		default:
			puzzles.Sort((a, b) => b.LastPlayedTicks.CompareTo(a.LastPlayedTicks));
			break;
		}
	}

	public static string StringForSortOption(PuzzleSortCriteria criteria)
	{
		switch (criteria)
		{
		case PuzzleSortCriteria.RecentlyPlayedFirst: return "Recently Played";
		case PuzzleSortCriteria.RecentlyPlayedLast: return "Least Recently Played";
		case PuzzleSortCriteria.PuzzleSizeHTL: return "Most Pieces";
		case PuzzleSortCriteria.PuzzleSizeLTH: return "Fewest Pieces";
		default: return "Default";
		}
	}
}
