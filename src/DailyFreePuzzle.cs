/*
 * Describes a daily free puzzle. Its pack is looked up lazily from the pack ID, and its full,
 * preview and thumbnail images sit under a FreeDaily folder in persistent data, all named from
 * DailyName.
 */
using System;
using Newtonsoft.Json;

public class DailyFreePuzzle : Puzzle
{
	public bool isDailyFreePuzzle;
	public DateTime DailyFreePuzzleDate;
	public DateTime ExpirationDate;
	
	public DailyFreePuzzle() : base()
	{
	}
	
	public override PuzzleType GetPuzzleType()
	{
		return PuzzleType.DailyFree;
	}
	
	public override PuzzlePack GetPack()
	{
		// The found pack is cached. A pack ID of zero or less leaves it null.
		if (pack == null && PuzzlePackId > 0)
		{
			pack = UnitySingleton<PuzzlePackManager>.Instance.packForID(PuzzlePackId);
		}
		
		return pack;
	}
	
	public override string FullImagePath()
	{
		return UnityEngine.Application.persistentDataPath + string.Format("/FreeDaily/{0}.jpg", DailyName());
	}
	
	public override string PreviewImagePath()
	{
		return UnityEngine.Application.persistentDataPath + string.Format("/FreeDaily/Preview-{0}.jpg", DailyName());
	}
	
	public override string ThumbImagePath()
	{
		return UnityEngine.Application.persistentDataPath + string.Format("/FreeDaily/Thumb-{0}.jpg", DailyName());
	}
	
	public string DailyName()
	{
		// For example, pack 12 gives Daily_12_ followed by the date as MM-dd-yy, so two dailies of
		// one pack on the same date share files.
		return string.Format("Daily_{0}_{1}", PuzzlePackId, DailyFreePuzzleDate.ToString("MM-dd-yy"));
	}
}
