/*
 * Holds, in static fields, the puzzle, pack, owned pack and tournament flag for the current
 * session. SetCurrentPack fills them in, and Clear resets them and sets the cleared flag. While
 * that flag is set, reading the pack, owned pack or tournament getters logs an error but still
 * returns the stored value. SkipDataCheck lowers the flag without setting any data. LogActivity
 * writes to the journal only when LogEnabled is true.
 */
using Pridedex.Logging;
using Newtonsoft.Json;

public class CurrentPuzzleData
{
	public static bool LogEnabled = false;
	public static Puzzle CurrentSelectedPuzzle = null;
	public static PuzzlePack StorePreviewPuzzlePack = null;

	/// <summary>
	/// This is current date for the daily puzzle (not the current puzzle)
	/// </summary>
	public static string NewPuzzleNameID = string.Empty;

	private static bool cleared = true;
	private static bool _IsTournament = false;
	private static PuzzleData _CurrentPuzzle = null;
	private static PuzzlePack _CurrentPuzzlePack = null;
	private static OwnedPuzzlePack _CurrentOwnedPuzzlePack = null;

	public static void LogActivity(string message)
	{
		if (!LogEnabled)
		{
			return;
		}

		string puzzleid = "N/A";
		string packid = "N/A";

		if (_CurrentPuzzlePack != null)
		{
			packid = _CurrentPuzzlePack.ID.ToString();
		}

		if (_CurrentPuzzle != null)
		{
			puzzleid = _CurrentPuzzle.PuzzleID;
		}

		Journal.LogInfo(JigsawConstants.JOURNAL_GROUP_CURRENTPUZZLE, "[CurrentPuzzleData] " + message + " Puzzle = " + puzzleid + " Pack = " + packid);
	}

	/// <summary>
	/// Unlike the other getters, it reads the field without calling CheckData.
	/// </summary>
	public static PuzzleData CurrentPuzzle
	{
		get
		{
			return _CurrentPuzzle;
		}
	}

	public static PuzzlePack CurrentPuzzlePack
	{
		get
		{
			CheckData();
			return _CurrentPuzzlePack;
		}
	}

	public static OwnedPuzzlePack CurrentOwnedPuzzlePack
	{
		get
		{
			CheckData();
			return _CurrentOwnedPuzzlePack;
		}
	}

	public static bool IsTournament
	{
		get
		{
			CheckData();
			return _IsTournament;
		}
	}

    public static void SkipDataCheck()
    {
        cleared = false;
        LogActivity("SkipDataCheck called.");
    }


	public static void PuzzleInPackStarted()
	{
		CheckData();

		// Called when a puzzles complete is clicked
		if (_CurrentOwnedPuzzlePack != null && _CurrentOwnedPuzzlePack != null)
		{
			_CurrentOwnedPuzzlePack.PuzzleInPackStarted();
		}
	}

	public static void Clear()
	{
		LogActivity("Clear called.");
		// Also resets CurrentSelectedPuzzle and NewPuzzleNameID, which SetCurrentPack never sets.
		cleared = true;
		_CurrentPuzzlePack = null;
		_CurrentOwnedPuzzlePack = null;
		_CurrentPuzzle = null;
		_IsTournament = false;
		CurrentSelectedPuzzle = null;
		NewPuzzleNameID = string.Empty;

		
	}

	public static void SetCurrentPack(PuzzleData puzzle, PuzzlePack pack, bool istournament)
	{
		cleared = false;
		_CurrentPuzzle = puzzle;
		_CurrentPuzzlePack = pack;
		_IsTournament = istournament;


		if (pack != null)
		{
			// A mismatched pack ID is only logged, and the puzzle and pack are still stored.
			if( puzzle != null && puzzle.PuzzlePackID != pack.ID)
			{
				Journal.LogError(JigsawConstants.JOURNAL_GROUP_CURRENTPUZZLE, "!!!!!!!!!!!!!!!!BAD ID!!!!!!!!!! Puzzle = " + puzzle.PuzzlePackID + " pack = " + pack.ID);
			}

			_CurrentOwnedPuzzlePack = pack.OwnedPack;

			// The pack is serialized to JSON even when LogEnabled is false, because LogActivity
			// checks the flag only after it is called.
			LogActivity("Current pack set to " + JsonConvert.SerializeObject(_CurrentPuzzlePack));
		}
		else
		{
			LogActivity("Current pack set to NULL");
			// A null pack forces the tournament flag off and the owned pack to null, whatever
			// istournament was.
			_IsTournament = false;
			_CurrentOwnedPuzzlePack = null;
		}
	}

	/// <summary>
	/// Callers ignore the result, so a set cleared flag only produces a log entry.
	/// </summary>
	private static bool CheckData()
	{
		if (cleared)
		{
			// Code should never attempt to access data that is not set.
			Journal.LogError(JigsawConstants.JOURNAL_GROUP_CURRENTPUZZLE, "Please set current pack before accessing it");
			return false;
		}

		return true;
	}
}
