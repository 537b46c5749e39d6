using UnityEngine;

/// <summary>
/// The number of packs in the catalogue and the number there were when the player last opened
/// the store.
/// </summary>
public static class NewPackgeCounter
{
	private const string VIEWED_PACKAGES = "NUM_PACKAGES_VIEWED";

	private static int numPackages;

	public static void SetNumPackages(int count)
	{
		numPackages = count;
	}

	public static void UpdatedViewedPackgeNumber()
	{
		PlayerPrefs.SetInt(VIEWED_PACKAGES, numPackages);
	}
}
