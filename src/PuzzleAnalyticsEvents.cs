/// <summary>
/// Events about one puzzle or pack; their parameters come from the puzzle's saved record.
/// </summary>
public class PuzzleStartEvent : AnalyticsEvent
{
	public PuzzleStartEvent(PuzzleData puzzle) : base(PuzzleParameters(puzzle)) { _eventName = "Puzzle Start"; }

	/// <summary>
	/// Shared by the start, quit, complete and share events, so all four carry the same six
	/// parameters. The values are read from the puzzle when the event is constructed.
	/// EventParameters.Of takes alternating name and value arguments.
	/// </summary>
	internal static System.Collections.Generic.Dictionary<string, object> PuzzleParameters(PuzzleData puzzle)
	{
		return EventParameters.Of("Puzzle ID", puzzle.PuzzleID, "Pack ID", puzzle.PuzzlePackID, "Pack Name", puzzle.PuzzlePackName,
			"Pieces", puzzle.NumberOfPieces, "Rotate", puzzle.CanRotatePieces, "Time Elapsed", puzzle.TimeElapsed);
	}
}

public class PuzzleQuitEvent : AnalyticsEvent
{
	public PuzzleQuitEvent(PuzzleData puzzle) : base(PuzzleStartEvent.PuzzleParameters(puzzle)) { _eventName = "Puzzle Quit"; }
}

public class PuzzleCompleteEvent : AnalyticsEvent
{
	public PuzzleCompleteEvent(PuzzleData puzzle) : base(PuzzleStartEvent.PuzzleParameters(puzzle)) { _eventName = "Puzzle Complete"; }
}

public class PuzzleShareClickedEvent : AnalyticsEvent
{
	public PuzzleShareClickedEvent(PuzzleData puzzle, JigsawAnalytics.ShareLocation location) : base(PuzzleStartEvent.PuzzleParameters(puzzle))
	{
		_eventName = "Puzzle Share Clicked";
		// Adds a seventh parameter after the base has built the shared six. The location is sent
		// as the name of the enum member.
		_parameters.Add("Location", location.ToString());
	}
}

public class DownloadFreePuzzleEvent : AnalyticsEvent
{
	/// <summary>
	/// Pack-level event: it carries only the pack's ID and name, with no puzzle fields.
	/// </summary>
	public DownloadFreePuzzleEvent(PuzzlePack pack) : base(EventParameters.Of("Pack ID", pack.ID, "Pack Name", pack.Name)) { _eventName = "Download Free Puzzle"; }
}
